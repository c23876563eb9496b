/*
 * Finds a server by match code, opens a TCP connection to it, then reads length-prefixed data or
 * exchanges text messages over that one socket. Connect asks UdpScaner for an address and, if that
 * returns an empty string, tries TcpScaner's SSDP scan. CreateClientSocket then sends the UTF-8
 * match code and keeps the socket only if the one-byte reply equals HandCode.OK. The socket, port
 * and match code are static, so every instance shares them and the latest constructor call or
 * successful handshake replaces them. Read and ReadFile expect an 8-byte big-endian length
 * followed by that many bytes, and Close drops the socket and also closes the UdpScaner client.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Rssdp;
using ToolManager;
using System.IO;

namespace SocketManager
{
    public class TcpClient
    {
        /// <summary>
        /// Static and shared by every TcpClient instance; null means no handshake has succeeded yet
        /// or the socket was closed. IsConnected and PostMsgToServer test it for null before use.
        /// </summary>
        private static Socket m_clientSocket = null;
        private string m_serverAddr;
        /// <summary>
        /// Static, so constructing another TcpClient changes the port that every instance connects
        /// to.
        /// </summary>
        private static int m_serverPort;

        private string m_path;

        /// <summary>
        /// Static handshake text, sent as UTF-8 as the first bytes on every new connection.
        /// </summary>
        private static string m_matchCode;

        /// <summary>
        /// Counts finished tryConnect probes and is changed only through Interlocked; Connect
        /// resets it to zero.
        /// </summary>
        private static int finishTestNum = 0;

        /// <summary>
        /// Probes one address on a thread-pool task: it connects, sends the match code and waits
        /// for a single reply byte. On HandCode.OK it stores the socket as the shared client and
        /// records the address. Any failure is logged and swallowed, and finishTestNum is
        /// incremented on both paths so a caller can count completed probes.
        /// </summary>
        private Task tryConnect(string addr)
        {
            return Task.Run(() =>
            {
                try
                {
                    IPAddress ipAdd = IPAddress.Parse(addr);
                    IPEndPoint ipEndpoint = new IPEndPoint(ipAdd, m_serverPort);
                    Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    s.Connect(ipEndpoint);
                    //发送端发送数据
                    byte[] bytes = Encoding.UTF8.GetBytes(m_matchCode);
                    Logcat.Log("try to connect " + ipAdd.ToString() + " - " + m_matchCode);
                    s.Send(bytes, bytes.Length, 0);

                    //接收端接收数据
                    byte[] buffer = new byte[1];
                    s.Receive(buffer, buffer.Length, 0);
                    if (buffer[0] == (byte)HandCode.OK)
                    {
                        m_clientSocket = s;
                        Logcat.Log("try to connect  connected");
                        TheServerIp = ipAdd.ToString();
                    }
                }
                catch (Exception e)
                {
                    Logcat.Log("connect error: " + e.ToString());
                }
                //加锁，避免有竞态条件
                Interlocked.Increment(ref finishTestNum);
                return;
            });
        }

        /// <summary>
        /// Connect sets this as soon as a scan returns an address, before the handshake runs, so it
        /// can be non-empty even when Connect returns false.
        /// </summary>
        public string TheServerIp = "";

        /// <summary>
        /// Port and matchCode go into static fields and replace the values used by any other
        /// instance.
        /// </summary>
        public TcpClient(string Addr, int Port, string matchCode)
        {
            m_serverAddr = Addr;
            m_serverPort = Port;
            m_matchCode = matchCode;
        }

        /// <summary>
        /// Connects without sending the match code or reading a reply. On success it replaces the
        /// shared socket; on failure it only logs, and the previous socket reference stays.
        /// </summary>
        private void ReCreateClientSocket(string server)
        {
            Logcat.Log("ReCreateClientSocket " + server);
            try
            {
                IPAddress ipAdd = IPAddress.Parse(server);
                IPEndPoint ipEndpoint = new IPEndPoint(ipAdd, m_serverPort);
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(ipEndpoint);
                Logcat.Log("try to connect " + ipAdd.ToString() + " - " + m_matchCode);
                m_clientSocket = s;
            }
            catch (Exception e)
            {
                Logcat.Log("connect error: " + e.ToString());
            }
        }

        /// <summary>
        /// Handshake with one retry. A reply of HandCode.OK keeps the socket and returns true, and
        /// HandCode.MatchUserFull closes it and returns false. Any other byte closes it and calls
        /// itself once with tryCount 1, and a second unexpected reply returns false. Parse,
        /// connect, send and timeout exceptions are logged, the socket is closed and false is
        /// returned.
        /// </summary>
        private bool CreateClientSocket(string server,int tryCount=0)
        {
            bool ret = false;
            Socket s = null;
            try
            {
                IPAddress ipAdd = IPAddress.Parse(server);
                IPEndPoint ipEndpoint = new IPEndPoint(ipAdd, m_serverPort);
                // (2)使用Socket
                s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(ipEndpoint);
                Logcat.Log("try to connect " + ipAdd.ToString() + " - " + m_matchCode);
                //发送端发送数据
                byte[] bytes = Encoding.UTF8.GetBytes(m_matchCode);
                if (bytes[0] == 0)
                {
                    bytes = Encoding.UTF8.GetBytes(m_matchCode);
                }
                Logcat.Log("Tcp Client Send buffer0: " + bytes[0].ToString());
                int sendLenth = s.Send(bytes, bytes.Length, 0);
                Logcat.Log("Tcp Client Send sendLenth== " + sendLenth.ToString());
                // Set after sending and before receiving, so a server that never answers makes
                // Receive throw after 10 seconds, and the catch turns that into false.
                s.ReceiveTimeout = 10000;
                //接收端接收数据
                byte[] buffer = new byte[1];
                // If the peer closes without replying, Receive returns 0 and buffer[0] keeps its
                // initial value of 0, which is then compared as if it were a reply.
                s.Receive(buffer, buffer.Length, 0);
                Logcat.Log("Tcp Client Receive == " + buffer[0].ToString());
                if (buffer[0] == (byte)HandCode.OK)
                {
                    ret = true;
                    m_clientSocket = s;
                    Logcat.Log("try to connect  connected");
                    TheServerIp = server;
                }
                else if (buffer[0] == (byte)HandCode.MatchUserFull)
                {
                    s.Close();
                    ret = false;
                }
                else
                {
                    s.Close();
                    if (tryCount == 0)
                    {
                        // The retry opens a completely new connection and sends the match code
                        // again.
                        ret = CreateClientSocket(server, 1);
                    }
                    else
                    {
                        ret = false;
                    }
                }
            }
            catch (Exception e)
            {
                Logcat.Log("connect error: " + e.ToString());
                s?.Close();
            }
            return ret;
        }

        /// <summary>
        /// Blocks the calling thread through both scans and the handshake, and returns true only
        /// when CreateClientSocket accepts a server reply.
        /// </summary>
        public bool Connect()
        {
            bool result = false;
            // Clearing the shared reference makes IsConnected report false until a new handshake
            // succeeds.
            finishTestNum = 0;
            m_clientSocket = null;
            TcpScaner scaner = new TcpScaner();
            string server = "";
            server = UdpScaner.udpScan(m_matchCode);
            Logcat.Log("ConnectServer UdpScaner server===" + server);
            if (server == "")
            {
                server = scaner.ssdpScan(m_matchCode);
            }
            Logcat.Log("ConnectServer ssdpScan server===" + server);
            if (server != "")
            {
                TheServerIp = server;
                result = CreateClientSocket(server);
            }
            return result;
        }

        /// <summary>
        /// The worker thread is joined straight away, so Start blocks its caller until
        /// PerformConnection returns.
        /// </summary>
        public void Start()
        {

            Thread thread = new Thread(new ThreadStart(PerformConnection)) { IsBackground = true };
            thread.Start();
            thread.Join();
        }

        public void setPath(string path)
        {
            m_path = path;
        }

        public static bool DoReceiveFiles(TcpClient client, string location)
        {
            return true;
        }

        /// <summary>
        /// Reads an 8-byte size header. If that read throws, m_ConnectFail fires and the method
        /// returns without calling Close. Otherwise m_StartTransferFiles fires, the DoReceiveFiles
        /// result chooses between m_doMigrate and m_ConnectFail, and Close runs last.
        /// </summary>
        private void PerformConnection()
        {
            Logcat.Log("client start! path is " + m_path);
            // #1 先receive当前文件字节大小
            byte[] bytes = new byte[8];
            try
            {
                m_clientSocket.Receive(bytes, bytes.Length, 0);
            }
            catch (Exception e)
            {
                Logcat.Log(e);
                m_ConnectFail?.Invoke();
                return;
            }
            Byte2Long(bytes);
            m_StartTransferFiles?.Invoke();
            // DoReceiveFiles as written returns true, so this path always reaches m_doMigrate.
            if (!DoReceiveFiles(this, m_path))
            {
                m_ConnectFail?.Invoke();
            }
            else
            {

                m_doMigrate?.Invoke();

            }
            // Also closes the UdpScaner client through Close, and because the socket is static
            // this ends the connection for every instance.
            Close();
        }

        /// <summary>
        /// Optional callbacks; each one is invoked with ?. so leaving it null is allowed.
        /// </summary>
        public doMigrate m_doMigrate = null;
        public doMigrate m_StartTransferFiles = null;
        public doMigrate m_ConnectFail = null;

        public delegate void doMigrate();

        /// <summary>
        /// BitConverter reads the bytes in machine order and NetworkToHostOrder reverses them on
        /// little-endian hosts, so the header is big-endian: 00 00 00 00 00 00 01 00 gives 256.
        /// </summary>
        private long Byte2Long(byte[] b)
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt64(b, 0));
        }

        // 按长度分块接收数据，内存随实际收到的数据增长
        private byte[] ReceiveBlock(long size)
        {
            // The result is a single byte array, so a length must fit in a non-negative int; a
            // corrupt or hostile header is rejected before any allocation.
            if (size < 0 || size > int.MaxValue)
            {
                throw new InvalidDataException(string.Format("invalid block length {0}", size));
            }
            using (MemoryStream ms = new MemoryStream())
            {
                // The buffer is capped at 2 MiB. For a size of 5,000,000 the reads are 2,097,152,
                // 2,097,152 and 805,696 bytes. A size of 0 gives an empty buffer, skips the loop
                // and returns an empty array.
                byte[] temp_buffer = new byte[(int)Math.Min(size, 2097152L)];
                long received = 0;
                while (received < size)
                {
                    long remain = size - received;
                    int readLength = m_clientSocket.Receive(temp_buffer, remain > temp_buffer.Length ? temp_buffer.Length : (int)remain, 0);
                    // A 0-byte read means the peer closed the connection. The loop stops and
                    // returns fewer than size bytes without telling the caller.
                    if (readLength == 0)
                    {
                        break;
                    }
                    ms.Write(temp_buffer, 0, readLength);
                    received += readLength;
                }
                return ms.ToArray();
            }
        }

        // 对于tcp，还不支持write操作
        public bool Write(byte[] data)
        {
            Logcat.Log("TCP Channel doesn't support write operation!");
            return false;
        }

        // 从服务端接收一个字节数组
        public byte[] Read()
        {
            byte[] sendData = Encoding.UTF8.GetBytes("");
            m_clientSocket.Receive(sendData, sendData.Length, 0);

            // 接收长度
            byte[] bytes = new byte[8];
            // After this 8-byte length header, the body is read through ReceiveBlock and is
            // subject to its length checks.
            m_clientSocket.Receive(bytes, bytes.Length, 0);
            long fileSize = Byte2Long(bytes);

            // 根据长度接收数据
            return ReceiveBlock(fileSize);
        }

        /// <summary>
        /// Uses the same framing as Read, an 8-byte big-endian length followed by the body, and
        /// keeps the whole body in memory.
        /// </summary>
        public byte[] ReadFile()
        {
            byte[] bytes = new byte[8];
            m_clientSocket.Receive(bytes, bytes.Length, 0);
            long fileSize = Byte2Long(bytes);
            Logcat.Log(string.Format("read file {0}", fileSize));

            return ReceiveBlock(fileSize);
        }

        /// <summary>
        /// Streams the body into the file at path in chunks of at most 2 MiB, so memory use does
        /// not grow with file size. FileMode.Create truncates any existing file.
        /// </summary>
        public void ReadFile(string path)
        {
            byte[] bytes = new byte[8];
            m_clientSocket.Receive(bytes, bytes.Length, 0);
            long fileSize = Byte2Long(bytes);

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
            {
                Logcat.Log(string.Format("read file {0}", fileSize));

                // 文件长度
                long fileLength = 0;
                long remain = fileSize - fileLength;
                do
                {
                    int readLength = 0;
                    byte[] temp_buffer = new byte[2097152];

                    readLength = m_clientSocket.Receive(temp_buffer, remain > 2097152 ? 2097152 : (int)remain, 0);
                    if (readLength == 0)
                    {
                        break;
                    }
                    fs.Write(temp_buffer, 0, readLength);
                    fileLength += readLength;
                    remain = fileSize - fileLength;
                }

                while (remain != 0);
            }
        }

        // 判断和对方的通道是否正常
        public bool IsConnected()
        {
            if (m_clientSocket == null)
            {
                return false;
            }
            try
            {
                // Poll with a 1-microsecond timeout and SelectRead is true when data is waiting or
                // when the connection was closed or reset. Combined with Available == 0, it marks
                // a closed peer, so false is returned.
                return !(m_clientSocket.Poll(1, SelectMode.SelectRead) && m_clientSocket.Available == 0);
            }
            catch (Exception e)
            {
                Logcat.Log("TCP Client check connect fail" + e.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Returns true in every case. With no socket it skips straight to closing the UdpScaner
        /// client.
        /// </summary>
        public bool Close()
        {
            try
            {
                if (m_clientSocket != null)
                {
                    try
                    {
                        m_clientSocket.Close();
                    }
                    catch (Exception ex)
                    {
                        Logcat.Log("Close exception: " + ex.ToString());
                    }
                    m_clientSocket = null;
                }
            }
            catch (Exception e)
            {
                Logcat.Log("client close " + e.ToString());
            }
            UdpScaner.CloseClient();
            return true;
        }

        private String DealAckMsg(String msg)
        {
            Logcat.Log("DealAckMsg==" + msg);
            return msg;
        }

        /// <summary>
        /// Sends msg as UTF-8, then treats what a single Receive call delivers, at most 5120 bytes,
        /// as the reply. It returns "" when there is no socket or on a non-socket exception, and
        /// "SE" on a SocketException so callers can tell the two apart.
        /// </summary>
        public String PostMsgToServer(String msg)
        {
            if (m_clientSocket == null)
            {
                return "";
            }
            try
            {
                Logcat.Log("PostMsgToServer.Send==" + msg);
                byte[] bytes = Encoding.UTF8.GetBytes(msg);
                int postRet = m_clientSocket.Send(bytes, bytes.Length, 0);
                Logcat.Log("clientSocket.Send==" + postRet.ToString());
                byte[] buffer = new byte[5120];
                int revLen = m_clientSocket.Receive(buffer, buffer.Length, 0);
                Logcat.Log("clientSocket.Receive==" + revLen.ToString());
                // If the peer has closed, revLen is 0 and the reply is an empty string.
                string rev = Encoding.UTF8.GetString(buffer, 0, revLen);
                return DealAckMsg(rev);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                Logcat.Log("PostMsgToServer.SocketException==" + ex.Message);
                // socket异常
                return "SE";
            }
            catch (Exception ex2)
            {
                Logcat.Log("PostMsgToServer.Exception==" + ex2.Message);
            }
            return "";
        }
    }
}
