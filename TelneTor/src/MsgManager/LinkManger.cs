/*
 * Scans for Wi-Fi points on a background thread and hands the resulting list to the caller's
 * callback, keeping only points with the given name when one is passed. Before scanning, the
 * comma-joined recent points in the "points" config entry are passed to the pre-scan step;
 * SavePrePoints and ClearPrePoints maintain that entry. The loop polls about once a second and
 * forces a fresh scan at set counts. It stops on a match, on a null list, after scanCountMax
 * polls, or when StopScan clears TaskRun. StopScan then waits on ThreadRunning, which the scan
 * delegate clears before it exits.
 */
using TelneTor.Dialog;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using WlanManager;

namespace TelneTor.MsgManager
{
    class LinkManger
    {

        public Thread ScanThread;
        /// <summary>
        /// Counts polls of the current scan; it is reset to zero on each start and passed to
        /// GetWifiPoint as its first argument.
        /// </summary>
        public int ScanCount = 0;
        /// <summary>
        /// Set true when the scan delegate begins and set false before each of its returns,
        /// including on the exception path.
        /// </summary>
        bool ThreadRunning = false;

        /// <summary>
        /// Blocks the caller until the scan thread has cleared ThreadRunning, checking every 500 ms.
        /// TaskRun is never set back to true, so a later StartScanWifi on this instance leaves its
        /// loop at the first check.
        /// </summary>
        public void StopScan()
        {
            TaskRun = false;
            while (ThreadRunning)
            {
                try
                {
                    Thread.Sleep(500);
                }
                catch { }
            }
        }


        /// <summary>
        /// A missing or empty entry gives an empty list, not a list holding one empty string.
        /// </summary>
        public List<string> GetPrePoints()
        {
            string saved = ToolManager.Logcat.GetConfig("points");
            if (string.IsNullOrEmpty(saved))
            {
                return new List<string>();
            }
            else
            {
                return new List<string>(saved.Split(','));
            }
        }


        /// <summary>
        /// Joining an empty list stores an empty string, which both readers of the entry treat as
        /// no saved points.
        /// </summary>
        public static void ClearPrePoints()
        {
            List<string> points = new List<string>();
            ToolManager.Logcat.SaveConfig("points", string.Join(",", points));
        }
        public static void SavePrePoints(string p)
        {
            List<string> points;
            string saved = ToolManager.Logcat.GetConfig("points");
            if (string.IsNullOrEmpty(saved))
            {
                points = new List<string>();
            }
            else
            {
                points = new List<string>(saved.Split(','));
            }
            // The oldest entry is dropped only when more than five are stored, so the list grows
            // to six and then stays at six. With six saved, one is removed and the new one added,
            // giving six again. A point already in the list is appended again, not moved.
            if (points.Count > 5)
            {
                points.RemoveAt(0);
            }
            points.Add(p);
            ToolManager.Logcat.SaveConfig("points", string.Join(",", points));
        }

