/*
 * Drives the game through a Session of text commands ("hover", "key", "wait", "set", "status",
 * "tooltip", "inventory") and checks the text each one returns. The checks cover the disguise
 * countdown and the trophy crumbling, a count kept per trophy across a switch, the count pausing
 * in fit mode, the Disguised effect's penalties and icon, the never-break option, the time format
 * and registering the effect only once. Time reads m_time out of the status text, so several tests
 * compare elapsed seconds against a range rather than an exact value.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TelmeRa.MasterOfDisguise;
using Xunit;

namespace MasterOfDisguise.Tests
{
    /// The cost of a disguise: its time, the crumbling trophy and the Disguised effect.
    public class CostTests
    {
        [Fact]
        public void TrophyCrumblesWhenItsTimeRunsOut()
        {
            // Waiting 181 seconds matches the m_ttl of 181 that the effect carries, so the time
            // runs out and the trophy crumbles. The inventory then holds one greydwarf trophy
            // where the never-break test, after the same activation, still sees two.
            using var session = new Session();
            session.Run("hover TrophyGreydwarf", "key Y", "close");
            Assert.Contains("Disguised (TelmeRa_Disguised): icon TrophyGreydwarf_icon", session.Run("status"));
            Assert.Contains("Your Greydwarf trophy crumbles to dust. Your disguise is gone.", session.Run("wait 181"));
            Assert.Contains("TrophyGreydwarf x1", session.Run("inventory"));
            Assert.Contains("no status effects", session.Run("status"));
        }

        [Fact]
        public void CountIsSavedAndReadBackPerTrophyAcrossASwitch()
        {
            using var session = new Session();
            // The greydwarf disguise runs for 30 seconds before the switch, so its tooltip shows
            // 3m 00s minus 30 s, that is 2m 30s left, while the untouched skeleton trophy still
            // shows the full 3m 00s.
            session.Run("hover TrophyGreydwarf", "key Y", "wait 30", "hover TrophySkeleton", "key Y");
            Assert.Contains("Disguise time: 3m 00s", session.Run("tooltip TrophySkeleton"));
            Assert.Contains("Disguise time: 2m 30s left", session.Run("tooltip TrophyGreydwarf"));
            session.Run("hover TrophyGreydwarf", "key Y");
            // Switching back resumes from the greydwarf's own saved count of about 30 seconds
            // rather than from zero or from the skeleton's count.
            Assert.InRange(Time(session.Run("status")), 30f, 31f);
        }

        [Fact]
        public void CountPausesInFitMode()
        {
            using var session = new Session();
            // The 30 seconds waited between the two F7 presses are not counted, so m_time stays
            // below one second.
            session.Run("hover TrophyGreydwarf", "key Y", "close", "key F7", "wait 30", "key F7");
            Assert.InRange(Time(session.Run("status")), 0f, 1f);
        }

        [Fact]
        public void EffectCarriesThePenaltiesAndGoesWhenItWouldDoNothing()
        {
            using var session = new Session();
            session.Run("hover TrophyGreydwarf", "key Y", "set Move speed while disguised (%) = 80", "set Stamina regen while disguised (%) = 50");
            var status = session.Run("status");
            // The move speed of 80% turns into a modifier of 80/100 - 1 = -0.2, and the stamina
            // regen of 50% into a multiplier of 0.5.
            Assert.Contains("m_ttl 181, speed modifier -0.2, stamina regen multiplier 0.5", status);
            Assert.Contains("icon none", session.Run("set Show Disguised status icon = false", "status"));
            session.Run("set Move speed while disguised (%) = 100", "set Stamina regen while disguised (%) = 100");
            // With both penalties at 100% and the icon already turned off, the effect would change
            // nothing, so it is removed.
            Assert.Contains("no status effects", session.Run("status"));
        }

        [Fact]
        public void NeverBreakStopsTheCount()
        {
            using var session = new Session();
            session.Run("set Trophies never break = true", "hover TrophyGreydwarf", "key Y", "wait 200");
            // With never break on, both m_time and m_ttl read 0 even after 200 seconds, so the
            // effect can never expire.
            Assert.Contains("m_time 0, m_ttl 0", session.Run("status"));
            Assert.DoesNotContain("Disguise time", session.Run("tooltip TrophyGreydwarf"));
            Assert.Contains("TrophyGreydwarf x2", session.Run("inventory"));
        }

        [Fact]
        public void FormatTimeRoundsUpAndShowsMinutesFromSixty()
        {
            // 0.2 s rounds up to 1s, and the negative time is shown as 0s.
            Assert.Equal("1s", Cost.FormatTime(0.2f));
            Assert.Equal("0s", Cost.FormatTime(-3f));
            Assert.Equal("59s", Cost.FormatTime(59f));
            // 59.5 s rounds up to 60, which is the point where minutes appear; 125 s becomes 2
            // minutes and 5 seconds, with the seconds padded to two digits.
            Assert.Equal("1m 00s", Cost.FormatTime(59.5f));
            Assert.Equal("2m 05s", Cost.FormatTime(125f));
        }

        [Fact]
        public void ObjectDBHoldsTheEffectOnce()
        {
            using var session = new Session();
            // The session has already registered the effect, so this second Register checks that a
            // duplicate is not added.
            Cost.Register(ObjectDB.instance);
            Assert.Single(ObjectDB.instance.m_StatusEffects, se => se.name == Cost.EffectName);
        }

        private static float Time(string status)
        {
            // Reads the first m_time number from the status text, parsed with the invariant
            // culture so that "." is always the decimal point.
            return float.Parse(Regex.Match(status, @"m_time ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
        }
    }
}
