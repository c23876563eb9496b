using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Windows.Devices.Radios;
using ToolManager;

namespace WlanManager
{
    // 旧机：扫描、连接新机热点，结束后恢复原来的网络
    public class WlanLinker
    {
        public class LinkData
        {
            public string name;
            public string ssid;
            public string code;
            public string word;
            public object point;
        }

        public class WIFISSID
        {
            public string SSID;
            public string profileNames;
            public WlanClient.WlanInterface wlanInterface;
        }

        public delegate void WiFiDirectAdListener(WlanCreator.WiFiAdvertMessage state);

        public delegate void WiFiConnectHandler(int state);

        private static WlanClient client = null;
        private static WiFiConnectHandler WiFiConnectListener = null;
        private static string PreProfile = null;
        private static string TempProfile = null;

        private static WlanClient.WlanInterface Interface
        {
            get
            {
                if (client == null) client = new WlanClient();
                return client.Interfaces.FirstOrDefault();
            }
        }

        public static void SetWiFiConnectListener(WiFiConnectHandler listener)
        {
            WiFiConnectListener = listener;
        }

        public static Task<bool> CheckWifiHas()
        {
            return WlanConnector.ScanStart();
        }

        /// <summary>
        /// Makes sure there is a Wi-Fi adapter and its radio is on; returns "" (after telling the
        /// listener WifiNone) when there is none. Earlier hotspot profiles (prePoints) are kept
        /// for reuse.
        /// </summary>
        public static async Task<string> GetWifiPointPre(WiFiDirectAdListener listener, List<string> prePoints)
        {
            Logcat.Log("GetWifiPointPre prePoints==" + string.Join(",", prePoints));
            if (!await CheckWifiHas() || Interface == null)
            {
                listener?.Invoke(WlanCreator.WiFiAdvertMessage.WifiNone);
                return "";
            }
            foreach (var radio in await Radio.GetRadiosAsync())
            {
                if (radio.Kind == RadioKind.WiFi && radio.State == RadioState.Off)
                {
                    listener?.Invoke(WlanCreator.WiFiAdvertMessage.WifiOpening);
                    await radio.SetStateAsync(RadioState.On);
                    listener?.Invoke(WlanCreator.WiFiAdvertMessage.WifiOpen);
                }
            }
            return Interface.info.interfaceGuid.ToString();
        }

        /// <summary>
        /// The creator hotspots in sight: null when Wi-Fi can't be used, empty when none.
        /// </summary>
        public static List<LinkData> GetWifiPoint(int scanCount, bool first)
        {
            try
            {
                var wlanInterface = Interface;
                if (wlanInterface == null) return null;
                var list = new List<LinkData>();
                foreach (var network in wlanInterface.GetAvailableNetworkList(0))
                {
                    LinkData point = WlanCreator.GetLinkRealPointFrom(network.dot11Ssid);
                    if (point == null || list.Any(p => p.ssid == point.ssid)) continue;
                    point.point = new WIFISSID { SSID = network.dot11Ssid, profileNames = network.dot11Ssid, wlanInterface = wlanInterface };
                    list.Add(point);
                }
                return list;
            }
            catch (Exception e)
            {
                Logcat.Log(e);
                return null;
            }
        }

        public static Task GetWifiPointForce()
        {
            return Task.Run(() => Interface?.Scan());
        }

        /// <summary>
        /// Makes a WPA2-PSK profile for the hotspot, connects and waits; true when connected.
        /// </summary>
        public static bool ConnectToSSID(WIFISSID ssid, string password)
        {
            try
            {
                var wlanInterface = ssid.wlanInterface;
                if (wlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                {
                    string current = wlanInterface.CurrentConnection.profileName;
                    if (current != TempProfile) PreProfile = current;
                }
                string name = SecurityElement.Escape(ssid.profileNames);
                string xml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">"
                    + "<name>" + name + "</name><SSIDConfig><SSID><name>" + SecurityElement.Escape(ssid.SSID) + "</name></SSID></SSIDConfig>"
                    + "<connectionType>ESS</connectionType><connectionMode>manual</connectionMode><MSM><security>"
                    + "<authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption>"
                    + "<sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>" + SecurityElement.Escape(password)
                    + "</keyMaterial></sharedKey></security></MSM></WLANProfile>";
                wlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, xml, true);
                TempProfile = ssid.profileNames;
                wlanInterface.WlanConnectionNotification -= OnConnectionNotification;
                wlanInterface.WlanConnectionNotification += OnConnectionNotification;
                return wlanInterface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Infrastructure, ssid.profileNames, 20000);
            }
            catch (Exception e)
            {
                Logcat.Log(e);
                return false;
            }
        }

        private static void OnConnectionNotification(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {
            Logcat.Log("WlanConnectionNotification==" + notifyData.notificationCode);
            if (notifyData.notificationCode == Wlan.WlanNotificationCodeAcm.ConnectionComplete)
            {
                WiFiConnectListener?.Invoke(1);
            }
            else if (notifyData.notificationCode == Wlan.WlanNotificationCodeAcm.Disconnected)
            {
                WiFiConnectListener?.Invoke(2);
            }
        }

        public static void RemoveConnectNotifi(WIFISSID ssid)
        {
            ssid.wlanInterface.WlanConnectionNotification -= OnConnectionNotification;
        }

        public static void DelTempLink()
        {
            if (TempProfile == null) return;
            try
            {
                Interface?.DeleteProfile(TempProfile);
            }
            catch (Exception e)
            {
                Logcat.Log(e);
            }
            TempProfile = null;
        }

        /// <summary>
        /// Leaves the creator hotspot if this computer is joined to one.
        /// </summary>
        public static void StopWifiIf()
        {
            try
            {
                var wlanInterface = Interface;
                if (wlanInterface == null || wlanInterface.InterfaceState != Wlan.WlanInterfaceState.Connected) return;
                if (WlanCreator.GetLinkRealPointFrom(wlanInterface.CurrentConnection.ssid) == null) return;
                wlanInterface.WlanConnectionNotification -= OnConnectionNotification;
                Wlan.WlanDisconnect(client.clientHandle, wlanInterface.info.interfaceGuid, IntPtr.Zero);
            }
            catch (Exception e)
            {
                Logcat.Log(e);
            }
        }

        /// <summary>
        /// Drops the hotspot profile and goes back to the network in use before.
        /// </summary>
        public static void ResetWifi()
        {
            var wlanInterface = Interface;
            if (wlanInterface == null) return;
            wlanInterface.WlanConnectionNotification -= OnConnectionNotification;
            DelTempLink();
            if (PreProfile == null) return;
            try
            {
                wlanInterface.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, PreProfile);
            }
            catch (Exception e)
            {
                Logcat.Log(e);
            }
            PreProfile = null;
        }
    }
}
