using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Rssdp;
using Rssdp.Infrastructure;
using ToolManager;

namespace SocketManager
{
    // 通过SSDP查找服务端
    public class TcpScaner
    {
        private const string DeviceType = "urn:SocketManager:device:SocketManagerDevice:1";

        /// <summary>
        /// Searches every up IPv4 interface for the device that TcpCreator publishes with this
        /// match code, and returns the host of its location, or "" when none answers.
        /// </summary>
        public string ssdpScan(string code)
        {
            // The match code completes the expected USN prefix; it and each answer's USN are
            // lowered, so case does not matter.
            string uuid = ("uuid:CAA42739-8F87-4463-B747-6F6DDB" + code + "::").ToLowerInvariant();
            // Only up, non-loopback interfaces with IPv4 addresses are searched, one locator bound
            // to each address.
            var localIps = NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => a.OperationalStatus == OperationalStatus.Up && a.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(a => a.GetIPProperties().UnicastAddresses)
                .Where(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(ua => ua.Address.ToString()).ToList();
            // Two rounds over every address; each search waits up to 3 s, so a miss costs about 6
            // s per address.
            for (int round = 0; round < 2; round++)
            {
                foreach (string ip in localIps)
                {
                    try
                    {
                        using (var locator = new SsdpDeviceLocator(new SsdpCommunicationsServer(new SocketFactory(ip))))
                        {
                            // Result blocks the calling thread for the whole search.
                            var found = locator.SearchAsync(DeviceType, TimeSpan.FromSeconds(3)).Result;
                            var device = found.FirstOrDefault(d => d.Usn != null && d.Usn.ToLowerInvariant().StartsWith(uuid));
                            if (device != null)
                            {
                                Logcat.Log("ssdpScan found===" + device.DescriptionLocation);
                                // Only the host of the description location is returned, not its
                                // port.
                                return device.DescriptionLocation.Host;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing address is logged and the others are still tried.
                        Logcat.Log(e);
                    }
                }
            }
            return "";
        }

        public static uint IpToInt(string ip)
        {
            byte[] b = IPAddress.Parse(ip).GetAddressBytes();
            return (uint)b[0] << 24 | (uint)b[1] << 16 | (uint)b[2] << 8 | b[3];
        }

        public static string IntToIp(uint ip)
        {
            // Inverse of IpToInt; each byte cast keeps the low 8 bits of its shift.
            return new IPAddress(new[] { (byte)(ip >> 24), (byte)(ip >> 16), (byte)(ip >> 8), (byte)ip }).ToString();
        }
    }
}
