using System;
using System.Collections.Generic;
using System.Linq;
using TelneTor.Pages.OldCom;
using TelneTor.Utils;

namespace TelneTor.MsgManager
{
    /// <summary>
    /// The old computer's selection: the file tree, users, apps and settings, the new computer's
    /// drives they go to, and the totals shown while choosing.
    /// </summary>
    public static class DataSelManager
    {
        /// <summary>The speed the needed time is estimated with, bytes a second.</summary>
        private const long EstimatedSpeed = 10 * 1024 * 1024;

        public static DataSelInfo TheDataSelInfo = new DataSelInfo();
        public static List<DriverInfo> RealTargetDrivers = new List<DriverInfo>();
        /// <summary>What DataOutPage shows: files by drive, then users, apps and settings.</summary>
        public static List<SubTitle> TheSubTitles = new List<SubTitle>();
        public static DirSelData TheShowDirSelData = null;
        public static readonly DirData UserNode = new DirData { DirName = "用户文件", Type = 3 };
        public static readonly DirData AppNode = new DirData { DirName = "应用", Type = 4 };
        public static readonly DirData SysNode = new DirData { DirName = "系统设置", Type = 5 };

        private static readonly object obj = new object();
        private static bool scanned = false;

        /// <summary>
        /// Scans this computer once (files, users, apps, settings), then takes the new computer's
        /// drives ("C,free;"), users ("name,path;") and installed apps ("name;").
        /// </summary>
        public static void CreateAllData(string drivers, string users, string apps, bool count)
        {
            lock (obj)
            {
                if (!scanned)
                {
                    FileManager.Instance.CreateRootDir();
                    var userManager = UserManager.Instance;
                    var sysManager = SysManager.Instance;
                    AppManager.Instance.LoadShowList();
                    scanned = true;
                }
                RealTargetDrivers = (drivers ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Split(',')).Select(d => new DriverInfo
                {
                    Name = d[0] + "盘",
                    Path = d[0] + ":\\",
                    Real = d[0] + ":\\",
                    FreeSize = d.Length > 1 ? long.Parse(d[1]) : 0,
                }).ToList();
                foreach (DirData root in FileManager.TheFiles)
                {
                    int same = RealTargetDrivers.FindIndex(d => d.Real == root.DirPath);
                    SetDrivers(root);
                    root.TargetDriver = same < 0 ? 0 : same;
                }

                var newUsers = (users ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Split(',')).Where(u => u.Length > 1).ToList();
                foreach (UserData user in UserManager.Instance.UserDataList)
                {
                    user.TargetPath = newUsers.FirstOrDefault(u => u[0] == user.Name)?[1] ?? SendFileManager.UserPath;
                    user.TargetDriver = string.IsNullOrEmpty(user.TargetPath) || user.TargetPath.Length < 3 ? null : user.TargetPath.Substring(0, 3);
                }

                var newApps = (apps ?? "").Split(';');
                foreach (AppShowInfo app in AppManager.Instance.TheAppShowList)
                {
                    app.HasInstalled = newApps.Contains(app.AppName);
                }

                TheSubTitles = new List<SubTitle>
                {
                    Title("文件", FileManager.TheFiles.ToArray()),
                    Title("用户", UserNode),
                    Title("应用", AppNode),
                    Title("系统设置", SysNode),
                };
                if (count) CountTheTotalSize(null);
            }
        }

        private static SubTitle Title(string title, params DirData[] nodes)
        {
            var sub = new SubTitle { Title = title };
            foreach (DirData node in nodes) sub.Items.Add(new DirSelData { DirInfo = node });
            return sub;
        }

        private static void SetDrivers(DirData node)
        {
            node.TargetDriverList = RealTargetDrivers;
            foreach (DirData child in node.ChildrenDir) SetDrivers(child);
            foreach (DirData child in node.ChildrenFile) child.TargetDriverList = RealTargetDrivers;
        }

        /// <summary>Shows this folder: its sub-folders become its items in the tree.</summary>
        public static void ChangeTheShowDirSelData(DirSelData data)
        {
            TheShowDirSelData = data;
            if (data.Items.Count == 0)
            {
                foreach (DirData dir in data.DirInfo.ChildrenDir) data.Items.Add(new DirSelData { DirInfo = dir });
            }
        }

