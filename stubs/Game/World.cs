// Stand-in for the game's character visuals, main menu, profiles and world generator: only what the
// add-on and the example host call.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public bool m_isPlayer;
    /// The helmet joint.
    public Transform m_helmet;
    /// The helmet worn, under the helmet joint.
    public GameObject m_helmetItemInstance;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    private void Update()
    {
        UpdateEquipmentVisuals();
    }

    /// <summary>
    /// Empty in this stub; in the game this builds the models of worn items, so here
    /// m_helmetItemInstance changes only when something else sets it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateEquipmentVisuals()
    {
    }
}

public class PlayerProfile
{
    private readonly Dictionary<string, string> m_customData = new Dictionary<string, string>();
    private readonly List<KeyValuePair<GameObject, int>> m_items = new List<KeyValuePair<GameObject, int>>();

    public void SavePlayerData(Player player)
    {
        m_customData.Clear();
        foreach (var pair in player.m_customData)
        {
            m_customData[pair.Key] = pair.Value;
        }
        m_items.Clear();
        foreach (var item in player.GetInventory().GetAllItems())
        {
            m_items.Add(new KeyValuePair<GameObject, int>(item.m_dropPrefab, item.m_stack));
        }
    }

    public void LoadPlayerData(Player player)
    {
        player.m_customData = new Dictionary<string, string>(m_customData);
        foreach (var item in m_items)
        {
            player.GetInventory().AddItem(item.Key, item.Value);
        }
    }
}

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;
    public GameObject m_characterSelectScreen;
    public GameObject m_playerPrefab;
    /// The selected character's preview: a copy of the Player prefab without a ZDO.
    public GameObject m_playerInstance;
    public List<PlayerProfile> m_profiles = new List<PlayerProfile>();
    public int m_profileIndex;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        Destroy(m_playerInstance);
        if (instance == this)
        {
            instance = null;
        }
    }

    private void Update()
    {
        UpdateKeyboard();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateKeyboard()
    {
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            OnCharacterLeft();
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            OnCharacterRight();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCharacterLeft()
    {
        if (m_profileIndex > 0)
        {
            m_profileIndex--;
            ShowCharacter();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCharacterRight()
    {
        if (m_profileIndex < m_profiles.Count - 1)
        {
            m_profileIndex++;
            ShowCharacter();
        }
    }

    public void ShowCharacter()
    {
        Destroy(m_playerInstance);
        m_playerInstance = Instantiate(m_playerPrefab);
        m_profiles[m_profileIndex].LoadPlayerData(m_playerInstance.GetComponent<Player>());
    }
}

public class WorldGenerator
{
    public static WorldGenerator instance;
    /// The game works the biome out from the world's seed; here the host sets where everyone stands.
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;

    public Heightmap.Biome GetBiome(Vector3 point)
    {
        return m_biome;
    }
}

public class Heightmap
{
    [System.Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
    }
}
