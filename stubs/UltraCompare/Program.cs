// A plain stand-in for UltraCompare's uc.exe: it prints the arguments it was started with and
// appends them as one line to uc.log beside it; --install registers it as UltraCompare's installer does.
namespace UltraCompare
{
    using System;
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;

    /// <summary>
    /// The stand-in for uc.exe.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Logs the arguments, or registers this folder as UltraCompare's with --install.
        /// </summary>
        /// <param name="args">The arguments.</param>
        public static void Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (args.Length == 1 && args[0] == "--install")
            {
                string path = folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\uc.exe", "Path", path);
                Console.WriteLine("UltraCompare registered at " + path);
                return;
            }

            string line = string.Join(" ", args.Select(arg => arg.Contains(" ") ? "\"" + arg + "\"" : arg));
            Console.WriteLine("uc.exe " + line);
            File.AppendAllText(Path.Combine(folder, "uc.log"), line + Environment.NewLine);
        }
    }
}
