// Stand-in for the Rssdp SSDP library, which no registry here serves. It holds only the members
// that SocketManager calls (TcpCreator publishes, TcpScaner searches) and speaks plain SSDP over
// UDP multicast 239.255.255.250:1900: M-SEARCH requests and unicast 200 OK answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rssdp.Infrastructure;

namespace Rssdp
{
    public class SocketFactory
    {
        /// <summary>The local IPv4 address to send and listen on; null means any.</summary>
        public IPAddress LocalIp { get; }

        public SocketFactory(string localIp)
        {
            LocalIp = string.IsNullOrEmpty(localIp) ? null : IPAddress.Parse(localIp);
        }
    }

    public class SsdpRootDevice
    {
        public TimeSpan CacheLifetime { get; set; }
        public Uri Location { get; set; }
        public string DeviceTypeNamespace { get; set; }
        public string DeviceType { get; set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public string ModelName { get; set; }
        public string Uuid { get; set; }

        public string FullDeviceType
        {
            // The type version is always 1 here, whereas Rssdp takes it from the device's
            // DeviceVersion.
            get { return "urn:" + DeviceTypeNamespace + ":device:" + DeviceType + ":1"; }
        }

        public string Usn
        {
            get { return "uuid:" + Uuid + "::" + FullDeviceType; }
        }
    }

    public class DiscoveredSsdpDevice
    {
        public string Usn { get; set; }
        public Uri DescriptionLocation { get; set; }
    }

    /// <summary>
    /// Answers M-SEARCH requests for the devices added to it.
    /// </summary>
    public class SsdpDevicePublisher
    {
        private readonly ISsdpCommunicationsServer server;
        private readonly List<SsdpRootDevice> devices = new List<SsdpRootDevice>();

        public SsdpDevicePublisher(ISsdpCommunicationsServer communicationsServer)
        {
            server = communicationsServer;
            server.RequestReceived += OnRequest;
            server.BeginListeningForBroadcasts();
        }

        public void AddDevice(SsdpRootDevice device)
        {
            // Only stores the device. Rssdp's publisher also announces it with periodic NOTIFY
            // ssdp:alive messages, which this stub never sends.
            lock (devices) devices.Add(device);
        }

        public void RemoveDevice(SsdpRootDevice device)
        {
            // Rssdp sends NOTIFY ssdp:byebye for a removed device. This stub only stops answering
            // searches for it.
            lock (devices) devices.Remove(device);
        }

        private void OnRequest(string message, IPEndPoint from)
        {
            var headers = SsdpCommunicationsServer.ParseHeaders(message, out string firstLine);
            if (!firstLine.StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase)) return;
            headers.TryGetValue("ST", out string st);
            List<SsdpRootDevice> matches;
            lock (devices)
            {
                matches = devices.Where(d => st == "ssdp:all" || st == "upnp:rootdevice" || st == d.FullDeviceType
                    || string.Equals(st, "uuid:" + d.Uuid, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            foreach (var device in matches)
            {
                string reply = "HTTP/1.1 200 OK\r\n"
                    + "CACHE-CONTROL: max-age=" + (int)device.CacheLifetime.TotalSeconds + "\r\n"
                    + "EXT:\r\n"
                    + "ST: " + st + "\r\n"
                    + "USN: " + device.Usn + "\r\n"
                    + "LOCATION: " + device.Location + "\r\n\r\n";
                server.SendUnicast(reply, from);
            }
        }
    }

    /// <summary>
    /// Sends M-SEARCH requests and collects the answers.
    /// </summary>
    public class SsdpDeviceLocator : IDisposable
    {
        private readonly ISsdpCommunicationsServer server;

        public SsdpDeviceLocator(ISsdpCommunicationsServer communicationsServer)
        {
            server = communicationsServer;
        }

        public Task<IEnumerable<DiscoveredSsdpDevice>> SearchAsync(string searchTarget, TimeSpan searchWaitTime)
        {
            return Task.Run(() =>
            {
                var found = new Dictionary<string, DiscoveredSsdpDevice>();
                SsdpCommunicationsServer.ResponseHandler handler = (message, from) =>
                {
                    var headers = SsdpCommunicationsServer.ParseHeaders(message, out string firstLine);
                    if (!firstLine.StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase)) return;
                    if (!headers.TryGetValue("USN", out string usn) || !headers.TryGetValue("LOCATION", out string location)) return;
                    if (!Uri.TryCreate(location, UriKind.Absolute, out Uri uri)) return;
                    lock (found)
                    {
                        found[usn] = new DiscoveredSsdpDevice { Usn = usn, DescriptionLocation = uri };
                    }
                };
                server.ResponseReceived += handler;
                try
                {
                    int mx = Math.Max(1, (int)searchWaitTime.TotalSeconds);
                    string request = "M-SEARCH * HTTP/1.1\r\n"
                        + "HOST: 239.255.255.250:1900\r\n"
                        + "MAN: \"ssdp:discover\"\r\n"
                        + "MX: " + mx + "\r\n"
                        + "ST: " + searchTarget + "\r\n\r\n";
                    // Sent three times over the wait, as UDP may drop a datagram.
                    for (int i = 0; i < 3; i++)
                    {
                        server.SendMulticast(request);
                        Thread.Sleep((int)(searchWaitTime.TotalMilliseconds / 3));
                    }
                }
                finally
                {
                    server.ResponseReceived -= handler;
                }
                lock (found) return (IEnumerable<DiscoveredSsdpDevice>)found.Values.ToList();
            });
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }
}

namespace Rssdp.Infrastructure
{
    public interface ISsdpCommunicationsServer : IDisposable
    {
        event SsdpCommunicationsServer.RequestHandler RequestReceived;
        event SsdpCommunicationsServer.ResponseHandler ResponseReceived;
        void BeginListeningForBroadcasts();
        void SendMulticast(string message);
        void SendUnicast(string message, IPEndPoint destination);
    }

