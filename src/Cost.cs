using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using UnityEngine;

namespace TelmeRa.MasterOfDisguise
{
    /// How long a disguise lasts. The time used is counted while a trophy is
    /// worn (not while FitMode is on), saved in the player's custom data per
    /// trophy, and when it reaches the lifetime the trophy is used up.
    /// A status effect shows the disguise and carries its stat changes.
    internal static class Cost
    {
        /// The status effect name for the disguise.
        internal const string EffectName = "TelmeRa_Disguised";
        /// <summary>
        /// The effect is looked up by this hash, so it must come from the same name the template is
        /// given.
        /// </summary>
        private static readonly int EffectHash = EffectName.GetStableHashCode();

        /// m_time on StatusEffect, the seconds the effect has been active.
        private static readonly AccessTools.FieldRef<StatusEffect, float> SeTime =
            AccessTools.FieldRefAccess<StatusEffect, float>("m_time");

        private const string UsedKeyPrefix = "TelmeRa.MasterOfDisguise.Used.";

        // The effect itself, made once.

        internal static SE_Stats Template
        {
            get
            {
                if (s_template == null)
                {
                    s_template = ScriptableObject.CreateInstance<SE_Stats>();
                    s_template.name = EffectName;
                    s_template.m_name = "Disguised";
                    s_template.m_tooltip = "Creatures fooled by your trophy treat you as one of their own.";
                }
                return s_template;
            }
        }

        private static SE_Stats s_template;

        /// How long a disguise lasts, in seconds, or 0 for it to not run out.
        public static float LifetimeSeconds(string trophy)
        {
            // 0 is the "never runs out" value, used both when NeverBreaks is set and when the mod
            // is turned off; Lifetime is in minutes, so 5 gives 300 seconds.
            return (Plugin.NeverBreaks.Value || !Plugin.Enabled.Value) ? 0f : Plugin.Lifetime.Value * 60f;
        }

        /// Seconds already used of the trophy's disguise: the running count
        /// for the local player's current trophy, else the saved amount.
        public static float UsedSeconds(Player player, string trophy)
        {
            // The running count in memory is newer than the saved value, which is written at most
            // every 2 seconds.
            if (trophy == s_usedFor && player == Player.m_localPlayer)
            {
                return s_used;
            }
            // A missing or unreadable saved value counts as 0 seconds used.
            return player.m_customData.TryGetValue(UsedKeyPrefix + trophy, out var s)
                && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0f;
        }

        /// Run each frame while a trophy is being worn.
        public static void Update(Player player, string trophy)
        {
            // On a trophy change the old trophy's count is saved under its own key before the new
            // one's count is loaded.
            if (s_usedFor != trophy)
            {
                Save(player);
                s_used = UsedSeconds(player, trophy);
                s_usedFor = trophy;
            }

            var lifetime = LifetimeSeconds(trophy);
            if (lifetime > 0f)
            {
                if (!FitMode.Active)
                {
                    // Time spent in FitMode is not counted, but the save and the lifetime check
                    // still run.
                    s_used += Time.deltaTime;
                }
                if (Time.time >= s_nextSave)
                {
                    // Saves about every 2 seconds, so after a crash at most about 2 seconds of use
                    // are lost.
                    s_nextSave = Time.time + 2f;
                    Save(player);
                }
                if (s_used >= lifetime)
                {
                    Consume(player, trophy);
                    // Consume has already removed the disguise, so the effect is not applied
                    // again.
                    return; // Disguise.Remove() handles the SE_Stats removal.
                }
            }
            ApplyEffect(player, trophy, lifetime);
        }
        private static float s_used;
        private static string s_usedFor;
        private static float s_nextSave;

