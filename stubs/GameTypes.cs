// Stand-in for the game's own types that the plug-in patches and calls; not the game's code.
using UnityEngine;

public static class StringExtensions
{
	// FNV-1a over the characters: the same name gives the same hash in every run.
	public static int GetStableHashCode(this string text)
	{
		uint hash = 2166136261;
		foreach (char c in text)
		{
			hash = (hash ^ c) * 16777619;
		}
		return (int)hash;
	}
}

public class ItemDrop : MonoBehaviour
{
}

public class ZNetScene : MonoBehaviour
{
	public List<GameObject> m_prefabs = new();
	private readonly Dictionary<int, GameObject> m_namedPrefabs = new();

	private void Awake()
	{
		foreach (GameObject prefab in m_prefabs)
		{
			m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
		}
	}

	public GameObject GetPrefab(string name)
	{
		return m_namedPrefabs.GetValueOrDefault(name.GetStableHashCode());
	}
}

public class ObjectDB : MonoBehaviour
{
	public static ObjectDB instance;
	public List<GameObject> m_items = new();
	private readonly Dictionary<int, GameObject> m_itemByHash = new();

	private void Awake()
	{
		instance = this;
		UpdateItemHashes();
	}

	public void CopyOtherDB(ObjectDB other)
	{
		m_items = new List<GameObject>(other.m_items);
		UpdateItemHashes();
	}

	private void UpdateItemHashes()
	{
		m_itemByHash.Clear();
		foreach (GameObject item in m_items)
		{
			m_itemByHash[item.name.GetStableHashCode()] = item;
		}
	}

	public GameObject GetItemPrefab(string name)
	{
		return GetItemPrefab(name.GetStableHashCode());
	}

	public GameObject GetItemPrefab(int hash)
	{
		return m_itemByHash.GetValueOrDefault(hash);
	}
}
