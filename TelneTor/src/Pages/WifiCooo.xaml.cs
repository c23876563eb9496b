/*
 * Code-behind for a WPF window that passes its scan button clicks straight to static WlanConnector
 * calls, keeping no state of its own.
 */
using System.Windows;
using System.Windows.Controls;

using WlanManager;

namespace TelneTor.Pages
{
    /// <summary>
    /// WifiCooo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WifiCooo : Window
    {
        public WifiCooo()
        {
            // Builds the controls declared in the XAML and hooks up their Click handlers, so it
            // must run before any handler can fire.
            InitializeComponent();
        }

        private void ScanBtn_Click(object sender, RoutedEventArgs e)
        {


        }

        private void ScanStartBtn_Click(object sender, RoutedEventArgs e)
        {
            WlanConnector.ScanStart();

        }

        private void ScanRealBtn_Click(object sender, RoutedEventArgs e)
        {
            WlanConnector.ScanReal();


        }

        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {


        }
    }
}
