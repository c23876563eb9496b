/*
 * Shows the connection-failure page: load reports a failed-connect event and the retry button asks
 * the parent LinkPage to turn to "Retry".
 */
using System.Windows;
using System.Windows.Controls;

using TelneTor.Utils;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// LinkFailPage
    /// </summary>
    public partial class LinkFailPage : Page
    {
        public LinkPage ParentPage;
        public LinkFailPage()
        {
            InitializeComponent();
        }
        private void RetryBtn_Click(object sender, RoutedEventArgs e)
        {
            OneTraceToolsEx.SendEventClick("1327.0.0.0.33193", "重新连接");
            ParentPage.PageTurn("Retry", null);
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            OneTraceToolsEx.SendEventConnect("1327.0.0.0.33189", "失败");
        }
    }
}
