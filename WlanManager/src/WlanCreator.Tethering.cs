using System;
using System.Threading.Tasks;
using Windows.Networking.NetworkOperators;
using ToolManager;

namespace WlanManager
{
    public partial class WlanCreator
    {
        /// <summary>
        /// Keeps the user's own hotspot settings in userApConfig, then opens the hotspot with this
        /// SSID and passphrase; null when it can't.
        /// </summary>
        private static async Task<NetworkOperatorTetheringOperationResult> StartWiFiAsync(string ssid, string passphrase)
        {
            try
            {
                var manager = NetworkOperatorTetheringManager;
                if (manager == null) return null;
                if (userApConfig == null)
                {
                    userApConfig = manager.GetCurrentAccessPointConfiguration();
                    TimeoutEnabled = NetworkOperatorTetheringManager.IsNoConnectionsTimeoutEnabled();
                }
                NetworkOperatorTetheringManager.DisableNoConnectionsTimeout();
                if (manager.TetheringOperationalState == TetheringOperationalState.On)
                {
                    await manager.StopTetheringAsync();
                }
                await manager.ConfigureAccessPointAsync(new NetworkOperatorTetheringAccessPointConfiguration { Ssid = ssid, Passphrase = passphrase });

                WiFiDirectPublisher.StatusChanged -= OnPublisherStatusChanged;
                WiFiDirectPublisher.StatusChanged += OnPublisherStatusChanged;
                WiFiDirectPublisher.Start();
                WiFiDirectListener.ConnectionRequested -= OnDirectConnectionRequested;
                WiFiDirectListener.ConnectionRequested += OnDirectConnectionRequested;

                var result = await manager.StartTetheringAsync();
                if (result.Status == TetheringOperationStatus.Success)
                {
                    CreateDeviceOnConnectionStatusChanged();
                }
                return result;
            }
            catch (Exception e)
            {
                Logcat.Log(e);
                return null;
            }
        }
    }
}
