using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace TelneTor.Utils
{
    /// <summary>
    /// Drives, folders and profile paths of this computer, and the size, speed and time texts.
    /// </summary>
    public static class FileTools
    {
        /// <summary>Where this program downloads to; made when first asked.</summary>
        public static string MyDownload
        {
            get
            {
                string dir = Path.Combine(UserProfile, "Downloads", "MPCmover");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string UserProfile
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); }
        }

        /// <summary>The profile of the user on this computer: app data paths are mapped from it to the other computer's.</summary>
        public static string LocalProfile
        {
            get { return UserProfile; }
        }

        public static string Windows
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Windows); }
        }

        private static IEnumerable<DriveInfo> FixedDrives()
        {
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady
                && d.Name.Length == 3 && char.IsLetter(d.Name[0]) && d.Name.EndsWith(":\\"));
        }

        /// <returns>the letters of the fixed drives, such as "C"</returns>
        public static List<string> GetDrives()
        {
            return FixedDrives().Select(d => d.Name.Substring(0, 1)).ToList();
        }

        /// <returns>each fixed drive as "letter,free bytes;", such as "C,1024;D,2048;"</returns>
        public static string GetDrivesStr()
        {
            return string.Concat(FixedDrives().Select(d => d.Name.Substring(0, 1) + "," + d.AvailableFreeSpace + ";"));
        }

        public static List<string> GetDirFrom(string dirPath)
        {
            try
            {
                return new DirectoryInfo(dirPath).GetDirectories()
                    .Where(d => (d.Attributes & (FileAttributes.System | FileAttributes.ReparsePoint)) == 0)
                    .Select(d => d.Name).ToList();
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        public static List<string> GetFilesFrom(string dirPath)
        {
            try
            {
                return new DirectoryInfo(dirPath).GetFiles().Select(f => f.Name).ToList();
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        public static string GetSizeStr(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return (unit == 0 ? size.ToString("0") : size.ToString("0.##")) + units[unit];
        }

        public static string GetSizeStrPiece(long bytesPerSec)
        {
            return GetSizeStr(bytesPerSec);
        }

        public static string GetNeedTime(long remainingBytes, long bytesPerSec)
        {
            if (bytesPerSec <= 0) return "";
            long minutes = (remainingBytes / bytesPerSec + 59) / 60;
            if (minutes <= 1) return "1分钟";
            if (minutes < 60) return minutes + "分钟";
            return minutes / 60 + "小时" + (minutes % 60 > 0 ? minutes % 60 + "分钟" : "");
        }
    }

    public static class Power
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_POWER_STATUS
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS status);

        /// <returns>true when the computer runs on mains power (or can't tell)</returns>
        public static bool GetTheBatteryChanged()
        {
            try
            {
                return !GetSystemPowerStatus(out SYSTEM_POWER_STATUS status) || status.ACLineStatus != 0;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// The window message a second start sends to bring the running window forward, and the
    /// WM_COPYDATA layout.
    /// </summary>
    public static class ProMsg
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public static readonly uint msg = RegisterWindowMessage("MPCmover.ShowWindow");

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>Asks the running window to come forward.</summary>
        public static void ShowRunning()
        {
            PostMessage(new IntPtr(0xffff), msg, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
