/*
 * Shows the matching code of the joined point and, on Next, opens the TCP link with that code on a
 * new thread. The TCP result returns through TcpConnectListener and is marshalled to the UI.
 * Success turns the parent to "NextPage". Failure clears the points saved by the Wi-Fi step and
 * turns to "LinkFail".
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using TelneTor.Data;
using TelneTor.MsgManager;
using TelneTor.Utils;

using SocketManager;
using WlanManager;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// LinkMatchPage
    /// </summary>
    public partial class LinkMatchPage : Page
    {
        public LinkPage ParentPage;
        public WlanLinker.LinkData RealPoint;
        public LinkMatchPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Each digit goes to its own label, so code must have at least six characters or
            // Substring throws.
            MatchNum0.Content = RealPoint.code.Substring(0, 1);
            MatchNum1.Content = RealPoint.code.Substring(1, 1);
            MatchNum2.Content = RealPoint.code.Substring(2, 1);
            MatchNum3.Content = RealPoint.code.Substring(3, 1);
            MatchNum4.Content = RealPoint.code.Substring(4, 1);
            MatchNum5.Content = RealPoint.code.Substring(5, 1);

            OneTraceToolsEx.SendEventConnect("1327.0.0.0.33189", "成功");
        }

        private void PreBtn_Click(object sender, RoutedEventArgs e)
        {
            OneTraceToolsEx.SendEventClick("1327.1.0.1.33192", "上一步");
            ParentPage.PageTurn("PrePage", null);
        }

        /// <summary>
        /// Called with the connection result, possibly off the UI thread, so the page change goes
        /// through the dispatcher.
        /// </summary>
        public void TcpConnectListener(bool result)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                if (result)
                {
                    ParentPage.PageTurn("NextPage", null);
                }
                else {
                    LinkManger.ClearPrePoints();
                    ParentPage.PageTurn("LinkFail", null);
                }
            }));
        }
        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            OneTraceToolsEx.SendEventClick("1327.1.0.1.33192", "继续");
            // Disabled at once so repeated clicks cannot start a second connection.
            NextBtn.IsEnabled = false;
            new System.Threading.Thread(delegate ()
            {
                // The listener is registered before Connect so that the result callback has a
                // target.
                TcpLinker.SetTcpConnectListener(TcpConnectListener);
                TcpLinker.Connect(RealPoint.code);
            }).Start();
        }
    }
}
