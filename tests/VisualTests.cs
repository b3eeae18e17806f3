/*
 * Checks how the worn trophy is drawn and fitted. The look command reports attach point, size and
 * helmet state as the size, cap, helmet and show settings change, and a prefab mesh shrinks the
 * drawn size. Fits made in fit mode are saved and read back by a new Session. Fit.Parse turns text
 * into offset, bone and clamped scale, falling back to Fit.Default on malformed text.
 */
using System.IO;
using System.Linq;
using TelmeRa.MasterOfDisguise;
using UnityEngine;
using Xunit;

namespace MasterOfDisguise.Tests
{
    /// The trophy drawn on the character, fit mode and the fits file.
    public class VisualTests
    {
        [Fact]
        public void TrophyIsDrawnOnTheHeadAtItsSizeWithTheHelmetHidden()
        {
            using var session = new Session();
            var look = session.Run("hover TrophyGreydwarf", "key Y", "look");
            Assert.Contains("MoD_Trophy on Helmet_attach", look);
            Assert.Contains("size 0.4 m", look);
            Assert.Contains("helmet hidden", look);
            // Doubling the size setting takes 0.4 m to 0.8 m, and a 30 cm cap then gives 0.6 m.
            Assert.Contains("size 0.8 m", session.Run("set Trophy size (%) = 200", "look"));
            Assert.Contains("size 0.6 m", session.Run("set Size cap (cm) = 30", "look"));
            Assert.Contains("helmet shown", session.Run("set Hide helmet while disguised = false", "look"));
            var hidden = session.Run("set Show trophy on head = false", "look");
            Assert.Contains("no trophy drawn", hidden);
            Assert.Contains("helmet shown", hidden);
            // The settings are put back, cap of 0 included, before the Deer trophy is measured at
            // its own 0.7 m.
            session.Run("set Show trophy on head = true", "set Trophy size (%) = 100", "set Size cap (cm) = 0");
            var deer = session.Run("hover TrophyDeer", "key Y", "look");
            Assert.Contains("MoD_Trophy on Helmet_attach", deer);
            Assert.Contains("size 0.7 m", deer);
        }

