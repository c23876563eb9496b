using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using AppStore.Apps;
using TelneTor.Utils;

namespace TelneTor.Dialog
{
    /// <summary>
    /// Offers the update: downloads the installer with progress, runs it and quits; an enforced
    /// update can only be taken or the program quit.
    /// </summary>
    public partial class UpdateDialog : Window
    {
        private UpdateInfo updateInfo;
        public UpdateInfo UpdateInfo
        {
            get { return updateInfo; }
            set { updateInfo = value; DataContext = value; }
        }

        public UpdateDialog()
        {
            InitializeComponent();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (UpdateInfo.State == 1 || UpdateInfo.State == 3) return;
            UpdateInfo.State = 1;
            UpdateInfo.UpProcess = 0;
            string setup = Path.Combine(FileTools.MyDownload, "MPCmover_" + UpdateInfo.VersionName + ".exe");
            new Thread(() =>
            {
                bool ok = new FileDownTask(UpdateInfo.downloadUrl, setup).Run((percent, piece) =>
                    Dispatcher.BeginInvoke(new ThreadStart(() => UpdateInfo.UpProcess = percent)));
                Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    if (!ok)
                    {
                        UpdateInfo.State = 2;
                        DialogUtils.ShowToast("网络异常，请确认网络连接状态");
                        return;
                    }
                    UpdateInfo.State = 3;
                    Process.Start(setup);
                    DialogResult = true;
                    Application.Current.Shutdown();
                }));
            }) { IsBackground = true }.Start();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            if (UpdateInfo.IsEnforced == 1)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
