/*
 * Hosts the outgoing migration progress page and handles stopping it. On load it fills a
 * MigOutProPage with the target name and the estimated time. The cancel button asks the user,
 * through a warning dialog, whether to cancel or break the task, then stops the transfer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading; //加载dis线程用
using System.Threading; //开线程
using HjSocket.Info; //退出
using TelneTor.Utils;
using TelneTor.Dialog; //弹窗

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// MigOutPage.xaml 的交互逻辑
    /// </summary>
    public partial class MigOutPage : Page
    {

        int CancelMode; //0 cancel,1 break
        /// <summary>
        /// Must be assigned before the page loads, since Page_Loaded copies it into the progress
        /// data.
        /// </summary>
        public string targetName = "";

        public MigOutPage()
        {
            InitializeComponent();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var t = new MigOutProPage();
            t.migProData.TargetComName = targetName;
            t.migProData.Remainder = MsgManager.DataSelManager.TheDataSelInfo.NeedTime;

            PageContent.Content = t;
        }

        /// <summary>
        /// Passed to the warning dialog, which reports the user's choice through it; CancelMode
        /// keeps that value for CancelOrClearTask.
        /// </summary>
        public void DealTaskCanel(int sel)
        {
            CancelMode = sel;
        }

        /// <summary>
        /// Stopping runs on a background thread so the UI is not blocked. Only 0 sends CANCEL; any
        /// other value sends BREAK.
        /// </summary>
        private void CancelOrClearTask()
        {
            new Thread(new ThreadStart(delegate
            {
                if (CancelMode == 0)
                {
                    MsgManager.SendFileManager.StopTrance(AskCloseType.CANCEL);
                }
                else
                {
                    MsgManager.SendFileManager.StopTrance(AskCloseType.BREAK);
                }
            }))
            { IsBackground = true }.Start();
        }

        private void CancelMigBtn_Click(object sender, RoutedEventArgs e)
        {
            OneTraceToolsEx.SendEventCancelMig();
            // When this returns true the confirm event is logged and the transfer stops; the
            // tracking label reads the mode the dialog just stored through DealTaskCanel.
            if (DialogUtils.ShowWarningDialog(DealTaskCanel))
            {
                OneTraceToolsEx.SendEventClick("1327.1.0.1.33198", "确定-" + (CancelMode == 0 ? "取消迁移" : "中断迁移"));
                CancelOrClearTask();
            }
            else
            {
                OneTraceToolsEx.SendEventClick("1327.1.0.1.33198", "继续迁移");
            }
        }
    }
}
