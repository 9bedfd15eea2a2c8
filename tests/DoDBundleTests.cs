/*
 * Wakes the plug-in once in the static constructor, then wakes fresh scene and database stubs
 * through reflected private calls and checks what the plug-in's patches add to them. Harmony
 * patches are global, so the unload test takes them off and puts them back before it ends, and the
 * other tests rely on that.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Harmony patches and the plug-in's prefab list are process-wide: the plug-in wakes once, and the
// tests of this one class run one after another.
public class DoDBundleTests
{
	private static readonly DoDBundle plugin = new();
	/// <summary>
	/// Counts runs of another mod's patch on ZNetScene.Awake; only the unload test adds that patch,
	/// so it expects exactly one.
	/// </summary>
	private static int otherWakes;

	static DoDBundleTests()
	{
		Send(plugin, "Awake");
	}

	private static void Send(object target, string message)
	{
		target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
	}

	private static ZNetScene WakeScene()
	{
		ZNetScene scene = new();
		Send(scene, "Awake");
		return scene;
	}

	/// <summary>
	/// Items go in before Awake so the patched Awake sees them already listed.
	/// </summary>
	private static ObjectDB WakeObjectDB(params string[] items)
	{
		ObjectDB objectDB = new();
		objectDB.m_items.AddRange(items.Select(item => new GameObject(item)));
		Send(objectDB, "Awake");
		return objectDB;
	}

	private static void CountOtherWake()
	{
		otherWakes++;
	}

	[Fact]
	public void StartLoadsEveryPrefabAndPatchesUnderThePluginId()
	{
		List<GameObject> prefabs = (List<GameObject>)typeof(DoDBundle).GetField("DoDEffectPrefabs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

		// The plug-in's static list should hold all 267 prefabs from the bundle, none of them
		// null.
		Assert.Equal(267, prefabs.Count);
		Assert.DoesNotContain(null, prefabs);
		Assert.Contains("DoDEffectAssets", Harmony.GetPatchInfo(AccessTools.Method(typeof(ObjectDB), "CopyOtherDB")).Owners);
	}

	[Fact]
	public void SceneKnowsEveryPrefabByName()
	{
		ZNetScene scene = WakeScene();

		Assert.Equal(267, scene.m_prefabs.Count);
		Assert.NotNull(scene.GetPrefab("VFX_СoldSwirl_DoD"));
		Assert.NotNull(scene.GetPrefab("Spell_FireBolt_DoD"));
	}

	[Fact]
	public void DatabaseGetsTheAbilitiesByNameAndHash()
	{
		// With the one item "Amber" the database ends at 27, so the plug-in adds 26.
		ObjectDB objectDB = WakeObjectDB("Amber");

		Assert.Equal(27, objectDB.m_items.Count);
		Assert.NotNull(objectDB.GetItemPrefab("Spell_IceBolt_DoD"));
		Assert.NotNull(objectDB.GetItemPrefab("Spell_LightningDischarge_DoD".GetStableHashCode()));
		Assert.Null(objectDB.GetItemPrefab("VFX_FireStrike_DoD"));
	}

	[Fact]
	public void DatabaseWaitsForItsVanillaItems()
	{
		// "Wood" alone adds nothing, and neither does an empty list, until CopyOtherDB brings in
		// Amber.
		Assert.Single(WakeObjectDB("Wood").m_items);

		ObjectDB objectDB = WakeObjectDB();
		Assert.Empty(objectDB.m_items);

		ObjectDB loaded = new();
		loaded.m_items.Add(new GameObject("Amber"));
		objectDB.CopyOtherDB(loaded);
		Assert.Equal(27, objectDB.m_items.Count);
		Assert.NotNull(objectDB.GetItemPrefab("Spell_Blizzard_DoD"));
	}

	[Fact]
	public void DatabaseNeverAddsAnItemTwice()
	{
		ObjectDB objectDB = WakeObjectDB("Amber");
		// Copying the database onto itself and waking it again still leaves 27 items.
		objectDB.CopyOtherDB(objectDB);
		Send(objectDB, "Awake");
		objectDB.CopyOtherDB(objectDB);

		Assert.Equal(27, objectDB.m_items.Count);
	}

	[Fact]
	public void UnloadRemovesOnlyThePluginsPatches()
	{
		MethodInfo sceneAwake = AccessTools.Method(typeof(ZNetScene), "Awake");
		Harmony other = new("other.mod");
		// Patches under another id, so the test can check that OnDestroy leaves this patch alone.
		other.Patch(sceneAwake, new HarmonyMethod(typeof(DoDBundleTests), nameof(CountOtherWake)));

		Send(plugin, "OnDestroy");
		try
		{
			ZNetScene scene = WakeScene();

			// An empty prefab list shows the plug-in's scene patch is gone.
			Assert.Empty(scene.m_prefabs);
			Assert.Equal(1, otherWakes);
			Assert.Equal(["other.mod"], Harmony.GetPatchInfo(sceneAwake).Owners);
		}
		finally
		{
			// The other tests run on the plug-in's patches.
			other.UnpatchSelf();
			// Reuses the plug-in's id so the owner check in the first test still matches.
			new Harmony("DoDEffectAssets").PatchAll(typeof(DoDBundle).Assembly);
		}
	}

	[Fact]
	public void UnknownBundleNameThrows()
	{
		Assert.Throws<InvalidOperationException>(() => DoDBundle.GetAssetBundleFromResources("nosuchbundle"));
	}
}