        private static DriverInfo DriverOf(string root)
        {
            return RealTargetDrivers.FirstOrDefault(d => root != null && root.StartsWith(d.Real)) ?? RealTargetDrivers.FirstOrDefault();
        }

        private static DriverInfo DriverOf(DirData node)
        {
            var list = node.TargetDriverList;
            return list != null && node.TargetDriver >= 0 && node.TargetDriver < list.Count ? list[node.TargetDriver] : RealTargetDrivers.FirstOrDefault();
        }

        private static void Charge(DriverInfo driver, long size)
        {
            if (driver != null) driver.totalSize += size;
        }

        /// <summary>Bytes of the chosen part of the tree, charged to their drives as SendFileManager sends them.</summary>
        private static long Chosen(DirData node)
        {
            if (node.DirState == 0) return 0;
            if (node.DirState == 1 && (node.Type == 2 || node.Flag == 5))
            {
                Charge(DriverOf(node), node.Size);
                return node.Size;
            }
            return node.ChildrenFile.Sum(f => Chosen(f)) + node.ChildrenDir.Sum(d => Chosen(d));
        }

        private static int State(int chosen, int all)
        {
            return chosen == 0 ? 0 : chosen == all ? 1 : 2;
        }

        /// <summary>Recounts the totals, the needed time, what is sent and each drive's load.</summary>
        public static void CountTheTotalSize(DirData changed)
        {
            foreach (DriverInfo driver in RealTargetDrivers) driver.totalSize = 0;
            long total = FileManager.TheFiles.Sum(f => Chosen(f));

            var users = UserManager.Instance.UserDataList.Where(u => u.IsChecked == 1).ToList();
            foreach (UserData user in users) Charge(DriverOf(user.TargetDriver), user.Size);
            var apps = AppManager.Instance.TheAppShowList.Where(a => a.IsChecked).ToList();
            foreach (AppShowInfo app in apps)
            {
                Charge(DriverOf(app.TargetDriver), app.Size);
                Charge(RealTargetDrivers.FirstOrDefault(), GetTheAppInsSize(app));
            }
            var sys = SysManager.Instance.TheSysShowList.Where(s => s.IsChecked).ToList();
            foreach (SysShowInfo info in sys) Charge(RealTargetDrivers.FirstOrDefault(), info.Size);
            total += users.Sum(u => u.Size) + apps.Sum(a => a.Size) + sys.Sum(s => s.Size);

            UserNode.DirState = State(users.Count, UserManager.Instance.UserDataList.Count);
            AppNode.DirState = State(apps.Count, AppManager.Instance.TheAppShowList.Count);
            SysNode.DirState = State(sys.Count, SysManager.Instance.TheSysShowList.Count);
            TheDataSelInfo.TotalSize = total;
            TheDataSelInfo.TotalSizeStr = FileTools.GetSizeStr(total);
            bool any = total > 0 || users.Count + apps.Count + sys.Count > 0;
            TheDataSelInfo.NeedTime = any ? FileTools.GetNeedTime(total, EstimatedSpeed) : "";
            TheDataSelInfo.HasAppSend = apps.Count > 0;
            TheDataSelInfo.HasSysSend = sys.Count > 0;
            CheckDisk();
        }

        /// <summary>The space an app takes once installed, on the new computer's first drive.</summary>
        public static long GetTheAppInsSize(AppShowInfo app)
        {
            return AppManager.Instance.InsSize(app.AppName);
        }

        /// <summary>"" when every drive has room for its load, else which one lacks how much.</summary>
        public static string CheckDisk()
        {
            string error = "";
            foreach (DriverInfo driver in RealTargetDrivers.Where(d => d.totalSize > d.FreeSize))
            {
                error += driver.Name + "空间不足，还需" + FileTools.GetSizeStr(driver.totalSize - driver.FreeSize) + "；";
            }
            TheDataSelInfo.ErrorStr = error;
            return error;
        }
    }
}
