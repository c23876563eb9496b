using System;
using System.IO;

namespace ToolManager
{
    /// <summary>
    /// Log file and small config files, both under %APPDATA%\TelneTor.
    /// </summary>
    public static class Logcat
    {
        private static readonly object LogLock = new object();

        private static string RootDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelneTor"); }
        }

        private static string ConfigDir
        {
            get { return Path.Combine(RootDir, "config"); }
        }

        public static void Log(string msg)
        {
            WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + msg);
        }

        public static void Log(Exception e)
        {
            Log(e?.ToString());
        }

        public static void WriteLine(string msg)
        {
            lock (LogLock)
            {
                try
                {
                    Directory.CreateDirectory(RootDir);
                    File.AppendAllText(Path.Combine(RootDir, "log.txt"), msg + Environment.NewLine);
                }
                catch { }
            }
        }

        /// <returns>the saved text, or null when the key was never saved</returns>
        public static string GetConfig(string key)
        {
            string path = Path.Combine(ConfigDir, key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <returns>the full path of the file written</returns>
        public static string SaveConfig(string key, string value)
        {
            Directory.CreateDirectory(ConfigDir);
            string path = Path.Combine(ConfigDir, key);
            File.WriteAllText(path, value ?? "");
            return path;
        }

        /// <summary>
        /// Drops the saved state of earlier tasks ("task" and "sys" files).
        /// </summary>
        public static void ClearPreTask()
        {
            if (!Directory.Exists(ConfigDir)) return;
            foreach (string file in Directory.GetFiles(ConfigDir))
            {
                string name = Path.GetFileName(file);
                if (name.StartsWith("task") || name.StartsWith("sys"))
                {
                    try { File.Delete(file); } catch (Exception e) { Log(e); }
                }
            }
        }
    }
}
