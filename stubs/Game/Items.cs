// Stand-in for the game's items, inventory, drop tables and status effects: only what the add-on
// and the example host call.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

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

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(p => p != null && p.name == name);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType
        {
            None,
            Material,
            Trophy,
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = new Sprite[0];
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;

        public ItemData Clone()
        {
            return (ItemData)MemberwiseClone();
        }

        public Sprite GetIcon()
        {
            return m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
        }

        /// The game's own part of the tooltip: the item's description.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool showStats = true)
        {
            // Only the description is used: qualityLevel, crafting, worldLevel, stackOverride and
            // showStats are ignored here, whereas the game's version uses them to add quality,
            // stats and other lines.
            return Localization.instance.Localize(item.m_shared.m_description);
        }
    }
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width = 8;

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        return m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    }

    /// Fills stacks of the same item first, then takes free slots in reading order.
    public bool AddItem(GameObject prefab, int amount)
    {
        var template = prefab.GetComponent<ItemDrop>().m_itemData;
        while (amount > 0)
        {
            var stack = m_inventory.Find(i => i.m_dropPrefab == prefab && i.m_stack < i.m_shared.m_maxStackSize);
            if (stack == null)
            {
                stack = template.Clone();
                stack.m_dropPrefab = prefab;
                stack.m_stack = 0;
                int slot = 0;
                while (GetItemAt(slot % m_width, slot / m_width) != null)
                {
                    slot++;
                }
                stack.m_gridPos = new Vector2i(slot % m_width, slot / m_width);
                m_inventory.Add(stack);
            }
            int moved = Mathf.Min(amount, stack.m_shared.m_maxStackSize - stack.m_stack);
            stack.m_stack += moved;
            amount -= moved;
        }
        // Always true: the grid has a width of 8 but no height, so new slots run on downward
        // without end, unlike the game's inventory, which has a fixed height and refuses items
        // that don't fit.
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        return true;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    protected float m_time;

    public int NameHash()
    {
        return name.GetStableHashCode();
    }

    public float GetDuration()
    {
        return m_time;
    }

    public StatusEffect Clone()
    {
        return (StatusEffect)MemberwiseClone();
    }
}

public class SE_Stats : StatusEffect
{
    public float m_staminaRegenMultiplier = 1f;
    public float m_speedModifier;
}

public class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    /// The character gets its own copy of the effect.
    public StatusEffect AddStatusEffect(StatusEffect statusEffect)
    {
        // Adding an effect that is already present gives a second copy here, while the game keeps
        // at most one effect per name.
        var copy = statusEffect.Clone();
        m_statusEffects.Add(copy);
        return copy;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        return m_statusEffects.Find(se => se.NameHash() == nameHash);
    }

    public bool HaveStatusEffect(int nameHash)
    {
        return GetStatusEffect(nameHash) != null;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        return m_statusEffects.RemoveAll(se => se.NameHash() == nameHash) > 0;
    }

    public List<StatusEffect> GetStatusEffects()
    {
        return m_statusEffects;
    }
}
