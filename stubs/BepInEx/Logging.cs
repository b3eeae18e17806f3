// Stand-in for the mod loader's log, written only for what the add-on and its example host call.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Write("Info", data);
        }

        public void LogWarning(object data)
        {
            Write("Warning", data);
        }

        /// One line per message, as the loader's console shows it: "[Info   :Source] text".
        private void Write(string level, object data)
        {
            Console.Out.WriteLine($"[{level,-7}:{_sourceName}] {data}");
        }
    }
}
