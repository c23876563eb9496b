using System;
using System.IO;
using System.Threading;
using SocketManager;
using ToolManager;
using Xunit;

namespace TelneTor.Tests
{
    [Collection("network")]
    public class SocketManagerTests
    {
        [Fact]
        public void PairsByUdpEchoAndAnswersWithTheHandlersReply()
        {
            string code = "123456";
            // A server with another code exists first, and pairing must still reach the server for
            // the code used here.
            TcpCreator.CreateServer("000000", null);
            TcpCreator.CreateServer(code, null);
            TcpCreator.StartMsgServer(msg => "echo:" + msg);
            try
            {
                var done = new ManualResetEventSlim();
                bool linked = false;
                TcpLinker.SetTcpConnectListener(r => { linked = r; done.Set(); });
                TcpLinker.Connect(code);
                Assert.True(done.Wait(40000));
                Assert.True(linked);
                // The reply is the handler's return value for the posted message.
                Assert.Equal("echo:{\"code\":\"taskID\"}", TcpLinker.PostMsg("{\"code\":\"taskID\"}"));
                Assert.StartsWith(TcpLinker.TheServerIp, TcpCreator.TargetIP);
            }
            finally
            {
                TcpLinker.Close();
                TcpCreator.CloseServer(false);
            }
            // Once the server is closed, port 8888 must refuse connections.
            Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.1", 8888));
        }

        [Fact]
        public void AnotherCodeDoesNotPair()
        {
            TcpCreator.CreateServer("123456", null);
            try
            {
                var done = new ManualResetEventSlim();
                bool linked = true;
                TcpLinker.SetTcpConnectListener(r => { linked = r; done.Set(); });
                TcpLinker.Connect("999999");
                // A failed pairing is reported through the same listener with false, so the test
                // waits for it.
                Assert.True(done.Wait(60000));
                Assert.False(linked);
                Assert.False(TcpLinker.CheckConnected());
            }
            finally
            {
                TcpLinker.Close();
                TcpCreator.CloseServer(false);
            }
        }

        [Fact]
        public void SsdpFindsTheServerItsCodeNames()
        {
            TcpCreator.CreateServer("654321", null);
            try
            {
                // An unknown code gives an empty string, not null.
                Assert.Equal("", new TcpScaner().ssdpScan("111111"));
                string host = new TcpScaner().ssdpScan("654321");
                Assert.EndsWith(".1", host);
            }
            finally
            {
                TcpCreator.CloseServer(false);
            }
        }
    }
}
