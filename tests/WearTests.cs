/*
 * Covers putting a trophy on and off with the wear key and an optional remove key, and built-in
 * and file skip records. It checks that keys are ignored while chat or the map is open, that the
 * disguise is restored after relogging and ends when the trophy leaves the inventory, the marker
 * on every worn stack, and the tooltip text. The worn trophy is read back from the local player's
 * custom data under the add-on's key.
 */
using System.Linq;
using Xunit;

namespace MasterOfDisguise.Tests
{
    /// Wearing a trophy, its upkeep, the inventory marker and the tooltip.
    public class WearTests
    {
        [Fact]
        public void WearKeyOnHoveredTrophyPutsItOnAndTakesItOff()
        {
            using var session = new Session();
            // On the hovered trophy Y puts it on; pressed again it takes it off and stops drawing
            // it.
            Assert.Contains("You put on the Greydwarf trophy.", session.Run("hover TrophyGreydwarf", "key Y"));
            Assert.Contains("You take off your disguise.", session.Run("key Y"));
            Assert.Contains("no trophy drawn", session.Run("look"));
        }

        [Fact]
        public void BuiltInSkipRefusesAndFileRecordsOverrideIt()
        {
            // By default the Hare trophy is refused. In a second session the file's 'wear' record
            // lets it be worn, and an uppercase 'SKIP' record refuses the Boar.
            using (var session = new Session())
            {
                Assert.Contains("The Hare trophy can't be worn.", session.Run("hover TrophyHare", "key Y"));
                Assert.Contains("no trophy drawn", session.Run("look"));
            }
            using (var session = new Session("TrophyHare=wear", "TrophyBoar=SKIP"))
            {
                Assert.Contains("You put on the Hare trophy.", session.Run("hover TrophyHare", "key Y"));
                Assert.Contains("The Boar trophy can't be worn.", session.Run("hover TrophyBoar", "key Y"));
            }
        }

        [Fact]
        public void WearKeyIgnoresAnItemThatIsNoTrophy()
        {
            using var session = new Session();
            // Resin is not a trophy, so it draws no message and leaves nothing recorded as worn.
            var output = session.Run("give Resin", "hover Resin", "key Y");
            Assert.DoesNotContain("[message", output);
            Assert.Empty(Worn());
        }

        [Fact]
        public void RemoveKeyTakesItOffAnywhereOnlyOnceBound()
        {
            using var session = new Session();
            // The remove key is unbound by default, so U does nothing until the setting binds it.
            session.Run("hover TrophyBoar", "key Y", "close");
            Assert.DoesNotContain("take off", session.Run("key U"));
            session.Run("set Remove disguise key = U");
            Assert.Contains("You take off your disguise.", session.Run("key U"));
        }

        [Fact]
        public void KeysDoNothingWhileChatOrMapIsOpen()
        {
            using var session = new Session();
            // The first chat command opens chat and the second closes it. While chat or the
            // minimap is open, neither Y nor U shows any message.
            session.Run("set Remove disguise key = U", "hover TrophyBoar", "key Y", "chat");
            Assert.DoesNotContain("[message", session.Run("hover TrophyGreydwarf", "key Y", "key U"));
            session.Run("chat");
            Minimap.instance.m_open = true;
            Assert.DoesNotContain("[message", session.Run("key Y", "key U"));
            Minimap.instance.m_open = false;
            // With both closed, Y on the still-hovered Greydwarf trophy works again.
            Assert.Contains("You put on the Greydwarf trophy.", session.Run("key Y"));
        }

        [Fact]
        public void DisguiseComesBackAfterLoginAndEndsWhenTheTrophyLeaves()
        {
            using var session = new Session();
            // After relogging the trophy is drawn and fools Greydwarf again. Taking both trophies
            // away ends it within a waited second, and the next login draws nothing.
            session.Run("hover TrophyGreydwarf", "key Y", "relog");
            Assert.Contains("MoD_Trophy on Helmet_attach", session.Run("look"));
            Assert.Contains("Greydwarf: not an enemy", session.Run("enemy Greydwarf"));
            Assert.Contains("Your disguise is gone. The trophy left your inventory.", session.Run("take TrophyGreydwarf 2", "wait 1"));
            Assert.Contains("no trophy drawn", session.Run("relog", "look"));
        }

