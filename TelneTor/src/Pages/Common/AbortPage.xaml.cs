/*
 * Code-behind for a page of help links and version text. The FAQ, user-book and privacy buttons
 * pass a URL from UrlDefine to the shell through Process.Start, the feedback link opens a dialog
 * from DialogUtils, and Loaded writes MagicNet.VERSION into VersionLabel.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using TelneTor.Dialog;
using TelneTor.NetWork;

namespace TelneTor.Pages.Common
{
    /// <summary>
    /// AbortPage.xaml 的交互逻辑
    /// </summary>
    public partial class AbortPage : Page
    {
        public AbortPage()
        {
            InitializeComponent();
        }

        private void FarLine_Click(object sender, RoutedEventArgs e)
        {
            try{
                // If the shell cannot open the FAQ link, the exception is swallowed and the click
                // does nothing.
                Process.Start(UrlDefine.FaqUrl);
            }catch{}
        }

        private void FeedLine_Click(object sender, RoutedEventArgs e)
        {
            DialogUtils.ShowFeedDialog();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The version text is filled on Loaded rather than in the constructor.
            VersionLabel.Text = MagicNet.VERSION;
        }

        private void UsrBtn_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(UrlDefine.BookUrl);
        }

        private void PriBtn_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(UrlDefine.PriUrl);
        }
    }
}
