using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AppStore.Apps;
using AppStore.InterFace;
using TelneTor.Data;
using TelneTor.Dialog;
using TelneTor.Utils;
using ToolManager;

namespace TelneTor.MsgManager
{
    /// <summary>An app of the old computer that can be moved.</summary>
    public class AppShowInfo : AppBindInfo
    {
        public string AppName { get; set; }
        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged(new PropertyChangedEventArgs("IsChecked")); }
        }
        /// <summary>The app is already on the new computer.</summary>
        public bool HasInstalled { get; set; }
        public string IconImg { get; set; }
        public List<string> DataPath { get; set; }
        /// <summary>Drive root its data goes to; null means the first drive.</summary>
        public string TargetDriver { get; set; }
        public long Size { get; set; }
    }

    /// <summary>An app installed on the new computer.</summary>
    public class OutAppInfo
    {
        public string AppName { get; set; }
    }

    /// <summary>
    /// The apps of the catalogue (Data\apps.txt): on the old computer the ones here to move, on the
    /// new computer the ones installed, installed from the app store on request.
    /// </summary>
    public class AppManager
    {
        public delegate void OneAppTaskComplete(MsgSigAppInfo info);
        public delegate void AppTaskComplete(MsgAppInfo info);

        private class CatalogApp
        {
            public string Name, Keyword, Process, TargetDir;
            public List<string> DataPath;
            public long InsSize;
        }

        private static AppManager instance = null;
        private static readonly object obj = new object();

        public static AppManager Instance
        {
            get
            {
                lock (obj)
                {
                    return instance ?? (instance = new AppManager());
                }
            }
        }

        public BindingList<AppShowInfo> TheAppShowList = new BindingList<AppShowInfo>();
        private readonly List<CatalogApp> catalog;
        private List<OutAppInfo> installedList = null;
        private bool scanning = false;

        private AppManager()
        {
            catalog = Catalog.Read("apps.txt").Select(f => new CatalogApp
            {
                Name = f[0],
                Keyword = f[1],
                Process = f[2],
                DataPath = f[3].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Environment.ExpandEnvironmentVariables).ToList(),
                TargetDir = Environment.ExpandEnvironmentVariables(f[4]),
                InsSize = long.Parse(f[5]) * 1024 * 1024,
            }).ToList();
        }

        private List<CatalogApp> Installed()
        {
            var names = AppDownload.InstalledApps().Select(a => a.Key).ToList();
            return catalog.Where(a => names.Any(n => n.StartsWith(a.Keyword))).ToList();
        }

        /// <summary>
        /// Old computer: lists the catalogue's apps that are installed here or have data here; a
        /// chat-history entry comes with its app.
        /// </summary>
        public void LoadShowList()
        {
            var installed = Installed();
            var here = catalog.Where(a => installed.Contains(a) || a.DataPath.Any(p => Directory.Exists(p) || File.Exists(p))).ToList();
            foreach (var app in catalog.Where(a => a.Name.EndsWith("聊天记录") && here.Any(h => a.Name.StartsWith(h.Name))))
            {
                if (!here.Contains(app)) here.Add(app);
            }
            TheAppShowList.Clear();
            foreach (var app in catalog.Where(here.Contains))
            {
                TheAppShowList.Add(new AppShowInfo
                {
                    AppName = app.Name,
                    AppRealName = app.Name,
                    IconImg = "pack://application:,,,/MPCmover;component/Resource/icon_dir_app.png",
                    DataPath = app.DataPath.Where(p => Directory.Exists(p) || File.Exists(p)).ToList(),
                    Size = app.DataPath.Sum(p => Catalog.SizeOf(p)),
                });
            }
        }

        public long InsSize(string name)
        {
            return catalog.FirstOrDefault(a => a.Name == name)?.InsSize ?? 0;
        }

        /// <summary>
        /// New computer: the catalogue's apps installed here, or null while they are being looked
        /// up; refresh looks again.
        /// </summary>
        public List<OutAppInfo> GetTheAppList(bool refresh)
        {
            lock (obj)
            {
                if (refresh) installedList = null;
                if (installedList == null && !scanning)
                {
                    scanning = true;
                    new Thread(() =>
                    {
                        var list = Installed().Select(a => new OutAppInfo { AppName = a.Name }).ToList();
                        lock (obj)
                        {
                            installedList = list;
                            scanning = false;
                        }
                    }) { IsBackground = true }.Start();
                }
                return installedList;
            }
        }

        public void StopDownload()
        {
            PlugManager.GetInstance().DealKill();
        }

        /// <summary>Old computer: ends the app so its data files can be read.</summary>
        public void CloseTheAppTask(string name)
        {
            var app = catalog.FirstOrDefault(a => a.Name == name);
            if (app == null) return;
            foreach (var process in System.Diagnostics.Process.GetProcessesByName(app.Process))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch (Exception e)
                {
                    Logcat.Log(e);
                }
            }
        }

        /// <summary>Where the app's data goes on this (new) computer.</summary>
        private string DataTarget(string name)
        {
            string dir = catalog.FirstOrDefault(a => a.Name == name)?.TargetDir;
            return string.IsNullOrEmpty(dir) ? FileTools.LocalProfile : dir;
        }

        /// <summary>
        /// New computer: installs the app from the store (or finds it installed), forwards the
        /// progress, and reports the result once: suc 1 with the data folder, or 0.
        /// </summary>
        public void StartInstallApp(string appName, DownloadCallBack callBack, OneAppTaskComplete complete)
        {
            bool has = (GetTheAppList(false) ?? new List<OutAppInfo>()).Any(a => a.AppName == appName);
            bool finished = false;
            var plug = PlugManager.GetInstance();
            plug.SetCallBack((name, process, downPro, piece, size, total, state, errorCode) =>
            {
                lock (obj)
                {
                    if (finished) return;
                    bool end = name == appName && (state == 4 || state == 6);
                    if (!end && name != "")
                    {
                        callBack?.Invoke(name, process, downPro, piece, size, total, state, errorCode);
                        return;
                    }
                    finished = true;
                }
                complete(new MsgSigAppInfo { name = appName, path = DataTarget(appName), suc = state == 4 && name == appName ? 1 : 0, pro = 100 });
            });
            plug.StartAppDownload(has ? new string[0] : new[] { appName }, has ? new[] { appName } : null);
        }

        /// <summary>
        /// The older whole-list path: nothing is left to install here, so it reports the data
        /// folders at once.
        /// </summary>
        public void StartInstallAppList(DownloadCallBack callBack, AppTaskComplete complete)
        {
            complete(new MsgAppInfo
            {
                qqDataPath = DataTarget("QQ"),
                wechatDataPath = DataTarget("微信"),
                localPath = FileTools.LocalProfile,
                sucApp = "",
                failApp = "",
            });
        }
    }

    /// <summary>The data files shipped beside the program (Data\*.txt), one entry a line, fields split by '|'.</summary>
    internal static class Catalog
    {
        public static List<string[]> Read(string file)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", file);
            return File.ReadAllLines(path).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split('|')).ToList();
        }

        /// <summary>Bytes of a file, or of all files under a folder (links not followed).</summary>
        public static long SizeOf(string path)
        {
            try
            {
                if (File.Exists(path)) return new FileInfo(path).Length;
                var dir = new DirectoryInfo(path);
                if (!dir.Exists || (dir.Attributes & FileAttributes.ReparsePoint) != 0) return 0;
                return dir.GetFiles().Sum(f => f.Length) + dir.GetDirectories().Sum(d => SizeOf(d.FullName));
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
