using System;
using System.IO;
using Example;

namespace MasterOfDisguise.Tests
{
    /// One run of the example host: the add-on loaded as the loader does into a fresh config folder,
    /// the world built, commands typed, and everything printed captured. Disposing takes off what is
    /// worn (the add-on keeps the running count of the worn trophy in a static) and unloads.
    internal sealed class Session : IDisposable
    {
        public readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "mod-test-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter _out = new StringWriter();
        private readonly TextWriter _console = System.Console.Out;
        private Host _host;

        public Session(params string[] fitsFile)
        {
            Directory.CreateDirectory(ConfigPath);
            if (fitsFile.Length > 0)
            {
                File.WriteAllLines(FitsPath, fitsFile);
            }
            System.Console.SetOut(_out);
            _host = new Host(ConfigPath);
        }

        public string FitsPath => Path.Combine(ConfigPath, "TelmeRa.MasterOfDisguise.fits.txt");

        /// Runs the commands and returns what they printed.
        public string Run(params string[] commands)
        {
            int start = _out.GetStringBuilder().Length;
            foreach (var command in commands)
            {
                _host.Run(command);
            }
            return _out.ToString().Substring(start);
        }

        public string Output => _out.ToString();

        public void Dispose()
        {
            Run("play");
            if (Player.m_localPlayer != null && Player.m_localPlayer.m_customData.TryGetValue("TelmeRa.MasterOfDisguise.Trophy", out var worn))
            {
                Run("give " + worn, "hover " + worn, "key Y");
            }
            _host.Quit();
            System.Console.SetOut(_console);
            Directory.Delete(ConfigPath, true);
        }
    }
}
