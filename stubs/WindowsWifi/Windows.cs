// Stand-in for the Windows Runtime types the Wi-Fi code calls (Windows.Foundation, Windows.Devices.*,
// Windows.Networking.*): only the called members. Wi-Fi and tethering go through the device
// stand-in in Air.cs; Wi-Fi Direct has no peers here, so its events never fire.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Connectivity;
using WindowsWifiStandIn;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started, Completed, Canceled, Error }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncAction
    {
        TaskAwaiter GetAwaiter();
    }

    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
        TaskAwaiter<TResult> GetAwaiter();
    }

    internal class AsyncOp<T> : IAsyncOperation<T>, IAsyncAction
    {
        private readonly Task<T> task;

        public AsyncOp(Func<T> work)
        {
            task = Task.Run(work);
        }

        /// <summary>
        /// Blocks until the work ends. A Windows async operation throws instead when GetResults is
        /// called before it has completed.
        /// </summary>
        public T GetResults() => task.Result;
        public TaskAwaiter<T> GetAwaiter() => task.GetAwaiter();
        TaskAwaiter IAsyncAction.GetAwaiter() => ((Task)task).GetAwaiter();
    }
}

namespace Windows.Networking
{
    public class HostName
    {
    }

    public class EndpointPair
    {
    }
}

// These three namespaces are only imported by the code; a namespace exists for it by a type.
namespace Windows.Networking.Sockets { public class StreamSocket { } }
namespace Windows.Storage.Streams { public interface IBuffer { } }
namespace Windows.Security.Cryptography { public static class CryptographicBuffer { } }

namespace Windows.Networking.Connectivity
{
    public class ConnectionProfile
    {
    }

    public static class NetworkInformation
    {
        /// <summary>
        /// Always the same single profile, where Windows lists the machine's actual connection
        /// profiles.
        /// </summary>
        private static readonly IReadOnlyList<ConnectionProfile> Profiles = new[] { new ConnectionProfile() };
        public static IReadOnlyList<ConnectionProfile> GetConnectionProfiles() => Profiles;
    }
}

namespace Windows.Networking.NetworkOperators
{
    public enum TetheringOperationalState { Unknown, On, Off, InTransition }
    public enum TetheringOperationStatus { Success, Unknown, MobileBroadbandDeviceOff, WiFiDeviceOff }
    public enum TetheringWiFiBand { Auto, TwoPointFourGigahertz, FiveGigahertz }

    public class NetworkOperatorTetheringAccessPointConfiguration
    {
        public string Ssid { get; set; }
        public string Passphrase { get; set; }
        public TetheringWiFiBand Band { get; set; }
    }

    public class NetworkOperatorTetheringClient
    {
        public IReadOnlyList<HostName> HostNames { get; set; }
    }

    public class NetworkOperatorTetheringOperationResult
    {
        public TetheringOperationStatus Status { get; set; }
    }

    /// <summary>The Mobile Hotspot of one connection profile.</summary>
    public class NetworkOperatorTetheringManager
    {
        private static readonly Dictionary<ConnectionProfile, NetworkOperatorTetheringManager> Managers = new Dictionary<ConnectionProfile, NetworkOperatorTetheringManager>();
        private static bool noConnectionsTimeout = true;

        private NetworkOperatorTetheringAccessPointConfiguration config = new NetworkOperatorTetheringAccessPointConfiguration
        {
            Ssid = Environment.MachineName,
            Passphrase = "12345678",
        };
        private string startedSsid;

        public static NetworkOperatorTetheringManager CreateFromConnectionProfile(ConnectionProfile profile)
        {
            lock (Managers)
            {
                if (!Managers.TryGetValue(profile, out var manager)) Managers[profile] = manager = new NetworkOperatorTetheringManager();
                return manager;
            }
        }

        public TetheringOperationalState TetheringOperationalState
        {
            get { return startedSsid != null ? TetheringOperationalState.On : TetheringOperationalState.Off; }
        }

        public int ClientCount
        {
            get { return startedSsid == null ? 0 : Air.ClientCount(startedSsid); }
        }

        public IReadOnlyList<NetworkOperatorTetheringClient> GetTetheringClients()
        {
            // Each client gets an empty HostNames list, where Windows fills in the client's host
            // names.
            return Enumerable.Range(0, ClientCount).Select(i => new NetworkOperatorTetheringClient { HostNames = new HostName[0] }).ToList();
        }

        public NetworkOperatorTetheringAccessPointConfiguration GetCurrentAccessPointConfiguration()
        {
            return new NetworkOperatorTetheringAccessPointConfiguration { Ssid = config.Ssid, Passphrase = config.Passphrase, Band = config.Band };
        }

