// Stand-in for the Unity engine: plain objects with a name and components, and an AssetBundle
// that reads the plain-text placeholder src/doditems instead of a real bundle.
namespace UnityEngine
{
	public class Object
	{
		public string name;
	}

	public class Component : Object
	{
	}

	public class MonoBehaviour : Component
	{
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new();

		public GameObject(string name)
		{
			this.name = name;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}
	}

	public class AssetBundle : Object
	{
		private readonly Dictionary<string, GameObject> prefabs = new();

		/// <summary>
		/// After a first line that says what the file is, each line is a prefab: its name, then the
		/// type names of the components it carries.
		/// </summary>
		public static AssetBundle LoadFromStream(Stream stream)
		{
			AssetBundle bundle = new();
			using StreamReader reader = new(stream);
			reader.ReadLine();
			for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
			{
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				GameObject prefab = new(words[0]);
				foreach (string component in words.Skip(1))
				{
					prefab.components.Add((Component)Activator.CreateInstance(Type.GetType(component, true)));
				}
				bundle.prefabs[prefab.name] = prefab;
			}
			return bundle;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return prefabs.GetValueOrDefault(name) as T;
		}
	}
}
