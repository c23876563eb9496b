using System.Windows;
using System.Windows.Controls;
using TelneTor.MsgManager;

namespace TelneTor.Pages.NewCom
{
    /// <summary>The new computer waits while the old one chooses what to move.</summary>
    public partial class DataInPage : Page
    {
        public DataInPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            OldComLabel.Text = RevManager.OldComName;
        }
    }
}
