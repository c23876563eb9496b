/*
 * Client-side static facade. Connect runs a TcpClient scan and handshake on a thread-pool task and
 * reports the outcome through the listener, and PostMsg, CheckConnected and Close forward to that
 * single client.
 */
using Rssdp;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using ToolManager;

namespace SocketManager
{
    // about server and client

    public class TcpLinker
    {
        private static TcpClient tcpClient = null;

        public static string TheServerIp = "";


        public delegate void TcpConnectHander(bool result);

        private static TcpConnectHander TcpConnectListener = null;
        public static void SetTcpConnectListener(TcpConnectHander hander)
        {
            TcpConnectListener = hander;
        }

        /// <summary>
        /// async void, so the caller cannot await completion or observe exceptions, and the result
        /// arrives only through TcpConnectListener.
        /// </summary>
        public static async void Connect(string code)
        {
            await ConnectServer(code);
        }

        private static async Task ConnectServer(string code)
        {
            await Task.Run(() =>
            {
                // TcpClient stores this address, but the server it actually connects to comes from
                // the scan in TcpClient.Connect.
                string remoteAddr = "0.0.0.0";
                int port = 8888;
                Logcat.Log("ConnectServer code===" + code);
                // Replaces the static client, so PostMsg, CheckConnected and Close act on the most
                // recent attempt.
                tcpClient = new TcpClient(remoteAddr, port, code);
                bool result = tcpClient.Connect();
                Logcat.Log("ConnectServer result===" + result.ToString());
                // The listener runs before TheServerIp is copied, so inside the callback it still
                // holds the previous value.
                TcpConnectListener?.Invoke(result);
                TheServerIp = tcpClient.TheServerIp;
                Logcat.Log("ConnectServer TheServerIp===" + TheServerIp);
            });
        }

        /// <summary>
        /// Returns "" before any Connect; otherwise returns the client's reply, "" or "SE".
        /// </summary>
        public static string PostMsg(String msg)
        {
            if (tcpClient != null)
            {
                return tcpClient.PostMsgToServer(msg);
            }
            return "";
        }

        public static bool CheckConnected()
        {
            return tcpClient != null && tcpClient.IsConnected();
        }

        public static void Close()
        {
            tcpClient?.Close();
        }

    }
}
