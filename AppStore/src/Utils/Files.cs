using System;
using System.IO;

namespace AppStore.Utils
{
    public static class Files
    {
        /// <summary>Where app packages are downloaded to.</summary>
        public static string AppDir
        {
            // Per-user application data folder; File.Create fails until CreateAppDir has made it.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelneTor", "apps"); }
        }

        public static void CreateAppDir()
        {
            Directory.CreateDirectory(AppDir);
        }
    }
}
