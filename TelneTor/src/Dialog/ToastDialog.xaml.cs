using System;
using System.Windows;
using System.Windows.Threading;

namespace TelneTor.Dialog
{
    /// <summary>A short message over the main window that closes itself after two seconds.</summary>
    public partial class ToastDialog : Window
    {
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        public int MarginBottom { get; set; }

        public ToastDialog()
        {
            InitializeComponent();
            timer.Tick += (s, e) => { timer.Stop(); Close(); };
        }

        public void ShowToast(string toast)
        {
            ToastBorder.Margin = new Thickness(0, 0, 0, 40 + MarginBottom);
            ToastLabel.Text = toast;
            timer.Stop();
            timer.Start();
        }
    }
}
