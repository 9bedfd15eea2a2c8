// Stand-in for BepInEx, the host that loads the plug-in: its base class and attribute only.
namespace BepInEx
{
	public class BaseUnityPlugin : UnityEngine.MonoBehaviour
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string guid, string name, string version)
		{
		}
	}
}