        [Fact]
        public void SavedTrophyNoLongerCarriedIsForgottenAtLogin()
        {
            using var session = new Session();
            session.Run("hover TrophyGreydwarf", "key Y");
            var inventory = Player.m_localPlayer.GetInventory();
            // Gone between two frames, so only the login can notice.
            inventory.RemoveItem(inventory.GetAllItems().First(i => i.m_dropPrefab.name == "TrophyGreydwarf"), 2);
            // The login finds the saved trophy missing and forgets it without a message.
            var output = session.Run("relog", "look");
            Assert.Contains("no trophy drawn", output);
            Assert.DoesNotContain("[message", output);
            Assert.Empty(Worn());
        }

        [Fact]
        public void EveryStackOfTheWornTrophyShowsTheMarker()
        {
            using var session = new Session();
            // Giving 19 more makes 20, which the inventory lists as a stack of 20 and a stack of
            // 1; both carry the marker.
            var lines = session.Run("give TrophyGreydwarf 19", "hover TrophyGreydwarf", "key Y", "inventory").Split('\n');
            var marked = lines.Where(l => l.Contains("[equipped marker]")).ToArray();
            Assert.Equal(new[] { "TrophyGreydwarf x20", "TrophyGreydwarf x1" }, marked.Select(l => l.Split(": ")[1].Split("  ")[0]));
        }

        [Fact]
        public void TooltipTellsWhatItFoolsItsTimeAndItsKey()
        {
            using var session = new Session();
            // Before wearing, the tooltip keeps the item's own text and adds what the trophy
            // fools, its three-minute time and the wear key.
            var tip = session.Run("tooltip TrophyGreydwarf");
            Assert.Contains("A hunter's trophy.", tip);
            Assert.Contains("Master of Disguise", tip);
            Assert.Contains("Fools: forest creatures", tip);
            Assert.Contains("Disguise time: 3m 00s (crumbles when it runs out)", tip);
            Assert.Contains("[Y]</color> Wear as disguise", tip);
            Assert.Contains("[Y]</color> Take off", session.Run("hover TrophyGreydwarf", "key Y", "tooltip TrophyGreydwarf"));
            // Creature mode names just the creature, while Faction mode names the faction text as
            // the default does.
            Assert.Contains("Fools: Greydwarf\n", session.Run("set Disguise mode = Creature", "tooltip TrophyGreydwarf"));
            Assert.Contains("Fools: forest creatures\n", session.Run("set Disguise mode = Faction", "tooltip TrophyGreydwarf"));
            // Boss trophies describe their biome, excluded ones are cosmetic and skipped ones
            // can't be worn. With disguise power off, the time line is gone.
            Assert.Contains("Fools: every creature in the Meadows (bosses excepted)", session.Run("tooltip TrophyEikthyr"));
            Assert.Contains("Cosmetic only. Nobody is fooled by this one.", session.Run("set Excluded trophies = TrophyBoar", "tooltip TrophyBoar"));
            Assert.Contains("Can't be worn.", session.Run("tooltip TrophyHare"));
            var cosmetic = session.Run("set Disguise power = false", "tooltip TrophySkeleton");
            Assert.Contains("Cosmetic (disguise power is off)", cosmetic);
            Assert.DoesNotContain("Disguise time", cosmetic);
        }

        /// <summary>
        /// Returns the worn trophy's name from custom data, or an empty string when none is
        /// recorded.
        /// </summary>
        private static string Worn()
        {
            return Player.m_localPlayer.m_customData.TryGetValue("TelmeRa.MasterOfDisguise.Trophy", out var worn) ? worn : "";
        }
    }
}
