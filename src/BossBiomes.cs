using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelmeRa.MasterOfDisguise
{
    /// Which biome a boss trophy's disguise works in, read from the
    /// "trophy:biome" list in the config.
    internal static class BossBiomes
    {
        public const string DefaultMap =
            "TrophyEikthyr:Meadows, TrophyTheElder:BlackForest, TrophyBonemass:Swamp, " +
            "TrophyDragonQueen:Mountain, TrophyGoblinKing:Plains, TrophySeekerQueen:Mistlands, " +
            "TrophyFader:AshLands";

        public static bool TryGet(string trophy, out Heightmap.Biome biome)
        {
            // Re-reads the config list only when its text has changed, so calling this on every
            // check is cheap.
            Parse();
            if (s_map.TryGetValue(trophy, out biome))
            {
                return true;
            }

            // A boss trophy the list doesn't name uses the biome set for
            // unlisted bosses, unless that is "None".
            var info = TrophyDatabase.Get(trophy);
            if (info != null && info.FromBoss && Plugin.UnlistedBossBiome.Value != "None")
            {
                // Enum.Parse ignores case here, so "ashlands" and "AshLands" both work; a name
                // that is not a biome falls through to false.
                try { biome = (Heightmap.Biome)Enum.Parse(typeof(Heightmap.Biome), Plugin.UnlistedBossBiome.Value, true); return true; }
                catch { /* wrong name in the .cfg, treat as none */ }
            }
            // Out parameters must be set on every path; the default value is never used when false
            // is returned.
            biome = default(Heightmap.Biome);
            return false;
        }

        public static bool IsListed(string trophy)
        {
            Parse();
            return s_map.ContainsKey(trophy);
        }

        /// True when the trophy has a biome and the creature stands in it.
        public static bool Fools(string trophy, Character creature)
        {
            if (!TryGet(trophy, out var biome))
            {
                return false;
            }

            var world = WorldGenerator.instance;
            if (world == null)
            {
                return false;
            }

            // Biome is a flag enum, so the test is a bitwise AND: a mapped value holding several
            // biomes fools in any of them.
            return (world.GetBiome(creature.transform.position) & biome) != 0;
        }

        /// What messages call the trophy's biome.
        public static string DisplayName(string trophy)
        {
            if (!TryGet(trophy, out var biome))
            {
                return "boss's biome (not set, see config)";
            }

            // These biomes get spaced names; every other biome prints its enum name as it stands.
            switch (biome)
            {
                case Heightmap.Biome.BlackForest: return "Black Forest";
                case Heightmap.Biome.AshLands: return "Ashlands";
                case Heightmap.Biome.DeepNorth: return "Deep North";
                default: return biome.ToString();
            }
        }

        // Parsed once, and again only when the setting is changed.
        private static string s_raw;
        /// <summary>
        /// Trophy names are matched without regard to case, so "trophyeikthyr" in the config finds
        /// TrophyEikthyr.
        /// </summary>
        private static readonly Dictionary<string, Heightmap.Biome> s_map =
            new Dictionary<string, Heightmap.Biome>(StringComparer.OrdinalIgnoreCase);

        private static void Parse()
        {
            // A null setting counts as an empty list, which leaves the map empty and still matches
            // s_raw on the next call.
            string raw = Plugin.BossBiomeMap.Value ?? "";
            if (raw == s_raw)
            {
                return;
            }

            s_raw = raw;
            s_map.Clear();

            // Both ',' and ';' separate entries, and empty entries such as a trailing comma are
            // skipped.
            foreach (string part in raw.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = part.Split(':');
                // An entry without exactly one ':' is dropped without a warning; only a bad biome
                // name is reported.
                if (parts.Length != 2)
                {
                    continue;
                }

                string trophy = parts[0].Trim();
                string biomeName = parts[1].Trim();
                try
                {
                    var biome = (Heightmap.Biome)Enum.Parse(typeof(Heightmap.Biome), biomeName, true);
                    // A trophy listed twice keeps the biome of its last entry.
                    s_map[trophy] = biome;
                }
                catch
                {
                    Plugin.Warn("Boss trophy biomes: '" + biomeName + "' isn't a biome (for " + trophy + ").");
                }
            }
        }
    }
}
