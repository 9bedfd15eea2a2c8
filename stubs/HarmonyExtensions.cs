// Stand-in for UnpatchSelf of the HarmonyX build that BepInEx ships; the real Lib.Harmony lacks it,
// so it hands on to Lib.Harmony's UnpatchAll for this instance's id.
namespace HarmonyLib
{
	public static class HarmonyExtensions
	{
		public static void UnpatchSelf(this Harmony harmony)
		{
			harmony.UnpatchAll(harmony.Id);
		}
	}
}