        /// <summary>
        /// Checked after each sleep and each read in the scan loop; StopScan clears it to end the
        /// loop.
        /// </summary>
        bool TaskRun = true;
        public void StartScanWifi(WlanLinker.WiFiDirectAdListener listener, DealScanResult result, int scanCountMax= 50, string name="")
        {
            ScanCount = 0;
            // The async delegate returns to the thread pool at its first await, so the rest of the
            // body runs off ScanThread. ThreadRunning, not the thread's state, is what StopScan
            // waits on.
            ScanThread = new Thread(async delegate ()
            {
                ThreadRunning = true;
                try
                {

                    // The pre-scan step gets the saved recent points; an empty or null answer ends
                    // the scan without calling result.
                    if (string.IsNullOrEmpty(await WlanLinker.GetWifiPointPre(listener, GetPrePoints())))
                    {
                        ThreadRunning = false;
                        return;
                    }
                    // The first read passes count 0 and true; every read inside the loop passes
                    // the current count and false.
                    List<WlanLinker.LinkData> points = WlanLinker.GetWifiPoint(0, true);
                    if (DealSsidPoints(points, name))
                    {
                        ThreadRunning = false;
                        return;
                    }

                    // With a name given, DealSsidPoints has already removed other names, so
                    // unmatched points do not end the loop. With the default of 50, there are at
                    // most 50 passes, each sleeping at least a second.
                    while (points.Count == 0 && ScanCount < scanCountMax && TaskRun)
                    {
                        System.Console.WriteLine("======StartScanWifi===1==");
                        try
                        {
                            Thread.Sleep(1000);
                        }
                        catch { }
                        
                        if (!TaskRun)
                        {
                            ThreadRunning = false;
                            return;
                        }
                        System.Console.WriteLine("======StartScanWifi===2==");

                        ScanCount++;
                        // At counts 8, 20, 30 and 40 a forced scan is awaited and the pass ends
                        // without a read, so points stays empty and the loop condition is checked
                        // again.
                        if (ScanCount == 8 || ScanCount == 20 || ScanCount == 30 || ScanCount == 40)
                        {
                            System.Console.WriteLine("========================GetWifiPointForce========================");
                            await WlanLinker.GetWifiPointForce();
                            try
                            {
                                Thread.Sleep(500);
                            }
                            catch { }
                            continue;
                        }
                        if (!TaskRun)
                        {
                            ThreadRunning = false;
                            return;
                        }
                        System.Console.WriteLine("======StartScanWifi===3==");
                        points = WlanLinker.GetWifiPoint(ScanCount, false);
                        // A null read is retried once after half a second, and DealSsidPoints
                        // below handles a second null.
                        if (points == null)
                        {
                            Thread.Sleep(500);
                            if (!TaskRun)
                            {
                                ThreadRunning = false;
                                return;
                            }
                            points = WlanLinker.GetWifiPoint(ScanCount, false);
                        }
                        if (!TaskRun)
                        {
                            ThreadRunning = false;
                            return;
                        }
                        System.Console.WriteLine("======StartScanWifi===4==");
                        if (DealSsidPoints(points, name))
                        {
                            ThreadRunning = false;
                            return;
                        };
                        System.Console.WriteLine("======StartScanWifi===6==");

                    }
                    if (!TaskRun)
                    {
                        ThreadRunning = false;
                        return;
                    }
                    // Reached after a match or after scanCountMax polls, so the list may be empty;
                    // the callback is called directly, not through the dispatcher.
                    result(points);
                }
                catch (System.Exception e)
                {
                    ToolManager.Logcat.Log(e);
                    if (App.Current == null)
                    {
                        ThreadRunning = false;
                        return;
                    }
                    // On any exception, including one from the WlanLinker calls, the notification
                    // is shown and CloseTheWindow is called through the dispatcher. ThreadRunning
                    // is cleared only after that dispatch has been awaited.
                    await App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        DialogUtils.ShowNotifyDialog("当前Wi-Fi未开启或不可用，请检查Wi-Fi设置后重试。", "提示");
                        ((MainWindow)App.Current.MainWindow).CloseTheWindow();
                    }));
                }

                ThreadRunning = false;
            })
            {
                IsBackground = true,
                Name = "ScanThread"
            };
            ScanThread.Start();
        }

        /// <summary>
        /// Returns true only for a null list. The user is then notified and sent back to the role
        /// page, and the caller must stop scanning. With a name given, the points of other names
        /// are removed from the list; then the SSIDs are logged and false is returned.
        /// </summary>
        private bool DealSsidPoints(List<WlanLinker.LinkData> points, string name)
        {

            if (points == null)
            {
                if (App.Current == null)
                {
                    return false;
                }
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    DialogUtils.ShowNotifyDialog("当前Wi-Fi未开启或不可用，请检查Wi-Fi设置后重试。", "提示");
                    ((MainWindow)App.Current.MainWindow).PageTurn("RolerPage", "", "", null);
                }));
                return true;
            }
            // The list is narrowed in place, so the caller's points variable loses the other
            // entries too.
            if (!string.IsNullOrEmpty(name))
            {
                points.RemoveAll(p => p.name != name);
            }
            if (points.Count == 0)
            {
                ToolManager.Logcat.Log("Point PR==0");
            }
            foreach (var v in points)
            {
                ToolManager.Logcat.Log("Point PR==" + v.ssid);
            }
            foreach (var v in points)
            {
                ToolManager.Logcat.Log("Point MID==" + v.ssid);
            }
            foreach (var v in points)
            {
                ToolManager.Logcat.Log("Point AF==" + v.ssid);
            }

            return false;
        }

        public delegate void DealScanResult(List<WlanLinker.LinkData> points);
    }
}
