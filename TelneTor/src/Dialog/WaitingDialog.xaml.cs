/*
 * A modal waiting dialog that, once loaded, runs its dealWaiting callback on a new thread and then
 * closes itself through the UI dispatcher. ShowDialog therefore blocks the caller until the
 * callback returns while the UI keeps responding; with no callback set, the window closes almost
 * at once.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TelneTor.Dialog
{
    /// <summary>
    /// WaitingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class WaitingDialog : Window
    {
        public delegate void DealWaiting();
        public string TipStr = "等待执行";
        public DealWaiting dealWaiting;
        public WaitingDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TipLabel.Text = TipStr;

            // The thread is created with default settings, so it is a foreground thread and keeps
            // the process alive until the callback returns.
            new Thread(() => {
                dealWaiting?.Invoke();
                // Close must run on the UI thread that owns the window, so it is queued on the
                // dispatcher.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    this.Close();
                }));
            }).Start();
        }
    }
}
