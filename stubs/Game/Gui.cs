// Stand-in for the game's inventory screen, message places, text boxes and localization. There is
// no screen: the host opens and closes these and points at a slot. Only what the add-on and the
// example host call.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class InventoryElement
{
    public Vector2i Position;
    /// The equipped marker.
    public GameObject m_equiped;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public InventoryGrid m_playerGrid;
    private bool m_visible;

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

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    public void Show()
    {
        m_visible = true;
    }

    public void Hide()
    {
        m_visible = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        var player = Player.m_localPlayer;
        if (m_visible && player != null && m_playerGrid != null)
        {
            m_playerGrid.UpdateInventory(player.GetInventory(), player, null);
        }
    }
}

public class InventoryGrid : MonoBehaviour
{
    public List<InventoryElement> m_elements = new List<InventoryElement>();
    /// The slot under the pointer, set by the host; null when the pointer is elsewhere.
    public Vector2i? m_hovered;
    private Inventory m_inventory;

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    /// One element per item, its marker off.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        foreach (var old in m_elements)
        {
            Destroy(old.m_equiped);
        }
        m_elements.Clear();
        // Only items get an element, so an empty slot has none and GetHoveredElement returns null
        // for it; the game's grid makes one element for every cell of the inventory's width and
        // height.
        foreach (var item in m_inventory.GetAllItems())
        {
            var marker = new GameObject("equiped");
            marker.transform.SetParent(transform, false);
            marker.SetActive(false);
            m_elements.Add(new InventoryElement { Position = item.m_gridPos, m_equiped = marker });
        }
    }

    private InventoryElement GetHoveredElement()
    {
        if (m_hovered == null)
        {
            return null;
        }
        var pos = m_hovered.Value;
        return m_elements.Find(e => e.Position.x == pos.x && e.Position.y == pos.y);
    }
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;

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

    public bool HasFocus()
    {
        return m_focused;
    }
}

public class Console
{
    public static bool s_visible;

    public static bool IsVisible()
    {
        return s_visible;
    }
}

public class Menu
{
    public static bool s_visible;

    public static bool IsVisible()
    {
        return s_visible;
    }
}

public class TextInput
{
    public static bool s_visible;

    public static bool IsVisible()
    {
        return s_visible;
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public bool m_open;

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

    public static bool IsOpen()
    {
        return instance != null && instance.m_open;
    }
}

public class Localization
{
    private static Localization s_instance;
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public static Localization instance
    {
        get { return s_instance ?? (s_instance = new Localization()); }
    }

    public void AddWord(string key, string text)
    {
        m_words[key] = text;
    }

    /// Replaces each "$token" the table knows and leaves the rest as it is.
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);
    }
}
