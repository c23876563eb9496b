using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AppStore.InterFace;
using AppStore.Utils;
using Microsoft.Win32;

namespace AppStore.Apps
{
    /// <summary>
    /// Downloads an app's package and installs it by running it silently, reporting through the
    /// callback: 1 with the percent while downloading, 3 while installing, then 4 or 6.
    /// </summary>
    public class AppDownload
    {
        private readonly AppTaskCallBack callBack;
        private readonly List<Thread> downloadThreads = new List<Thread>();
        private readonly List<Thread> installThreads = new List<Thread>();

        public AppDownload(AppTaskCallBack callBack)
        {
            this.callBack = callBack;
        }

        /// <summary>
        /// Starts the download and install on a background thread and returns at once; the thread
        /// is tracked so AbortAllDownloadThread can reach it.
        /// </summary>
        public void CheckAndDoTask(AppInfo info)
        {
            var thread = new Thread(() => DoTask(info)) { IsBackground = true };
            lock (downloadThreads) downloadThreads.Add(thread);
            thread.Start();
        }

        private void DoTask(AppInfo info)
        {
            // Without a fileName the package is saved as appName + ".exe" in Files.AppDir, so an
            // app "Foo" becomes "Foo.exe".
            string path = Path.Combine(Files.AppDir, string.IsNullOrEmpty(info.fileName) ? info.appName + ".exe" : info.fileName);
            int last = -1;
            bool ok = new FileDownTask(info.downloadUrl, path).Run((percent, piece) =>
            {
                // Only a change of percent is passed on, so many reads within one percent give one
                // callback; piece then holds only the bytes of the read that moved the percent.
                if (percent == last) return;
                last = percent;
                callBack(info.appName, percent, 1, 0, piece);
            });
            if (!ok)
            {
                // A failed download sends no further callback to the caller; the network error
                // goes to PlugManager instead.
                PlugManager.GetInstance().SetNetError(true, true);
                return;
            }
            // The thread moves between the lists before installing, so AbortAllDownloadThread no
            // longer reaches a running install and AbortAllInstallThread does.
            lock (downloadThreads) downloadThreads.Remove(Thread.CurrentThread);
            lock (installThreads) installThreads.Add(Thread.CurrentThread);
            callBack(info.appName, 100, 3, 0, 0);
            bool installed = Install(path);
            lock (installThreads) installThreads.Remove(Thread.CurrentThread);
            // State 4 with error 0 after a clean install, otherwise state 6 with error 3.
            callBack(info.appName, 100, installed ? 4 : 6, installed ? 0 : 3, 0);
        }

        private static bool Install(string package)
        {
            // Any exception but ThreadAbortException counts as a failed install; an abort is left
            // to end the thread without a final callback.
            try
            {
                // "/S" is passed for a silent install, and CreateNoWindow keeps a console window
                // from showing.
                using (var process = Process.Start(new ProcessStartInfo(package, "/S") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    // Only exit code 0 counts as installed.
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Console.WriteLine("Install " + package + " " + e.Message);
                return false;
            }
        }

        /// <summary>The install folder of the app named so, from the uninstall entries, or null.</summary>
        public string CheckAppPath(string name)
        {
            foreach (var app in InstalledApps())
            {
                // Exact, case-sensitive match on DisplayName; the first entry wins, and its folder
                // is null when the entry has no InstallLocation.
                if (name.Equals(app.Key)) return app.Value;
            }
            return null;
        }

        /// <summary>The programs of the uninstall entries (machine and user): display name and install folder.</summary>
        public static List<KeyValuePair<string, string>> InstalledApps()
        {
            var apps = new List<KeyValuePair<string, string>>();
            // Both hives and both registry views are read, so 32-bit and 64-bit entries appear;
            // one program can be listed more than once.
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    try
                    {
                        using (var root = RegistryKey.OpenBaseKey(hive, view))
                        using (var uninstall = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                        {
                            // A missing Uninstall key in one hive or view is skipped; continue
                            // still disposes root.
                            if (uninstall == null) continue;
                            foreach (string sub in uninstall.GetSubKeyNames())
                            {
                                using (var app = uninstall.OpenSubKey(sub))
                                {
                                    // Entries without a string DisplayName are left out.
                                    if (app?.GetValue("DisplayName") is string name)
                                    {
                                        apps.Add(new KeyValuePair<string, string>(name, app.GetValue("InstallLocation") as string));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An error in one hive or view is logged and the others are still read.
                        Console.WriteLine("InstalledApps " + e.Message);
                    }
                }
            }
            return apps;
        }

        public void AbortAllDownloadThread()
        {
            AbortAll(downloadThreads);
        }

        public void AbortAllInstallThread()
        {
            AbortAll(installThreads);
        }

        /// <summary>
        /// Abort is tried on every thread in the list, and a failure on one does not stop the rest;
        /// the threads stay in the list.
        /// </summary>
        private static void AbortAll(List<Thread> threads)
        {
            lock (threads)
            {
                foreach (var thread in threads)
                {
                    try { thread.Abort(); } catch { }
                }
            }
        }

        /// <summary>
        /// Forgets the tracked threads without stopping them.
        /// </summary>
        public void ClearDownloadList()
        {
            lock (downloadThreads) downloadThreads.Clear();
            lock (installThreads) installThreads.Clear();
        }
    }
}
