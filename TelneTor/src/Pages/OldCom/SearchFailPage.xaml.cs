/*
 * Failure page for a search. Its two buttons pass the strings "PrePage" and "Retry" to
 * ParentPage.PageTurn, so ParentPage must be assigned before either button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// SearchFailPage.xaml 的交互逻辑
    /// </summary>
    public partial class SearchFailPage : Page
    {
        public LinkPage ParentPage;
        
        public SearchFailPage()
        {
            InitializeComponent();
        }
        
        private void PreBtn_Click(object sender, RoutedEventArgs e)
        {
            ParentPage.PageTurn("PrePage");
        }

        private void RetryBtn_Click(object sender, RoutedEventArgs e)
        {
            ParentPage.PageTurn("Retry");
        }
        
    }
}
