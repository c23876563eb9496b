/*
 * A modal dialog that lets the user pick a cancel mode with two radio buttons and reports it to
 * the callback passed to the constructor. CancelMode starts at 0 and becomes 1 when the pause
 * radio is checked, back to 0 for the cancel radio. OK calls dealTask with the current mode and
 * then sets DialogResult true; Cancel closes with false without calling it.
 */
using System.Windows;
using System.Windows.Controls;
using ToolManager;

namespace TelneTor.Dialog
{
    /// <summary>
    /// WarningDialog.xaml 的交互逻辑
    /// </summary>
    public partial class WarningDialog : Window
    {
        public delegate void DealTaskCanel(int sel);
        public DealTaskCanel dealTask;

        private int CancelMode = 0;
        public WarningDialog(DealTaskCanel deal)
        {
            InitializeComponent();
            dealTask = deal;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The callback runs on the UI thread before the dialog closes, so a slow callback
            // keeps the dialog on screen.
            dealTask?.Invoke(CancelMode);
            DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void CancelRadio_Checked(object sender, RoutedEventArgs e)
        {
            CancelMode = 0;
        }

        private void PauseRadio_Checked(object sender, RoutedEventArgs e)
        {
            CancelMode = 1;
        }
    }
}
