using System.Windows;
using System.Windows.Controls;

namespace TelneTor.Pages.NewCom
{
    /// <summary>The new computer's last page.</summary>
    public partial class EndInPage : Page
    {
        public EndInPage()
        {
            InitializeComponent();
        }

        private void QuitBtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).CloseTheWindow();
        }
    }
}