    /// <summary>
    /// The two UDP sockets of SSDP: one bound to port 1900 in the multicast group (requests), and
    /// one on a free port that sends requests and receives the unicast answers.
    /// </summary>
    public class SsdpCommunicationsServer : ISsdpCommunicationsServer
    {
        public delegate void RequestHandler(string message, IPEndPoint from);
        public delegate void ResponseHandler(string message, IPEndPoint from);

        public event RequestHandler RequestReceived;
        public event ResponseHandler ResponseReceived;

        private static readonly IPAddress Group = IPAddress.Parse("239.255.255.250");
        private const int Port = 1900;

        private readonly IPAddress localIp;
        private Socket broadcastSocket;
        private Socket unicastSocket;

        public SsdpCommunicationsServer(SocketFactory socketFactory)
        {
            localIp = socketFactory.LocalIp;
        }

        public void BeginListeningForBroadcasts()
        {
            if (broadcastSocket != null) return;
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            s.Bind(new IPEndPoint(IPAddress.Any, Port));
            s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(Group, localIp ?? IPAddress.Any));
            broadcastSocket = s;
            StartReceiving(s, true);
        }

        private Socket UnicastSocket()
        {
            lock (this)
            {
                if (unicastSocket == null)
                {
                    var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    s.Bind(new IPEndPoint(localIp ?? IPAddress.Any, 0));
                    if (localIp != null)
                    {
                        s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localIp.GetAddressBytes());
                    }
                    s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 4);
                    unicastSocket = s;
                    StartReceiving(s, false);
                }
                return unicastSocket;
            }
        }

        public void SendMulticast(string message)
        {
            UnicastSocket().SendTo(Encoding.UTF8.GetBytes(message), new IPEndPoint(Group, Port));
        }

        public void SendUnicast(string message, IPEndPoint destination)
        {
            UnicastSocket().SendTo(Encoding.UTF8.GetBytes(message), destination);
        }

        private void StartReceiving(Socket s, bool requests)
        {
            new Thread(() =>
            {
                var buffer = new byte[8192];
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int n;
                    try
                    {
                        n = s.ReceiveFrom(buffer, ref from);
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        continue;
                    }
                    catch
                    {
                        return;
                    }
                    string message = Encoding.UTF8.GetString(buffer, 0, n);
                    try
                    {
                        if (requests) RequestReceived?.Invoke(message, (IPEndPoint)from);
                        else ResponseReceived?.Invoke(message, (IPEndPoint)from);
                    }
                    catch { }
                }
            }) { IsBackground = true }.Start();
        }

        public static Dictionary<string, string> ParseHeaders(string message, out string firstLine)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string[] lines = message.Split(new[] { "\r\n" }, StringSplitOptions.None);
            firstLine = lines[0];
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return headers;
        }

        public void Dispose()
        {
            broadcastSocket?.Close();
            unicastSocket?.Close();
        }
    }
}
