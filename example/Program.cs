// Plays the host: BepInEx loads the plug-in, the game wakes its network scene and item database,
// then BepInEx shuts the plug-in down.
using System.Reflection;
using UnityEngine;

DoDBundle plugin = new();
Send(plugin, "Awake");

ZNetScene scene = new();
Send(scene, "Awake");
ObjectDB objectDB = new();
objectDB.m_items.Add(new GameObject("Amber"));
Send(objectDB, "Awake");

Console.WriteLine($"Prefabs in the scene: {scene.m_prefabs.Count}");
Console.WriteLine($"Scene finds VFX_FireStrike_DoD: {scene.GetPrefab("VFX_FireStrike_DoD") != null}");
Console.WriteLine($"Items in the database: {objectDB.m_items.Count}");
Console.WriteLine($"Database finds Spell_FireBolt_DoD: {objectDB.GetItemPrefab("Spell_FireBolt_DoD") != null}");

Send(plugin, "OnDestroy");

// Unity sends its messages to private methods by name.
static void Send(object target, string message)
{
	target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
}
