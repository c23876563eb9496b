/*
 * Lists the scanned Wi-Fi points for the user to pick. The list is kept in the parent LinkPage's
 * LinkPointList, which the ListBox binds to on load. The scan callback refills that list on the UI
 * thread. Continue passes the selected index to the parent's "Connect" turn.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelneTor.Data;
using TelneTor.MsgManager;
using TelneTor.Utils;

using WlanManager;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// LinkListPage
    /// </summary>
    public partial class LinkListPage : Page
    {
        public LinkPage ParentPage;
        LinkManger TheLinkManger;
        public LinkListPage()
        {
            InitializeComponent();
        }

        public void WiFiDirectAdListener(WlanCreator.WiFiAdvertMessage state){
        }
        /// <summary>
        /// Runs on the dispatcher because scan results arrive off the UI thread.
        /// </summary>
        public void DealScanResult(List<WlanLinker.LinkData> points)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                // Continue stays disabled while the list is rebuilt and is enabled again only when
                // at least one point came back, so an empty list never sends index -1.
                ContinueBtn.IsEnabled = false;
                ParentPage.LinkPointList.Clear();
                foreach (var p in points)
                {
                    ParentPage.LinkPointList.Add(new LinkPoint { ShowName = p.name,RealPoint=p});
                }
                PointListBox.SelectedIndex = 0;
                ContinueBtn.IsEnabled = (points.Count > 0);
            }));
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PointListBox.ItemsSource = ParentPage.LinkPointList;
            // Selects the first entry so Continue has an index even before the user clicks one.
            PointListBox.SelectedIndex = 0;
        }

        private void PreBtn_Click(object sender, RoutedEventArgs e)
        {
            OneTraceToolsEx.SendEventClick("1327.1.0.1.33190", "上一步");
            ParentPage.PageTurn("PrePage", null);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OneTraceToolsEx.SendEventClick("1327.1.0.1.33190", "继续");
            ParentPage.PageTurn("Connect", PointListBox.SelectedIndex);
        }
    }
}
