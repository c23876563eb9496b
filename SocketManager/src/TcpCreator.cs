/*
 * Static entry points for the serving side. CreateServer starts a TcpServer on port 8888 for a
 * match code and announces it over SSDP from a local IPv4 address ending in .1, and CloseServer
 * withdraws that announcement and closes the server. The SSDP publisher is created once and
 * reused, while the device record and the server are replaced on each CreateServer call. Status
 * changes reach the caller through the two listeners: the server's connected callback goes to
 * ConnectedStatusListener, and state 2 from the message server goes to DisConnectedStatusListener.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Rssdp;
using Rssdp.Infrastructure;
using ToolManager;

namespace SocketManager
{
    // 服务端创建
    public class TcpCreator
    {

        public delegate void doUpdateDisConnectedStatus();

        public static TcpServer tcpServer = null;

        public static TcpClient tcpClient = null;
        /// <summary>
        /// Used only in the SSDP Location URL; CreateServer builds the TcpServer with a literal
        /// 8888, so both values must change together.
        /// </summary>
        private static string localPort = "8888";

        private static string matchCode;

        public static void SetConnectedStatusListener(doUpdateConnectedStatus listener)
        {
            ConnectedStatusListener = listener;
        }

        public static void SetDisConnectedStatusListener(doUpdateDisConnectedStatus listener)
        {
            DisConnectedStatusListener = listener;
        }

        // 用udp的方式公布服务信息
        public static SsdpDevicePublisher _Publisher = null;
        private static SsdpRootDevice ssdpDevice = null;

        /// <summary>
        /// Expected in host:port form; GetTargetPoint returns the part before the first colon, and
        /// "" when this is null or empty.
        /// </summary>
        public static string TargetIP = null;

        private static doUpdateConnectedStatus ConnectedStatusListener = null;
        private static doUpdateDisConnectedStatus DisConnectedStatusListener = null;

        public static string GetTargetPoint()
        {
            if (string.IsNullOrEmpty(TargetIP)) return "";
            return TargetIP.Split(':')[0];
        }

        /// <summary>
        /// Exceptions from RemoveDevice are swallowed, and in that case ssdpDevice stays set. The
        /// publisher itself is kept for the next CreateServer.
        /// </summary>
        public static void CloseServer(bool wait)
        {
            Logcat.Log("========CloseServer 1=========" + wait.ToString());
            if (ssdpDevice != null)
            {
                try
                {
                    _Publisher?.RemoveDevice(ssdpDevice);
                    ssdpDevice = null;
                }
                catch { }
            }
            Logcat.Log("========CloseServer 2=========" + wait.ToString());
            tcpServer?.Close(wait);
            Logcat.Log("========CloseServer 3=========" + wait.ToString());
        }

        /// <summary>
        /// Returns the first IPv4 address, on an interface that is up, whose text ends in ".1", so
        /// only a last octet of exactly 1 matches (.11 or .101 do not). It returns null when none
        /// is found.
        /// </summary>
        private static string GetLocalIp()
        {
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (var ip in item.GetIPProperties().UnicastAddresses)
                    {
                        Logcat.Log("========GetLocalIp Address=========" + ip.Address?.ToString());
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (ip.Address.ToString().EndsWith(".1"))
                            {
                                return ip.Address.ToString();
                            }
                        }
                    }
                }
            }
            return null;
        }

        //打开服务器，等待客户端的连接
        public static void CreateServer(string code, TcpServer.ConnectServerReady callback)
        {
            Logcat.Log("CreateServer code===" + code);
            string localIP = GetLocalIp();
            Logcat.Log("CreateServer localIP===" + localIP);
            if (_Publisher == null)
            {
                try
                {
                    _Publisher = new SsdpDevicePublisher(new SsdpCommunicationsServer(new SocketFactory(localIP)));
                }
                catch
                {
                    DisConnectedStatusListener?.Invoke();
                    // 已经开启了一个？
                    return;
                }
            }
            if (ssdpDevice != null)
            {
                _Publisher.RemoveDevice(ssdpDevice);
            }
            matchCode = code;
            tcpServer?.Close(false);
            tcpServer = new TcpServer("0.0.0.0", 8888, matchCode);
            tcpServer.SetConnectServerReadyCallback(callback);
            tcpServer.m_doUpdateConnectedStatus = doConnectionUpdateStatus;
            tcpServer.Start();
            Logcat.Log("CreateServer localIP===" + localIP);
            if (string.IsNullOrEmpty(localIP)) return;
            ssdpDevice = new SsdpRootDevice
            {
                CacheLifetime = TimeSpan.FromMinutes(30),
                //设置公布的服务的地址
                Location = new Uri($"http://{localIP}:{localPort}")
            };
            ssdpDevice.DeviceTypeNamespace = "SocketManager";
            ssdpDevice.DeviceType = "SocketManagerDevice";
            ssdpDevice.FriendlyName = "SocketManager Device ";
            ssdpDevice.Manufacturer = "BRIVARA";
            ssdpDevice.ModelName = "MySocketManagerDevice";
            // Appending the match code ties the advertised device identity to that code.
            ssdpDevice.Uuid = "CAA42739-8F87-4463-B747-6F6DDB" + matchCode;

            _Publisher.AddDevice(ssdpDevice);
        }

        private static void doConnectionUpdateStatus()
        {
            ConnectedStatusListener?.Invoke();
        }

        /// <summary>
        /// Only state 2 is acted on; every other value is ignored.
        /// </summary>
        public static void ConnectListener(int state)
        {
            if(state == 2)
            {
                DisConnectedStatusListener?.Invoke();
            }
        }

        /// <summary>
        /// CreateServer must run first, because a null tcpServer here throws a
        /// NullReferenceException.
        /// </summary>
        public static void StartMsgServer(TcpServer.DealMsg func)
        {
            tcpServer.StartMsgServer(func, ConnectListener);
        }
    }
}
