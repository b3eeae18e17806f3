/*
 * Checks, through commands typed into the example host, which creatures treat the player as an
 * enemy once a trophy is worn. It covers how disguise mode, the boss-trophy biome settings,
 * excluded trophies and the animal switch change that, and that aggravated or tamed creatures
 * ignore the disguise. It also checks that the trophy map is built once per scene and warns of an
 * uncovered faction, and that hitting a fooled creature breaks the disguise for a timed spell.
 * Each test opens its own Session and reads answers only from the text its Run calls return.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace MasterOfDisguise.Tests
{
    /// Creatures fooled by the disguise, the trophy map, and breaking it by attacking.
    public class FoolTests
    {
        [Fact]
        public void WornTrophyFoolsItsAlliesAndNotTheirEnemies()
        {
            using var session = new Session();
            // Hovering the trophy and pressing Y wears it. The four queries then expect the
            // Greydwarf trophy to fool Greydwarf and Troll, but not Skeleton or Boar.
            var output = session.Run("hover TrophyGreydwarf", "key Y", "enemy Greydwarf", "enemy Troll", "enemy Skeleton", "enemy Boar");
            Assert.Contains("Greydwarf: not an enemy", output);
            Assert.Contains("Troll: not an enemy", output);
            Assert.Contains("Skeleton: enemy", output);
            Assert.Contains("Boar: enemy", output);
        }

        [Fact]
        public void EachDisguiseModeReachesItsOwnCreatures()
        {
            using var session = new Session();
            // Under the default mode a Skeleton trophy also fools Surtling. Faction mode stops
            // that while Skeleton stays fooled, and Creature mode narrows a Greydwarf trophy to
            // Greydwarf alone, so Troll turns hostile again.
            session.Run("hover TrophySkeleton", "key Y");
            Assert.Contains("Surtling: not an enemy", session.Run("enemy Surtling"));
            Assert.Contains("Surtling: enemy", session.Run("set Disguise mode = Faction", "enemy Surtling"));
            Assert.Contains("Skeleton: not an enemy", session.Run("enemy Skeleton"));
            session.Run("set Disguise mode = Creature", "hover TrophyGreydwarf", "key Y");
            Assert.Contains("Troll: enemy", session.Run("enemy Troll"));
            Assert.Contains("Greydwarf: not an enemy", session.Run("enemy Greydwarf"));
        }

        [Fact]
        public void BossTrophyFoolsEveryoneInItsBiomeButBosses()
        {
            using var session = new Session();
            // Eikthyr's trophy fools Greydwarf and Skeleton where the player stands, but the boss
            // Eikthyr itself stays an enemy.
            var output = session.Run("hover TrophyEikthyr", "key Y", "enemy Greydwarf", "enemy Skeleton", "enemy Eikthyr");
            Assert.Contains("Greydwarf: not an enemy", output);
            Assert.Contains("Skeleton: not an enemy", output);
            Assert.Contains("Eikthyr: enemy", output);
            // Moving to BlackForest ends the fooling until the biome list maps TrophyEikthyr to
            // BlackForest. Turning the biome setting off then ends it even there.
            Assert.Contains("Greydwarf: enemy", session.Run("biome BlackForest", "enemy Greydwarf"));
            Assert.Contains("Greydwarf: not an enemy", session.Run("set Boss trophy biomes = TrophyEikthyr:BlackForest", "enemy Greydwarf"));
            Assert.Contains("Greydwarf: enemy", session.Run("set Boss trophies fool their biome = false", "enemy Greydwarf"));
        }

        [Fact]
        public void BossBiomeListTakesBothSeparatorsAnyCaseAndWarnsOfABadBiome()
        {
            using var session = new Session();
            session.Run("hover TrophyEikthyr", "key Y", "biome Swamp");
            // The list mixes ';' and ',' and lower case, yet trophyeikthyr:swamp still matches the
            // worn trophy in the Swamp. The unknown biome only yields a warning that names its
            // trophy.
            var output = session.Run("set Boss trophy biomes = TrophyX:Nowhere; trophyeikthyr:swamp,TrophyY:Plains", "enemy Greydwarf");
            Assert.Contains("Greydwarf: not an enemy", output);
            Assert.Contains("[Warning:Master of Disguise] Boss trophy biomes: 'Nowhere' isn't a biome (for TrophyX).", output);
            // Remapping to Meadows while standing in the Swamp makes Greydwarf hostile again, so
            // the new list takes the place of the earlier one.
            Assert.Contains("Greydwarf: enemy", session.Run("set Boss trophy biomes = TrophyEikthyr:Meadows", "enemy Greydwarf"));
        }

        [Fact]
        public void UnlistedBossTrophyTakesTheModdedBossBiome()
        {
            using var session = new Session();
            // With only TrophyTheElder listed, the worn TrophyEikthyr is unlisted. Greydwarf stays
            // hostile until Modded boss trophies names Meadows.
            session.Run("hover TrophyEikthyr", "key Y", "set Boss trophy biomes = TrophyTheElder:BlackForest");
            Assert.Contains("Greydwarf: enemy", session.Run("enemy Greydwarf"));
            Assert.Contains("Greydwarf: not an enemy", session.Run("set Modded boss trophies = Meadows", "enemy Greydwarf"));
        }

        [Fact]
        public void ExcludedTrophiesAndAnimalsWhenOffFoolNobody()
        {
            using var session = new Session();
            // The exclusion list matches trophygreydwarf regardless of case. An excluded Greydwarf
            // trophy leaves Greydwarf hostile.
            session.Run("set Excluded trophies = TrophyBoar; trophygreydwarf", "hover TrophyGreydwarf", "key Y");
            Assert.Contains("Greydwarf: enemy", session.Run("enemy Greydwarf"));
            // An empty value clears the list, so a Boar trophy fools boars until Animal disguises
            // is turned off.
            session.Run("set Excluded trophies = ", "hover TrophyBoar", "key Y");
            Assert.Contains("Boar: not an enemy", session.Run("enemy Boar"));
            Assert.Contains("Boar: enemy", session.Run("set Animal disguises = false", "enemy Boar"));
        }

        [Fact]
        public void AggravatedOrTamedCreatureIsNotFooled()
        {
            using var session = new Session();
            session.Run("hover TrophyGreydwarf", "key Y");
            // The spawned creature is found by its clone name so the test can set its AI and tame
            // flags directly.
            var greydwarf = Object.FindObjectsByType<Character>(FindObjectsSortMode.None).First(c => c.name == "Greydwarf(Clone)");
            greydwarf.GetBaseAI().m_aggravated = true;
            Assert.Contains("Greydwarf: enemy", session.Run("enemy Greydwarf"));
            // Aggravation is cleared first so the tame flag is seen on its own.
            greydwarf.GetBaseAI().m_aggravated = false;
            greydwarf.m_tamed = true;
            Assert.Contains("Greydwarf: enemy", session.Run("enemy Greydwarf"));
        }

        [Fact]
        public void TrophyMapIsBuiltOncePerSceneAndWarnsOfAnUncoveredFaction()
        {
            using var session = new Session();
            // The map message must appear exactly once per Run, here on the first scene.
            var first = session.Run("hover TrophyGreydwarf", "key Y", "enemy Greydwarf", "enemy Troll");
            Assert.Single(first.Split('\n'), l => l.Contains("Mapped 8 trophies to creatures."));
            Assert.DoesNotContain("[Warning", first);
            // A config change, then a menu-and-play scene reload, still gives one build message.
            // Excluding TrophySurtling leaves the Demon faction uncovered, so the rebuilt map
            // warns about it.
            var again = session.Run("set Excluded trophies = TrophySurtling", "enemy Greydwarf", "menu", "play", "enemy Greydwarf");
            Assert.Single(again.Split('\n'), l => l.Contains("Mapped 8 trophies to creatures."));
            Assert.Contains("Faction Demon", again);
            Assert.Contains("no wearable trophy fools this faction", again);
        }

        [Fact]
        public void HittingAFooledCreatureBreaksTheDisguiseForAWhile()
        {
            using var session = new Session();
            session.Run("hover TrophyGreydwarf", "key Y", "close");
            // A hit on a fooled creature breaks the disguise for 60 seconds and Greydwarf turns
            // hostile. A second hit during the break prints no new break message.
            Assert.Contains("Your disguise is broken! (60s)", session.Run("hit Greydwarf"));
            Assert.Contains("Greydwarf: enemy", session.Run("enemy Greydwarf"));
            Assert.DoesNotContain("broken", session.Run("hit Greydwarf"));
            // Waiting 61 seconds outlasts the 60-second break, so the disguise returns with its
            // message.
            var after = session.Run("wait 61", "enemy Greydwarf");
            Assert.Contains("Your disguise holds again.", after);
            Assert.Contains("Greydwarf: not an enemy", after);
        }

        [Fact]
        public void HittingAnUnfooledCreatureOrWithBreakingOffBreaksNothing()
        {
            using var session = new Session();
            session.Run("hover TrophyGreydwarf", "key Y");
            // A Greydwarf trophy doesn't fool Skeleton, so hitting it breaks nothing. With Break
            // on attack off, even hitting the fooled Greydwarf leaves the disguise whole.
            Assert.DoesNotContain("broken", session.Run("hit Skeleton"));
            Assert.DoesNotContain("broken", session.Run("set Break on attack = false", "hit Greydwarf"));
            Assert.Contains("Greydwarf: not an enemy", session.Run("enemy Greydwarf"));
        }
    }
}
