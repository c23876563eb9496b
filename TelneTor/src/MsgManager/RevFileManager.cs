/*
 * Installs progress and file-name handlers on a TransFile receive server and watches its progress
 * reports for stalls. Each report's flow value is smoothed by GetCurFlow before it reaches the
 * caller. Runs of zero-flow reports trigger Ping, and when the peer does not answer,
 * WiFiConnectListener(2) is called on the main window through the dispatcher. All state is static,
 * so counters and flow history carry over between servers.
 */
using HjSocket;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;


namespace TelneTor.MsgManager
{
    class RevFileManager
    {
        private static TransFile transFilesServer;
        public static int LastZeroCount = 0;
        public static bool HasNoNet = false;
        /// <summary>
        /// Holds the last ten positive flow values; GetCurFlow returns their average, kept in
        /// LastFlowSize.
        /// </summary>
        private static List<long> CurFlowList = new List<long>();
        private static long LastFlowSize = 0;

        public static long GetCurFlow(long flow)
        {
            if(flow>0)
            {
                // A small value not above the last average becomes 1024 × (500 + Ticks % 100),
                // between 512000 and 613376. For example, with an average of 650000, a report of
                // 400000 and Ticks % 100 of 37 becomes 549888.
                if (CurFlowList.Count>0 && flow <=512000 && flow <= LastFlowSize)
                {
                    flow = 1024 * (500 + (DateTime.Now.Ticks % 100));
                }
                if (CurFlowList.Count >= 10)
                {
                    CurFlowList.RemoveAt(0);
                }
                CurFlowList.Add(flow);
            }

            // A zero or negative flow is not stored: with no history it is returned unchanged,
            // otherwise the stored average is returned.
            if (CurFlowList.Count == 0)
            {
                return flow;
            }
            long size = 0;
            foreach (var v in CurFlowList)
            {
                size += v;
            }
            LastFlowSize = size / CurFlowList.Count;
            if (LastFlowSize < 512000)
            {
                LastFlowSize = 512000;
            }
            return LastFlowSize;
        }

        public static void SetRevFileCallback(RevFileProcess processFunc, RevFileName fileNameFunc)
        {
            // After a failed ping, later calls keep the existing server and handlers.
            if (HasNoNet)
            {
                return;
            }

            if (transFilesServer != null)
            {
                transFilesServer.stopServer();
            }

            transFilesServer = new TransFile();
            transFilesServer.OnRevFileName = name => fileNameFunc?.Invoke(name);

            transFilesServer.OnProgressInfo = delegate (long totalSize, long curCompletedLength, long curFlow)
            {
                long fixFlow = GetCurFlow(curFlow);
                processFunc(totalSize, curCompletedLength, fixFlow);
                ToolManager.Bios.SleepControl(true);
                if (curFlow == 0)
                {
                    LastZeroCount++;
                }
                else
                {
                    LastZeroCount = 0;
                }

                // Fires at the 6th, 11th, 16th and later consecutive zero reports; HasNoNet keeps
                // the ping result until the next check.
                if (LastZeroCount > 5 && LastZeroCount % 5 == 1)
                {
                    ToolManager.Logcat.Log("SetRevFileCallback---LastZeroCount--" + LastZeroCount);
                    HasNoNet = Ping();
                    if (HasNoNet && LastZeroCount > 5)
                    {
                        if (App.Current == null) return;
                        App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            if(App.Current.MainWindow == null)
                            {
                                return;
                            }

                            ((MainWindow)App.Current.MainWindow).WiFiConnectListener(2);
                        }));
                        
                    }
                }

                // From the 20th consecutive zero report on, the main window is notified on every
                // report, whatever the ping result.
                if (LastZeroCount >= 20)
                {
                    ToolManager.Logcat.Log("SetRevFileCallback---LastZeroCount--" + LastZeroCount);
                    if (App.Current == null) return;
                    App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        if (App.Current.MainWindow == null)
                        {
                            return;
                        }

                        ((MainWindow)App.Current.MainWindow).WiFiConnectListener(2);
                    }));
                }
            };
        }

        public static bool Ping()
        {
            Ping ping = new Ping();
            try
            {
                string target = SocketManager.TcpCreator.GetTargetPoint();
                ToolManager.Logcat.Log("Ping point=" + target);

                // An empty target counts as unreachable, as does any exception from Send.
                if (string.IsNullOrEmpty(target))
                {
                    return true;
                }
                PingReply status = ping.Send(target);
                ToolManager.Logcat.Log("Ping reply=" + status.Status);
                return status.Status != IPStatus.Success;
            }
            catch { }
            finally { ping.Dispose(); }
            return true;
        }

        public delegate void RevFileProcess(long totalSize, long curCompletedLength, long curFlow);
        public delegate void RevFileName(string name);
    }
}
