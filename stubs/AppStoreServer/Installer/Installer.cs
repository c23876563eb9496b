// Stand-in for an app's installer package, as the store stand-in serves it: run (silently with
// /S or not) it records its install in installed.txt beside itself and exits with 0.
using System;
using System.IO;

namespace StandInInstaller
{
    public static class Installer
    {
        public static int Main(string[] args)
        {
            string self = System.Reflection.Assembly.GetEntryAssembly().Location;
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "installed.txt"),
                Path.GetFileName(self) + " " + string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
    }
}
