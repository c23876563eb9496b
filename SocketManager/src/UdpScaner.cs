/*
 * Finds a peer on the local network over UDP using a shared code. udpScan sends the code from port
 * 9002 to one computed address per IPv4 interface, then blocks until a reply carrying the same
 * code arrives or its retries run out. UdpScanServer listens on port 9001 and echoes the code back
 * to whoever sent it. Each role keeps a static socket and a background receive thread, and
 * starting a role again first closes the previous socket and thread. Both roles compare against
 * the one static MatchCode.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ToolManager;

namespace SocketManager
{
    internal class UdpScaner
    {
        /// <summary>
        /// Listening socket bound to port 9001 by UdpScanServer; null until the first call.
        /// </summary>
        public static Socket Server;

        /// <summary>
        /// Sending socket bound to port 9002 by udpScan and closed again before udpScan returns.
        /// </summary>
        public static Socket Client;

        /// <summary>
        /// Code that both receive loops compare incoming text against; UdpScanServer and udpScan
        /// each set it, so the later call decides it for both roles.
        /// </summary>
        private static string MatchCode;

        private static Thread threadServerRecv;

        private static Thread threadClientRecv;

        /// <summary>
        /// Returns true when a socket or a receive thread existed, which tells the caller to pause
        /// before rebinding; the fields are not cleared, so later calls keep returning true.
        /// </summary>
        public static bool CloseServer()
        {
            var has = false;
            if (Server != null)
            {
                try
                {
                    has = true;
                    Server.Close();
                }
                catch (Exception e)
                {
                    Logcat.Log(e);
                }
            }
            if (threadServerRecv != null)
            {
                has = true;
                threadServerRecv.Abort();
            }
            return has;
        }

        /// <summary>
        /// Mirrors CloseServer for the client socket and its receive thread.
        /// </summary>
        public static bool CloseClient()
        {
            var has = false;
            if (Client != null)
            {
                try
                {
                    has = true;
                    Client.Close();
                }
                catch (Exception e)
                {
                    Logcat.Log(e);
                }
            }
            if (threadClientRecv != null)
            {
                has = true;
                threadClientRecv.Abort();
            }
            return has;
        }

        /// <summary>
        /// Runs on threadServerRecv and receives datagrams of at most 256 bytes, decoding each as
        /// UTF-8. When the text equals MatchCode, it sends the same bytes back to the sender's
        /// endpoint. Any exception, including one raised after CloseServer closes the socket, ends
        /// the loop.
        /// </summary>
        private static void ServerRecvMsg()
        {
            var active = true;
            while (active)
            {
                try
                {
                    Logcat.Log("UdpScaner ServerRecvMsg  MatchCode===" + MatchCode);
                    EndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    Logcat.Log("UdpScaner ServerRecvMsg IPEndPoint");
                    var data = new byte[256];
                    var length = Server.ReceiveFrom(data, ref remoteEndPoint);
                    Logcat.Log("UdpScaner ServerRecvMsg  MatchCode=== ReceiveFrom");
                    var msg = Encoding.UTF8.GetString(data, 0, length);
                    Logcat.Log("UdpScaner ServerRecvMsg  msg===" + msg);
                    if (msg == MatchCode)
                    {
                        var clientAddr = ((IPEndPoint)remoteEndPoint).Address.ToString();
                        Logcat.Log("UdpScaner ClientRecvMsg  clientAddr===" + clientAddr);
                        Server.SendTo(Encoding.UTF8.GetBytes(msg), remoteEndPoint);
                    }
                }
                catch (Exception ex)
                {
                    Logcat.Log("UdpScaner ServerRecvMsg  Exception===" + ex.Message);
                    active = false;
                }
            }
        }

        public static void UdpScanServer(string code)
        {
            // A true result means an earlier socket or thread existed, so there is a one-second
            // pause before port 9001 is bound again.
            if (CloseServer())
            {
                try
                {
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    Logcat.Log(e);
                }
            }
            MatchCode = code;
            Server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            Server.Bind(new IPEndPoint(IPAddress.Any, 9001));
            threadServerRecv = new Thread(ServerRecvMsg);
            threadServerRecv.IsBackground = true;
            threadServerRecv.Start();
        }

        /// <summary>
        /// The address that echoed the code in the current scan; udpScan clears it first.
        /// </summary>
        private static string serverAddr = "";

        /// <summary>
        /// Runs on threadClientRecv until serverAddr is set. The first datagram whose text equals
        /// MatchCode records the sender's IPv4 address, which BroadCastMatchCode polls. Exceptions
        /// are logged and receiving continues.
        /// </summary>
        private static void ClientRecvMsg()
        {
            while (string.IsNullOrEmpty(serverAddr))
            {
                try
                {
                    EndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    var data = new byte[256];
                    var length = Client.ReceiveFrom(data, ref remoteEndPoint);
                    var msg = Encoding.UTF8.GetString(data, 0, length);
                    Logcat.Log("UdpScaner ClientRecvMsg  msg===" + msg);
                    if (msg == MatchCode)
                    {
                        serverAddr = ((IPEndPoint)remoteEndPoint).Address.ToString();
                        Logcat.Log("UdpScaner ClientRecvMsg  serverAddr===" + serverAddr);
                        break;
                    }
                }
                catch (Exception e)
                {
                    Logcat.Log(e);
                }
            }
        }

        /// <summary>
        /// Sends the code once for each IPv4 unicast address of every up, multicast-capable,
        /// non-loopback interface. It then waits up to six times 800 ms (4.8 s) for ClientRecvMsg
        /// to set serverAddr. If serverAddr is still empty and count is below 5, it calls itself
        /// with count+1, so count runs from 0 to 5, giving at most six rounds.
        /// </summary>
        private static void BroadCastMatchCode(string code, int count)
        {
            Logcat.Log("UdpScaner BroadCastMatchCode  code===" + code);
            Logcat.Log("UdpScaner BroadCastMatchCode  count===" + count);
            try
            {
                var interArray = NetworkInterface.GetAllNetworkInterfaces().Where(a => a.SupportsMulticast).Where(a => a.OperationalStatus == OperationalStatus.Up).Where(a => a.NetworkInterfaceType != NetworkInterfaceType.Loopback).Where(a => a.GetIPProperties().GetIPv4Properties() != null).Where(a => a.GetIPProperties().UnicastAddresses.Any(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)).Where(a => a.GetIPProperties().UnicastAddresses.Any(ua => ua.IsDnsEligible));
                foreach (var item in interArray)
                {
                    foreach (UnicastIPAddressInformation ua in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ua.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            var ipInt = TcpScaner.IpToInt(ua.Address.ToString());
                            var maskInt = TcpScaner.IpToInt(ua.IPv4Mask.ToString());
                            // The target is the address ANDed with its mask, plus one, converted
                            // back to text through TcpScaner.
                            var addrInt = ipInt & maskInt;
                            var addr = TcpScaner.IntToIp(addrInt + 1u);
                            EndPoint broadcast = new IPEndPoint(IPAddress.Parse(addr), 9001);
                            Logcat.Log("UdpScaner SendTo  addr===" + addr);
                            Client.SendTo(Encoding.UTF8.GetBytes(code), broadcast);
                        }
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                // A disposed Client stops the round here, so the wait and the retries are skipped.
                Logcat.Log(e);
                return;
            }
            catch (Exception e)
            {
                Logcat.Log(e);
            }
            Logcat.Log("UdpScaner while  serverAddr===" + serverAddr);
            for (var i = 0; string.IsNullOrEmpty(serverAddr) && i <= 5; i++)
            {
                Logcat.Log("UdpScaner Sleep  waitCount===" + i);
                Thread.Sleep(800);
            }
            if (string.IsNullOrEmpty(serverAddr) && count < 5)
            {
                BroadCastMatchCode(code, count += 1);
            }
        }

        /// <summary>
        /// Blocks until a server echoes the code or all rounds end. It then stops the receive
        /// thread, closes Client and returns the server's address, or an empty string when no
        /// server answered.
        /// </summary>
        public static string udpScan(string code)
        {
            Logcat.Log("UdpScaner udpScan code===" + code);
            var has = CloseClient();
            Logcat.Log("UdpScaner CloseClient has1===" + has);
            if (has)
            {
                try
                {
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    Logcat.Log(e);
                }
            }
            Logcat.Log("UdpScaner CloseClient  has2===" + has);
            MatchCode = code;
            // Cleared before the receive thread starts, because ClientRecvMsg loops only while
            // serverAddr is empty.
            serverAddr = "";
            Client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The server replies to the sending endpoint, so its answer arrives on this port 9002.
            Client.Bind(new IPEndPoint(IPAddress.Any, 9002));
            threadClientRecv = new Thread(ClientRecvMsg);
            threadClientRecv.IsBackground = true;
            threadClientRecv.Start();
            BroadCastMatchCode(code, 0);
            try
            {
                threadClientRecv.Abort();
            }
            catch (Exception e)
            {
                Logcat.Log(e);
            }
            try
            {
                Client.Close();
            }
            catch (Exception e)
            {
                Logcat.Log(e);
            }
            return serverAddr;
        }
    }
}
