/*
 * Shows the progress of an outgoing migration and drives its steps. Page_Loaded starts the task on
 * a background thread and gives SendFileManager two callbacks. SendInfoUpData pushes progress,
 * speed and app details into migProData, and SendStateChanged starts the next stage for each
 * TheTaskState it receives. UI changes go through the dispatcher, and because migProData is the
 * page's DataContext, setting its properties updates the bindings. A break stores the task id in
 * the settings as LastMigId, and a cancel clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading; //加载dis线程用
using System.Threading; //开线程
using TelneTor.Utils;
using TelneTor.Data;
using TelneTor.MsgManager;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// MigOutProPage.xaml 的交互逻辑
    /// </summary>
    public partial class MigOutProPage : Page
    {

        /// <summary>
        /// Created in the constructor and made the DataContext; MigOutPage sets its target name and
        /// remaining time before the page loads.
        /// </summary>
        public MigProData migProData;

        public MigOutProPage()
        {
            InitializeComponent();
            migProData = new MigProData();
            migProData.TargetComName = "";
            migProData.Process = 0.0f;
            migProData.Speed = "0MB/s";
            migProData.Remainder = "";
            migProData.AppInfo = "";
            migProData.AppPro = "";
            // Defaults are set before binding, so the page first shows zero progress and 0MB/s.
            this.DataContext = migProData;
        }

        public void SendInfoUpData(MsgManager.TheTaskState taskState, string appInfo, string appPro, string curFile, int percent, long speed, int result)
        {
            // With no current Application there is no dispatcher to post to, so the update is
            // dropped.
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // While apps are handled, the file label is swapped for the app waiting label, and
                // the app details change only when a non-empty appInfo arrives.
                if (taskState == TheTaskState.DealApp)
                {
                    FileTranceLabel.Visibility = Visibility.Collapsed;
                    AppWaitLabel.Visibility = Visibility.Visible;

                    if (!string.IsNullOrEmpty(appInfo))
                    {
                        migProData.AppInfo = appInfo;
                        migProData.AppPro = appPro;
                    }
                }
                else
                {
                    FileTranceLabel.Visibility = Visibility.Visible;
                    AppWaitLabel.Visibility = Visibility.Collapsed;
                }
                // A zero percent leaves the bar where it was; larger values are capped, so 130
                // shows as 100.
                if (percent != 0)
                {
                    migProData.Process = percent > 100 ? 100 : percent;
                }
                migProData.Speed = FileTools.GetSizeStrPiece(speed) + "/S";
                // The estimate is refreshed only while speed is nonzero. The remaining size is
                // TotalSize scaled by the unsent percent, taken as 100 at most like the bar:
                // 2,000,000,000 bytes at 25% gives 1,500,000,000.
                if (speed != 0)
                {
                    migProData.Remainder = FileTools.GetNeedTime((MsgManager.SendFileManager.TheTaskInfo.TotalSize * (100 - (percent > 100 ? 100 : percent))) / 100, speed);
                }
            }));
        }

        public void AppHasInstall(Data.MsgAppInfo data)
        {
            new Thread(new ThreadStart(delegate
            {
                // Runs on a background thread so that building the app part of the send list does
                // not block the caller.
                MsgManager.SendFileManager.CreateSendFileDataListPartApp(data);
            }))
            { IsBackground = true }.Start();
        }

        public bool SysHasSet(int index)
        {
            // Returns true when CheckSysSetTask gives null or an empty string, and sets the step
            // text to match; this method is the check handed to PostSysSetCheck.
            if (string.IsNullOrEmpty(MsgManager.SendFileManager.CheckSysSetTask(index)))
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    migProData.CurStepInfo = "[等待新电脑安装迁移的应用]";
                }));
                return true;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    migProData.CurStepInfo = "[等待新电脑设置迁移的设置项]";
                }));
                return false;
            }
        }

        public void SendStateChanged(MsgManager.TheTaskState state)
        {
            ToolManager.Logcat.Log("SendStateChanged==" + state.ToString());
            switch (state)
            {
                // Idel and CountFile both build the first part of the send list, and CountSys and
                // TranceSys share one call as well.
                case TheTaskState.Idel:
                case TheTaskState.CountFile:
                    MsgManager.SendFileManager.CreateSendFileDataListPartOne();
                    break;
                case TheTaskState.TranceFile:
                    MsgManager.SendFileManager.StartTransTheFileOne();
                    break;
                case TheTaskState.CountSys:
                case TheTaskState.TranceSys:
                    MsgManager.SendFileManager.CreateAndSendTheFileSys();
                    break;
                case TheTaskState.WaitingSysSet:
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        migProData.CurStepInfo = "[等待新电脑设置迁移的设置项]";
                    }));
                    MsgDeal.PostManager.PostSysSetCheck(SysHasSet);
                    break;
                case TheTaskState.DealApp:
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        migProData.CurStepInfo = "[等待新电脑安装迁移的应用]";
                    }));
                    MsgManager.SendFileManager.CreateAndSendApp();
                    break;
                case TheTaskState.TaskSuc:
                    MsgDeal.PostManager.PostCompleteSucCheck();
                    break;
                case TheTaskState.TaskBreak:
                    // The task id is saved in the settings and the task info is stored before the
                    // break is posted.
                    Properties.Settings.Default.LastMigId = MsgManager.SendFileManager.TheTaskInfo.Id;
                    Properties.Settings.Default.Save();
                    MsgManager.SendFileManager.SaveTaskInfo();
                    MsgDeal.PostManager.PostBreakTask();
                    break;
                case TheTaskState.TaskCancel:
                    // Cancelling clears LastMigId, so no earlier task stays recorded.
                    Properties.Settings.Default.LastMigId = "";
                    Properties.Settings.Default.Save();
                    MsgDeal.PostManager.PostCancelTask();
                    break;
            }
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            new Thread(new ThreadStart(delegate
            {
                // The start time is recorded as UTC ticks before StartTheTask runs, all on a
                // background thread so the UI stays responsive.
                MsgManager.SendFileManager.TheTaskInfo.StartDateTime = DateTime.UtcNow.Ticks;
                MsgManager.SendFileManager.StartTheTask(SendInfoUpData, SendStateChanged);
            }))
            { IsBackground = true }.Start();
        }

    }
}