        public IAsyncAction ConfigureAccessPointAsync(NetworkOperatorTetheringAccessPointConfiguration configuration)
        {
            return new AsyncOp<bool>(() => { config = configuration; return true; });
        }

        public IAsyncOperation<NetworkOperatorTetheringOperationResult> StartTetheringAsync()
        {
            return new AsyncOp<NetworkOperatorTetheringOperationResult>(() =>
            {
                if (startedSsid != null) Air.StopHotspot(startedSsid);
                Air.StartHotspot(config.Ssid, config.Passphrase);
                startedSsid = config.Ssid;
                // Always reports Success. Windows can return failure statuses such as
                // WiFiDeviceOff.
                return new NetworkOperatorTetheringOperationResult { Status = TetheringOperationStatus.Success };
            });
        }

        public IAsyncOperation<NetworkOperatorTetheringOperationResult> StopTetheringAsync()
        {
            return new AsyncOp<NetworkOperatorTetheringOperationResult>(() =>
            {
                if (startedSsid != null) Air.StopHotspot(startedSsid);
                startedSsid = null;
                return new NetworkOperatorTetheringOperationResult { Status = TetheringOperationStatus.Success };
            });
        }

        /// <summary>
        /// Only the flag is kept. Nothing here turns the hotspot off when no client is connected.
        /// </summary>
        public static bool IsNoConnectionsTimeoutEnabled() => noConnectionsTimeout;
        public static void EnableNoConnectionsTimeout() => noConnectionsTimeout = true;
        public static void DisableNoConnectionsTimeout() => noConnectionsTimeout = false;
    }
}

namespace Windows.Devices.Radios
{
    public enum RadioKind { Other, WiFi, MobileBroadband, Bluetooth, FM }
    public enum RadioState { Unknown, On, Off, Disabled }
    public enum RadioAccessStatus { Unspecified, Allowed, DeniedByUser, DeniedBySystem }

    public class Radio
    {
        private static readonly Radio WiFiRadio = new Radio { Kind = RadioKind.WiFi, State = RadioState.On };

        public RadioKind Kind { get; private set; }
        public RadioState State { get; private set; }

        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            return new AsyncOp<IReadOnlyList<Radio>>(() => new[] { WiFiRadio });
        }

        public IAsyncOperation<RadioAccessStatus> SetStateAsync(RadioState value)
        {
            return new AsyncOp<RadioAccessStatus>(() => { State = value; return RadioAccessStatus.Allowed; });
        }
    }
}

namespace Windows.Devices.Enumeration
{
    public class DeviceInformation
    {
        public string Id { get; set; }
        public string Name { get; set; }

        /// <summary>The Wi-Fi adapter selector finds the one adapter; any other finds nothing.</summary>
        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            return new AsyncOp<DeviceInformationCollection>(() => new DeviceInformationCollection(
                aqsFilter == Windows.Devices.WiFi.WiFiAdapter.GetDeviceSelector()
                    ? new[] { new DeviceInformation { Id = "wifi0", Name = "Wi-Fi" } } : new DeviceInformation[0]));
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties)
        {
            return new DeviceWatcher();
        }
    }

    public class DeviceInformationUpdate
    {
    }

    public class DeviceInformationCollection : List<DeviceInformation>
    {
        public DeviceInformationCollection(IEnumerable<DeviceInformation> items) : base(items) { }
    }

    /// <summary>Finds no Wi-Fi Direct peer: Start ends the enumeration at once.</summary>
    public class DeviceWatcher
    {
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public void Start()
        {
            // Raised on the caller's thread before Start returns. Windows raises watcher events
            // asynchronously.
            EnumerationCompleted?.Invoke(this, null);
        }
    }
}

namespace Windows.Devices.WiFiDirect
{
    public enum WiFiDirectConnectionStatus { Disconnected, Connected }
    public enum WiFiDirectDeviceSelectorType { DeviceInterface, AssociationEndpoint }
    public enum WiFiDirectAdvertisementPublisherStatus { Created, Started, Stopped, Aborted }

    public class WiFiDirectDevice
    {
        public WiFiDirectConnectionStatus ConnectionStatus { get; private set; }
        public event TypedEventHandler<WiFiDirectDevice, object> ConnectionStatusChanged;

        public static IAsyncOperation<WiFiDirectDevice> FromIdAsync(string deviceId)
        {
            return new AsyncOp<WiFiDirectDevice>(() => new WiFiDirectDevice());
        }

        public IReadOnlyList<EndpointPair> GetConnectionEndpointPairs() => new EndpointPair[0];

        public static string GetDeviceSelector(WiFiDirectDeviceSelectorType type) => "WiFiDirect:" + type;
    }

    public class WiFiDirectAdvertisementPublisherStatusChangedEventArgs
    {
        public WiFiDirectAdvertisementPublisherStatus Status { get; set; }
    }

