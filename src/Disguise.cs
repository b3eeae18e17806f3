using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace TelmeRa.MasterOfDisguise
{
    /// The worn trophy and whether creatures are fooled by it. What's worn,
    /// the fit and whether the disguise is broken live in the player's ZDO;
    /// the worn trophy is also kept in the player's custom data so it comes
    /// back after a login.
    internal static class Disguise
    {
        /// customdata key for what's worn.
        internal const string SaveKey = "TelmeRa.MasterOfDisguise.Trophy";

        /// <summary>
        /// These three keys live on the player's ZDO, so other clients can read what is worn, the
        /// fit and the broken state.
        /// </summary>
        internal static readonly int ZTrophy = "TelmeRa.MoD.Trophy".GetStableHashCode();
        internal static readonly int ZExposed = "TelmeRa.MoD.Exposed".GetStableHashCode();
        internal static readonly int ZFit = "TelmeRa.MoD.Fit".GetStableHashCode();

        /// Set while GameSaysFriendly asks the game's IsEnemy.
        internal static bool Probing;

        /// m_nview on Character.
        internal static readonly AccessTools.FieldRef<Character, ZNetView> CharNView =
            AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");

        private static readonly Dictionary<int, string> s_prefabNames = new Dictionary<int, string>();
        private static readonly AccessTools.FieldRef<Character, Character.Faction> FactionField =
            AccessTools.FieldRefAccess<Character, Character.Faction>("m_faction");

        /// The character's ZDO, or null when it has no valid one.
        public static ZDO GetZDO(Character c)
        {
            if (c == null)
            {
                return null;
            }
            var nv = CharNView(c);
            return nv != null && nv.IsValid() ? nv.GetZDO() : null;
        }

        /// The trophy prefab name worn, "" for none.
        public static string GetWorn(Player p)
        {
            return GetZDO(p)?.GetString(ZTrophy, "") ?? "";
        }

        /// Broken by an attack, until BreakSeconds is up.
        public static bool IsExposed(Player p)
        {
            return (GetZDO(p)?.GetInt(ZExposed, 0) ?? 0) != 0;
        }

        /// The prefab name, cached per instance id.
        private static string PrefabName(Character c)
        {
            // Instance ids are reused only within a session, and the cache is never trimmed.
            var id = c.GetInstanceID();
            if (!s_prefabNames.TryGetValue(id, out var name))
            {
                name = Utils.GetPrefabName(c.gameObject);
                s_prefabNames[id] = name;
            }
            return name;
        }

        /// Whether the creature takes the player for one of its own, under the
        /// current settings. A boss trophy works only in its biome (when
        /// bosses' trophies are allowed at all). DisguiseScope.Faction means
        /// any creature of one of the trophy's factions, .Creature the
        /// trophy's own creatures only; otherwise creatures of the trophy's
        /// factions and of factions the game treats as friendly to them.
        public static bool Fools(Player player, Character creature, bool ignoreExposed = false)
        {
            if (!Plugin.Enabled.Value || player == null || creature == null
                || creature.IsPlayer() || creature.GetFaction() == Character.Faction.Boss || creature.IsTamed())
            {
                return false;
            }

            var z = GetZDO(player);
            if (z == null) return false;
            var trophy = z.GetString(ZTrophy, "");
            if (trophy.Length == 0) return false;
            // OnLocalAttack passes ignoreExposed so that hitting a fooled creature while already
            // broken restarts the break time.
            if (!ignoreExposed && z.GetInt(ZExposed, 0) != 0) return false;

            var info = TrophyDatabase.Get(trophy);
            if (info == null || TrophyDatabase.IsExcluded(trophy))
            {
                return false;
            }
            if (info.FromBoss && !Plugin.BossFoolsAll.Value)
            {
                return false;
            }
            var faction = creature.GetFaction();
            if (!TrophyDatabase.IsDisguisableFaction(faction))
            {
                return false;
            }
            var ai = creature.GetBaseAI();
            // Once a creature is aggravated, the disguise stops working on it.
            if (ai != null && ai.IsAggravated())
            {
                return false;
            }

            // A boss trophy fools only in that boss's biome.
            if (info.FromBoss)
            {
                // A boss trophy is judged by biome only; Scope and factions are not checked for
                // it.
                return BossBiomes.Fools(trophy, creature);
            }

            switch (Plugin.Scope.Value)
            {
                case DisguiseScope.Faction:
                    // Faction and Creature return here; any other Scope value falls through to the
                    // allied-faction check below.
                    return info.Factions.Contains(faction);
                case DisguiseScope.Creature:
                    return info.Creatures.Contains(PrefabName(creature));
            }

            if (info.Factions.Contains(faction))
            {
                return true;
            }
            foreach (var trophyFaction in info.Factions)
            {
                if (TrophyDatabase.IsDisguisableFaction(trophyFaction)
                    && GameSaysFriendly(creature, player, trophyFaction))
                {
                    return true;
                }
            }
            return false;
        }

        /// The game's own IsEnemy from the creature to the player, with the
        /// player's faction set to asFaction for this check only, under Probing.
        private static bool GameSaysFriendly(Character creature, Player player, Character.Faction asFaction)
        {
            // ref to the player's own faction field, so the temporary change and its undo act on
            // the player.
            ref var f = ref FactionField(player);
            var real = f;
            Probing = true;
            f = asFaction;
            try
            {
                return !BaseAI.IsEnemy(creature, player);
            }
            finally
            {
                // Restored in finally so the player's real faction comes back even when IsEnemy
                // throws.
                f = real;
                // Probing is true only for the length of this call, so code that runs inside
                // IsEnemy can tell the question comes from here.
                Probing = false;
            }
        }

        /// Every disguisable faction that counts as an ally of one of the
        /// trophy's own factions: the factions themselves plus any other
        /// faction that TableIsEnemy doesn't make an enemy of one of them.
        internal static IEnumerable<Character.Faction> AlliesOf(IEnumerable<Character.Faction> trophyFactions)
        {
            var allies = new HashSet<Character.Faction>();
            foreach (var trophyFaction in trophyFactions)
            {
                if (!TrophyDatabase.IsDisguisableFaction(trophyFaction))
                {
                    continue;
                }
                allies.Add(trophyFaction);
                // Every candidate is tested against each trophy faction; the HashSet keeps each
                // faction only once.
                foreach (Character.Faction candidate in System.Enum.GetValues(typeof(Character.Faction)))
                {
                    if (TrophyDatabase.IsDisguisableFaction(candidate)
                        && !TableIsEnemy(candidate, trophyFaction))
                    {
                        allies.Add(candidate);
                    }
                }
            }
            return allies;
        }

        /// Whether faction a is hostile to faction b, from the faction tables
        /// only, without any creature's state.
        private static bool TableIsEnemy(Character.Faction a, Character.Faction b)
        {
            // A faction is never its own enemy, so each trophy faction always counts as its own
            // ally.
            if (a == b)
            {
                return false;
            }
            switch (a)
            {
                case Character.Faction.Players:
                    return b != Character.Faction.Dverger;
                case Character.Faction.AnimalsVeg:
                case Character.Faction.PlayerSpawned:
                    return true;
                case Character.Faction.ForestMonsters:
                case Character.Faction.MistlandsMonsters:
                case Character.Faction.AshlandsMonsters:
                    // Forest, Mistlands and Ashlands monsters leave only AnimalsVeg and Boss
                    // alone.
                    return b != Character.Faction.AnimalsVeg && b != Character.Faction.Boss;
                case Character.Faction.Undead:
                    // Undead and Demon spare each other, which makes each an ally of the other's
                    // trophies.
                    return b != Character.Faction.Demon && b != Character.Faction.Boss;
                case Character.Faction.Demon:
                    return b != Character.Faction.Undead && b != Character.Faction.Boss;
                case Character.Faction.MountainMonsters:
                case Character.Faction.SeaMonsters:
                case Character.Faction.PlainsMonsters:
                    return b != Character.Faction.Boss;
                case Character.Faction.Boss:
                    return b == Character.Faction.Players || b == Character.Faction.PlayerSpawned;
                case Character.Faction.Dverger:
                    return b != Character.Faction.AnimalsVeg && b != Character.Faction.Boss && b != Character.Faction.Players;
                case Character.Faction.TrainingDummy:
                    return b == Character.Faction.Players;
                default:
                    return false;
            }
        }

        /// Wear a trophy, or take it off if it's the one already on.
        public static void Wear(Player player, ItemDrop.ItemData item)
        {
            var trophy = item?.m_dropPrefab != null ? item.m_dropPrefab.name : null;
            if (string.IsNullOrEmpty(trophy))
            {
                return;
            }
            // Wearing the trophy that is already on takes it off, so the same action toggles.
            if (GetWorn(player) == trophy)
            {
                Remove(player);
                return;
            }
            // A trophy FitStore marks as skipped can never be worn, and the current disguise is
            // left as it was.
            if (FitStore.IsSkipped(trophy))
            {
                Message(player, "The " + Loc.T(item.m_shared.m_name) + " can't be worn.");
                return;
            }
            SetWorn(player, trophy);
            Message(player, DescribeDisguise(trophy, item));
        }

        /// Take it off. reason can be null for "you took it off".
        public static void Remove(Player player, string reason = null)
        {
            if (GetWorn(player).Length == 0)
            {
                return;
            }
            // FitMode is ended and the count saved while the ZDO still names the old trophy.
            FitMode.Exit(player, true);
            Cost.Clear(player);
            SetWorn(player, "");
            Message(player, reason ?? "You take off your disguise.");
        }

        private static void SetWorn(Player player, string trophy)
        {
            var z = GetZDO(player);
            if (z == null)
            {
                return;
            }
            z.Set(ZTrophy, trophy);
            // The fit goes into the ZDO with the trophy, so other clients can place it without
            // their own FitStore.
            z.Set(ZFit, trophy.Length > 0 ? FitStore.Get(trophy).Serialize() : "");
            z.Set(ZExposed, 0);
            // Any change of trophy, including taking it off, also ends a broken state.
            s_exposedUntil = 0;
            if (trophy.Length > 0)
            {
                player.m_customData[SaveKey] = trophy;
            }
            else
            {
                player.m_customData.Remove(SaveKey);
            }
        }

        private static string DescribeDisguise(string trophy, ItemDrop.ItemData item)
        {
            return "You put on the " + Loc.T(item.m_shared.m_name) + ".";
        }

        internal static IEnumerable<string> Fmt(IEnumerable<Character.Faction> factions)
        {
            foreach (var f in factions)
            {
                if (TrophyDatabase.IsDisguisableFaction(f))
                {
                    yield return TrophyDatabase.FactionDisplayName(f);
                }
            }
        }

        /// The names of the trophy's creatures, localized, comma-separated,
        /// e.g. "Hare" or "Goblin, Goblin Brute".
        internal static string JoinNames(TrophyInfo info)
        {
            var names = new List<string>();
            foreach (var n in info.CreatureDisplayNames)
            {
                names.Add(Loc.T(n));
            }
            return string.Join(", ", names);
        }

        private static string Cap(string s)
        {
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        private static float s_exposedUntil;
        private static Player s_initFor;
        private static float s_nextInventoryCheck;

        /// When the player attacks a creature the disguise fools, the
        /// disguise breaks for a while.
        public static void OnLocalAttack(Player player, Character target)
        {
            if (!Plugin.BreakOnAttack.Value || target == null || target.IsDead())
            {
                return;
            }
            if (GetWorn(player).Length == 0)
            {
                return;
            }
            if (!Fools(player, target, true))
            {
                return;
            }
            var z = GetZDO(player);
            // The message shows only on the first break; further hits just push s_exposedUntil
            // later.
            var wasExposed = z.GetInt(ZExposed, 0) != 0;
            z.Set(ZExposed, 1);
            s_exposedUntil = Time.time + Plugin.BreakSeconds.Value;
            if (!wasExposed)
            {
                Message(player, string.Format("Your disguise is broken! ({0}s)", Plugin.BreakSeconds.Value));
            }
        }

        /// Run every frame: restoring a saved disguise after a login, the
        /// disguise wear-off Cost, expiring the broken state, and checking the
        /// trophy is still in the inventory.
        public static void LocalUpdate(Player player)
        {
            var z = GetZDO(player);
            if (z == null)
            {
                return;
            }

            // Runs once per player object, which covers the first frame after a login or a
            // respawn.
            if (s_initFor != player)
            {
                s_initFor = player;
                s_exposedUntil = 0;
                // s_exposedUntil lives only in memory, so a broken state is cleared instead of
                // restored.
                z.Set(ZExposed, 0);
                if (player.m_customData.TryGetValue(SaveKey, out var saved) && !string.IsNullOrEmpty(saved))
                {
                    // A saved trophy the player no longer carries, or one that is now skipped, is
                    // forgotten instead of worn.
                    if (!FitStore.IsSkipped(saved) && HasTrophy(player, saved))
                    {
                        z.Set(ZTrophy, saved);
                        z.Set(ZFit, FitStore.Get(saved).Serialize());
                    }
                    else
                    {
                        player.m_customData.Remove(SaveKey);
                        z.Set(ZTrophy, "");
                    }
                }
            }

            var trophy = z.GetString(ZTrophy, "");
            if (trophy.Length == 0)
            {
                return;
            }

            Cost.Update(player, trophy); // may consume the trophy and return

            // Read again because Cost.Update may have consumed the trophy and cleared ZTrophy.
            trophy = z.GetString(ZTrophy, "");
            if (trophy.Length == 0)
            {
                return;
            }

            if (z.GetInt(ZExposed, 0) != 0 && Time.time >= s_exposedUntil)
            {
                z.Set(ZExposed, 0);
                Message(player, "Your disguise holds again.");
            }

            if (Time.time >= s_nextInventoryCheck)
            {
                // Scanning the inventory each frame costs too much, so it is done once a second; a
                // lost trophy ends the disguise up to 1 second later.
                s_nextInventoryCheck = Time.time + 1f;
                if (!HasTrophy(player, trophy))
                {
                    Remove(player, "Your disguise is gone. The trophy left your inventory.");
                }
            }
        }

        internal static bool HasTrophy(Player player, string prefabName)
        {
            var inv = player != null ? player.GetInventory() : null;
            if (inv == null)
            {
                return false;
            }
            foreach (var it in inv.GetAllItems())
            {
                if (it.m_dropPrefab != null && it.m_dropPrefab.name == prefabName)
                {
                    return true;
                }
            }
            return false;
        }

        private static void Message(Player player, string msg)
        {
            // Messages are shown only for the local player and only when ShowMessages is on.
            if (Plugin.ShowMessages.Value && player == Player.m_localPlayer)
            {
                player.Message(MessageHud.MessageType.Center, msg);
            }
        }
    }
}