        [Fact]
        public void TrophyIsShrunkToItsAttachPartsShareOfThePrefab()
        {
            using var session = new Session();
            var prefab = ObjectDB.instance.GetItemPrefab("TrophyGreydwarf");
            // Giving the prefab a mesh with bounds of 0.8 by 0.3 by 0.25 takes the drawn size from
            // 0.4 m down to 0.2 m.
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(0.8f, 0.3f, 0.25f)) };
            prefab.AddComponent<MeshRenderer>();
            Assert.Contains("size 0.2 m", session.Run("hover TrophyGreydwarf", "key Y", "look"));
        }

        [Fact]
        public void FitMadeInFitModeIsSavedToTheFileAndLoadedAgain()
        {
            string[] fits;
            using (var session = new Session())
            {
                // Fit mode refuses to open with nothing worn.
                Assert.Contains("Wear a trophy first, then fit it.", session.Run("key F7"));
                session.Run("hover TrophyGreydwarf", "key Y", "close", "key F7");
                var before = session.Run("look");
                // Holding UpArrow a second moves the trophy, so the look text changes. B then
                // moves it onto the Spine2 bone, saved with a trailing Back.
                Assert.NotEqual(before, session.Run("wait 1 UpArrow", "look"));
                Assert.Contains("MoD_Trophy on Spine2", session.Run("key B", "look"));
                Assert.Contains("Trophy fit saved.", session.Run("key F7"));
                fits = File.ReadAllLines(session.FitsPath);
                Assert.Single(fits, l => l.StartsWith("TrophyGreydwarf=") && l.EndsWith(",Back"));
            }
            // A new session seeded with the saved lines draws the trophy on Spine2 again.
            using (var session = new Session(fits))
            {
                Assert.Contains("MoD_Trophy on Spine2", session.Run("hover TrophyGreydwarf", "key Y", "look"));
            }
        }

        [Fact]
        public void ResetFitEqualToTheBuiltInOneLeavesNoLine()
        {
            // The stored fit ends in 1.5, which scales the usual 0.4 m to 0.6 m. Resetting makes
            // the fit equal to the built-in one, so closing writes no line for it.
            using var session = new Session("TrophyGreydwarf=0,0.1,0.2,0,0,0,1.5");
            Assert.Contains("pivot at (0, 0.38, 0)", session.Run("hover TrophyGreydwarf", "key Y", "close", "look"));
            Assert.Contains("size 0.6 m", session.Run("look"));
            Assert.Contains("Trophy fit reset.", session.Run("key F7", "key Backspace"));
            session.Run("key F7");
            Assert.DoesNotContain(File.ReadAllLines(session.FitsPath), l => l.StartsWith("TrophyGreydwarf"));
        }

        [Fact]
        public void FitTextReadsBothFormsAndFallsBackOnBadText()
        {
            // Seven numbers give the offset, three further values and the scale. An optional
            // eighth field names the bone, trimmed and matched without case. Head is left out when
            // serialized, while other bones are written.
            var fit = Fit.Parse("0.1,-0.2,0.3,10,20,30,1.5");
            Assert.Equal(new Vector3(0.1f, -0.2f, 0.3f), fit.Offset);
            Assert.Equal(AttachPoint.Head, fit.Bone);
            Assert.Equal("0.1,-0.2,0.3,10,20,30,1.5", fit.Serialize());
            Assert.Equal("0,0,0,0,0,0,1,Hips", Fit.Parse("0,0,0,0,0,0,1, hips ").Serialize());
            // An unknown bone name falls back to Head.
            Assert.Equal(AttachPoint.Head, Fit.Parse("0,0,0,0,0,0,1,Tail").Bone);
            // A non-number or a missing field yields Fit.Default. Scale is clamped, so 9 becomes 5
            // and 0 becomes 0.1.
            Assert.Equal(Fit.Default.Serialize(), Fit.Parse("0,0,x,0,0,0,1").Serialize());
            Assert.Equal(Fit.Default.Serialize(), Fit.Parse("0,0,0,0,0,1").Serialize());
            Assert.Equal(5f, Fit.Parse("0,0,0,0,0,0,9").Scale);
            Assert.Equal(0.1f, Fit.Parse("0,0,0,0,0,0,0").Scale);
        }

        [Fact]
        public void FitsFileSkipsCommentsAndBadLines()
        {
            // Comment, blank, equals-less and nameless lines are skipped, so Greydwarf stays at
            // 0.4 m. 'TrophyBoar = skip' still refuses the Boar, so spaces around the name and
            // value are tolerated.
            using var session = new Session("# a comment", "", "no equals sign", "=0,0,0,0,0,0,2", "TrophyBoar = skip");
            Assert.Contains("The Boar trophy can't be worn.", session.Run("hover TrophyBoar", "key Y"));
            Assert.Contains("size 0.4 m", session.Run("hover TrophyGreydwarf", "key Y", "look"));
        }

        [Fact]
        public void BoneTheSkeletonLacksFallsBackToTheHeadWithAWarning()
        {
            using var session = new Session("TrophyGreydwarf=0,0,0,0,0,0,1,LeftArm");
            // Destroying LeftForeArm leaves the stored LeftArm fit without its bone, so wearing
            // falls back to Helmet_attach with a warning.
            var arm = Player.m_localPlayer.GetComponentsInChildren<Transform>(true).First(t => t.name == "LeftForeArm");
            Object.Destroy(arm.gameObject);
            var output = session.Run("hover TrophyGreydwarf", "key Y", "look");
            Assert.Contains("Couldn't find the 'LeftForeArm' bone for LeftArm; using the head instead.", output);
            Assert.Contains("MoD_Trophy on Helmet_attach", output);
        }

        [Fact]
        public void HelmetShowsAgainWhenTheTrophyComesOff()
        {
            using var session = new Session();
            Assert.Contains("helmet hidden", session.Run("hover TrophyGreydwarf", "key Y", "look"));
            // Pressing Y again takes the trophy off, and the helmet shows.
            Assert.Contains("helmet shown", session.Run("key Y", "look"));
        }
    }
}
