/*
 * A modal confirm dialog whose four public strings are copied into its controls once, in
 * Window_Loaded, so they must be set before ShowDialog; later changes do not reach the view. An
 * empty CancelStr collapses the cancel button, and a dialog without an owner hides ShadowPart.
 * Each button sets DialogResult, which becomes ShowDialog's return value.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelneTor.Dialog
{
    /// <summary>
    /// TipDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TipDialog : Window
    {
        public string TitleStr = "";
        public string TipStr = "";
        public string OkStr = "";
        public string CancelStr = "";
        public TipDialog()
        {
            InitializeComponent();
        }

        private void AcCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void AcOkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner == null)
            {
                ShadowPart.Visibility = Visibility.Hidden;
            }
            TipLabel.Text = TipStr;
            TitleLabel.Text = TitleStr;
            AcOkBtn.Content = OkStr;
            AcCancelBtn.Content = CancelStr;
            AcCancelBtn.Visibility = string.IsNullOrEmpty(CancelStr) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
