/*
 * Runs the add-on without the game: the constructor sets the config folder, adds the Plugin
 * component to a loader object, builds item, creature and player templates under one inactive
 * root, then enters a world and fills the local player's inventory with every trophy. Run parses
 * one command line, changes state for it, then advances the engine one 0.02-second frame (or many,
 * for wait) through EngineLoop.Step before printing what the command asks about. This order means
 * each report shows state after a frame has passed. Menu and Play destroy and rebuild the world or
 * the character-select screen, carrying the player through in-memory profiles. Quit destroys
 * everything once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using TelmeRa.MasterOfDisguise;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// Does the host's part and no more: as the loader it loads the add-on; as the game it builds a
    /// small world and runs frames (50 a second of game time), one command at a time. Everything
    /// is printed to standard output.
    public sealed class Host
    {
        private const float FrameSeconds = 0.02f;
        /// <summary>
        /// Numbers are parsed and printed with the invariant culture, so "0.5" reads the same on
        /// any machine.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// Prefab, localization token, name, and the placeholder box's size in metres (largest side
        /// first).
        private static readonly (string Prefab, string Token, string Name, float X, float Y, float Z)[] Trophies =
        {
            ("TrophyGreydwarf", "item_trophy_greydwarf", "Greydwarf trophy", 0.4f, 0.3f, 0.25f),
            ("TrophyFrostTroll", "item_trophy_troll", "Troll trophy", 0.9f, 0.6f, 0.6f),
            ("TrophySkeleton", "item_trophy_skeleton", "Skeleton trophy", 0.35f, 0.3f, 0.25f),
            ("TrophySurtling", "item_trophy_surtling", "Surtling trophy", 0.45f, 0.35f, 0.3f),
            ("TrophyBoar", "item_trophy_boar", "Boar trophy", 0.5f, 0.35f, 0.3f),
            ("TrophyHare", "item_trophy_hare", "Hare trophy", 0.25f, 0.2f, 0.2f),
            ("TrophyEikthyr", "item_trophy_eikthyr", "Eikthyr trophy", 1.2f, 0.8f, 0.7f),
            ("TrophyDeer", "item_trophy_deer", "Deer trophy", 0.7f, 0.5f, 0.4f),
        };

        /// <summary>
        /// Drops name item prefabs by name. Creature resolves each one with First over _items, so
        /// every name here must be a trophy prefab or "Resin", or the constructor throws.
        /// </summary>
        private static readonly (string Prefab, string Token, string Name, Character.Faction Faction, string[] Drops)[] Creatures =
        {
            ("Greydwarf", "enemy_greydwarf", "Greydwarf", Character.Faction.ForestMonsters, new[] { "TrophyGreydwarf", "Resin" }),
            ("Troll", "enemy_troll", "Troll", Character.Faction.ForestMonsters, new[] { "TrophyFrostTroll" }),
            ("Skeleton", "enemy_skeleton", "Skeleton", Character.Faction.Undead, new[] { "TrophySkeleton" }),
            ("Surtling", "enemy_surtling", "Surtling", Character.Faction.Demon, new[] { "TrophySurtling" }),
            ("Boar", "enemy_boar", "Boar", Character.Faction.AnimalsVeg, new[] { "TrophyBoar" }),
            ("Hare", "enemy_hare", "Hare", Character.Faction.AnimalsVeg, new[] { "TrophyHare" }),
            ("Deer", "enemy_deer", "Deer", Character.Faction.AnimalsVeg, new[] { "TrophyDeer" }),
            ("Eikthyr", "enemy_eikthyr", "Eikthyr", Character.Faction.Boss, new[] { "TrophyEikthyr" }),
        };

        private readonly GameObject _loader;
        private readonly Plugin _plugin;
        private readonly GameObject _prefabs;
        private readonly List<GameObject> _items = new List<GameObject>();
        private readonly List<GameObject> _creaturePrefabs = new List<GameObject>();
        private readonly GameObject _playerPrefab;
        /// <summary>
        /// Two profiles live in memory for the whole run. _profileIndex picks the one loaded into
        /// each spawned player and saved back on relog and on going to the menu. Play takes
        /// whatever index the menu left selected.
        /// </summary>
        private readonly List<PlayerProfile> _profiles = new List<PlayerProfile> { new PlayerProfile(), new PlayerProfile() };
        /// <summary>
        /// Spawned creatures keyed by prefab name, refilled by each EnterWorld. hit and enemy look
        /// them up by the command's argument with exact, case-sensitive matching.
        /// </summary>
        private readonly Dictionary<string, Character> _creatures = new Dictionary<string, Character>();
        private int _profileIndex;
        /// <summary>
        /// Exactly one of _world and _menu is set at any time until Quit: Menu and Play swap one
        /// for the other.
        /// </summary>
        private GameObject _world;
        private GameObject _menu;
        /// <summary>
        /// Makes Quit run once. Main calls Quit again after a "quit" command has already run it.
        /// </summary>
        private bool _quit;
        /// Whether the inventory was open before "inventory" opened it for a frame.
        private bool _wasOpen;

        public Host(string configPath)
        {
            // Set first, so the config folder is in place before the Plugin component exists.
            Paths.ConfigPath = configPath;
            _loader = new GameObject("BepInEx_Manager");
            _plugin = _loader.AddComponent<Plugin>();

            // Prefabs sit under an inactive root: they are templates, not part of the world.
            _prefabs = new GameObject("Prefabs");
            // Deactivated before any template is parented to it, so every template is inactive in
            // the hierarchy from the start.
            _prefabs.SetActive(false);
            foreach (var t in Trophies)
            {
                // The deer trophy's mesh child is named "model" and every other trophy's is
                // "attach", so both namings are present.
                var part = t.Prefab == "TrophyDeer" ? "model" : "attach";
                _items.Add(Item(t.Prefab, t.Token, t.Name, ItemDrop.ItemData.ItemType.Trophy, part, new Vector3(t.X, t.Y, t.Z)));
            }
            // Resin gets no model child and a zero box. It is a creature drop and a give/take
            // target, and the "Trophy" name filter below keeps it out of the starting inventory.
            _items.Add(Item("Resin", "item_resin", "Resin", ItemDrop.ItemData.ItemType.Material, null, Vector3.zero));
            foreach (var c in Creatures)
            {
                _creaturePrefabs.Add(Creature(c.Prefab, c.Token, c.Name, c.Faction, c.Drops));
            }
            _playerPrefab = PlayerPrefab();
            WorldGenerator.instance = new WorldGenerator();

            // Must follow the template loops: EnterWorld registers and spawns from the templates,
            // and it sets Player.m_localPlayer, which is used on the next line.
            EnterWorld();
            var inventory = Player.m_localPlayer.GetInventory();
            foreach (var item in _items.Where(i => i.name.StartsWith("Trophy")))
            {
                // Greydwarf trophies start as a stack of 2 and every other trophy as 1, so the
                // inventory holds both a multi-item stack and single items.
                inventory.AddItem(item, item.name == "TrophyGreydwarf" ? 2 : 1);
            }
        }

        /// <summary>
        /// Builds one item template: an ItemDrop whose shared name is the "$"-prefixed token
        /// registered with Localization, with a stack limit of 20 and one named icon sprite.
        /// m_dropPrefab points back at the template itself, which is how hover, take and tooltip
        /// match inventory items to their prefabs.
        /// </summary>
        private GameObject Item(string prefab, string token, string display, ItemDrop.ItemData.ItemType type, string part, Vector3 box)
        {
            var go = new GameObject(prefab);
            go.transform.SetParent(_prefabs.transform, false);
            var data = go.AddComponent<ItemDrop>().m_itemData;
            data.m_shared.m_name = "$" + token;
            data.m_shared.m_description = type == ItemDrop.ItemData.ItemType.Trophy ? "A hunter's trophy." : "Sticky resin.";
            data.m_shared.m_itemType = type;
            data.m_shared.m_maxStackSize = 20;
            data.m_shared.m_icons = new[] { new Sprite { name = prefab + "_icon" } };
            data.m_dropPrefab = go;
            if (part != null)
            {
                var model = new GameObject(part);
                model.transform.SetParent(go.transform, false);
                // The model sits 0.2 m above the item's origin. Its mesh carries only bounds,
                // centred and sized from box, which is all Size reads.
                model.transform.localPosition = new Vector3(0f, 0.2f, 0f);
                model.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = prefab, bounds = new Bounds(Vector3.zero, box) };
                model.AddComponent<MeshRenderer>();
            }
            Localization.instance.AddWord(token, display);
            return go;
        }

        /// <summary>
        /// Builds a creature template with a faction and drop list. Drop names are looked up in
        /// _items, so this must run after every item is built.
        /// </summary>
        private GameObject Creature(string prefab, string token, string display, Character.Faction faction, string[] drops)
        {
            var go = new GameObject(prefab);
            go.transform.SetParent(_prefabs.transform, false);
            var character = go.AddComponent<Character>();
            character.m_name = "$" + token;
            character.m_faction = faction;
            go.AddComponent<BaseAI>();
            go.AddComponent<CharacterDrop>().m_drops.AddRange(drops.Select(d => new CharacterDrop.Drop { m_prefab = _items.First(i => i.name == d) }));
            Localization.instance.AddWord(token, display);
            return go;
        }

        /// A skeleton with the joints the add-on looks up. The head chain lines up with the root;
        /// arms and legs are turned against it, as a rig's joints are.
        private GameObject PlayerPrefab()
        {
            var go = new GameObject("Player");
            go.transform.SetParent(_prefabs.transform, false);
            go.AddComponent<ZNetView>();
            var player = go.AddComponent<Player>();
            player.m_faction = Character.Faction.Players;
            var vis = go.AddComponent<VisEquipment>();
            vis.m_isPlayer = true;
            // The chain runs Player, Visual, Armature, Hips. Hips sits 1 m up, Spine2 0.4 m above
            // it, Head 0.3 m above that and Helmet_attach 0.1 m higher, so the attach point is 1.8
            // m above the player's origin, unrotated.
            var armature = Joint("Armature", Joint("Visual", go.transform, Vector3.zero, Vector3.zero), Vector3.zero, Vector3.zero);
            var hips = Joint("Hips", armature, new Vector3(0f, 1f, 0f), Vector3.zero);
            Joint("LeftLeg", hips, new Vector3(-0.1f, -0.1f, 0f), new Vector3(180f, 0f, 0f));
            Joint("RightLeg", hips, new Vector3(0.1f, -0.1f, 0f), new Vector3(180f, 0f, 0f));
            var spine = Joint("Spine2", hips, new Vector3(0f, 0.4f, 0f), Vector3.zero);
            Joint("LeftForeArm", spine, new Vector3(-0.4f, 0.1f, 0f), new Vector3(0f, 0f, 90f));
            Joint("RightForeArm", spine, new Vector3(0.4f, 0.1f, 0f), new Vector3(0f, 0f, -90f));
            vis.m_helmet = Joint("Helmet_attach", Joint("Head", spine, new Vector3(0f, 0.3f, 0f), Vector3.zero), new Vector3(0f, 0.1f, 0f), Vector3.zero);
            // An empty "Helmet" object under the attach point serves as the equipped helmet. Look
            // reports it shown or hidden by its activeSelf.
            vis.m_helmetItemInstance = Joint("Helmet", vis.m_helmet, Vector3.zero, Vector3.zero).gameObject;
            return go;
        }

        /// <summary>
        /// Creates a named child with a local position and Euler rotation in degrees. Passing false
        /// to SetParent keeps both values local to the parent.
        /// </summary>
        private static Transform Joint(string name, Transform parent, Vector3 position, Vector3 euler)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = position;
            t.localRotation = Quaternion.Euler(euler);
            return t;
        }

        /// <summary>
        /// Builds a fresh world root with the scene, ObjectDB, chat, minimap and inventory GUI,
        /// spawns one of each creature and then the player. It is called at start and by Play, only
        /// once the previous world or menu is gone.
        /// </summary>
        private void EnterWorld()
        {
            _world = new GameObject("World");
            var scene = _world.AddComponent<ZNetScene>();
            // The template objects themselves are registered, so the scene's prefab list and
            // ObjectDB point into _prefabs.
            scene.m_prefabs.AddRange(_creaturePrefabs);
            scene.m_prefabs.Add(_playerPrefab);
            scene.m_prefabs.AddRange(_items);
            _world.AddComponent<ObjectDB>().m_items.AddRange(_items);
            _world.AddComponent<Chat>();
            _world.AddComponent<Minimap>();
            var grid = new GameObject("PlayerGrid");
            grid.transform.SetParent(_world.transform, false);
            // The player grid is a separate child object. hover, close and PrintInventory work
            // through its m_hovered and m_elements.
            _world.AddComponent<InventoryGui>().m_playerGrid = grid.AddComponent<InventoryGrid>();
            // Drops entries for creatures destroyed with the previous world.
            _creatures.Clear();
            for (int i = 0; i < _creaturePrefabs.Count; i++)
            {
                var creature = Spawn(_creaturePrefabs[i]);
                // Creatures stand 3 m apart along x at z = 10: the first at x = -10, the eighth at
                // x = 11.
                creature.transform.position = new Vector3(3f * i - 10f, 0f, 10f);
                _creatures[_creaturePrefabs[i].name] = creature.GetComponent<Character>();
            }
            SpawnPlayer();
        }

        private GameObject Spawn(GameObject prefab)
        {
            // The copy is parented under _world, so destroying the world removes it too.
            var go = Object.Instantiate(prefab);
            go.transform.SetParent(_world.transform, false);
            return go;
        }

        /// <summary>
        /// Loads the selected profile into a new player body and makes it the local player. It is
        /// used on entering the world and on relog after the old body is destroyed.
        /// </summary>
        private void SpawnPlayer()
        {
            var player = Spawn(_playerPrefab).GetComponent<Player>();
            _profiles[_profileIndex].LoadPlayerData(player);
            Player.m_localPlayer = player;
        }

        /// Runs one command line; false once it was "quit".
        public bool Run(string line)
        {
            // Text from "#" on is ignored, and the rest is split on whitespace. A blank or
            // comment-only line therefore prints nothing and runs no frame.
            int hash = line.IndexOf('#');
            var words = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            Print("> " + string.Join(" ", words));
            var arg = words.Length > 1 ? words[1] : "";
            // count is the third word if it parses as an integer, else 1: "give Resin 5" gives 5
            // and "give Resin x" gives 1.
            int count = words.Length > 2 && int.TryParse(words[2], out var n) ? n : 1;
            switch (words[0])
            {
                case "key":
                    // key presses the listed keys for a single frame, counting them both as held
                    // and as just gone down.
                    var keys = Keys(words.Skip(1));
                    Frame(keys, keys);
                    return true;
                case "wait":
                    // wait SECONDS [KEYS]: the keys are held every frame but go down only on the
                    // first. "wait 0.5 LeftShift" runs 0.5 / 0.02 = 25 frames.
                    var held = Keys(words.Skip(2));
                    int frames = (int)Math.Round(float.Parse(arg, Inv) / FrameSeconds);
                    for (int i = 0; i < frames; i++)
                    {
                        Frame(held, i == 0 ? held : new KeyCode[0]);
                    }
                    return true;
                case "quit":
                    // quit runs no frame and ends the command loop.
                    Quit();
                    return false;
                case "set":
                    // Takes the raw text after the first "set", so spaces inside the value survive
                    // the word split.
                    Set(line.Substring(line.IndexOf("set", StringComparison.Ordinal) + 3));
                    break;
                case "menu":
                    Menu();
                    break;
                case "play":
                    Play();
                    break;
                case "biome":
                    if (Enum.TryParse<Heightmap.Biome>(arg, true, out var biome))
                    {
                        WorldGenerator.instance.m_biome = biome;
                    }
                    else
                    {
                        Print("no biome " + arg);
                    }
                    break;
                case "look":
                // These change nothing; they only report, after the frame below.
                case "status":
                case "tooltip":
                    break;
                default:
                    // Any other command needs a live player. When InWorld rejects the command or
                    // its argument, no frame runs.
                    if (Player.m_localPlayer == null)
                    {
                        Print("'" + words[0] + "' needs the world: 'play' goes back into it.");
                        return true;
                    }
                    if (!InWorld(words[0], arg, count))
                    {
                        return true;
                    }
                    break;
            }
            // One idle frame follows every command that gets this far, so the add-on and game
            // react before anything is printed.
            Frame(new KeyCode[0], new KeyCode[0]);
            switch (words[0])
            {
                case "look":
                    Look();
                    break;
                case "status":
                    Status();
                    break;
                case "tooltip":
                    Tooltip(arg);
                    break;
                case "enemy":
                    // InWorld has already checked that arg names a creature, so this lookup finds
                    // it.
                    bool enemy = BaseAI.IsEnemy(_creatures[arg], Player.m_localPlayer);
                    Print(arg + ": " + (enemy ? "enemy" : "not an enemy"));
                    break;
                case "inventory":
                    PrintInventory();
                    break;
            }
            return true;
        }

        /// The commands that need the world; false when the command isn't done.
        private bool InWorld(string command, string arg, int count)
        {
            var player = Player.m_localPlayer;
            var inventory = player.GetInventory();
            var gui = InventoryGui.instance;
            switch (command)
            {
                case "hover":
                    // Finds the first inventory item whose drop prefab has that name. hover opens
                    // the inventory and points the grid's hover at that item's grid position.
                    var hovered = inventory.GetAllItems().Find(i => i.m_dropPrefab.name == arg);
                    if (hovered == null)
                    {
                        Print("no " + arg + " in the inventory");
                        return false;
                    }
                    gui.Show();
                    gui.m_playerGrid.m_hovered = hovered.m_gridPos;
                    return true;
                case "close":
                    gui.Hide();
                    // Closing also clears the hovered slot.
                    gui.m_playerGrid.m_hovered = null;
                    return true;
                case "chat":
                    // Each chat command flips the focus flag.
                    Chat.instance.m_focused = !Chat.instance.m_focused;
                    Print("chat " + (Chat.instance.m_focused ? "open" : "closed"));
                    return true;
                case "hit":
                case "enemy":
                    if (!_creatures.ContainsKey(arg))
                    {
                        Print("no creature " + arg + "; there are " + string.Join(", ", _creatures.Keys));
                        return false;
                    }
                    if (command == "hit")
                    {
                        // A 1-point hit with the player as attacker.
                        var hit = new HitData { m_damage = 1f };
                        hit.SetAttacker(player);
                        _creatures[arg].Damage(hit);
                    }
                    return true;
                case "give":
                case "take":
                    var prefab = _items.Find(i => i.name == arg);
                    if (prefab == null)
                    {
                        Print("no item " + arg);
                        return false;
                    }
                    if (command == "give")
                    {
                        inventory.AddItem(prefab, count);
                    }
                    // take removes one item per pass from the first stack of that prefab found,
                    // count times. Once none is left, the remaining passes remove nothing.
                    for (; command == "take" && count > 0; count--)
                    {
                        var stack = inventory.GetAllItems().Find(i => i.m_dropPrefab == prefab);
                        if (stack != null)
                        {
                            inventory.RemoveItem(stack, 1);
                        }
                    }
                    return true;
                case "inventory":
                    // Remembers whether the inventory was already open, so PrintInventory hides it
                    // after the frame only if this command opened it.
                    _wasOpen = InventoryGui.IsVisible();
                    gui.Show();
                    return true;
                case "relog":
                    // A round trip through save and load: the body is saved into the current
                    // profile, destroyed and respawned from that same profile.
                    _profiles[_profileIndex].SavePlayerData(player);
                    Object.Destroy(player.gameObject);
                    SpawnPlayer();
                    return true;
                default:
                    Print("unknown command " + command);
                    return false;
            }
        }

        /// <summary>
        /// Leaves the world for the menu: saves the local player into the current profile, destroys
        /// the world and builds a character-select screen showing the selected profile. It does
        /// nothing when already in the menu.
        /// </summary>
        private void Menu()
        {
            if (_world == null)
            {
                return;
            }
            _profiles[_profileIndex].SavePlayerData(Player.m_localPlayer);
            Object.Destroy(_world);
            _world = null;
            _menu = new GameObject("Menu");
            // The world's ObjectDB went with the world, so the menu gets its own over the same
            // item templates.
            _menu.AddComponent<ObjectDB>().m_items.AddRange(_items);
            var screen = new GameObject("CharacterSelect");
            screen.transform.SetParent(_menu.transform, false);
            var startup = _menu.AddComponent<FejdStartup>();
            startup.m_characterSelectScreen = screen;
            startup.m_playerPrefab = _playerPrefab;
            startup.m_profiles.AddRange(_profiles);
            startup.m_profileIndex = _profileIndex;
            startup.ShowCharacter();
            // The index prints one-based: index 0 is "character 1 of 2".
            Print("main menu: character " + (_profileIndex + 1) + " of " + _profiles.Count);
        }

        private void Play()
        {
            if (_menu == null)
            {
                return;
            }
            // Read before the menu is destroyed, since the FejdStartup component lives on it.
            _profileIndex = FejdStartup.instance.m_profileIndex;
            Object.Destroy(_menu);
            _menu = null;
            EnterWorld();
            Print("in the world as character " + (_profileIndex + 1));
        }

        /// <summary>
        /// Splits at the first "=": the trimmed text before it is matched exactly against every
        /// bound key, whatever its section, and the first match wins. Without "=" or a match, the
        /// usage is printed. The value is set from text and read back, so a value the entry clamps
        /// or cannot parse prints as what the entry actually holds.
        /// </summary>
        private void Set(string assignment)
        {
            int eq = assignment.IndexOf('=');
            var key = eq > 0 ? assignment.Substring(0, eq).Trim() : assignment.Trim();
            var entry = _plugin.Config.Select(p => p.Value).FirstOrDefault(e => e.Definition.Key == key);
            if (entry == null || eq < 0)
            {
                Print("no setting '" + key + "' (write: set NAME = VALUE)");
                return;
            }
            entry.SetSerializedValue(assignment.Substring(eq + 1).Trim());
            Print(key + " = " + entry.GetSerializedValue());
        }

        /// <summary>
        /// Reports on the body on screen: the local player, or else the menu's preview character.
        /// For every child of each transform named MoD_TrophyPivot it prints the pivot's local
        /// position, rotation, scale and size. It also lists each root object named MoD_MeshCopy
        /// and whether the helmet object is active.
        /// </summary>
        private void Look()
        {
            var body = Player.m_localPlayer != null ? Player.m_localPlayer.gameObject
                : FejdStartup.instance != null ? FejdStartup.instance.m_playerInstance : null;
            if (body == null)
            {
                Print("nobody on screen");
                return;
            }
            bool drawn = false;
            // Passing true includes inactive transforms, so pivots under hidden parts are listed
            // too.
            foreach (var pivot in body.GetComponentsInChildren<Transform>(true).Where(t => t.name == "MoD_TrophyPivot"))
            {
                for (int i = 0; i < pivot.childCount; i++)
                {
                    drawn = true;
                    Print(pivot.GetChild(i).name + " on " + pivot.parent.name + ": pivot at " + pivot.localPosition
                        + ", turned " + pivot.localRotation.eulerAngles + ", scale " + pivot.localScale + ", size " + Size(pivot) + " m");
                }
            }
            if (!drawn)
            {
                Print("no trophy drawn");
            }
            // Only scene roots with that name are listed.
            foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null && t.name == "MoD_MeshCopy"))
            {
                Print("size reference " + t.name + " beside the character at " + t.position + ", size " + Size(t) + " m");
            }
            var helmet = body.GetComponent<VisEquipment>().m_helmetItemInstance;
            Print("helmet " + (helmet != null && helmet.activeSelf ? "shown" : "hidden"));
        }

        /// The largest side of the meshes' own bounds, at their scale in the world.
        private static string Size(Transform root)
        {
            float size = 0f;
            foreach (var mf in root.GetComponentsInChildren<MeshFilter>(true))
            {
                // Bounds size times world scale: the troll's 0.9 × 0.6 × 0.6 box at scale 0.5
                // reads 0.45. With no mesh filters, the size stays 0.
                var s = Vector3.Scale(mf.sharedMesh.bounds.size, mf.transform.lossyScale);
                size = Mathf.Max(size, Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
            }
            return F(size);
        }

        /// <summary>
        /// Lists the local player's status effects with name, icon, GetDuration under the label
        /// m_time, and m_ttl, adding speed and stamina-regeneration values for SE_Stats. With no
        /// player the list is empty and "no status effects" is printed.
        /// </summary>
        private void Status()
        {
            var player = Player.m_localPlayer;
            var effects = player != null ? player.GetSEMan().GetStatusEffects() : new List<StatusEffect>();
            foreach (var se in effects)
            {
                var stats = se as SE_Stats;
                Print(se.m_name + " (" + se.name + "): icon " + (se.m_icon != null ? se.m_icon.name : "none")
                    + ", m_time " + F(se.GetDuration()) + ", m_ttl " + F(se.m_ttl)
                    + (stats != null ? ", speed modifier " + F(stats.m_speedModifier) + ", stamina regen multiplier " + F(stats.m_staminaRegenMultiplier) : ""));
            }
            if (effects.Count == 0)
            {
                Print("no status effects");
            }
        }

        private void Tooltip(string name)
        {
            var prefab = _items.Find(i => i.name == name);
            if (prefab == null)
            {
                Print("no item " + name);
                return;
            }
            // Uses the player's first stack of that item when there is one, else the template's
            // own item data, so items not carried still get a tooltip.
            var item = Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory().GetAllItems().Find(i => i.m_dropPrefab == prefab) : null;
            Print(ItemDrop.ItemData.GetTooltip(item ?? prefab.GetComponent<ItemDrop>().m_itemData, 1, false, 0f, -1, true));
        }

        /// <summary>
        /// Prints each grid element with the inventory item at its position and whether its
        /// equipped marker is active. It then hides the GUI unless it was open before "inventory".
        /// </summary>
        private void PrintInventory()
        {
            var gui = InventoryGui.instance;
            var inventory = Player.m_localPlayer.GetInventory();
            foreach (var element in gui.m_playerGrid.m_elements)
            {
                var item = inventory.GetItemAt(element.Position.x, element.Position.y);
                Print("slot " + element.Position.x + "," + element.Position.y + ": " + item.m_dropPrefab.name + " x" + item.m_stack
                    + (element.m_equiped.activeSelf ? "  [equipped marker]" : ""));
            }
            if (!_wasOpen)
            {
                gui.Hide();
            }
        }

        /// <summary>
        /// Matches names to KeyCode case-insensitively. Unknown names are printed and skipped, so
        /// "key a foo" presses only A.
        /// </summary>
        private static KeyCode[] Keys(IEnumerable<string> names)
        {
            var keys = new List<KeyCode>();
            foreach (var name in names)
            {
                if (Enum.TryParse<KeyCode>(name, true, out var key))
                {
                    keys.Add(key);
                }
                else
                {
                    Print("no key " + name);
                }
            }
            return keys.ToArray();
        }

        private static void Frame(KeyCode[] held, KeyCode[] wentDown)
        {
            // One frame of FrameSeconds, with the keys held and those that went down in it.
            EngineLoop.Step(FrameSeconds, held, wentDown);
        }

        private static string F(float value)
        {
            // At most three decimals with no trailing zeros: 0.45 prints as 0.45, 1.0 as 1 and
            // 0.12345 as 0.123.
            return value.ToString("0.###", Inv);
        }

        private static void Print(string text)
        {
            System.Console.WriteLine(text);
        }

        /// As the loader at the end: the world goes, then the add-on is destroyed, so it unpatches.
        public void Quit()
        {
            if (_quit)
            {
                return;
            }
            _quit = true;
            Object.Destroy(_world);
            Object.Destroy(_menu);
            Object.Destroy(_prefabs);
            Object.Destroy(_loader);
            WorldGenerator.instance = null;
        }
    }
}