        /// Keeps the status effect on the player and up to date.
        private static void ApplyEffect(Player player, string trophy, float lifetime)
        {
            var seman = player.GetSEMan();
            if (seman == null)
            {
                return;
            }

            // Needed only when the icon is shown or one of the stat settings
            // is below 100.
            bool useEffect = Plugin.ShowStatusIcon.Value
                          || Plugin.StaminaRegen.Value < 100
                          || Plugin.MoveSpeed.Value < 100;

            var se = seman.GetStatusEffect(EffectHash) as SE_Stats;
            if (!useEffect)
            {
                if (se != null)
                {
                    // With no icon and both stat settings at 100 the effect does nothing, so it is
                    // taken off.
                    seman.RemoveStatusEffect(EffectHash, true);
                }
                return;
            }

            if (se == null)
            {
                seman.AddStatusEffect(Template);
                se = seman.GetStatusEffect(EffectHash) as SE_Stats;
                // Null if the effect could not be added; the next pass tries again.
                if (se == null)
                {
                    return;
                }
            }

            // The trophy's own icon, when the icon is to be shown.
            se.m_icon = Plugin.ShowStatusIcon.Value ? TrophyIcon(player, trophy) : null;

            se.m_staminaRegenMultiplier = Plugin.StaminaRegen.Value / 100f;
            // MoveSpeed 80 gives a modifier of -0.2, and 100 gives 0.
            se.m_speedModifier = (Plugin.MoveSpeed.Value - 100) / 100f;

            // The effect's time matches the count kept here, so the status
            // bar shows how much is left.
            se.m_ttl = lifetime > 0f ? lifetime + 1f : 0f;
            // For a 300-second lifetime, m_ttl is 301, which keeps the game from ending the effect
            // before Consume does at s_used 300.
            SeTime(se) = lifetime > 0f ? s_used : 0f;
        }

        /// Saves the count and takes the effect off.
        public static void Clear(Player player)
        {
            // The count has to be saved before s_usedFor is cleared, because Save writes under
            // s_usedFor.
            Save(player);
            s_usedFor = null;
            var seman = player != null ? player.GetSEMan() : null;
            if (seman != null && seman.HaveStatusEffect(EffectHash))
            {
                seman.RemoveStatusEffect(EffectHash, true);
            }
        }

        /// The count ran out: one trophy is taken from the inventory, the
        /// saved count dropped and the disguise removed.
        private static void Consume(Player player, string trophy)
        {
            var inv = player.GetInventory();
            ItemDrop.ItemData have = null;
            foreach (var it in inv.GetAllItems())
            {
                if (it.m_dropPrefab != null && it.m_dropPrefab.name == trophy)
                {
                    have = it;
                    break;
                }
            }
            // When the trophy is no longer in the inventory, the message falls back to the word
            // "trophy" and nothing is removed.
            var what = have != null ? Loc.T(have.m_shared.m_name) : "trophy";
            if (have != null)
            {
                inv.RemoveItem(have, 1);
            }

            // The saved count is dropped, so a newly picked up trophy of the same kind starts from
            // zero.
            player.m_customData.Remove(UsedKeyPrefix + trophy);
            s_usedFor = null;
            // s_usedFor is already null here, so the Save that Disguise.Remove triggers through
            // Cost.Clear writes nothing.
            s_used = 0f;
            Disguise.Remove(player, "Your " + what + " crumbles to dust. Your disguise is gone.");
        }

        /// The trophy's own item icon, found by name among the player's
        /// inventory. Null if the trophy can't be found.
        private static Sprite TrophyIcon(Player player, string trophy)
        {
            var inv = player.GetInventory();
            foreach (var it in inv.GetAllItems())
            {
                if (it.m_dropPrefab != null && it.m_dropPrefab.name == trophy)
                {
                    return it.GetIcon();
                }
            }
            return null;
        }

        /// An amount of disguise left, for the status bar. Seconds under a
        /// minute, else minutes and seconds.
        public static string FormatTime(float seconds)
        {
            var s = Mathf.Max(0, Mathf.CeilToInt(seconds));
            // Rounds up, so 0.2 seconds shows "1s"; 125 shows "2m 05s"; negative values show "0s".
            return s < 60 ? s + "s" : s / 60 + "m " + (s % 60).ToString("00") + "s";
        }

        public static void Register(ObjectDB db)
        {
            if (db == null || db.m_StatusEffects == null)
            {
                return;
            }
            // Only once, even when called again on the same object db.
            if (!db.m_StatusEffects.Contains(Template))
            {
                db.m_StatusEffects.Add(Template);
            }
        }

        private static void Save(Player player)
        {
            // With no current trophy there is nothing to save, and no key is written.
            if (player == null || string.IsNullOrEmpty(s_usedFor))
            {
                return;
            }
            player.m_customData[UsedKeyPrefix + s_usedFor]
                = s_used.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}
