/*
 * Runs a per-frame fit editor for the trophy the player wears. Update watches the toggle key and
 * enters with the stored fit from FitStore. Each active frame it passes a working Fit, held in
 * static fields, through Nudge, shows it on the player's TrophyVisual, and every quarter second
 * writes its serialized form to the player's ZDO. Exit saves through FitStore, either dropping the
 * record when the result matches the built-in fit or storing it, then clears the live preview. All
 * state is static, so only one fit session exists at a time.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace TelmeRa.MasterOfDisguise
{
    // Fit mode (F7 by default): move and turn the worn copy with the arrow keys while watching it,
    // press the key again (or wear something else) to exit and save. Hold Shift to lift/drop,
    // Ctrl to turn (Up/Down pitch), B to cycle attach bones, Backspace to reset. The
    // disguise timer pauses while fitting.
    internal static class FitMode
    {
        /// <summary>
        /// True between Enter and Exit; while false, Update returns right after the toggle check.
        /// </summary>
        private static bool s_active;
        /// <summary>
        /// Name of the trophy being fitted; a change in what the player wears ends the session, and
        /// Exit sets it back to null.
        /// </summary>
        private static string s_trophy;
        /// <summary>
        /// Working fit that Nudge edits each frame and Exit saves.
        /// </summary>
        private static Fit s_fit;
        /// <summary>
        /// Time.time after which the next ZDO write is allowed; it starts at zero, so the first
        /// active frame writes.
        /// </summary>
        private static float s_nextBroadcast;

        private const float MoveSpeed = 0.12f; // metres per second
        private const float TurnSpeed = 60f; // degrees per second
        private const float ScaleSpeed = 0.6f; // relative size change per second

        public static bool Active
        {
            get { return s_active; }
        }

        public static void Update(Player player)
        {
            string worn = Disguise.GetWorn(player);

            // Wearing something else, or nothing, while fitting saves the old trophy's fit before
            // the key check, so the edit never carries over to the new one.
            if (s_active && worn != s_trophy)
            {
                Exit(player, save: true);
            }

            if (Plugin.FitModeKey.Value.IsDown())
            {
                if (s_active)
                {
                    Exit(player, save: true);
                }
                else if (worn.Length > 0)
                {
                    // Only enters when something is worn; an empty name means there is nothing to
                    // fit.
                    Enter(player, worn);
                }
                else
                {
                    player.Message(MessageHud.MessageType.Center, "Wear a trophy first, then fit it.");
                }
            }

            if (!s_active)
            {
                return;
            }

            // Reset is checked after Nudge, so on the frame Backspace goes down the built-in fit
            // replaces any nudge from that frame.
            Fit fit = Nudge(s_fit);
            if (ResetKey.IsDown())
            {
                fit = FitStore.BuiltIn(s_trophy); // Backspace: back to the built-in fit
                player.Message(MessageHud.MessageType.TopLeft, "Trophy fit reset.");
            }
            s_fit = fit;
            // Without a TrophyVisual the fit is still edited and broadcast, just not previewed.
            TrophyVisual tv = Visual(player);
            if (tv != null)
            {
                tv.SetLive(s_fit);
            }
            // Limits the network write to at most four per second while keys are held every frame;
            // Exit writes the final value without waiting.
            if (Time.time >= s_nextBroadcast)
            {
                s_nextBroadcast = Time.time + 0.25f;
                Disguise.GetZDO(player)?.Set(Disguise.ZFit, s_fit.Serialize());
            }
        }

        // The nudge keys: arrows move, Shift+Up/Down height, Ctrl+Left/Right yaw, Ctrl+Up/Down pitch,
        // Alt+Up/Down size, Alt+Left/Right roll, B body part, [ ] move speed.
        private static readonly KeyboardShortcut Fwd = new KeyboardShortcut(KeyCode.UpArrow);
        private static readonly KeyboardShortcut Back = new KeyboardShortcut(KeyCode.DownArrow);
        private static readonly KeyboardShortcut Left = new KeyboardShortcut(KeyCode.LeftArrow);
        private static readonly KeyboardShortcut Right = new KeyboardShortcut(KeyCode.RightArrow);
        private static readonly KeyboardShortcut Up = new KeyboardShortcut(KeyCode.UpArrow, KeyCode.LeftShift);
        private static readonly KeyboardShortcut Down = new KeyboardShortcut(KeyCode.DownArrow, KeyCode.LeftShift);
        private static readonly KeyboardShortcut PitchUp = new KeyboardShortcut(KeyCode.UpArrow, KeyCode.LeftControl);
        private static readonly KeyboardShortcut PitchDown = new KeyboardShortcut(KeyCode.DownArrow, KeyCode.LeftControl);
        private static readonly KeyboardShortcut YawLeft = new KeyboardShortcut(KeyCode.LeftArrow, KeyCode.LeftControl);
        private static readonly KeyboardShortcut YawRight = new KeyboardShortcut(KeyCode.RightArrow, KeyCode.LeftControl);
        private static readonly KeyboardShortcut RollLeft = new KeyboardShortcut(KeyCode.LeftArrow, KeyCode.LeftAlt);
        private static readonly KeyboardShortcut RollRight = new KeyboardShortcut(KeyCode.RightArrow, KeyCode.LeftAlt);
        private static readonly KeyboardShortcut Grow = new KeyboardShortcut(KeyCode.UpArrow, KeyCode.LeftAlt);
        private static readonly KeyboardShortcut Shrink = new KeyboardShortcut(KeyCode.DownArrow, KeyCode.LeftAlt);
        private static readonly KeyboardShortcut ResetKey = new KeyboardShortcut(KeyCode.Backspace);
        private static readonly KeyboardShortcut BoneKey = new KeyboardShortcut(KeyCode.B);

        internal static Fit Nudge(Fit f)
        {
            if (SlowerKey.IsDown() && s_speedIndex > 0)
            {
                s_speedIndex--;
            }
            if (FasterKey.IsDown() && s_speedIndex < Speeds.Length - 1)
            {
                s_speedIndex++;
            }
            // Per-frame step factor: unscaled delta time ignores Time.timeScale, and the speed
            // percent scales it. At 50 % and 60 fps k is about 0.0083, so a held arrow moves 0.12
            // × 0.0083 ≈ 1 mm per frame, 6 cm per second.
            float k = Time.unscaledDeltaTime * SpeedPercent / 100f;
            if (BoneKey.IsDown())
            {
                // Steps to the next bone by enum position, wrapping from the last value back to
                // the first.
                AttachPoint next = (AttachPoint)(((int)f.Bone + 1) % System.Enum.GetValues(typeof(AttachPoint)).Length);
                f = Fit.Default; // new bone: measure its own numbers rather than carry the old ones over
                f.Bone = next;
            }
            if (Fwd.IsPressed()) f.Offset.z += MoveSpeed * k;
            if (Back.IsPressed()) f.Offset.z -= MoveSpeed * k;
            if (Left.IsPressed()) f.Offset.x -= MoveSpeed * k;
            if (Right.IsPressed()) f.Offset.x += MoveSpeed * k;
            if (Up.IsPressed()) f.Offset.y += MoveSpeed * k;
            if (Down.IsPressed()) f.Offset.y -= MoveSpeed * k;
            if (PitchUp.IsPressed()) f.Euler.x -= TurnSpeed * k;
            if (PitchDown.IsPressed()) f.Euler.x += TurnSpeed * k;
            if (YawLeft.IsPressed()) f.Euler.y -= TurnSpeed * k;
            if (YawRight.IsPressed()) f.Euler.y += TurnSpeed * k;
            if (RollLeft.IsPressed()) f.Euler.z += TurnSpeed * k;
            if (RollRight.IsPressed()) f.Euler.z -= TurnSpeed * k;
            // Size changes by a factor, so Grow then Shrink for the same time returns the same
            // scale; the clamp then keeps it between 0.1 and 5.
            if (Grow.IsPressed()) f.Scale *= 1f + ScaleSpeed * k;
            if (Shrink.IsPressed()) f.Scale /= 1f + ScaleSpeed * k;
            f.Scale = Mathf.Clamp(f.Scale, 0.1f, 5f);
            // Keeps each angle near the -180 to 180 range so values do not grow without bound
            // while a turn key is held.
            f.Euler = new Vector3(Wrap(f.Euler.x), Wrap(f.Euler.y), Wrap(f.Euler.z));
            return f;
        }

        internal static bool ResetPressed()
        {
            return ResetKey.IsDown();
        }

        // Fit speed multiplier: [ slower, ] faster, so a 0.1 cm move and a trophy-length lift both stay possible
        private static readonly KeyboardShortcut SlowerKey = new KeyboardShortcut(KeyCode.LeftBracket);
        private static readonly KeyboardShortcut FasterKey = new KeyboardShortcut(KeyCode.RightBracket);
        /// <summary>
        /// Speed percentages picked with [ and ]; Nudge moves the index one step per press and
        /// stops at either end instead of wrapping. At 5 % a held arrow moves 6 mm per second, at
        /// 200 % 24 cm.
        /// </summary>
        private static readonly int[] Speeds = { 5, 10, 25, 50, 100, 200 };
        /// <summary>
        /// Starts at index 3, which is 50 %, and is not reset when a session starts or ends.
        /// </summary>
        private static int s_speedIndex = 3;

        public static int SpeedPercent
        {
            get { return Speeds[s_speedIndex]; }
        }

        private static void Enter(Player player, string trophy)
        {
            s_active = true;
            s_trophy = trophy;
            // Starts from the file's fit for this trophy if there is one, otherwise the built-in
            // one.
            s_fit = FitStore.Get(trophy);
            player.Message(MessageHud.MessageType.Center,
                "Fit mode: arrows move, Shift+Up/Down height, Ctrl+arrows turn, B body part, [ ] speed,\n" +
                "Alt+Left/Right roll, Alt+Up/Down size, Backspace reset. " + Plugin.FitModeKey.Value + " saves.\nDisguise timer paused.");
        }

        public static void Exit(Player player, bool save)
        {
            // Returns at once when no session is running, so callers may call Exit without
            // checking first.
            if (!s_active)
            {
                return;
            }
            s_active = false;
            if (save && !string.IsNullOrEmpty(s_trophy))
            {
                // A fit nudged back to exactly the built-in numbers removes the file record, so
                // the trophy keeps following the built-in table.
                if (s_fit.Serialize() == FitStore.BuiltIn(s_trophy).Serialize())
                {
                    FitStore.Reset(s_trophy);
                }
                else
                {
                    FitStore.Set(s_trophy, s_fit);
                }
                // Writes the final fit at once, outside the quarter-second limit in Update.
                Disguise.GetZDO(player)?.Set(Disguise.ZFit, s_fit.Serialize());
                player.Message(MessageHud.MessageType.Center, "Trophy fit saved.");
            }
            // Runs whether or not save is set, so the live preview is always dropped on exit.
            TrophyVisual tv = Visual(player);
            if (tv != null)
            {
                tv.ClearLive();
            }
            s_trophy = null;
        }

        private static TrophyVisual Visual(Player player)
        {
            VisEquipment ve = player.GetComponent<VisEquipment>();
            // Unity's object truth test also treats a destroyed VisEquipment as missing.
            return ve ? ve.GetComponent<TrophyVisual>() : null;
        }

        private static float Wrap(float deg)
        {
            // C# % keeps the sign, so -370 becomes -10 before the single correction step. Example:
            // 190 stays 190, then becomes -170; 540 becomes 180, which is kept.
            deg %= 360f;
            if (deg > 180f) deg -= 360f;
            if (deg < -180f) deg += 360f;
            return deg;
        }
    }

    internal static class TrophyVisualLiveExt
    {
        /// <summary>
        /// Called every active frame from Update with the working fit; ClearLive undoes it.
        /// </summary>
        public static void SetLive(this TrophyVisual tv, Fit fit)
        {
            tv.LiveFit = fit;
        }

        /// <summary>
        /// Called from Exit whether or not the fit was saved; ForceRefit follows the clear.
        /// </summary>
        public static void ClearLive(this TrophyVisual tv)
        {
            tv.LiveFit = null;
            tv.ForceRefit();
        }
    }
}
