/*
 * Maps each trophy item prefab name to the creatures that drop it, so a worn trophy can be traced
 * back to factions and creature names. Get first calls EnsureBuilt, which rebuilds the map only
 * when ZNetScene.instance is a different object from the scene it last scanned. The scan walks
 * every non-player Character prefab's CharacterDrop list and merges creatures dropping the same
 * trophy into one TrophyInfo. After the scan it logs factions with no usable trophy and boss
 * trophies that BossBiomes resolves only by fallback or not at all. IsExcluded keeps its own
 * cached set and reparses it whenever the config string changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace TelmeRa.MasterOfDisguise
{
    internal class TrophyInfo
    {
        public string TrophyName;
        /// <summary>
        /// Union of the factions of every creature that drops this trophy, so a trophy dropped by a
        /// forest and a plains creature holds both.
        /// </summary>
        public readonly HashSet<Character.Faction> Factions = new();
        public readonly HashSet<string> Creatures = new();          // creature prefab names, for Creature mode
        public readonly List<string> CreatureDisplayNames = new(); // creature m_names, for the wear message
        /// <summary>
        /// Set when any dropper has the Boss faction, even if other droppers do not.
        /// </summary>
        public bool FromBoss;
    }

    /// <summary>
    /// Builds a trophy -> creature map by scanning every character's drop table once per ZNetScene load.
    /// Catches modded creatures and modded trophies for free.
    /// </summary>
    internal static class TrophyDatabase
    {
        /// <summary>
        /// Keyed by drop prefab name with the default case-sensitive comparer; cleared and refilled
        /// on each rebuild.
        /// </summary>
        private static readonly Dictionary<string, TrophyInfo> s_byTrophy = new();
        /// <summary>
        /// Scene the map was built from; null means the next Get rebuilds, as long as a scene
        /// exists.
        /// </summary>
        private static ZNetScene s_builtFor;

        private static HashSet<string> s_excluded = new();
        /// <summary>
        /// Starts null, while IsExcluded never compares against null, so the first call always
        /// parses.
        /// </summary>
        private static string s_excludedRaw;

        public static void Invalidate() => s_builtFor = null;

        /// <summary>
        /// Returns null for an empty name or an unmapped trophy; with no scene loaded the lookup
        /// uses whatever map was last built, which is empty at first.
        /// </summary>
        public static TrophyInfo Get(string trophyName)
        {
            if (string.IsNullOrEmpty(trophyName))
            {
                return null;
            }

            EnsureBuilt();
            return s_byTrophy.TryGetValue(trophyName, out TrophyInfo info) ? info : null;
        }

        public static bool IsExcluded(string trophyName)
        {
            // A null setting is treated as empty, which still differs from the initial null cache
            // key.
            string raw = Plugin.ExcludedTrophies.Value ?? "";
            if (raw != s_excludedRaw)
            {
                s_excludedRaw = raw;
                // Splits on commas and semicolons and trims, so "a; B ,c" gives {a, B, c}, matched
                // case-insensitively, so "b" counts as excluded.
                s_excluded = new HashSet<string>(
                    raw.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(s => s.Trim()),
                    StringComparer.OrdinalIgnoreCase);
            }
            return s_excluded.Contains(trophyName);
        }

        /// <summary>
        /// Players, bosses, player-spawned creatures and training dummies never fool anything.
        /// Animals only do when animal disguises are turned on.
        /// </summary>
        public static bool IsDisguisableFaction(Character.Faction faction)
        {
            // Any faction not named here, including values added by other mods, counts as
            // disguisable.
            switch (faction)
            {
                case Character.Faction.AnimalsVeg:
                    return Plugin.AnimalDisguises.Value;
                case Character.Faction.Players:
                case Character.Faction.Boss:
                case Character.Faction.PlayerSpawned:
                case Character.Faction.TrainingDummy:
                    return false;
                default:
                    return true;
            }
        }

        private static void EnsureBuilt()
        {
            ZNetScene scene = ZNetScene.instance;
            // Reusing the same scene object keeps the existing map; only a new scene or Invalidate
            // triggers a rescan.
            if (scene == null || scene == s_builtFor)
            {
                return;
            }

            s_builtFor = scene;
            s_byTrophy.Clear();

            foreach (GameObject prefab in scene.m_prefabs)
            {
                if (prefab == null)
                {
                    continue;
                }

                Character character = prefab.GetComponent<Character>();
                if (character == null || character is Player)
                {
                    continue;
                }

                CharacterDrop drops = prefab.GetComponent<CharacterDrop>();
                if (drops == null || drops.m_drops == null)
                {
                    continue;
                }

                foreach (CharacterDrop.Drop drop in drops.m_drops)
                {
                    if (drop?.m_prefab == null)
                    {
                        continue;
                    }

                    ItemDrop item = drop.m_prefab.GetComponent<ItemDrop>();
                    if (item == null)
                    {
                        continue;
                    }

                    // Only items whose shared data marks them as Trophy are mapped; other drops
                    // are ignored.
                    bool isTrophy = item.m_itemData?.m_shared != null
                        && item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy;
                    if (!isTrophy)
                    {
                        continue;
                    }

                    // The key is the dropped prefab's object name, not the item's display name.
                    string trophyName = drop.m_prefab.name;
                    if (!s_byTrophy.TryGetValue(trophyName, out TrophyInfo info))
                    {
                        info = new TrophyInfo { TrophyName = trophyName };
                        s_byTrophy[trophyName] = info;
                    }

                    if (character.m_faction == Character.Faction.Boss)
                    {
                        info.FromBoss = true;
                    }

                    info.Factions.Add(character.m_faction);
                    // HashSet.Add returns false when this creature prefab was already recorded,
                    // for example when it lists the same trophy twice, so its display name is not
                    // added again.
                    if (info.Creatures.Add(prefab.name) && !string.IsNullOrEmpty(character.m_name))
                    {
                        info.CreatureDisplayNames.Add(character.m_name);
                    }
                }
            }

            Plugin.Log($"Mapped {s_byTrophy.Count} trophies to creatures.");
            LogCoverage();

            foreach (TrophyInfo info in s_byTrophy.Values)
            {
                // A boss trophy that BossBiomes can resolve but that is not in the configured list
                // is reported as using the fallback biome; one with no biome at all gets a
                // warning; listed boss trophies log nothing.
                if (info.FromBoss && BossBiomes.TryGet(info.TrophyName, out Heightmap.Biome fallbackBiome)
                    && !BossBiomes.IsListed(info.TrophyName))
                {
                    Plugin.Log($"Modded boss trophy {info.TrophyName} isn't listed; treating it as {fallbackBiome} " +
                               $"(Modded boss trophies setting).");
                }
                else if (info.FromBoss && !BossBiomes.TryGet(info.TrophyName, out _))
                {
                    Plugin.Warn($"Modded boss trophy {info.TrophyName} has no biome, so it's cosmetic only. " +
                                $"Add \"{info.TrophyName}:Biome\" to 'Boss trophy biomes' to make it work.");
                }
            }
        }

        /// <summary>Logs which factions have no wearable creature trophy, so you can spot rare factions.</summary>
        private static void LogCoverage()
        {
            Dictionary<Character.Faction, List<string>> byFaction = new();
            Dictionary<Character.Faction, HashSet<string>> creaturesByFaction = new();
            foreach (TrophyInfo info in s_byTrophy.Values)
            {
                // Boss trophies are left out so they never count as covering a faction.
                if (info.FromBoss)
                {
                    continue;
                }

                foreach (Character.Faction faction in info.Factions)
                {
                    if (!byFaction.TryGetValue(faction, out List<string> trophies))
                    {
                        byFaction[faction] = trophies = new List<string>();
                    }
                    trophies.Add(info.TrophyName);

                    if (!creaturesByFaction.TryGetValue(faction, out HashSet<string> creatures))
                    {
                        creaturesByFaction[faction] = creatures = new HashSet<string>();
                    }
                    foreach (string creature in info.Creatures)
                    {
                        creatures.Add(creature);
                    }
                }
            }

            // Factions that no non-boss trophy maps to never get an entry in byFaction, so they
            // produce no warning here.
            foreach (KeyValuePair<Character.Faction, List<string>> kv in byFaction)
            {
                if (!IsDisguisableFaction(kv.Key))
                {
                    continue;
                }

                // "live" leaves out both trophies that FitStore skips and config-excluded ones,
                // while "skipped" lists only the FitStore ones.
                List<string> live = kv.Value.Where(t => !FitStore.IsSkipped(t) && !IsExcluded(t)).ToList();
                List<string> skipped = kv.Value.Where(t => FitStore.IsSkipped(t)).ToList();
                // Lists the other factions that Disguise.AlliesOf returns for this one, leaving
                // out the faction itself.
                string alsoFools = string.Join(", ", Disguise.AlliesOf(new[] { kv.Key }).Where(f => f != kv.Key));
                string text = $"Faction {kv.Key}{(alsoFools.Length > 0 ? " (also fools " + alsoFools + ")" : "")}: " +
                              $"worn as {(live.Count > 0 ? string.Join(", ", live) : "NOTHING")}" +
                              (skipped.Count > 0 ? " | skipped: " + string.Join(", ", skipped) : "") +
                              $" | creatures: {string.Join(", ", creaturesByFaction[kv.Key])}";
                // The line is only written out when no trophy remains wearable for the faction.
                if (live.Count == 0)
                {
                    Plugin.Warn(text + "  <- no wearable trophy fools this faction");
                }
            }

        }

        /// <summary>
        /// Readable faction names for player messages; any faction not listed, such as Boss, falls
        /// back to its enum name.
        /// </summary>
        public static string FactionDisplayName(Character.Faction faction)
        {
            switch (faction)
            {
                case Character.Faction.AnimalsVeg: return "animals";
                case Character.Faction.ForestMonsters: return "forest creatures";
                case Character.Faction.Undead: return "the undead";
                case Character.Faction.Demon: return "demons";
                case Character.Faction.MountainMonsters: return "mountain creatures";
                case Character.Faction.SeaMonsters: return "sea creatures";
                case Character.Faction.PlainsMonsters: return "plains creatures";
                case Character.Faction.MistlandsMonsters: return "Mistlands creatures";
                case Character.Faction.Dverger: return "the Dvergr";
                case Character.Faction.DeepNorth: return "Deep North creatures";
                default: return faction.ToString();
            }
        }
    }
}
