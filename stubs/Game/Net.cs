// Stand-in for the game's networked objects and scene: a ZDO is a local table of values, and the
// scene holds the prefabs. Only what the add-on and the example host call.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZDO
{
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();

    public string GetString(int hash, string defaultValue = "")
    {
        return m_strings.TryGetValue(hash, out var v) ? v : defaultValue;
    }

    public int GetInt(int hash, int defaultValue = 0)
    {
        return m_ints.TryGetValue(hash, out var v) ? v : defaultValue;
    }

    public void Set(int hash, string value)
    {
        m_strings[hash] = value;
    }

    public void Set(int hash, int value)
    {
        m_ints[hash] = value;
    }
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    /// Objects get a ZDO only inside a world; the main menu's preview character has none.
    private void Awake()
    {
        if (ZNetScene.instance != null)
        {
            m_zdo = new ZDO();
        }
    }

    public bool IsValid()
    {
        return m_zdo != null;
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public GameObject GetPrefab(string name)
    {
        return m_prefabs.Find(p => p != null && p.name == name);
    }
}

public static class StringExtensionMethods
{
    /// The same number for the same text in every run (FNV-1a), unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        return gameObject.name.Replace("(Clone)", "");
    }
}
