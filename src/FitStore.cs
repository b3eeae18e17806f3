/*
 * Keeps per-trophy fit records and wear/skip records in two dictionaries that Load fills from a
 * text file in the BepInEx config folder and Save rewrites in full after every Set, Reset or
 * ToggleSkip. Lookups layer these records over shipped defaults: Get falls back to BuiltIn, which
 * parses the built-in table once on first use and falls back to Fit.Default, and IsSkipped falls
 * back to the built-in skip set. ToggleSkip drops any record that matches the built-in skip set,
 * so the skip records it leaves are departures from it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TelmeRa.MasterOfDisguise
{
    // Per trophy fit adjustment. Stored as plain text next to the config.
    internal static class FitStore
    {
        /// <summary>
        /// Fits read from or written to the file, keyed by trophy name; an entry here wins over
        /// BuiltInFits.
        /// </summary>
        private static readonly Dictionary<string, Fit> s_fits = new Dictionary<string, Fit>();
        /// <summary>
        /// Skip records from the file: true for skip, false for wear; with no key, the built-in
        /// skip set decides.
        /// </summary>
        private static readonly Dictionary<string, bool> s_skip = new Dictionary<string, bool>();
        /// <summary>
        /// Trophies treated as not wearable unless the file says wear; IsSkipped checks this set
        /// only when s_skip has no record.
        /// </summary>
        private static readonly HashSet<string> BuiltInSkips = new HashSet<string>
            { "TrophyAbomination", "TrophyBarka", "TrophyKvastur", "TrophyHare", "TrophyMole", "TrophyCharredArcher", "TrophyCharredMage", "TrophyWraith", "TrophyFenring" };

        // Shipped fits, used when the file has no entry for a trophy.
        private static readonly Dictionary<string, string> BuiltInFits = new Dictionary<string, string>
        {
            { "TrophyEikthyr", "0.007,0.379,0.322,2.8,-179.8,0,1" },
            { "TrophyTheElder", "0.157,-0.123,0.267,-33.4,-175.2,0,1" },
            { "TrophyAbomination", "-0.269,-0.502,0.087,27.1,-136.5,-80.3,0.954" },
            { "TrophyAsksvin", "0.016,-0.221,0.177,-57.5,-0.2,-178.1,1.137" },
            { "TrophyBjorn", "0.027,0,0.135,-52.6,5.6,177.9,0.976" },
            { "TrophyBlob", "-0.001,-0.294,0.18,-15.6,169.4,0,1" },
            { "TrophyBoar", "0.012,-0.301,0.327,-11.6,-178.1,0,1" },
            { "TrophyBonemawSerpent", "-0.009,0.924,0.587,46.2,179.1,0,0.863" },
            { "TrophyCultist", "0.014,-0.09,0.323,0,-178.6,0,1" },
            { "TrophyDeathsquito", "0.003,-0.302,0.571,-36.4,-179.4,0,0.998" },
            { "TrophyDeer", "0.015,0.039,0.241,38.3,0,0,1" },
            { "TrophyHatchling", "0,-0.085,0.159,-1.2,178.8,0,1" },
            { "TrophyDraugrElite", "0.019,-0.344,0.235,0,179.4,0,1" },
            { "TrophyDraugr", "0.001,-0.384,0.309,0,174.4,0,1" },
            { "TrophyDraugrFem", "0.019,-0.402,0.109,0,175.8,0,1" },
            { "TrophyDvergr", "0.002,-0.602,0.286,-114,178.9,0,0.997" },
            { "TrophyElaking", "0,-0.273,0.213,-89.9,-179.9,0,1.126" },
            { "TrophyFader", "0,0.164,0.871,170.9,1.1,0,1" },
            { "TrophyFallenValkyrie", "0,-0.201,0.311,67.5,178.8,0,1" },
            { "TrophyFenring", "0.199,-0.263,0.032,140.7,7.1,5.1,0.464,RightArm" },
            { "TrophyGoblinBrute", "0,-0.05,0.189,0,-179,0,1" },
            { "TrophyGoblinShaman", "0,-0.162,0.082,44.5,-179.7,0,1" },
            { "TrophyGoblin", "0,-0.263,0.185,-35.8,-179.3,0,1" },
            { "TrophyCultist_Hildir", "0.003,-0.14,0.287,0,-179.7,0,1" },
            { "TrophyGhost", "0,-0.277,0.233,-116.8,0.8,0,1.124" },
            { "TrophyGjall", "-0.012,-0.872,0.351,-116.2,-176.1,0,1" },
            { "TrophyGreydwarfBrute", "-0.031,-0.099,0.156,-31,-177,0,1" },
            { "TrophyGreydwarfShaman", "0.003,0.001,0.175,-35.7,178.4,0,1" },
            { "TrophyGreydwarf", "0,-0.309,0.204,-29.5,-179.9,0,1" },
            { "TrophyGrowth", "0.018,-0.139,0.307,-9.4,-177.9,0,1" },
            { "TrophyJotunWitch", "0,-0.19,0.471,-71.4,177,0,1" },
            { "TrophyJotunWarrior", "0,-0.255,0.205,-65.5,-179.8,0,1" },
            { "TrophyLox", "0,0,0.063,-46.3,180,0,1" },
            { "TrophyDragonQueen", "0.021,0.322,-0.446,12.5,176.5,0,1" },
            { "TrophyMoose", "0,0,0.291,-123,178.8,0,1" },
            { "TrophyNeck", "0.011,-0.279,0.152,0,178.9,0,1" },
            { "TrophySkeletonPoison", "0,-0.291,0.169,-28.9,-178.7,0,1" },
            { "TrophySeal", "0,-0.155,0.213,-88.5,-179.4,0,1" },
            { "TrophySeekerBrute", "0,-0.43,0.137,-89.1,-177.8,0,1" },
            { "TrophySeeker", "0,0.916,-0.288,-52.4,0,0,1,Back" },
            { "TrophySerpent", "-0.028,0.551,1.011,-13.5,-178.8,0,1" },
            { "TrophySkeleton", "0,-0.28,0.189,-35.8,-178.5,0,1" },
            { "TrophySeekerQueen", "0.022,0.548,0.563,-175,-3,0,1" },
            { "TrophyGoblinBruteBrosBrute", "0,-0.026,0.184,0,176.8,0,1" },
            { "TrophyTick", "-0.003,-0.389,0.321,59.3,0,0,1" },
            { "TrophyFrostTroll", "0.012,0,0,60,-178.2,0,1" },
            { "TrophyUlv", "0.542,-0.159,-0.263,0,-3.5,0,1,Hips" },
            { "TrophyBjornUndead", "0,-0.123,0.29,-45.9,177.5,0,1" },
            { "TrophyVolture", "0,-0.278,0.402,-129.6,179.6,0,1" },
            { "TrophyCharredMelee", "0,-0.279,0.217,-35,178.7,0,1" },
            { "TrophyWolf", "0,-0.213,0.291,-29.7,178.9,0,1" },
            { "TrophyWraith", "-0.038,-0.343,0.266,-16.8,176.5,0,1,Back" },
            { "TrophyGoblinKing", "0,0.52,0.033,40.3,-178.3,0,1" },
            { "TrophyGoblinBruteBrosShaman", "0.008,-0.276,0.192,0,-176.2,0,1" },
            { "TrophyDeerWhite", "0.021,0.022,0.306,46.9,3.6,0,1" },
            { "TrophyBarka", "-0.047,0.32,0.015,-96.9,-180,0,1" },
            { "TrophyBonemass", "0.056,-0.254,0.024,-19.6,177.2,0,1" },
            { "TrophySkeletonHildir", "0.005,-0.289,0.195,-30.2,178.2,0,1" },
            { "TrophyBlob_Frost", "-0.003,-0.262,0.242,6.7,167.9,0,1" },
            { "TrophyBlob_Lava", "0.014,-0.254,0.24,-15.6,-174.1,0,1" },
            { "TrophyLeech", "-0.028,-0.236,0.173,0,-172.3,0,1" },
            { "TrophyCharredArcher", "0,-0.286,0.07,-22.1,-173.5,0,0.762,Hips" },
            { "TrophyMorgen", "0,0.055,0.154,2.3,172.6,0,1,Back" },
            { "TrophyBlob_Morkhalla", "0.021,-0.293,0.221,-20.5,178.5,0,1" },
            { "TrophySGolem", "-0.074,0.403,0.409,0,0,0,1" },
            { "TrophySurtling", "0,-0.221,0.226,-25.4,-179.6,0,1" },
            { "TrophyCharredMage", "0,-0.322,0.144,-26.6,-178.2,0,1,Back" },
            { "TrophyWrithan", "0,-0.253,0.288,56.9,0,0,1" },
        };

        private static string FilePath
        {
            // Resolved on every access from BepInEx's config folder plus a fixed file name.
            get { return Path.Combine(BepInEx.Paths.ConfigPath, "TelmeRa.MasterOfDisguise.fits.txt"); }
        }

        public static Fit Get(string trophy)
        {
            // Lookup order: file record, then built-in table, then Fit.Default through BuiltIn.
            Fit f;
            if (!s_fits.TryGetValue(trophy, out f))
            {
                return BuiltIn(trophy);
            }
            return f;
        }

        // The shipped value; the base Default when the trophy has none.
        private static Dictionary<string, Fit> s_builtInParsed;

        public static Fit BuiltIn(string trophy)
        {
            // Parses the whole table on the first call only; later calls reuse s_builtInParsed.
            if (s_builtInParsed == null)
            {
                s_builtInParsed = new Dictionary<string, Fit>();
                foreach (KeyValuePair<string, string> kv in BuiltInFits)
                {
                    s_builtInParsed[kv.Key] = Fit.Parse(kv.Value);
                }
            }
            Fit f;
            // The null check comes first because a Dictionary lookup throws on a null key; a null
            // or unknown trophy gets Fit.Default.
            if (trophy == null || !s_builtInParsed.TryGetValue(trophy, out f))
            {
                return Fit.Default;
            }
            return f;
        }

        public static void Set(string trophy, Fit fit)
        {
            s_fits[trophy] = fit;
            // Every change rewrites the whole file at once; nothing is batched.
            Save();
        }

        public static void Reset(string trophy)
        {
            // Removing a name with no record leaves the dictionary unchanged but still rewrites
            // the file.
            s_fits.Remove(trophy);
            Save();
        }

        // A file record ("skip" or "wear") overrides the built-in skip list.
        public static bool IsSkipped(string trophy)
        {
            // Null or empty names are never skipped.
            if (string.IsNullOrEmpty(trophy))
            {
                return false;
            }
            bool v;
            if (s_skip.TryGetValue(trophy, out v))
            {
                return v;
            }
            return BuiltInSkips.Contains(trophy);
        }

        public static void ToggleSkip(string trophy)
        {
            // Example: TrophyHare with no record is skipped by default, so target is false; that
            // differs from the built-in true, so a wear record is stored. Toggling again gives
            // target true, equal to the built-in value, so the record is removed.
            bool target = !IsSkipped(trophy);
            if (target == BuiltInSkips.Contains(trophy))
            {
                s_skip.Remove(trophy); // back to the default; no file record needed
            }
            else
            {
                s_skip[trophy] = target;
            }
            Save();
        }

        public static void Load()
        {
            // Both dictionaries are emptied first, so a missing file leaves no file records at
            // all.
            s_fits.Clear();
            s_skip.Clear();
            try
            {
                if (!File.Exists(FilePath))
                {
                    return;
                }
                string[] lines = File.ReadAllLines(FilePath);
                foreach (string raw in lines)
                {
                    string line = raw.Trim();
                    // Blank lines and lines starting with # are ignored, which covers the header
                    // Save writes.
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    // No '=' (-1) or '=' as the first character (an empty name) drops the line.
                    if (eq <= 0)
                    {
                        continue;
                    }
                    string name = line.Substring(0, eq).Trim();
                    string value = line.Substring(eq + 1).Trim();
                    // Value words match case-insensitively and anything else is parsed as a fit. A
                    // later line replaces an earlier one of the same kind for that name, while one
                    // trophy may hold both a fit and a skip record.
                    if (value.Equals("skip", StringComparison.OrdinalIgnoreCase))
                    {
                        s_skip[name] = true;
                    }
                    else if (value.Equals("wear", StringComparison.OrdinalIgnoreCase))
                    {
                        s_skip[name] = false;
                    }
                    else
                    {
                        s_fits[name] = Fit.Parse(value);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception stops the loop, so lines after the failing one are lost while
                // those before stay loaded.
                Plugin.Warn("Could not read trophy fits: " + e.Message);
            }
        }

        private static void Save()
        {
            try
            {
                List<string> lines = new List<string>();
                // Header lines start with # so Load skips them.
                lines.Add("# Master of Disguise trophy fits. Made with fit mode in game (default F7).");
                lines.Add("# TrophyName = offsetX,offsetY,offsetZ (m), rotX,rotY,rotZ (deg), scale[, bodyPart]");
                lines.Add("# TrophyName = skip   (can't be worn: arms, legs, cloaks...)   TrophyName = wear   (undo a default skip)");
                foreach (KeyValuePair<string, Fit> kv in s_fits)
                {
                    lines.Add(kv.Key + "=" + kv.Value.Serialize());
                }
                // Skip records are written after all fits; order within each group follows
                // dictionary enumeration.
                foreach (KeyValuePair<string, bool> kv in s_skip)
                {
                    lines.Add(kv.Key + "=" + (kv.Value ? "skip" : "wear"));
                }
                File.WriteAllLines(FilePath, lines.ToArray());
            }
            catch (Exception e)
            {
                // A failed write only logs; the in-memory records stay and are used until the next
                // Load.
                Plugin.Warn("Could not save trophy fits: " + e.Message);
            }
        }
    }
}
