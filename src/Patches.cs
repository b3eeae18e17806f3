/*
 * Hooks the game through Harmony patches and runs a fitting room for trophies worn as disguises on
 * the menu. In game, patches on hostility, damage, the player's update, the inventory and tooltips
 * pass events to Disguise, FitStore and TrophyVisual. A fooled creature's IsEnemy result becomes
 * false, the local player's hits are reported, and a hovered trophy is worn by key. On the
 * character-select screen the preview character has no valid network view, so VisualPatch hands it
 * to MenuFitting, which shows either the saved disguise or the trophy being fitted. MenuFitting
 * keeps its session in static fields, and Plugin calls its Update and OnGUI each frame.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace TelmeRa.MasterOfDisguise {
    // ------------------------------------------------------------------
    // TROPHY FITTING MODE (Plugin.FitModeKey)

    internal static class MenuFitting {
        /// <summary>
        /// The size reference object and the trophy prefab name it was built for; ClearReference
        /// resets both together, so a copy is not reused for another trophy.
        /// </summary>
        private static GameObject s_reference;
        private static string s_referenceFor;
        /// <summary>
        /// With Time.unscaledDeltaTime at 60 fps, one frame of Q or E turns the preview by 1.5
        /// degrees.
        /// </summary>
        private const float SpinSpeed = 90f; // deg per second
        /// <summary>
        /// Session state: s_active is set only by Enter with a non-empty list, s_preview is the
        /// character the session opened on, s_trophies holds prefab name to display name pairs,
        /// s_index points into that list, and s_fit is the unsaved fit being edited.
        /// </summary>
        private static bool s_active;
        private static GameObject s_preview;
        private static List<KeyValuePair<string, string>> s_trophies;
        private static int s_index;
        private static Fit s_fit;
        /// <summary>
        /// s_box caches GUI.Box found by reflection; s_guiResolved keeps the lookup from repeating
        /// even when it found nothing.
        /// </summary>
        private static bool s_guiResolved;
        private static MethodInfo s_box;

        public static bool Active {
            get { return s_active; }
        }

        /// <summary>
        /// Prefab name of the trophy being fitted, or null outside a session; Enter and Step keep
        /// s_index inside the list.
        /// </summary>
        private static string Current {
            get {
                if (!s_active || s_trophies == null || s_trophies.Count <= 0) return null;
                return s_trophies[s_index].Key;
            }
        }

        /// <summary>
        /// Returns the menu preview character only while the fitting-room setting is on and the
        /// character-select screen is showing; Update treats null as leaving the room.
        /// </summary>
        private static GameObject Preview() {
            if (!Plugin.FittingRoom.Value) return null;
            var self = FejdStartup.instance;
            var body = self != null ? PlayerInstance(self) : null;
            if (body == null) return null;
            // The character-selection screen belongs to the menu. The game-setup
            // screen shown when creating a world does not.
            if (self.m_characterSelectScreen == null || !self.m_characterSelectScreen.activeInHierarchy) return null;
            return body;
        }

        // Only the menu's preview character.
        public static void Drive(VisEquipment vis) {
            var self = FejdStartup.instance;
            var body = self != null ? PlayerInstance(self) : null;
            // Reached from both VisualPatch and Update, so any VisEquipment other than the
            // preview's is ignored.
            if (body == null || vis.gameObject != body) return;

            // The same TrophyVisual is fetched for the preview on every call, and each branch
            // below ends in exactly one SyncLocal.
            var visual = TrophyVisual.For(vis);

            // During a session the preview wears the selected trophy with the fit being edited
            // rather than the stored one, so each nudge shows at once.
            if (s_active && s_preview == vis.gameObject && Current != null) {
                visual.SyncLocal(Current, s_fit);
                return;
            }

            // Outside fitting mode the preview shows the character the player
            // is disguised as, so they see what they will look like in game.
            var player = vis.GetComponent<Player>();
            string worn = null;
            // The disguise is read from the player's saved custom data under Disguise.SaveKey;
            // without a Player component worn stays null.
            if (player != null) player.m_customData.TryGetValue(Disguise.SaveKey, out worn);

            // An empty name hides the trophy: nothing saved, a skipped trophy, or one
            // Disguise.HasTrophy reports missing from the player all show no disguise.
            if (string.IsNullOrEmpty(worn) || FitStore.IsSkipped(worn) || !Disguise.HasTrophy(player, worn)) {
                visual.SyncLocal("", Fit.Default); // invisible: no disguise
                return;
            }
            visual.SyncLocal(worn, FitStore.Get(worn));
        }

        public static void Update() {
            var preview = Preview();
            // Exit runs whenever the preview goes away or is a different character, saving the fit
            // and removing the size reference before anything else.
            if (preview == null) {
                if (s_active) Exit();
                return;
            }
            if (s_active && preview != s_preview) Exit(); // changed character

            // Keep the disguise showing here even between fitting sessions.
            var vis = preview.GetComponent<VisEquipment>();
            if (vis != null) Drive(vis);

            // The same key opens and closes; if Enter finds no trophies, s_active stays false and
            // the next check returns.
            if (Plugin.FitModeKey.Value.IsDown()) {
                if (s_active) Exit();
                else Enter(preview);
            }
            if (!s_active || Current == null) return;

            // Step saves the trophy being left before moving.
            if (NextKey.IsDown()) Step(1);
            if (PrevKey.IsDown()) Step(-1);

            if (TurnLeft.IsPressed()) preview.transform.Rotate(0f, SpinSpeed * Time.unscaledDeltaTime, 0f);
            if (TurnRight.IsPressed()) preview.transform.Rotate(0f, -SpinSpeed * Time.unscaledDeltaTime, 0f);

            if (SkipKey.IsDown()) FitStore.ToggleSkip(Current);
            if (RefKey.IsDown()) s_showRef = !s_showRef;

            // The reference follows the character after turning; Nudge then edits s_fit from its
            // own keys, and Backspace replaces it with the built-in fit, which is stored only when
            // SaveCurrent runs.
            UpdateReference(preview);

            s_fit = FitMode.Nudge(s_fit);
            if (FitMode.ResetPressed()) s_fit = FitStore.BuiltIn(Current);
        }

        /// <summary>
        /// Builds a fresh list on each entry and starts on the trophy saved as the player's
        /// disguise when it is in the list, otherwise on the first.
        /// </summary>
        private static void Enter(GameObject preview) {
            BuildList();
            if (s_trophies.Count == 0) return;
            s_active = true;
            s_preview = preview;

            var player = preview.GetComponent<Player>();
            s_index = 0;
            string saved;
            if (player != null && player.m_customData.TryGetValue(Disguise.SaveKey, out saved)) {
                int found = s_trophies.FindIndex(t => t.Key == saved);
                if (found >= 0) s_index = found;
            }
            s_fit = FitStore.Get(Current);
        }

        /// <summary>
        /// Wraps around the list: with 5 trophies, stepping back from index 0 gives (0 - 1 + 5) % 5
        /// = 4, and stepping forward from 4 gives 0.
        /// </summary>
        private static void Step(int dir) {
            SaveCurrent();
            s_index = (s_index + dir + s_trophies.Count) % s_trophies.Count;
            s_fit = FitStore.Get(Current);
        }

        /// <summary>
        /// SaveCurrent must run while s_active is still true, because Current returns null once it
        /// is cleared and the fit would be lost.
        /// </summary>
        private static void Exit() {
            ClearReference();
            SaveCurrent();
            s_active = false;
            s_preview = null;
        }

        // ---- True-size reference spawn ----
        // A copy of the trophy's own mesh, placed next to the character at the
        // size it appears in the game. The character can be adjusted against it
        // and the difference is immediate.

        private static void UpdateReference(GameObject preview) {
            // With the reference turned off or no trophy selected, any existing copy is destroyed
            // each frame.
            if (!s_showRef || Current == null) { ClearReference(); return; }
            if (s_reference == null || s_referenceFor != Current) {
                ClearReference();
                s_reference = BuildReference(Current);
                s_referenceFor = Current;
            }
            if (s_reference == null) return;
            var body = preview.transform;
            // Placed 0.9 units to the character's right and 1.5 up and turned with it, so the copy
            // stays beside the shoulder as Q and E spin the preview.
            s_reference.transform.position = body.position + body.right * 0.9f + Vector3.up * 1.5f;
            s_reference.transform.rotation = body.rotation;
        }

        private static GameObject BuildReference(string trophy) {
            // No ObjectDB or no prefab yields null; UpdateReference then draws nothing and, since
            // s_reference stays null, tries to build again on the next frame.
            var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(trophy) : null;
            if (prefab == null) return null;
            // A failing mesh copy is logged and treated like a missing prefab.
            try { return TrophyVisual.MeshCopy(prefab); } catch (Exception ex) {
                Plugin.Warn("Couldn't build a size reference for " + trophy + ": " + ex.Message);
                return null;
            }
        }

        private static void ClearReference() {
            if (s_reference != null) UnityEngine.Object.Destroy(s_reference);
            s_reference = null;
            s_referenceFor = null;
        }

        /// <summary>
        /// Fits are compared by serialized text: unchanged from the store writes nothing, equal to
        /// the built-in fit resets the stored entry, anything else is stored.
        /// </summary>
        private static void SaveCurrent() {
            var current = Current;
            if (current == null) return;
            // Only keep when it actually changed.
            if (s_fit.Serialize() == FitStore.Get(current).Serialize()) return;
            // A fit back at its built-in values is not stored.
            if (s_fit.Serialize() == FitStore.BuiltIn(current).Serialize()) { FitStore.Reset(current); return; }
            FitStore.Set(current, s_fit);
        }

        /// <summary>
        /// Keeps only trophy-type items whose prefab has at least one renderer, inactive children
        /// included, and sorts them case-insensitively by localized name so the keys step
        /// alphabetically.
        /// </summary>
        private static void BuildList() {
            s_trophies = new List<KeyValuePair<string, string>>();
            var db = ObjectDB.instance;
            if (db == null) return;
            foreach (var item in db.m_items) {
                if (item == null) continue;
                var drop = item.GetComponent<ItemDrop>();
                var shared = drop != null ? drop.m_itemData?.m_shared : null;
                if (shared == null || shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy) continue;
                // Only trophies with a model to show on the character.
                if (item.GetComponentsInChildren<Renderer>(true).Length == 0) continue;
                s_trophies.Add(new KeyValuePair<string, string>(item.name, Loc.T(shared.m_name)));
            }
            s_trophies.Sort((a, b) => string.Compare(a.Value, b.Value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Outside a session a one-line hint is drawn; inside, the help panel for the selected
        /// trophy.
        /// </summary>
        public static void OnGUI() {
            if (Preview() == null) return;
            if (!s_active) {
                Draw(new Rect(20, 20, 520, 28),
                    "Master of Disguise: press " + Plugin.FitModeKey.Value + " to open the trophy fitting room");
                return;
            }
            var trophy = s_trophies[s_index];
            // Marked custom when either the stored fit or the unsaved edit differs from the
            // built-in fit.
            bool custom = FitStore.Get(trophy.Key).Serialize() != FitStore.BuiltIn(trophy.Key).Serialize()
                       || s_fit.Serialize() != FitStore.BuiltIn(trophy.Key).Serialize();
            string text =
                "TROPHY FITTING ROOM   " + (s_index + 1) + "/" + s_trophies.Count + "\n"
                + trophy.Value + "   (" + trophy.Key + ")" + (custom ? "   [custom fit]" : "") + "\n"
                + (FitStore.IsSkipped(trophy.Key) ? "*** SKIPPED: can't be worn in game (Delete to undo) ***\n\n" : "\n")
                + ",  /  .       previous / next trophy\n"
                + "Q  /  E       turn your character\n"
                + "[  /  ]       slower / faster adjusting: " + FitMode.SpeedPercent + "%\n"
                + "R             size reference beside you: " + (s_showRef ? "on" : "off") + " (true in-game size)\n"
                + "B             body part: " + s_fit.Bone + "  (Head, Back, Hips, arms, legs)\n"
                + "Arrows        move forward/back/left/right\n"
                + "Shift+Up/Dn   raise / lower\n"
                + "Ctrl+arrows   tilt / turn\n"
                + "Alt+Lt/Rt     roll\n"
                + "Alt+Up/Dn     bigger / smaller\n"
                + "Backspace     reset this trophy\n"
                + "Delete        skip this trophy (not a head) / undo\n"
                + Plugin.FitModeKey.Value + "            save and close (switching trophies also saves)";
            Draw(new Rect(20, 20, 600, 350), text);
        }

        // GUI.Box lives in a module this plugin doesn't reference, so it is
        // looked up once by name.
        private static void Draw(Rect rect, string text) {
            // The flag is set before the lookup, so a missing IMGUI module costs one lookup; after
            // that nothing is drawn, and errors from the call are swallowed.
            if (!s_guiResolved) {
                s_guiResolved = true;
                s_box = Type.GetType("UnityEngine.GUI, UnityEngine.IMGUIModule")?.GetMethod("Box", new[] { typeof(Rect), typeof(string) });
            }
            try { s_box?.Invoke(null, new object[] { rect, text }); } catch { }
        }

        /// <summary>
        /// Fitting-room keys are fixed; only FitModeKey comes from config. The size reference
        /// starts shown.
        /// </summary>
        private static readonly KeyboardShortcut PrevKey = new KeyboardShortcut(KeyCode.Comma);
        private static readonly KeyboardShortcut NextKey = new KeyboardShortcut(KeyCode.Period);
        private static readonly KeyboardShortcut TurnLeft = new KeyboardShortcut(KeyCode.Q);
        private static readonly KeyboardShortcut TurnRight = new KeyboardShortcut(KeyCode.E);
        private static readonly KeyboardShortcut SkipKey = new KeyboardShortcut(KeyCode.Delete);
        private static readonly KeyboardShortcut RefKey = new KeyboardShortcut(KeyCode.R);
        private static bool s_showRef = true;
        /// <summary>
        /// Reads FejdStartup's private preview-character field.
        /// </summary>
        private static readonly AccessTools.FieldRef<FejdStartup, GameObject> PlayerInstance =
            AccessTools.FieldRefAccess<FejdStartup, GameObject>("m_playerInstance");
    }

    // Hostility check: a creature fooled by the player's disguise does not
    // treat them as an enemy.
    [HarmonyPatch(typeof(BaseAI), "IsEnemy", new[] { typeof(Character), typeof(Character) })]
    internal static class IsEnemyPatch {
        // Only a true result can change: if creature a would attack player b and Disguise.Fools
        // says the disguise holds, the result becomes false. Player-on-player checks and calls
        // made while Disguise.Probing is set keep the original answer.
        private static void Postfix(Character a, Character b, ref bool __result) {
            if (!__result || a == null || b == null || Disguise.Probing) return;
            var player = b as Player;
            if (player == null || a is Player) return;
            if (Disguise.Fools(player, a, false)) __result = false;
        }
    }

    // Breaking the disguise: a hit on another character dealt by the local
    // player.
    [HarmonyPatch(typeof(Character), "Damage")]
    internal static class DamagePatch {
        /// <summary>
        /// Runs after the damage call; only hits whose attacker is the local player and whose
        /// target is someone else reach Disguise.OnLocalAttack.
        /// </summary>
        private static void Postfix(Character __instance, HitData hit) {
            var local = Player.m_localPlayer;
            if (local == null || hit == null || __instance == local) return;
            if (hit.GetAttacker() != local) return;
            Disguise.OnLocalAttack(local, __instance);
        }
    }

    // Per-frame disguise upkeep and keys for the local player.
    [HarmonyPatch(typeof(Player), "Update")]
    internal static class PlayerUpdatePatch {
        /// <summary>
        /// Disguise upkeep runs before the input check, so it continues while chat, console, menu,
        /// text input or the map is open; only the keys are blocked.
        /// </summary>
        private static void Postfix(Player __instance) {
            if (__instance != Player.m_localPlayer) return;
            Disguise.LocalUpdate(__instance);
            if (InputBlocked()) return;
            // An unbound remove key is skipped.
            if (!Plugin.RemoveKey.Value.Equals(KeyboardShortcut.Empty) && Plugin.RemoveKey.Value.IsDown())
                Disguise.Remove(__instance, null);
            FitMode.Update(__instance); // trophy fitting room (Plugin.FitModeKey)
        }

        /// <summary>
        /// Also used by InventoryKeyPatch, so typing the wear key into chat or a text field does
        /// not wear anything.
        /// </summary>
        internal static bool InputBlocked() {
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            if (Console.IsVisible() || Menu.IsVisible() || TextInput.IsVisible()) return true;
            return Minimap.instance != null && Minimap.IsOpen();
        }
    }

    // Wearing a trophy from the inventory: hover it and press the key.
    [HarmonyPatch(typeof(InventoryGui), "Update")]
    internal static class InventoryKeyPatch {
        private static readonly MethodInfo HoveredMethod = AccessTools.Method(typeof(InventoryGrid), "GetHoveredElement");

        private static void Postfix(InventoryGui __instance) {
            var player = Player.m_localPlayer;
            if (player == null || !InventoryGui.IsVisible() || !Plugin.WearKey.Value.IsDown()) return;
            if (PlayerUpdatePatch.InputBlocked()) return;

            // Only the player's own grid is read, so hovering a container slot does nothing.
            var grid = __instance.m_playerGrid;
            if (grid == null) return;
            var element = GetHovered(grid);
            if (element == null) return;

            var pos = element.Position;
            var item = grid.GetInventory() != null ? grid.GetInventory().GetItemAt(pos.x, pos.y) : null;
            if (item?.m_shared == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy) return;
            Disguise.Wear(player, item);
        }

        private static InventoryElement GetHovered(InventoryGrid grid) {
            // A missing private method leaves the key without effect instead of throwing.
            return HoveredMethod != null ? HoveredMethod.Invoke(grid, null) as InventoryElement : null;
        }
    }

    // Show the worn trophy with the "equipped" marker after the grid has
    // refreshed its elements.
    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    internal static class InventoryMarkerPatch {
        private static readonly FieldInfo ElementsField = AccessTools.Field(typeof(InventoryGrid), "m_elements");
        private static readonly FieldInfo Equipped = AccessTools.Field(typeof(InventoryElement), "m_equiped");

        /// <summary>
        /// Only the inventory screen's player grid is marked; slots are matched by drop prefab name
        /// against the worn trophy, so every slot holding that trophy gets the marker.
        /// </summary>
        private static void Postfix(InventoryGrid __instance, Player player) {
            if (player == null || player != Player.m_localPlayer || Equipped == null) return;
            if (InventoryGui.instance == null || __instance != InventoryGui.instance.m_playerGrid) return;

            var worn = Disguise.GetWorn(player);
            if (worn.Length == 0) return;
            var inventory = __instance.GetInventory();
            var elements = ElementsField != null ? ElementsField.GetValue(__instance) as System.Collections.IList : null;
            if (inventory == null || elements == null) return;

            foreach (var entry in elements) {
                var element = entry as InventoryElement;
                if (element == null) continue;
                var item = inventory.GetItemAt(element.Position.x, element.Position.y);
                if (item?.m_dropPrefab == null || item.m_dropPrefab.name != worn) continue;
                // The marker field is handled whether it holds a component or a GameObject.
                var marker = Equipped.GetValue(element);
                var mark = marker as Behaviour;
                if (mark != null) mark.enabled = true;
                else if (marker is GameObject go) go.SetActive(true);
            }
        }
    }

    // Adds the disguise details to trophy tooltips.
    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    internal static class TooltipPatch {
        // Branch order matters: a skipped trophy only says it can't be worn, disabled disguise
        // power shows the cosmetic wear line, and only after both are the fooled creatures listed.
        private static void Postfix(ItemDrop.ItemData item, ref string __result) {
            if (item?.m_shared == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy) return;
            var prefab = item.m_dropPrefab;
            if (prefab == null) return;

            var trophy = TrophyDatabase.Get(prefab.name);
            var sb = new StringBuilder(__result);
            sb.Append("\n\n<color=orange>Master of Disguise</color>");

            if (FitStore.IsSkipped(prefab.name)) {
                sb.Append("\nCan't be worn.");
                __result = sb.ToString();
                return;
            }

            if (!Plugin.Enabled.Value) {
                bool shown = Player.m_localPlayer != null && Disguise.GetWorn(Player.m_localPlayer) == prefab.name;
                sb.Append("\nCosmetic (disguise power is off)");
                sb.Append("\n<color=yellow>[" + Plugin.WearKey.Value + "]</color> ").Append(shown ? "Take off" : "Wear");
                __result = sb.ToString();
                return;
            }

            // Cosmetic when unknown to TrophyDatabase, excluded in config, or a boss trophy while
            // boss trophies don't fool their biome; && binds before ||.
            if (trophy == null || TrophyDatabase.IsExcluded(prefab.name) || trophy.FromBoss && !Plugin.BossFoolsAll.Value) {
                sb.Append("\nCosmetic only. Nobody is fooled by this one.");
            }
            else if (trophy.FromBoss) {
                sb.Append("\nFools: every creature in the ").Append(BossBiomes.DisplayName(prefab.name)).Append(" (bosses excepted)");
            }
            else if (Plugin.Scope.Value == DisguiseScope.Creature) {
                sb.Append("\nFools: ").Append(Disguise.JoinNames(trophy));
            }
            else if (Plugin.Scope.Value == DisguiseScope.Allies) {
                sb.Append("\nFools: ").Append(string.Join(", ", Disguise.Fmt(Disguise.AlliesOf(trophy.Factions))));
            }
            else {
                sb.Append("\nFools: ").Append(string.Join(", ", Disguise.Fmt(trophy.Factions)));
            }

            var local = Player.m_localPlayer;
            bool worn = local != null && Disguise.GetWorn(local) == prefab.name;
            // With a 180 s lifetime and 60 s used, this shows FormatTime(120) plus "left"; a
            // trophy never worn shows the full time without "left", and a lifetime of zero or less
            // shows no time line.
            float lifetime = Cost.LifetimeSeconds(prefab.name);
            if (lifetime > 0f) {
                float used = local != null ? Cost.UsedSeconds(local, prefab.name) : 0f;
                sb.Append("\nDisguise time: ").Append(Cost.FormatTime(lifetime - used));
                if (used > 0f) sb.Append(" left");
                sb.Append(" (crumbles when it runs out)");
            }
            sb.Append("\n<color=yellow>[" + Plugin.WearKey.Value + "]</color> ").Append(worn ? "Take off" : "Wear as disguise");
            __result = sb.ToString();
        }
    }

    // Draws the worn trophy on the character.
    [HarmonyPatch(typeof(VisEquipment), "UpdateEquipmentVisuals")]
    internal static class VisualPatch {
        private static readonly AccessTools.FieldRef<VisEquipment, ZNetView> VisNView =
            AccessTools.FieldRefAccess<VisEquipment, ZNetView>("m_nview");

        private static void Postfix(VisEquipment __instance) {
            if (!TrophyVisual.IsPlayer(__instance)) return;

            var nview = VisNView(__instance);
            if (nview == null || !nview.IsValid()) {
                // No ZDO at the start and customization screens. Drive from the
                // local player and preview slot.
                MenuFitting.Drive(__instance);
                return;
            }

            // Characters with a valid network view are drawn from the state stored in their ZDO.
            TrophyVisual.For(__instance).Sync(nview.GetZDO());
        }
    }

    // Fitting mode uses the keyboard, so keep the menu from handling its keys
    // or changing the selected character while it is open.
    [HarmonyPatch(typeof(FejdStartup), "UpdateKeyboard")]
    internal static class MenuKeyboardPatch {
        /// <summary>
        /// Harmony skips the original method whenever a prefix returns false, here for as long as a
        /// session is open.
        /// </summary>
        private static bool Prefix() { return !MenuFitting.Active; }
    }

    /// <summary>
    /// Blocking character switching keeps s_preview the same character for the whole session; a
    /// switch would otherwise end it through Update's changed-character check.
    /// </summary>
    [HarmonyPatch(typeof(FejdStartup), "OnCharacterLeft")]
    internal static class MenuCharacterLeftPatch {
        private static bool Prefix() { return !MenuFitting.Active; }
    }

    [HarmonyPatch(typeof(FejdStartup), "OnCharacterRight")]
    internal static class MenuCharacterRightPatch {
        private static bool Prefix() { return !MenuFitting.Active; }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDBAwakePatch {
        /// <summary>
        /// Cost registers with each ObjectDB as it wakes.
        /// </summary>
        private static void Postfix(ObjectDB __instance) { Cost.Register(__instance); }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class SceneAwakePatch {
        /// <summary>
        /// Each new ZNetScene invalidates TrophyDatabase.
        /// </summary>
        private static void Postfix() { TrophyDatabase.Invalidate(); }
    }
}
