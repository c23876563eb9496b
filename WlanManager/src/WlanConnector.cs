/*
 * Scans for Wi-Fi networks and connects to one through the Windows WiFiAdapter API. GetWifiPoint
 * sets up the shared adapter through ScanStart on first use and scans through ScanReal. It then
 * keeps only the networks that WlanCreator maps to LinkData, each carrying its live network
 * object. Connect later hands that network to the same adapter. ScanStart must have succeeded
 * before ScanReal or Connect is called, because both dereference firstWiFiAdapter without a null
 * check. The remaining handlers only log asynchronous or network-status results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFi;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Connectivity;
using ToolManager;
using static WlanManager.WlanLinker;

namespace WlanManager
{
    public class WlanConnector
    {

        /// <summary>
        /// Shared adapter set by ScanStart. It stays null when access is denied or no device is
        /// found, and once set, later calls reuse it instead of requesting access again.
        /// </summary>
        public static WiFiAdapter firstWiFiAdapter = null;

        public static WiFiAvailableNetwork wiFiAvailableNetwork;

        /// <summary>
        /// Returns null when adapter setup or the scan fails, and an empty list when the scan finds
        /// no named networks. Otherwise it returns only the matched networks, so callers must tell
        /// null (failure) apart from empty (nothing usable).
        /// </summary>
        public static async Task<List<LinkData>> GetWifiPoint()
        {
            List<LinkData> list = new List<LinkData>();
            // Adapter setup runs only while no adapter is held; after it succeeds, later calls go
            // straight to scanning.
            if (firstWiFiAdapter == null)
            {
                if (!await ScanStart())
                {
                    return null;
                }
            }
            List<WiFiAvailableNetwork> networks = await ScanReal();
            if (networks == null)
            {
                return null;
            }
            if (networks.Count == 0)
            {
                return list;
            }
            foreach (WiFiAvailableNetwork network in networks)
            {
                // A network is kept only when WlanCreator returns settings for its SSID. The live
                // network object is attached so that Connect can pass it to ConnectAsync.
                LinkData point = WlanCreator.GetLinkRealPointFrom(network.Ssid);
                if (point != null)
                {
                    point.point = network;
                    list.Add(point);
                }
            }
            return list;
        }

        private static async void StopConnect()
        {

        }
        public static async Task<bool> ScanStart()
        {
            // Access must be granted before the adapter can be enumerated or used, so any other
            // status ends setup with false.
            WiFiAccessStatus status = await WiFiAdapter.RequestAccessAsync();
            if (status != WiFiAccessStatus.Allowed)
            {
                Logcat.Log("WiFiAccessStatus.Allowed NOTT");
                return false;
            }
            DeviceInformationCollection devices = await DeviceInformation.FindAllAsync(WiFiAdapter.GetDeviceSelector());
            // When several adapters exist, the first one enumerated is used. With none,
            // firstWiFiAdapter keeps its previous value, and the return value reports whether an
            // adapter is held.
            if (devices.Count >= 1)
            {
                firstWiFiAdapter = await WiFiAdapter.FromIdAsync(devices[0].Id);
            }
            Logcat.Log("WiFiAccessStatus.firstWiFiAdapter " + firstWiFiAdapter?.ToString());
            return firstWiFiAdapter != null;
        }
        public static async Task<List<WiFiAvailableNetwork>> ScanReal()
        {
            try
            {
                // ScanAsync refreshes NetworkReport. A failure is logged and reported as null
                // instead of being thrown.
                await firstWiFiAdapter.ScanAsync();
            }
            catch (Exception ex)
            {
                Logcat.Log(ex.Message);
                return null;
            }
            List<WiFiAvailableNetwork> resultcollection = new List<WiFiAvailableNetwork>();
            foreach (WiFiAvailableNetwork wifiAvailableNetwork in firstWiFiAdapter.NetworkReport.AvailableNetworks)
            {
                // Entries without an SSID cannot be matched by name in GetWifiPoint, so they are
                // dropped here.
                if (!String.IsNullOrEmpty(wifiAvailableNetwork.Ssid))
                {
                    resultcollection.Add(wifiAvailableNetwork);
                    Logcat.Log("Ssid==" + wifiAvailableNetwork.Ssid + "=IsWiFiDirect=="
                    + wifiAvailableNetwork.IsWiFiDirect
                    + "=NetworkKind=" + wifiAvailableNetwork.NetworkKind
                    + "=BeaconInterval=" + wifiAvailableNetwork.BeaconInterval
                    + "=ChannelCenterFrequencyInKilohertz=" + wifiAvailableNetwork.ChannelCenterFrequencyInKilohertz
                    + "=PhyKind=" + wifiAvailableNetwork.PhyKind
                    + "=NetworkAuthenticationType=" + wifiAvailableNetwork.SecuritySettings.NetworkAuthenticationType
                    + "=NetworkEncryptionType=" + wifiAvailableNetwork.SecuritySettings.NetworkEncryptionType);
                }
            }
            return resultcollection;
        }
        /// <summary>
        /// 存在此方法才显示success
        /// </summary>
        public static void AsyncOperationCompletedHandler<TResult>([In] IAsyncOperation<TResult> asyncInfo, [In] AsyncStatus asyncStatus)
        {
            // Only a completed operation has a result; an error or cancel is logged by its status.
            var m = asyncStatus == AsyncStatus.Completed ? asyncInfo.GetResults() as WiFiConnectionResult : null;

            Logcat.Log("asyncStatus =" + asyncStatus.ToString());
            Logcat.Log("result =" + m?.ConnectionStatus.ToString());
        }

        public static void TypedEventHandler<TSender, TResult>([In] TSender sender, [In] TResult args)
        {
        }
        public static void NetworkStatusChangedEventHandler([In] object sender)
        {
            // An empty profile list means the device has no network connection at all, and only
            // that case is logged.
            if (NetworkInformation.GetConnectionProfiles().Count == 0)
            {
                Logcat.Log("TypedEventHandler");
            }
        }

        /// <summary>
        /// The Manual reconnection kind stops Windows from rejoining this network on its own after
        /// the link drops. data.point must hold a WiFiAvailableNetwork set by GetWifiPoint, or the
        /// cast throws.
        /// </summary>
        public static async Task<WiFiConnectionResult> Connect(LinkData data)
        {
            StopConnect();
            var result = await firstWiFiAdapter.ConnectAsync((WiFiAvailableNetwork)data.point, WiFiReconnectionKind.Manual);
            Logcat.Log("result ConnectionStatus ==" + result.ConnectionStatus);

            return result;
        }

    }
}
