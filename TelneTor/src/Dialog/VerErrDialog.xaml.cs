/*
 * A modal message dialog with one OK button: TipStr is copied into TipLabel on load, so it must be
 * set before showing, and ShadowPart is hidden when there is no owner. OK sets DialogResult true,
 * which ShowVerErrDialog returns.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelneTor.Dialog
{
    /// <summary>
    /// VerErrDialog.xaml 的交互逻辑
    /// </summary>
    public partial class VerErrDialog : Window
    {
        public string TipStr = "";
        public VerErrDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner == null)
            {
                ShadowPart.Visibility = Visibility.Hidden;
            }
            TipLabel.Text = TipStr;
        }

        private void AcOkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
