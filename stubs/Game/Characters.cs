// Stand-in for the game's characters, their AI and hits: only what the add-on and the example host
// call. The patched methods stay out of line so that a patch is never bypassed.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Undead,
        Demon,
        MountainMonsters,
        SeaMonsters,
        PlainsMonsters,
        Boss,
        MistlandsMonsters,
        Dverger,
        PlayerSpawned,
        TrainingDummy,
        AshlandsMonsters,
        DeepNorth,
    }

    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public float m_health = 100f;
    /// The game keeps this in the creature's ZDO; here it is a plain flag.
    public bool m_tamed;
    protected ZNetView m_nview;
    protected BaseAI m_baseAI;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_baseAI = GetComponent<BaseAI>();
    }

    public virtual bool IsPlayer()
    {
        return false;
    }

    public Faction GetFaction()
    {
        return m_faction;
    }

    public bool IsTamed()
    {
        return m_tamed;
    }

    public bool IsDead()
    {
        return m_health <= 0f;
    }

    public BaseAI GetBaseAI()
    {
        return m_baseAI;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        m_health -= hit.GetTotalDamage();
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    private Inventory m_inventory = new Inventory();
    private SEMan m_seman;

    protected override void Awake()
    {
        base.Awake();
        // A copy made from the prefab gets its own data rather than the prefab's.
        m_customData = new Dictionary<string, string>();
        m_inventory = new Inventory();
        m_seman = new SEMan();
    }

    public override bool IsPlayer()
    {
        return true;
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    /// There is no HUD: the message goes to the console with its place on the screen.
    public void Message(MessageHud.MessageType type, string msg)
    {
        System.Console.WriteLine("[message " + type + "] " + msg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
    }

    private void OnDestroy()
    {
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }
}

public class BaseAI : MonoBehaviour
{
    public bool m_aggravated;

    public bool IsAggravated()
    {
        return m_aggravated;
    }

    /// Decided by the two factions: a faction is never its own enemy, and Undead and Demon spare
    /// each other; every other pair fights.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsEnemy(Character a, Character b)
    {
        var fa = a.GetFaction();
        var fb = b.GetFaction();
        if (fa == fb)
        {
            return false;
        }
        bool undeadAndDemon = (fa == Character.Faction.Undead && fb == Character.Faction.Demon)
            || (fa == Character.Faction.Demon && fb == Character.Faction.Undead);
        return !undeadAndDemon;
    }
}

public class HitData
{
    /// The game splits damage into types; one total is enough here.
    public float m_damage;
    private Character m_attacker;

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
    }

    public Character GetAttacker()
    {
        return m_attacker;
    }

    public float GetTotalDamage()
    {
        return m_damage;
    }
}
