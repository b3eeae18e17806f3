/*
 * Registers the plugin with BepInEx, binds every setting, loads saved fits and applies all Harmony
 * patches in the assembly when it wakes. The config entries are static, so patches and helper
 * classes read them directly through .Value. Each frame the plugin object forwards Update and
 * OnGUI to MenuFitting, which lets the fitting room run on the character-select screen. On destroy
 * only the patches made under this plugin's id are removed.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace TelmeRa.MasterOfDisguise
{
    /// <summary>
    /// The Guid constant is also the Harmony id, so patching and unpatching use the same name.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "TelmeRa.MasterOfDisguise";
        public const string Name = "Master of Disguise";
        public const string Version = "1.0.0";

        /// <summary>
        /// Set first in Awake; Log and Warn write nothing until then.
        /// </summary>
        internal static Plugin Instance;

        // ---- Config ----

        internal static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Static entries shared with the patches; each is bound once in Awake and read through
        /// .Value, so later edits apply on the next read.
        /// </summary>
        internal static ConfigEntry<DisguiseScope> Scope;
        internal static ConfigEntry<bool> AnimalDisguises;
        internal static ConfigEntry<string> ExcludedTrophies;
        internal static ConfigEntry<bool> BossFoolsAll;
        internal static ConfigEntry<string> BossBiomeMap;
        internal static ConfigEntry<string> UnlistedBossBiome;

        /// <summary>
        /// Read by the disguise code when the local player lands a hit on another character.
        /// </summary>
        internal static ConfigEntry<bool> BreakOnAttack;
        internal static ConfigEntry<int> BreakSeconds;
        internal static ConfigEntry<bool> ShowMessages;

        /// <summary>
        /// Fit settings for the worn trophy; changes to seven of them redraw worn trophies through
        /// the handlers below.
        /// </summary>
        internal static ConfigEntry<bool> ShowOnHead;
        internal static ConfigEntry<bool> HideHelmet;
        internal static ConfigEntry<int> TrophySize;
        internal static ConfigEntry<int> MaxTrophySize;
        internal static ConfigEntry<int> Facing;
        internal static ConfigEntry<int> Tilt;
        internal static ConfigEntry<int> ForwardOffset;
        internal static ConfigEntry<int> AutoFitHeight;

        /// <summary>
        /// Lifetime, wear and movement costs of a disguise.
        /// </summary>
        internal static ConfigEntry<int> Lifetime;
        internal static ConfigEntry<bool> NeverBreaks;
        internal static ConfigEntry<int> StaminaRegen;
        internal static ConfigEntry<int> MoveSpeed;
        internal static ConfigEntry<bool> ShowStatusIcon;

        /// <summary>
        /// WearKey is read by the inventory patch, RemoveKey by the player update patch, FitModeKey
        /// by both fitting modes.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> WearKey;
        internal static ConfigEntry<KeyboardShortcut> RemoveKey;
        internal static ConfigEntry<KeyboardShortcut> FitModeKey;
        internal static ConfigEntry<bool> FittingRoom;

        /// <summary>
        /// Kept so OnDestroy can remove this plugin's patches.
        /// </summary>
        private Harmony _harmony;

        private void Awake()
        {
            // Set before anything else so Log and Warn work from here on.
            Instance = this;

            Enabled = Config.Bind("1 - General", "Disguise power", true,
                "On: wearing a trophy fools creatures. Off: trophies are cosmetic only " +
                "(you can still wear and fit them, nobody is fooled, and they never wear out).");
            // Allies is the default, so a trophy fools more than its own faction unless the mode
            // is narrowed.
            Scope = Config.Bind("1 - General", "Disguise mode", DisguiseScope.Allies,
                "Allies: uses the game's own faction rules. A trophy fools its faction and every " +
                "creature that wouldn't attack that creature (a Charred trophy fools whatever doesn't " +
                "fight the Charred; a Skeleton trophy still won't fool Greydwarfs, because they fight skeletons).\n" +
                "Faction: a trophy only fools its own faction (a Greydwarf trophy fools Greydwarfs, Brutes, Shamans and Trolls).\n" +
                "Creature: a trophy only fools the creature that drops it (a Troll trophy only fools Trolls).");
            AnimalDisguises = Config.Bind("1 - General", "Animal disguises", true,
                "Deer, boar, wolves-as-animals and other AnimalsVeg creatures stop fleeing from you while you wear their trophy.");
            ExcludedTrophies = Config.Bind("1 - General", "Excluded trophies", "",
                "Comma-separated trophy prefab names that are cosmetic only " +
                "(example: TrophyTroll,TrophySerpent).");
            // Boss trophies are checked against this before the scope setting when tooltips
            // describe who is fooled.
            BossFoolsAll = Config.Bind("1 - General", "Boss trophies fool their biome", true,
                "Wearing a boss trophy makes every creature in that boss's biome friendly, whatever its faction. " +
                "It does nothing in other biomes. Bosses themselves are never fooled.");
            BossBiomeMap = Config.Bind("1 - General", "Boss trophy biomes", BossBiomes.DefaultMap,
                "Which biome each boss trophy rules, as Trophy:Biome pairs. Add the Deep North boss or " +
                "modded bosses here (the log lists every boss trophy found). " +
                "Biomes: Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, AshLands, DeepNorth, Ocean.");
            // AcceptableValueList limits the entry to these biome names and None.
            UnlistedBossBiome = Config.Bind("1 - General", "Modded boss trophies", "None",
                new ConfigDescription(
                    "Biome for boss trophies missing from the list above (all 7 vanilla boss trophies are " +
                    "listed; Kall Fimbulbringer drops none). Only matters for modded bosses. None = their " +
                    "trophies are cosmetic only. Better: add them to Boss trophy biomes.",
                    new AcceptableValueList<string>("DeepNorth", "Meadows", "BlackForest", "Swamp", "Mountain",
                        "Plains", "Mistlands", "AshLands", "Ocean", "None")));

            BreakOnAttack = Config.Bind("2 - Breaking the disguise", "Break on attack", true,
                "Hitting a creature your disguise is fooling exposes you, just like the masks in Breath of the Wild.");
            // AcceptableValueRange makes BepInEx clamp out-of-range values: 1000 in the file
            // becomes 600, and 2 becomes 5.
            BreakSeconds = Config.Bind("2 - Breaking the disguise", "Exposed seconds", 60,
                new ConfigDescription("How long the disguise stays broken after you attack.",
                    new AcceptableValueRange<int>(5, 600)));
            ShowMessages = Config.Bind("2 - Breaking the disguise", "Show messages", true,
                "Show on-screen messages when your disguise breaks or holds again.");

            ShowOnHead = Config.Bind("3 - Visuals", "Show trophy on head", true,
                "Draw the worn trophy on your head. Turn off to keep the disguise effect invisible.");
            HideHelmet = Config.Bind("3 - Visuals", "Hide helmet while disguised", true,
                "Hide your real helmet so it doesn't poke through the trophy. Armor stats are unaffected.");
            TrophySize = Config.Bind("3 - Visuals", "Trophy size (%)", 100,
                new ConfigDescription("Size of worn trophies. 100 = exactly the size the trophy is on the ground or on an item stand.",
                    new AcceptableValueRange<int>(25, 300)));
            // 0 turns the cap off; set to 50, a trophy whose largest side is 120 cm is shrunk so
            // that side is 50 cm.
            MaxTrophySize = Config.Bind("3 - Visuals", "Size cap (cm)", 0,
                new ConfigDescription("0 = trophies are worn at their actual size. Set a number to shrink huge trophies " +
                                     "(bosses, Trolls, Lox) so their largest side is no bigger than this.",
                    new AcceptableValueRange<int>(0, 500)));
            Facing = Config.Bind("3 - Visuals", "Facing (degrees)", 0,
                new ConfigDescription("Turns every worn trophy around your vertical axis. Only needed if trophies don't face forward.",
                    new AcceptableValueRange<int>(-180, 180)));
            // 30 degrees is the default forward tilt; negative values tip trophies back.
            Tilt = Config.Bind("3 - Visuals", "Tilt forward (degrees)", 30,
                new ConfigDescription("Tips every worn trophy forward. Wall trophies are mounted nose-up, so this levels them out.",
                    new AcceptableValueRange<int>(-90, 90)));
            ForwardOffset = Config.Bind("3 - Visuals", "Forward offset (cm)", -20,
                new ConfigDescription("Moves every worn trophy forward (+) or back (-) so the skull sits on your head instead of in front of it.",
                    new AcceptableValueRange<int>(-60, 60)));
            AutoFitHeight = Config.Bind("3 - Visuals", "Height (cm)", 28,
                new ConfigDescription("How far above the head joint the trophy is centered, before your own fit adjustments.",
                    new AcceptableValueRange<int>(-30, 60)));

            WearKey = Config.Bind("4 - Keys", "Wear key", new KeyboardShortcut(KeyCode.Y),
                "Press while hovering a trophy in your inventory to wear it. Press on the worn trophy to take it off.");
            // KeyboardShortcut.Empty leaves the key unbound, and the update patch then skips it.
            RemoveKey = Config.Bind("4 - Keys", "Remove disguise key", KeyboardShortcut.Empty,
                "Optional key to take off your disguise from anywhere.");
            FitModeKey = Config.Bind("4 - Keys", "Fit mode key", new KeyboardShortcut(KeyCode.F7),
                "Toggle fit mode for the worn trophy. Arrows move it, Shift+Up/Down raise/lower, " +
                "Ctrl+arrows rotate, Alt+Left/Right roll, Alt+Up/Down resize, Backspace resets. Press again to save.");

            // Limited to 1 to 5 minutes; the default 3 minutes is 180 seconds of wear.
            Lifetime = Config.Bind("5 - The cost", "Disguise time (minutes)", 3,
                new ConfigDescription("How long a trophy can be worn before it crumbles and is used up. Applies " +
                                     "to every trophy, bosses included. Time only passes while it's worn and " +
                                     "is saved per trophy.", new AcceptableValueRange<int>(1, 5)));
            NeverBreaks = Config.Bind("5 - The cost", "Trophies never break", false,
                "Turn on to wear trophies forever. They never crumble.");
            StaminaRegen = Config.Bind("5 - The cost", "Stamina regen while disguised (%)", 100,
                new ConfigDescription("Hunching around in a trophy is tiring. 100 = no penalty.",
                    new AcceptableValueRange<int>(10, 100)));
            MoveSpeed = Config.Bind("5 - The cost", "Move speed while disguised (%)", 100,
                new ConfigDescription("Slows you down while disguised. 100 = no penalty.",
                    new AcceptableValueRange<int>(50, 100)));
            ShowStatusIcon = Config.Bind("5 - The cost", "Show Disguised status icon", true,
                "Show a Disguised status effect with the trophy's icon and a countdown on the HUD.");

            // Listed under section 4 with the keys even though it is bound last; it defaults to
            // off.
            FittingRoom = Config.Bind("4 - Keys", "Main menu fitting room", false,
                "On the character select screen, press the fit key to try on and fit every trophy in the game " +
                "on your preview character.");

            // Live updates when you change fit settings in the config menu.
            ShowOnHead.SettingChanged += (_, _) => TrophyVisual.RefreshAll();
            // Each of the seven fit entries calls the same RefreshAll, so changing several in a
            // row redraws once per change.
            TrophySize.SettingChanged += (_, _) => TrophyVisual.RefreshAll();
            MaxTrophySize.SettingChanged += (_, _) => TrophyVisual.RefreshAll();
            Facing.SettingChanged += (_, _) => TrophyVisual.RefreshAll();
            Tilt.SettingChanged += (_, _) => TrophyVisual.RefreshAll();
            ForwardOffset.SettingChanged += (_, _) => TrophyVisual.RefreshAll();
            AutoFitHeight.SettingChanged += (_, _) => TrophyVisual.RefreshAll();

            // Saved fits are loaded before patching, so the first patched call that reads FitStore
            // already sees them.
            FitStore.Load();
            _harmony = new Harmony(Guid);
            // PatchAll applies every HarmonyPatch class in this assembly, the hostility,
            // inventory, visual and menu patches included.
            _harmony.PatchAll(Assembly.GetExecutingAssembly());
            Log($"{Name} {Version} loaded.");
        }

        private void Update()
        {
            // Runs every frame, on the main menu too, so the fitting room reacts to keys before
            // any world is loaded.
            MenuFitting.Update();
        }

        private void OnGUI()
        {
            // Unity can call OnGUI several times per frame; MenuFitting.OnGUI only draws, so
            // repeated calls change no state.
            MenuFitting.OnGUI();
        }

        private void OnDestroy()
        {
            // UnpatchAll with the id removes only the patches made under this plugin's Guid; the
            // null check covers an Awake that ended before Harmony was created.
            _harmony?.UnpatchAll(Guid);
        }

        /// <summary>
        /// The null-conditional drops messages sent before Awake has set Instance.
        /// </summary>
        internal static void Log(string msg) => Instance?.Logger.LogInfo(msg);
        internal static void Warn(string msg) => Instance?.Logger.LogWarning(msg);
    }
}
