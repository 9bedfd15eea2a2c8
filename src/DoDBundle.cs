/*
 * Loads a bundle of spell, projectile, sound and visual effect prefabs embedded in the plugin
 * assembly and registers them with the game's networked scene and item database through Harmony
 * patches. On plugin start, Awake reads the embedded bundle, loads each named GameObject into a
 * shared static list, and only then applies the assembly's patches. The ZNetScene patch appends
 * the whole list to the scene's prefab list. The two ObjectDB patches register only the prefabs
 * that carry an ItemDrop, adding them to the item list and its hash lookup. Loading must finish
 * before patching so that the patches see a filled list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
public class DoDBundle : BaseUnityPlugin
{
	/// <summary>
	/// This value is also the Harmony instance id, so UnpatchSelf removes only the patches made
	/// under this id.
	/// </summary>
	private const string PluginGUID = "DoDEffectAssets";
	private const string PluginName = "DoD Assets";
	private const string PluginVersion = "0.4";

	private readonly Harmony harmony = new(PluginGUID);

	private void Awake()
	{
		// The name is matched as a suffix of the embedded resource names, so a namespace-prefixed
		// resource still matches.
		AssetBundle assetBundle = GetAssetBundleFromResources("doditems");

		// Each entry must equal an asset name inside the bundle exactly. The list order becomes
		// the order in which prefabs are appended to ZNetScene.
		List<string> itemNames = new List<string>()
		{
			"Spell_PoisonTornado_DoD", "Spell_RingFire_DoD", "Spell_RunicSpikes_DoD", "Spell_StormBlast_DoD",
			"Spell_StormBolt_DoD", "Spell_StormTornado_DoD", "Spell_ArcancShot_DoD", "Spell_ArcaneBolt_DoD",
			"Spell_ArcaneVortex_DoD", "Spell_Blizzard_DoD", "Spell_BreathFire_Jaw_DoD", "Spell_BreathWater_Jaw_DoD",
			"Spell_DarkBolt_DoD", "Spell_DarkSkull_DoD", "Spell_FelVortex_DoD", "Spell_FireBolt_DoD",
			"Spell_FireMeteor_DoD", "Spell_FireSwirl_DoD", "Spell_FireTornado_DoD", "Spell_IceBolt_DoD",
			"Spell_IceShards_DoD", "Spell_IceSpike_DoD", "Spell_IceTornado_DoD", "Spell_IceTornadoAlt_DoD",
			"Spell_IceVortex_DoD", "Spell_LightningDischarge_DoD",
  
			"AoE_FireTornado_DoD", "AoE_IceShards_DoD", "AoE_IceSpike_DoD", "AoE_IceTornado_DoD",
			"AoE_IceTornadoAlt_DoD", "AoE_IceVortex_DoD", "AoE_LightningDischarge_DoD", "AoE_PoisonTornado_DoD",
			"AoE_RingFire_DoD", "AoE_RunicSpikes_DoD", "AoE_StormTornado_DoD", "AoE_ArcaneVortex_DoD",
			"AoE_Blizzard_DoD", "AoE_FelVortex_DoD", "AoE_FireSwirl_DoD",

			"Projectile_Invisible_DoD", "Projectile_Storm01_DoD", "Projectile_Storm02_DoD", "Projectile_WaterJet_DoD",
			"Projectile_Arcane01_DoD", "Projectile_Arcane02_DoD", "Projectile_BreathFire_DoD", "Projectile_Dark01_DoD",
			"Projectile_Dark02_DoD", "Projectile_Fire01_DoD", "Projectile_Fire02_DoD", "Projectile_Ice01_DoD",

			"SFX_RoarPanther01_DoD", "SFX_RoarPanther02_DoD", "SFX_RoarQuiet01_DoD", "SFX_RoarQuiet02_DoD",
			"SFX_Rocks01_DoD", "SFX_RumbleDeep01_DoD", "SFX_RumbleDeep02_DoD", "SFX_RumbleDeep03_DoD",
			"SFX_Tornado_DoD", "SFX_WindblownFlame_DoD", "SFX_Blizzard_DoD", "SFX_Dog_DoD",
			"SFX_DogAttack_DoD", "SFX_DogDeath_DoD", "SFX_FrostWindBlast_DoD", "SFX_GrowlLion_DoD",
			"SFX_GrowlWolf_DoD", "SFX_InsectAttack01_DoD", "SFX_InsectAttack02_DoD", "SFX_InsectDeath01_DoD",
			"SFX_InsectDeath02_DoD", "SFX_InsectScreech01_DoD", "SFX_InsectScreech02_DoD", "SFX_LightningDischarge_DoD",
			"SFX_OldDog_DoD", "SFX_OldDogAttack_DoD", "SFX_OldDogDeath_DoD", 
			"SFX_Rat_DoD", "SFX_RatAttack_DoD", "SFX_RatDeath_DoD", "SFX_RoarDeep01_DoD",
			"SFX_RoarDeep02_DoD", "SFX_RoarLion01_DoD", "SFX_RoarLion02_DoD", "SFX_RoarMonster01_DoD",
			"SFX_RoarMonster02_DoD", "SFX_RoarMonster03_DoD", "SFX_RoarMonster04_DoD", "SFX_RoarMonster05_DoD",

			"VFX_FireballShower_DoD", "VFX_FireCircle_DoD", "VFX_FireExplosion_DoD", "VFX_FireStrike_DoD",
			"VFX_FireSwirl_DoD", "VFX_GroundRocks_DoD", "VFX_HealingAoE_DoD", "VFX_IceBarrage_DoD",
			"VFX_IceGysers_DoD", "VFX_IceShardsAlt_DoD", "VFX_IceShower_DoD", "VFX_IceSpikesAlt_DoD",
			"VFX_IceTornado_DoD", "VFX_IceTornadoAlt_DoD", "VFX_IceVortex_DoD", "VFX_LightAura_DoD",
			"VFX_LightBuff_DoD", "VFX_LightHammerStrike_DoD", "VFX_LightningBlast_DoD", "VFX_LightningBoltDoD",
			"VFX_LightningStrike_DoD", "VFX_MushroomSpore_DoD",
			"VFX_PoisonStrike_DoD", "VFX_PoisonTornado_DoD", "VFX_RainOfFire_DoD", "VFX_Regeneration_DoD",
			"VFX_ShadowBlades_DoD", "VFX_ShadowExplosion_DoD", "VFX_Storm_DoD", "VFX_StormGround_DoD",
			"VFX_StormGroundPulse_DoD", "VFX_StormTornado_DoD", "VFX_Sunbeam_DoD",
			
			"VFX_ArcaneExplosion_DoD", "VFX_ArcaneStrike_DoD", "VFX_ArcaneSummon_DoD", "VFX_ArcaneVortex_DoD",
			"VFX_Earthquake_DoD", "VFX_EarthStrike_DoD", "VFX_FelballShower_DoD", "VFX_FelBats_DoD",
			"VFX_FelBreath_DoD", "VFX_FelExplosion_DoD", "VFX_FelVortex_DoD", "VFX_Shield_Light_DoD",
			"VFX_Shield_Nature_DoD", "VFX_Shield_Storm_DoD", "VFX_Shield_Arcane_DoD", "VFX_Shield_Dark_DoD",
			"VFX_Shield_Fire_DoD", "VFX_Shield_Ice_DoD", "VFX_Buff_Light_DoD", "VFX_Buff_Nature_DoD",
			"VFX_Buff_Storm_DoD", "VFX_Buff_Arcane_DoD", "VFX_Buff_Dark_DoD", "VFX_Buff_Fire_DoD",
			"VFX_Buff_Ice_DoD", "VFX_Aura_Light_DoD", "VFX_Aura_Nature_DoD", "VFX_Aura_Storm_DoD",
			"VFX_Aura_Arcane_DoD", "VFX_Aura_Dark_DoD", "VFX_Aura_Fire_DoD", "VFX_Aura_Ice_DoD",

			"VFX_Explosion_Light1_DoD", "VFX_Explosion_Light2_DoD", "VFX_Explosion_Nature1_DoD", 
			"VFX_Explosion_Nature2_DoD", "VFX_Explosion_Storm1_DoD", "VFX_Explosion_Storm2_DoD", 
			"VFX_Explosion_Arcane1_DoD", "VFX_Explosion_Arcane3_DoD", "VFX_Explosion_Arcane4_DoD",
			"VFX_Explosion_Dark1_DoD", "VFX_Explosion_Dark2_DoD", "VFX_Explosion_Dark3_DoD", 
			"VFX_Explosion_Dark4_DoD", "VFX_Explosion_Fire1_DoD", "VFX_Explosion_Fire2_DoD", 
			"VFX_Explosion_Fire3_DoD", "VFX_Explosion_Fire4_DoD", "VFX_Explosion_Ice1_DoD", 
			"VFX_Explosion_Ice2_DoD", "VFX_Explosion_Ice3_DoD", 

			"FX_Casting_Fire_3_DoD", "FX_Casting_Fire_4_DoD", "FX_Casting_Fire1_DoD", "FX_Casting_Ice_2_DoD",
			"FX_Casting_Ice_3_DoD", "FX_Casting_Ice1_DoD", "FX_Casting_Light_2_DoD", "FX_Casting_Light1_DoD",
			"FX_Casting_Nature_2_DoD", "FX_Casting_Nature1_DoD", "FX_Casting_Storm_2_DoD", "FX_Casting_Storm1_DoD",
			"FX_Casting_Arcane_2_DoD", "FX_Casting_Arcane_3_DoD", "FX_Casting_Arcane1_DoD", "FX_Casting_Dark_2_DoD",
			"FX_Casting_Dark_3_DoD", "FX_Casting_Dark_4_DoD", "FX_Casting_Dark1_DoD", "FX_Casting_Fire_2_DoD",

			"VFX_WaterSlash1_DoD", "VFX_WaterSlash2_DoD", "VFX_WhiffPoison_DoD", "VFX_СoldSwirl_DoD",
			"VFX_AbyssAOE1_DoD", "VFX_AbyssBuff_DoD", "VFX_AbyssCone_DoD", "VFX_AbyssHole_DoD", "VFX_AbyssSlash1_DoD",
			"VFX_AbyssSlash2_DoD", "VFX_AbyssThorns_DoD", "VFX_AbyssTornado_DoD", "VFX_AoELightning_DoD",
			"VFX_ArcaneRain_DoD", "VFX_BallRain_DoD", "VFX_Blizzard_DoD", "VFX_BloodExplosion_DoD",
			"VFX_BloodRain_DoD", "VFX_BloodSlash1_DoD", "VFX_BloodSlash2_DoD", "VFX_BloodSpikes_DoD",
			"VFX_BloodVortex_DoD", "VFX_BloodyPush_DoD", "VFX_BloodZone_DoD", "VFX_BreathFire_DoD",
			"VFX_ColdRain_DoD", "VFX_EarthSlash1_DoD", "VFX_EarthSlash2_DoD", "VFX_Fieryswirl_DoD",
			"VFX_Fireballs1_DoD", "VFX_Fireballs2_DoD", "VFX_FireBlast_DoD", "VFX_FireSlash1_DoD",
			"VFX_FireSlash2_DoD", "VFX_FireSpikes_DoD", "VFX_FireTornado_DoD", "VFX_FireWall_DoD",
			"VFX_FireWave_DoD", "VFX_FlyingCold_DoD", "VFX_FrostSpikes_DoD", "VFX_FrostUmbrella_DoD",
			"VFX_IceBlast_DoD", "VFX_IceMeteors_DoD", "VFX_IceRestoration_DoD", "VFX_IceShards_DoD",
			"VFX_IceSpikes_DoD", "VFX_IceStrike_DoD", "VFX_Kunai_DoD", "VFX_LightningDischarge_DoD",
			"VFX_MeteorRain_DoD", "VFX_NaturalSphere_DoD", "VFX_OrbAOE_DoD", "VFX_PoisonAOE_DoD", "VFX_PoisonFogDoD",
			"VFX_PoisonPortal_DoD", "VFX_PoisonRain_DoD", "VFX_PoisonSlash1_DoD", "VFX_PoisonSlash2_DoD",
			"VFX_RecoveryManna_DoD", "VFX_RingFlame_DoD", "VFX_RunicSpikes_DoD", "VFX_Shuriken_DoD",
			"VFX_SideSpikes_DoD", "VFX_SphereExplosion_DoD", "VFX_SphereLava_DoD", "VFX_SpikedSphere_DoD",
			"VFX_SplittingStones_DoD", "VFX_StoneStun_DoD", "VFX_Swamp_DoD", "VFX_WaterJet_DoD"
		};
		
		// Every loaded GameObject goes into the shared list, whether or not it is an item. The
		// ObjectDB step filters the list later.
		foreach (string item in itemNames)
		{
			DoDEffectPrefabs.Add(assetBundle.LoadAsset<GameObject>(item));
		}

		// Patching comes after loading, so the Harmony hooks never run against a partly filled
		// list.
		harmony.PatchAll();
	}
	private void OnDestroy()
	{
		// Removes only this plugin's patches when the plugin object is destroyed.
		harmony.UnpatchSelf();
	}

	public static AssetBundle GetAssetBundleFromResources(string fileName)
	{
		Assembly execAssembly = Assembly.GetExecutingAssembly();
		// Single throws if no resource name, or more than one, ends with fileName. For example,
		// both "A.doditems" and "B.doditems" would fail, so the suffix must identify exactly one
		// resource.
		string resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(fileName));

		using Stream? stream = execAssembly.GetManifestResourceStream(resourceName);
		// The using declaration disposes the stream when the method returns, after LoadFromStream
		// has read from it.
		return AssetBundle.LoadFromStream(stream);
	}
	
	/// <summary>
	/// Static so the nested static patch classes can read it. Awake fills it once, and every later
	/// game hook reads from it.
	/// </summary>
	private static readonly List<GameObject> DoDEffectPrefabs = new();
	
	[HarmonyPatch(typeof(ZNetScene), "Awake")]
	public static class ZNetScene_Awake_Patch
	{
		/// <summary>
		/// As a Prefix, this appends the prefabs before the original Awake body runs, so they are
		/// already in m_prefabs when that body reads the list.
		/// </summary>
		public static void Prefix(ZNetScene __instance)
		{
			if(__instance == null) return;
			
			// No duplicate check is made here, so each ZNetScene Awake appends the full list again
			// to that instance.
			__instance.m_prefabs.AddRange(DoDEffectPrefabs);
		}
	}
	
	[HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
	public static class ObjectDB_CopyOtherDB_Patch
	{
		/// <summary>
		/// Runs after the database copy, using the same registration as the Awake hook. The hash
		/// check inside keeps a second registration from adding duplicates.
		/// </summary>
		public static void Postfix()
		{
			AddDoDEffectPrefabs();
		}
	}

	[HarmonyPatch(typeof(ObjectDB), "Awake")]
	public static class ObjectDB_Awake_Patch
	{
		/// <summary>
		/// Runs after ObjectDB.Awake so the instance and its item list exist before the guard
		/// checks them.
		/// </summary>
		public static void Postfix()
		{
			AddDoDEffectPrefabs();
		}
	}
	
	private static void AddDoDEffectPrefabs()
	{
		// Returns without changes unless the database exists, holds at least one item and resolves
		// the "Amber" prefab. An early or empty database is left alone, and a later hook retries.
		if (ObjectDB.instance == null || ObjectDB.instance.m_items.Count == 0 || ObjectDB.instance.GetItemPrefab("Amber") == null) return;

		foreach (GameObject effect in DoDEffectPrefabs)
		{
			// Only prefabs with an ItemDrop component are registered as items. Sound and effect
			// prefabs without one stay scene-only.
			ItemDrop itemDrop = effect.GetComponent<ItemDrop>();
			if (itemDrop == null) continue;
			
			// Lookup uses the stable hash of the prefab name. A prefab already known to the
			// database is skipped, so calls from both hooks add each item at most once.
			if (ObjectDB.instance.GetItemPrefab(effect.name.GetStableHashCode()) == null)
			{
				ObjectDB.instance.m_items.Add(effect);
				
				// The private hash map is read through reflection and updated with m_items, so
				// hash lookups find the new item. GetField returns null if the field is missing,
				// and the chained GetValue would then throw.
				Dictionary<int, GameObject> itemByHash = (Dictionary<int, GameObject>)typeof (ObjectDB).GetField("m_itemByHash", BindingFlags.Instance | BindingFlags.NonPublic)
					.GetValue(ObjectDB.instance);
				// Keyed with the same stable hash used for the lookup above. The next call's
				// GetItemPrefab then finds this prefab and skips it.
				itemByHash[effect.name.GetStableHashCode()] = effect;
			}
		}
	}
}