    public class WiFiDirectAdvertisementPublisher
    {
        public WiFiDirectAdvertisementPublisherStatus Status { get; private set; }
        public event TypedEventHandler<WiFiDirectAdvertisementPublisher, WiFiDirectAdvertisementPublisherStatusChangedEventArgs> StatusChanged;

        public void Start() => SetStatus(WiFiDirectAdvertisementPublisherStatus.Started);
        public void Stop() => SetStatus(WiFiDirectAdvertisementPublisherStatus.Stopped);

        private void SetStatus(WiFiDirectAdvertisementPublisherStatus status)
        {
            Status = status;
            StatusChanged?.Invoke(this, new WiFiDirectAdvertisementPublisherStatusChangedEventArgs { Status = status });
        }
    }

    public class WiFiDirectConnectionRequest
    {
        public DeviceInformation DeviceInformation { get; set; }
    }

    public class WiFiDirectConnectionRequestedEventArgs
    {
        private readonly WiFiDirectConnectionRequest request = new WiFiDirectConnectionRequest();
        public WiFiDirectConnectionRequest GetConnectionRequest() => request;
    }

    public class WiFiDirectConnectionListener
    {
        public event TypedEventHandler<WiFiDirectConnectionListener, WiFiDirectConnectionRequestedEventArgs> ConnectionRequested;
    }
}

namespace Windows.Devices.WiFi
{
    public enum WiFiAccessStatus { Unspecified, Allowed, DeniedByUser, DeniedBySystem }
    public enum WiFiReconnectionKind { Automatic, Manual }
    public enum WiFiConnectionStatus { UnspecifiedFailure, Success, AccessRevoked, InvalidCredential, NetworkNotAvailable, Timeout, UnsupportedAuthenticationProtocol }
    public enum WiFiNetworkKind { Any, Infrastructure, Adhoc }
    public enum WiFiPhyKind { Unknown, Ofdm, HT, Vht }

    public class NetworkSecuritySettings
    {
        public string NetworkAuthenticationType { get; set; }
        public string NetworkEncryptionType { get; set; }
    }

    public class WiFiAvailableNetwork
    {
        public string Ssid { get; set; }
        public bool IsWiFiDirect { get; set; }
        public WiFiNetworkKind NetworkKind { get; set; } = WiFiNetworkKind.Infrastructure;
        public TimeSpan BeaconInterval { get; set; } = TimeSpan.FromMilliseconds(102.4);
        public int ChannelCenterFrequencyInKilohertz { get; set; } = 2437000;
        public WiFiPhyKind PhyKind { get; set; } = WiFiPhyKind.HT;
        public NetworkSecuritySettings SecuritySettings { get; set; }
    }

    public class WiFiNetworkReport
    {
        public IReadOnlyList<WiFiAvailableNetwork> AvailableNetworks { get; set; } = new WiFiAvailableNetwork[0];
    }

    public class WiFiConnectionResult
    {
        public WiFiConnectionStatus ConnectionStatus { get; set; }
    }

    public class WiFiAdapter
    {
        public WiFiNetworkReport NetworkReport { get; private set; } = new WiFiNetworkReport();

        public static IAsyncOperation<WiFiAccessStatus> RequestAccessAsync()
        {
            return new AsyncOp<WiFiAccessStatus>(() => WiFiAccessStatus.Allowed);
        }

        public static string GetDeviceSelector() => "WiFiAdapter";

        public static IAsyncOperation<WiFiAdapter> FromIdAsync(string deviceId)
        {
            return new AsyncOp<WiFiAdapter>(() => new WiFiAdapter());
        }

        public IAsyncAction ScanAsync()
        {
            return new AsyncOp<bool>(() =>
            {
                NetworkReport = new WiFiNetworkReport
                {
                    AvailableNetworks = Air.Scan().Select(n => new WiFiAvailableNetwork
                    {
                        Ssid = n.Ssid,
                        SecuritySettings = new NetworkSecuritySettings { NetworkAuthenticationType = "RsnaPsk", NetworkEncryptionType = "Ccmp" },
                    }).ToList(),
                };
                return true;
            });
        }

        /// <summary>No credential is given, so only a network without a passphrase joins.</summary>
        public IAsyncOperation<WiFiConnectionResult> ConnectAsync(WiFiAvailableNetwork availableNetwork, WiFiReconnectionKind reconnectionKind)
        {
            return new AsyncOp<WiFiConnectionResult>(() => new WiFiConnectionResult
            {
                ConnectionStatus = Station.Connect(availableNetwork.Ssid, "", availableNetwork.Ssid) ? WiFiConnectionStatus.Success : WiFiConnectionStatus.InvalidCredential,
            });
        }
    }
}
