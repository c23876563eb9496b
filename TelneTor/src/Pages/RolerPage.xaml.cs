using System.Windows;
using System.Windows.Controls;

namespace TelneTor.Pages
{
    /// <summary>The first page: this computer is the new one or the old one.</summary>
    public partial class RolerPage : Page
    {
        public RolerPage()
        {
            InitializeComponent();
        }

        private void NewComBtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PageTurn("CreatePage");
        }

        private void OldComBtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PageTurn("LinkPage");
        }
    }
}
