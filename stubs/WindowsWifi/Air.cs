// Stand-in for the Wi-Fi device itself, shared by the Windows Runtime and native Wi-Fi stand-ins
// in this folder. A started hotspot is a small file under the temp folder (SSID and passphrase),
// so a scan in any process on this machine sees it; a station joined to it leaves a marker file
// beside it, which the hotspot counts as its clients, and watches the hotspot file so that
// stopping the hotspot disconnects it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace WindowsWifiStandIn
{
    public class AirNetwork
    {
        public string Ssid;
        public string Passphrase;
        public string File;
    }

    public static class Air
    {
        public static string Folder
        {
            get
            {
                string dir = Path.Combine(Path.GetTempPath(), "WindowsWifiStandIn");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        private static string FileOf(string ssid)
        {
            return Path.Combine(Folder, BitConverter.ToString(Encoding.UTF8.GetBytes(ssid)).Replace("-", "") + ".ap");
        }

        public static void StartHotspot(string ssid, string passphrase)
        {
            File.WriteAllLines(FileOf(ssid), new[] { ssid, passphrase ?? "" }, Encoding.UTF8);
        }

        public static void StopHotspot(string ssid)
        {
            string file = FileOf(ssid);
            foreach (string sta in Directory.GetFiles(Folder, Path.GetFileName(file) + ".*.sta"))
            {
                try { File.Delete(sta); } catch { }
            }
            try { File.Delete(file); } catch { }
        }

        public static int ClientCount(string ssid)
        {
            return Directory.GetFiles(Folder, Path.GetFileName(FileOf(ssid)) + ".*.sta").Length;
        }

        public static List<AirNetwork> Scan()
        {
            var list = new List<AirNetwork>();
            foreach (string file in Directory.GetFiles(Folder, "*.ap"))
            {
                try
                {
                    string[] lines = File.ReadAllLines(file, Encoding.UTF8);
                    list.Add(new AirNetwork { Ssid = lines[0], Passphrase = lines.Length > 1 ? lines[1] : "", File = file });
                }
                catch { }
            }
            return list;
        }

        public static AirNetwork Find(string ssid)
        {
            return Scan().FirstOrDefault(n => n.Ssid == ssid);
        }
    }

    /// <summary>
    /// This computer's Wi-Fi interface: the network it is joined to, if any.
    /// </summary>
    public static class Station
    {
        public static readonly Guid InterfaceGuid = Guid.NewGuid();
        public static string ConnectedSsid;
        public static string ConnectedProfile;
        private static string marker;

        /// <summary>Raised with true on connect and false on disconnect.</summary>
        public static event Action<bool> ConnectionChanged;

        public static bool Connect(string ssid, string key, string profile)
        {
            AirNetwork network = Air.Find(ssid);
            if (network == null || network.Passphrase != (key ?? "")) return false;
            Disconnect();
            ConnectedSsid = ssid;
            ConnectedProfile = profile;
            string mine = network.File + "." + Guid.NewGuid().ToString("N") + ".sta";
            File.WriteAllText(mine, "");
            marker = mine;
            new Thread(() =>
            {
                while (marker == mine && File.Exists(network.File)) Thread.Sleep(300);
                if (marker == mine) Lost();
            }) { IsBackground = true }.Start();
            ConnectionChanged?.Invoke(true);
            return true;
        }

        public static void Disconnect()
        {
            if (marker == null) return;
            try { File.Delete(marker); } catch { }
            Lost();
        }

        private static void Lost()
        {
            marker = null;
            ConnectedSsid = null;
            ConnectedProfile = null;
            ConnectionChanged?.Invoke(false);
        }
    }
}
