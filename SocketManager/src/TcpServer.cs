using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ToolManager;

namespace SocketManager
{
    // 服务端：配对后在同一连接上应答消息
    public class TcpServer
    {
        public delegate void ConnectServerReady();

        /// <summary>
        /// The reply to a message; null sends nothing, and "" ends the connection.
        /// </summary>
        public delegate string DealMsg(string msg);

        /// <summary>1 = connected, 2 = disconnected.</summary>
        public delegate void ConnectListener(int state);

        public doUpdateConnectedStatus m_doUpdateConnectedStatus = null;

        private readonly string m_bindAddr;
        private readonly int m_port;
        private readonly string m_matchCode;

        private ConnectServerReady m_connectServerReady = null;
        private DealMsg m_dealMsg = null;
        private ConnectListener m_connectListener = null;

        private Socket m_serverSocket = null;
        private Socket m_clientSocket = null;
        private Thread m_msgThread = null;
        private volatile bool m_running = false;

        public TcpServer(string bindAddr, int port, string matchCode)
        {
            m_bindAddr = bindAddr;
            m_port = port;
            m_matchCode = matchCode;
        }

        public void SetConnectServerReadyCallback(ConnectServerReady callback)
        {
            m_connectServerReady = callback;
        }

        // 监听并应答UDP查找，不阻塞
        public void Start()
        {
            m_running = true;
            m_serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Binds only the given address; ReuseAddress allows binding again right after an
            // earlier server closed.
            m_serverSocket.Bind(new IPEndPoint(IPAddress.Parse(m_bindAddr), m_port));
            m_serverSocket.Listen(5);
            // Discovery answers start before accepting so clients can find the server.
            UdpScaner.UdpScanServer(m_matchCode);
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            // Raised once listening, before any client has connected.
            m_connectServerReady?.Invoke();
        }

        private void AcceptLoop()
        {
            while (m_running)
            {
                Socket s;
                try
                {
                    s = m_serverSocket.Accept();
                }
                catch (Exception e)
                {
                    Logcat.Log("TcpServer Accept end: " + e.Message);
                    return;
                }
                // One thread per handshake, so a slow client does not hold up Accept.
                new Thread(() => HandShake(s)) { IsBackground = true }.Start();
            }
        }

        private void HandShake(Socket s)
        {
            try
            {
                // The client must send the match code as UTF-8; exactly that many bytes are read,
                // waiting up to 10 s.
                byte[] code = Encoding.UTF8.GetBytes(m_matchCode);
                byte[] buffer = new byte[code.Length];
                int got = 0;
                s.ReceiveTimeout = 10000;
                while (got < buffer.Length)
                {
                    int n = s.Receive(buffer, got, buffer.Length - got, 0);
                    // An early close leaves got short, which fails the comparison.
                    if (n == 0) break;
                    got += n;
                }
                // One byte answers: wrong code, another client already paired, or OK; only one
                // client is served at a time.
                HandCode answer = Encoding.UTF8.GetString(buffer, 0, got) != m_matchCode ? HandCode.MatchCodeError
                    : m_clientSocket != null ? HandCode.MatchUserFull : HandCode.OK;
                Logcat.Log("TcpServer HandShake " + s.RemoteEndPoint + " == " + answer);
                s.Send(new[] { (byte)answer });
                if (answer != HandCode.OK)
                {
                    s.Close();
                    return;
                }
                // No timeout once paired, so the message loop waits as long as needed.
                s.ReceiveTimeout = 0;
                lock (this)
                {
                    m_clientSocket = s;
                    TcpCreator.TargetIP = s.RemoteEndPoint.ToString();
                    // The loop starts when both a paired client and a handler exist, whichever
                    // comes second.
                    StartMsgLoopIfReady();
                }
                m_doUpdateConnectedStatus?.Invoke();
            }
            catch (Exception e)
            {
                Logcat.Log("TcpServer HandShake fail: " + e.Message);
                s.Close();
            }
        }

        public void StartMsgServer(DealMsg func, ConnectListener listener)
        {
            lock (this)
            {
                m_dealMsg = func;
                m_connectListener = listener;
                StartMsgLoopIfReady();
            }
        }

        private void StartMsgLoopIfReady()
        {
            // m_msgThread keeps a second loop from starting.
            if (m_clientSocket == null || m_dealMsg == null || m_msgThread != null) return;
            Socket client = m_clientSocket;
            m_msgThread = new Thread(() => MsgLoop(client)) { IsBackground = true };
            m_msgThread.Start();
        }

        // 一问一答；对方断开时把空消息交给DealMsg，DealMsg返回""时结束
        private void MsgLoop(Socket client)
        {
            byte[] buffer = new byte[65536];
            int emptyCount = 0;
            while (m_running)
            {
                int n;
                try
                {
                    // Whatever one Receive returns is taken as one message.
                    n = client.Receive(buffer, buffer.Length, 0);
                }
                catch (Exception e)
                {
                    Logcat.Log("TcpServer Receive fail: " + e.Message);
                    // A receive error is treated like a closed peer, an empty message.
                    n = 0;
                }
                if (!m_running) break;
                string reply = m_dealMsg(n > 0 ? Encoding.UTF8.GetString(buffer, 0, n) : "");
                emptyCount = n > 0 ? 0 : emptyCount + 1;
                // Ends when the handler returns "" or after six empty receives in a row.
                if (reply == "" || emptyCount > 5) break;
                // Only real messages get a reply, and a null reply sends nothing.
                if (reply != null && n > 0)
                {
                    try
                    {
                        client.Send(Encoding.UTF8.GetBytes(reply));
                    }
                    catch (Exception e)
                    {
                        Logcat.Log("TcpServer Send fail: " + e.Message);
                    }
                }
            }
            lock (this)
            {
                try { client.Close(); } catch { }
                // Cleared only if still this socket, which frees the slot for the next pairing.
                if (m_clientSocket == client) m_clientSocket = null;
                m_msgThread = null;
            }
            // The disconnect is reported only while running, so Close does not raise it.
            if (m_running) m_connectListener?.Invoke(2);
        }

        /// <summary>
        /// wait = true returns only after the message side has ended by itself (at most 10 s).
        /// </summary>
        public void Close(bool wait)
        {
            // A local copy, since the loop sets m_msgThread to null when it ends.
            Thread msgThread = m_msgThread;
            if (wait && msgThread != null)
            {
                msgThread.Join(10000);
            }
            // Cleared after the wait, so with wait the loop gets up to 10 s to end by itself.
            m_running = false;
            try { m_serverSocket?.Close(); } catch { }
            try { m_clientSocket?.Close(); } catch { }
            UdpScaner.CloseServer();
        }
    }
}
