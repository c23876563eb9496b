/*
 * Code-behind for a WPF window whose only behavior is closing when AcOkBtn_Click runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelneTor.Dialog
{
    public partial class MigTipDialog : Window
    {
        public MigTipDialog()
        {
            // Loads the XAML-defined layout before the window is used.
            InitializeComponent();
        }

        private void AcOkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
