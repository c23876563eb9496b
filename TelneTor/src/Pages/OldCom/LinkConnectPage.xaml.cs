/*
 * Joins the Wi-Fi point the user picked, retrying once through a fresh scan, and moves the parent
 * LinkPage to the match or failure page. The work runs on new threads, and each page change is
 * marshalled back to the UI dispatcher. On the first failure the page rescans by the point's name,
 * and DealScanResult connects to the first point found. A second failure, or a scan with no
 * results, leads to "LinkFail". On success it also saves the point's profile names through
 * LinkManger.SavePrePoints.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelneTor.Data;
using TelneTor.MsgManager;
using TelneTor.Utils;

using SocketManager;
using ToolManager;
using WlanManager;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// LinkConnectPage
    /// </summary>
    public partial class LinkConnectPage : Page
    {
        public LinkPage ParentPage;
        /// <summary>
        /// Set by the parent before the page loads; Page_Loaded connects to its RealPoint.
        /// </summary>
        public LinkPoint WifiData;

        /// <summary>
        /// Counts rescan attempts, so only the first connection failure triggers a rescan.
        /// </summary>
        int retry = 0;
        LinkManger TheLinkManger;
        public LinkConnectPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Scan callback that ignores advertisement messages.
        /// </summary>
        public void WiFiDirectAdListener(WlanCreator.WiFiAdvertMessage state)
        {
        }
        /// <summary>
        /// Called with the rescan results off the UI thread, so the failure page change goes
        /// through the dispatcher.
        /// </summary>
        public void DealScanResult(List<WlanLinker.LinkData> points)
        {
            if (points.Count == 0)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    ParentPage.PageTurn("LinkFail", null);
                }));
            }
            else
            {
                // The temporary link is removed before the first scanned point is connected.
                WlanLinker.DelTempLink();
                StartConnectWifi(points[0]);
            }
        }
        private void ReSearchPoint(string name) {
            TheLinkManger = new LinkManger();
            TheLinkManger.StartScanWifi(new WlanLinker.WiFiDirectAdListener(WiFiDirectAdListener), DealScanResult, 5, name);
        }
        private void StartConnectWifi(WlanLinker.LinkData linkData)
        {
            new Thread(async delegate ()
            {
                bool res = WlanLinker.ConnectToSSID((WlanLinker.WIFISSID)linkData.point,  linkData.word);
                if (!res && retry == 0)
                {
                    retry++;
                    // The failed attempt's notification is removed before rescanning for the same
                    // name.
                    WlanLinker.RemoveConnectNotifi((WlanLinker.WIFISSID)linkData.point);
                    new Thread(delegate ()
                    {
                        ReSearchPoint(linkData.name);
                    })
                    {
                        IsBackground = true
                    }.Start();
                    return;
                }
                Logcat.WriteLine("Connect == >" + res);
                if (res)
                {
                    // Awaiting the dispatcher operation means the profile names are saved only
                    // after the page change has run.
                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        ParentPage.PageTurn("Match", linkData);
                    }));
                    LinkManger.SavePrePoints(((WlanLinker.WIFISSID)linkData.point).profileNames);
                }
                else
                {
                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        ParentPage.PageTurn("LinkFail", null);
                    }));
                }
            }).Start();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            StartConnectWifi(WifiData.RealPoint);
        }
    }
}
