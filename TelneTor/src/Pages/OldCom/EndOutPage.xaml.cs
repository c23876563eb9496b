/*
 * Shows the summary page when a transfer task ends. On load it takes the task info from
 * SendFileManager.ResetTaskInfoByCancel and turns its counts, size and elapsed time into
 * TaskResultShow strings for the page's bindings. It also reports the finish event. It keeps the
 * task info so the failure buttons can pass it to the failed-files, failed-apps and
 * failed-settings pages. The continue button restarts the task only while the TCP link is still
 * up.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using TelneTor.Data;
using TelneTor.MsgDeal;
using TelneTor.MsgManager;
using TelneTor.Utils;

using SocketManager;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// EndOutPage
    /// </summary>
    public partial class EndOutPage : Page
    {
        /// <summary>
        /// Set in GetTaskResult on load and read by the three failure buttons, so those buttons
        /// depend on the page having loaded first.
        /// </summary>
        TaskInfo TheTaskInfo;
        public EndOutPage()
        {
            InitializeComponent();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            GetTaskResult();
        }
        private string[] GetTaskCount(TaskResult[] datas)
        {
            string[] outs = new string[2];
            int error = 0;
            int suc = 0;
            foreach (TaskResult data in datas)
            {
                if (data.Result == 5)
                {
                    error++;
                }
                else if (data.Result == 6)
                {
                    suc++;
                }
            }
            outs[0] = error + "个";
            outs[1] = suc + "个";
            return outs;
        }
        private void GetTaskResult()
        {
            TaskResultShow showData = new TaskResultShow();
            TheTaskInfo = SendFileManager.ResetTaskInfoByCancel();
            // StartDateTime is in ticks, since it is taken from DateTime.UtcNow.Ticks. The result
            // is the ticks elapsed since that start plus the stored RunTime.
            long totalTimeLong = DateTime.UtcNow.Ticks - TheTaskInfo.StartDateTime + TheTaskInfo.RunTime;
            TimeSpan ti = new TimeSpan(totalTimeLong);
            // Days are left out when zero, and hours are left out only when days and hours are
            // both zero. For example 1h 5m 3s gives "1小时5分3秒", while 1d 0h 2m 0s keeps "0小时".
            showData.TotalTime = (ti.Days == 0 ? "" : ti.Days + "天") + ((ti.Days == 0 && ti.Hours == 0) ? "" : (ti.Hours + "小时")) + ti.Minutes + "分" + ti.Seconds + "秒";
            // Every count gets the 个 suffix, and TaskResultConver compares against "0个" to show or
            // hide the error and success parts.
            showData.FileSucCount = TheTaskInfo.HasSendCount + "个";
            showData.FileErrorCount = TheTaskInfo.FailFiles.Count + "个";
            showData.AppSucCount = TheTaskInfo.HasSetAppCount + "个";
            showData.AppErrorCount = TheTaskInfo.FailAppList.Count + "个";
            showData.SettingSucCount = TheTaskInfo.HasSetSysCount + "个";
            showData.SettingErrorCount = TheTaskInfo.FailSysList.Count + "个";
            showData.TotalSize = FileTools.GetSizeStr(TheTaskInfo.HasSendSize);

            DataContext = showData;
            // Ticks divided by 10000 give milliseconds, and the sent size is divided by 1024 twice
            // with integer division, so anything under one unit reports 0.
            OneTraceToolsEx.SendEventFinish((int)(totalTimeLong / 10000), TheTaskInfo.HasSendCount, TheTaskInfo.HasSetAppCount, TheTaskInfo.HasSetSysCount, (TheTaskInfo.HasSendSize/1024/1024), TheTaskInfo.FailFiles.Count, TheTaskInfo.FailAppList.Count, TheTaskInfo.FailSysList.Count, SendFileManager.TargetModel);
        }
        private void FailFileBtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PageTurn("FailFile", "", "", TheTaskInfo);
        }

        private void FailAppBtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PageTurn("FailApp", "", "", TheTaskInfo);
        }

        private void ContinueBtn_Click(object sender, RoutedEventArgs e)
        {
            OneTraceToolsEx.SendEventClick("1327.1.0.1.33205", "继续迁移");
            // When the link has dropped, the page shows the disconnect screen instead of posting a
            // restart that could not be sent.
            if (TcpLinker.CheckConnected())
            {
                PostManager.PostReStartTask();
            }
            else
            {
                (Application.Current.MainWindow as MainWindow).PageTurn("QuitByDisnet", "", "",null);
            }
        }

        private void QuitBtn_Click(object sender, RoutedEventArgs e)
        {
            OneTraceToolsEx.SendEventClick("1327.1.0.1.33205", "退出");
            (Application.Current.MainWindow as MainWindow).CloseTheWindow();
        }

        private void FailSysBtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PageTurn("FailSys", "", "", TheTaskInfo);
        }
    }
}
