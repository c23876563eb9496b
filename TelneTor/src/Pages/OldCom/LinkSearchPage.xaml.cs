/*
 * Drives the Wi-Fi search step of a connection flow. On load it creates a LinkManger and starts a
 * scan, passing WiFiDirectAdListener for adapter state and DealScanResult for the points found.
 * Both callbacks post their UI work to the application dispatcher with BeginInvoke, then switch
 * pages through ParentPage.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading; //加载dis线程用
using System.Threading; //开线程
using WlanManager;//连接wifi
using TelneTor.MsgManager; //扫描wifi

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// LinkSearchPage.xaml 的交互逻辑
    /// </summary>
    public partial class LinkSearchPage : Page
    {
        /// <summary>
        /// The owning LinkPage must set this before the page loads, because both buttons and both
        /// scan callbacks turn pages through it, and DealScanResult fills its LinkPointList.
        /// </summary>
        public LinkPage ParentPage;
        /// <summary>
        /// Assigned only in Page_Loaded, so DealWaiting needs the page to have loaded first.
        /// </summary>
        private LinkManger TheLinkManger;

        public LinkSearchPage()
        {
            InitializeComponent();
        }

        public void DealWaiting()
        {
            TheLinkManger.StopScan();
        }

        private void PreBtn_Click(object sender, RoutedEventArgs e)
        {
            // DealWaiting, which stops the scan, is handed to the waiting dialog before the page
            // turns back.
            Dialog.DialogUtils.ShowWaitingDialog(DealWaiting, "等待执行");
            ParentPage.PageTurn("PrePage");
        }

        public void WiFiDirectAdListener(WlanCreator.WiFiAdvertMessage state)
        {
            ToolManager.Logcat.Log("WiFiDirectAdListener======" + state.ToString());
            // Any other state is only logged.
            switch (state)
            {
                case WlanCreator.WiFiAdvertMessage.WifiOpening:
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        WifiToast.Visibility = Visibility.Visible;
                    }));
                    break;
                case WlanCreator.WiFiAdvertMessage.WifiOpen:
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        WifiToast.Visibility = Visibility.Collapsed;
                    }));
                    break;
                case WlanCreator.WiFiAdvertMessage.WifiNone:
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        ParentPage.PageTurn("PrePage");
                        Dialog.DialogUtils.ShowToast("该设备没有Wifi或Wifi设备异常");
                    }));
                    break;
            }
        }

        public void DealScanResult(List<WlanLinker.LinkData> points)
        {
            // An empty result sends the parent to the failure page instead of showing an empty
            // list.
            if (points.Count == 0)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    ParentPage.PageTurn("SearchFail");
                }));
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    // Clearing first keeps points from an earlier scan out of the list; each
                    // LinkData is wrapped with its name as the shown text and kept whole as
                    // RealPoint.
                    ParentPage.LinkPointList.Clear();
                    foreach (var t in points)
                    {
                        ParentPage.LinkPointList.Add(new Data.LinkPoint()
                        {
                            ShowName = t.name,
                            RealPoint = t,
                        });
                    }
                    ParentPage.PageTurn("List");
                }));
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            TheLinkManger = new LinkManger();
            // The two methods above are registered here as the scan's state and result callbacks.
            TheLinkManger.StartScanWifi(WiFiDirectAdListener, DealScanResult, 50);
        }

        private void DownLink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://" + (string)DownLink.Content);
        }
    }
}
