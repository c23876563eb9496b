using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TelneTor.Pages.OldCom;
using TelneTor.Utils;
using ToolManager;

namespace TelneTor.MsgManager
{
    /// <summary>
    /// The system settings of the catalogue (Data\settings.txt). On the old computer each is listed
    /// with the files that carry it; on the new computer the list pushed as config "sys"+task is
    /// applied, one by one.
    /// </summary>
    public class SysManager
    {
        public delegate void SysSetCallback(string state, int index);

        private const string NetConfig = "网络配置";

        private static SysManager instance = null;
        private static readonly object obj = new object();

        public static SysManager Instance
        {
            get
            {
                lock (obj)
                {
                    return instance ?? (instance = new SysManager());
                }
            }
        }

        public BindingList<SysShowInfo> TheSysShowList = new BindingList<SysShowInfo>();

        /// <summary>Where the Wi-Fi profiles are exported to and imported from.</summary>
        private static string WlanDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelneTor", "wlan"); }
        }

        private SysManager()
        {
            foreach (string[] f in Catalog.Read("settings.txt"))
            {
                List<string> files = f[0] == NetConfig ? ExportWlanProfiles() : new List<string>();
                TheSysShowList.Add(new SysShowInfo
                {
                    SysName = f[0],
                    ErroTip = f[1],
                    Icon = "pack://application:,,,/MPCmover;component/Resource/icon_dir_set.png",
                    DataPath = files,
                    Size = files.Sum(p => Catalog.SizeOf(p)),
                });
            }
        }

        private static bool Netsh(string arguments)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo("netsh.exe", arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                Logcat.Log("netsh " + arguments + " " + e.Message);
                return false;
            }
        }

        private static List<string> ExportWlanProfiles()
        {
            try
            {
                if (Directory.Exists(WlanDir)) Directory.Delete(WlanDir, true);
                Directory.CreateDirectory(WlanDir);
                Netsh("wlan export profile folder=\"" + WlanDir + "\" key=clear");
                return Directory.GetFiles(WlanDir, "*.xml").ToList();
            }
            catch (Exception e)
            {
                Logcat.Log(e);
                return new List<string>();
            }
        }

        /// <summary>
        /// Applies the checked settings of the pushed list, telling the index of each before it is
        /// done, and the list's count at the end.
        /// </summary>
        public void SetTheSysInfo(SysSetCallback callback)
        {
            string json = Logcat.GetConfig("sys" + Properties.Settings.Default.LastMigId);
            var list = (List<SysShowInfo>)json.JsonToObject(new List<SysShowInfo>()) ?? new List<SysShowInfo>();
            for (int i = 0; i < list.Count; i++)
            {
                callback(list[i].SysName, i);
                if (list[i].IsChecked && list[i].SysName == NetConfig)
                {
                    foreach (string file in list[i].DataPath ?? new List<string>())
                    {
                        string local = Path.Combine(WlanDir, Path.GetFileName(file.Replace('\\', Path.DirectorySeparatorChar)));
                        if (!Netsh("wlan add profile filename=\"" + local + "\" user=all"))
                        {
                            Logcat.Log("SetTheSysInfo failed " + local);
                        }
                    }
                }
            }
            callback("系统设置完成", list.Count);
        }
    }
}
