/*
 * Drives the main-menu trophy fitting room through keys: F7 opens and closes it, Period steps
 * forward and Comma back with wrap-around, and Delete clears a skip. Arrows move the fit, R turns
 * the size reference off and on, and Backspace resets. Closing saves the fits file, leaving out
 * fits equal to built-in values. Menu arrow keys reach the profile list only while the room is
 * closed.
 */
using System.IO;
using Xunit;

namespace MasterOfDisguise.Tests
{
    /// The main-menu fitting room.
    public class MenuTests
    {
        [Fact]
        public void FittingRoomOpensStepsFitsAndSavesOnClose()
        {
            using var session = new Session();
            var menu = session.Run("set Main menu fitting room = true", "hover TrophyGreydwarf", "key Y", "menu");
            Assert.Contains("Master of Disguise: press F7 to open the trophy fitting room", menu);
            var look = session.Run("look");
            Assert.Contains("MoD_Trophy on Helmet_attach", look);
            Assert.Contains("helmet hidden", look);
            // The room opens on the worn trophy, fourth of the eight.
            Assert.Contains("TROPHY FITTING ROOM   4/8\n[screen] Greydwarf trophy", session.Run("key F7"));
            var hare = session.Run("key Period");
            Assert.Contains("5/8\n[screen] Hare trophy", hare);
            Assert.Contains("*** SKIPPED", hare);
            Assert.DoesNotContain("SKIPPED", session.Run("key Delete"));
            Assert.Contains("TrophyHare=wear", File.ReadAllText(session.FitsPath));
            Assert.Contains("size reference MoD_MeshCopy beside the character", session.Run("look"));
            // The first R hides the size reference, the next R brings it back, and Comma returns
            // from the Hare to the Greydwarf.
            Assert.DoesNotContain("size reference MoD_MeshCopy", session.Run("key R", "look"));
            session.Run("key R", "key Comma");
            // Holding UpArrow for a second moves the fit, which marks it custom.
            Assert.Contains("[custom fit]", session.Run("wait 1 UpArrow"));
            session.Run("key LeftArrow");
            // The open room takes LeftArrow, so the profile index stays at 0.
            Assert.Equal(0, FejdStartup.instance.m_profileIndex);
            Assert.Contains("press F7 to open", session.Run("key F7"));
            // Closing with F7 writes the moved Greydwarf fit; only its leading numbers are
            // checked.
            Assert.Contains("TrophyGreydwarf=-0.001,-0.309,0.264,", File.ReadAllText(session.FitsPath));
        }

        [Fact]
        public void SteppingBackFromTheFirstTrophyWrapsToTheLast()
        {
            using var session = new Session();
            session.Run("set Main menu fitting room = true", "menu");
            Assert.Contains("1/8\n[screen] Boar trophy", session.Run("key F7"));
            Assert.Contains("8/8\n[screen] Troll trophy", session.Run("key Comma"));
        }

        [Fact]
        public void FitResetToItsBuiltInValuesIsNotStored()
        {
            // The fits file starts with a stored Greydwarf fit. After Backspace the fit is no
            // longer custom, and closing drops its line.
            using var session = new Session("TrophyGreydwarf=0,0.1,0.2,0,0,0,1.5");
            session.Run("set Main menu fitting room = true", "hover TrophyGreydwarf", "key Y", "menu", "key F7");
            Assert.DoesNotContain("[custom fit]", session.Run("key Backspace"));
            session.Run("key F7");
            Assert.DoesNotContain("TrophyGreydwarf", File.ReadAllText(session.FitsPath));
        }

        [Fact]
        public void MenuKeysAreHeldOffOnlyWhileTheRoomIsOpen()
        {
            using var session = new Session();
            // While the room is open RightArrow leaves the profile index alone. After closing, the
            // same key moves it to 1.
            session.Run("set Main menu fitting room = true", "menu", "key F7", "key RightArrow");
            Assert.Equal(0, FejdStartup.instance.m_profileIndex);
            session.Run("key F7", "key RightArrow");
            Assert.Equal(1, FejdStartup.instance.m_profileIndex);
            Assert.Contains("no trophy drawn", session.Run("look"));
            // With the setting off, F7 opens no room screen.
            var off = session.Run("set Main menu fitting room = false", "key F7");
            Assert.DoesNotContain("[screen]", off);
        }

        [Fact]
        public void ChangingCharacterClosesTheRoom()
        {
            using var session = new Session();
            session.Run("set Main menu fitting room = true", "menu", "key F7");
            // Showing another profile's character directly closes the room, so look reports the
            // open prompt again.
            FejdStartup.instance.m_profileIndex = 1;
            FejdStartup.instance.ShowCharacter();
            Assert.Contains("press F7 to open", session.Run("look"));
        }
    }
}
