using System.IO;

namespace Example
{
    /// The start: loads the add-on as the loader does into the config folder named by the first
    /// argument (BepInEx/config under the current folder by default), then runs one command a line
    /// from standard input until its end or "quit".
    public static class Program
    {
        public static void Main(string[] args)
        {
            var config = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
            var host = new Host(config);
            string line;
            while ((line = System.Console.ReadLine()) != null && host.Run(line))
            {
            }
            host.Quit();
        }
    }
}
