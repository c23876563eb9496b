// Stand-in for the native Wi-Fi wrapper over wlanapi.dll (WlanClient, Wlan) that WlanCreator and
// WlanLinker call: one interface, backed by the device stand-in in Air.cs. Profiles are kept by
// name in this process; a profile's XML gives its SSID and passphrase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WindowsWifiStandIn;

namespace WlanManager
{
    public static class Wlan
    {
        public enum WlanInterfaceState { NotReady, Connected, AdHocNetworkFormed, Disconnecting, Disconnected, Associating, Discovering, Authenticating }
        public enum WlanConnectionMode { Profile, TemporaryProfile, DiscoverySecure, DiscoveryUnsecure, Auto, Invalid }
        public enum Dot11BssType { Infrastructure = 1, Independent = 2, Any = 3 }
        [Flags]
        public enum WlanConnectionFlags { HiddenNetwork = 1, AdhocJoinOnly = 2, IgnorePrivacyBit = 4, EapolPassthrough = 8 }
        [Flags]
        public enum WlanProfileFlags { AllUser = 0, GroupPolicy = 1, User = 2 }
        [Flags]
        public enum WlanGetAvailableNetworkFlags { IncludeAllAdhocProfiles = 1, IncludeAllManualHiddenProfiles = 2 }
        public enum WlanNotificationCodeAcm { ConnectionComplete = 10, Disconnected = 21 }

        public struct WlanConnectionParameters
        {
            public WlanConnectionMode wlanConnectionMode;
            public string profile;
            public Dot11BssType dot11BssType;
            public WlanConnectionFlags flags;
        }

        public struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
        }

        public struct WlanConnectionAttributes
        {
            public string profileName;
            public string ssid;
        }

        public struct WlanAvailableNetwork
        {
            public string dot11Ssid;
        }

        public struct WlanNotificationData
        {
            public WlanNotificationCodeAcm notificationCode;
        }

        public struct WlanConnectionNotificationData
        {
        }

        public static int WlanConnect(IntPtr clientHandle, Guid interfaceGuid, ref WlanConnectionParameters connectionParameters, IntPtr pReserved)
        {
            return WlanClient.TheInterface.ConnectByProfile(connectionParameters.profile) ? 0 : 1168;
        }

        public static int WlanDisconnect(IntPtr clientHandle, Guid interfaceGuid, IntPtr reserved)
        {
            Station.Disconnect();
            return 0;
        }

        public static void ThrowIfError(int win32ErrorCode)
        {
            if (win32ErrorCode != 0) throw new System.ComponentModel.Win32Exception(win32ErrorCode);
        }
    }

    public class WlanClient
    {
        internal static readonly WlanInterface TheInterface = new WlanInterface();

        public IntPtr clientHandle = new IntPtr(1);

        public WlanInterface[] Interfaces
        {
            get { return new[] { TheInterface }; }
        }

        public class WlanInterface
        {
            public delegate void WlanConnectionNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData);

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            public Wlan.WlanInterfaceInfo info = new Wlan.WlanInterfaceInfo { interfaceGuid = Station.InterfaceGuid };

            private readonly Dictionary<string, KeyValuePair<string, string>> profiles = new Dictionary<string, KeyValuePair<string, string>>();

            internal WlanInterface()
            {
                Station.ConnectionChanged += up => WlanConnectionNotification?.Invoke(new Wlan.WlanNotificationData
                {
                    notificationCode = up ? Wlan.WlanNotificationCodeAcm.ConnectionComplete : Wlan.WlanNotificationCodeAcm.Disconnected,
                }, new Wlan.WlanConnectionNotificationData());
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get { return Station.ConnectedSsid != null ? Wlan.WlanInterfaceState.Connected : Wlan.WlanInterfaceState.Disconnected; }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    if (Station.ConnectedSsid == null) throw new System.ComponentModel.Win32Exception(0x0000139F);
                    return new Wlan.WlanConnectionAttributes { profileName = Station.ConnectedProfile, ssid = Station.ConnectedSsid };
                }
            }

            /// <summary>
            /// Scan does nothing in this stub, unlike the real wrapper, which asks the driver to
            /// start a new scan.
            /// </summary>
            public void Scan()
            {
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                return Air.Scan().Select(n => new Wlan.WlanAvailableNetwork { dot11Ssid = n.Ssid }).ToArray();
            }

            /// <summary>Keeps the profile named in the XML, with its SSID and keyMaterial.</summary>
            public void SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                XElement root = XElement.Parse(profileXml);
                string Value(string name) => root.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
                string profile = root.Elements().First(e => e.Name.LocalName == "name").Value;
                if (!overwrite && profiles.ContainsKey(profile)) throw new System.ComponentModel.Win32Exception(183);
                profiles[profile] = new KeyValuePair<string, string>(root.Descendants().First(e => e.Name.LocalName == "SSID").Elements().First(e => e.Name.LocalName == "name").Value, Value("keyMaterial") ?? "");
            }

            /// <summary>
            /// A name that was never set is silently ignored here, whereas the real call throws.
            /// </summary>
            public void DeleteProfile(string profileName)
            {
                profiles.Remove(profileName);
            }

            /// <summary>
            /// connectTimeout is ignored and the result is returned at once, whereas the real
            /// wrapper waits up to the timeout for a connection notification.
            /// </summary>
            public bool ConnectSynchronously(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, int connectTimeout)
            {
                return ConnectByProfile(profile);
            }

            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                ConnectByProfile(profile);
            }

            internal bool ConnectByProfile(string profile)
            {
                return profile != null && profiles.TryGetValue(profile, out var p) && Station.Connect(p.Key, p.Value, profile);
            }
        }
    }
}
