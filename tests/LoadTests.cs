/*
 * Loads the Plugin component the way the mod loader would: on a GameObject named BepInEx_Manager,
 * into a temporary config path, with console output captured. It then checks the config sections
 * written, the load message, and that Harmony patches exist until that object is destroyed.
 */
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using TelmeRa.MasterOfDisguise;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MasterOfDisguise.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoaderLoadsWritesConfigAndUnpatchesOnDestroy()
        {
            var config = Path.Combine(Path.GetTempPath(), "mod-load-" + System.Guid.NewGuid().ToString("N"));
            var console = System.Console.Out;
            var log = new StringWriter();
            System.Console.SetOut(log);
            try
            {
                Paths.ConfigPath = config;
                var loader = new GameObject("BepInEx_Manager");
                loader.AddComponent<Plugin>();

                // Only the section headers are compared, in the order the file lists them.
                var cfg = File.ReadAllLines(Path.Combine(config, "TelmeRa.MasterOfDisguise.cfg"));
                Assert.Equal(new[] { "[1 - General]", "[2 - Breaking the disguise]", "[3 - Visuals]", "[4 - Keys]", "[5 - The cost]" },
                    cfg.Where(l => l.StartsWith("[")).ToArray());
                Assert.Contains("Master of Disguise 1.0.0 loaded.", log.ToString());
                Assert.True(Harmony.HasAnyPatches(Plugin.Guid));

                Object.Destroy(loader);
                Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
            }
            finally
            {
                // The console is restored and the temporary folder removed even when an assertion
                // fails.
                System.Console.SetOut(console);
                Directory.Delete(config, true);
            }
        }
    }
}
