/*
 * Asks the peer for destination information when the page loads. On a successful reply it parses
 * the reply, configures the send and data-selection managers, and optionally restores a previous
 * task before turning to DataOutPage. Page_Loaded posts the request on a background thread with
 * DealGetDesInfo as the callback. That callback parses on another background thread and hands only
 * the page switch back to the UI dispatcher.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ToolManager;
using TelneTor.Data;
using TelneTor.Utils;
using HjSocket;
using System.Windows.Threading;
using TelneTor.MsgManager;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// DataOutPrePage.xaml 的交互逻辑
    /// </summary>
    public partial class DataOutPrePage : Page
    {
        public string TaskId = "";                  //是否继续上次的任务
        public bool ReStart = false;                //重启过
        public DataOutPrePage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns true as soon as the reply reports result 0, before the payload is parsed; any
        /// other result returns false and does nothing else.
        /// </summary>
        private bool DealGetDesInfo(SimpleMsgAck ack)
        {
            if (ack.result == 0)
            {
                // Parsing and manager setup run off the calling thread, so the true result is
                // returned without waiting for them.
                new Thread(() =>
                {
                    MsgTaskID buf = (MsgTaskID)Strings.JsonToObject(ack.jsonMsg, new MsgTaskID());
                    if (buf == null)//解析出错,继续等待
                    {
                        MsgDeal.PostManager.PostGetDesInfo(DealGetDesInfo);
                        return;
                    }
                    MsgManager.SendFileManager.TargetModel = buf.modal;
                    MsgManager.SendFileManager.UserPath = buf.usrPath;
                    MsgManager.DataSelManager.CreateAllData(buf.dirvers, buf.users, buf.apps, true);
                    // When a task id was supplied, tries to load that task's state; on failure the
                    // saved LastMigId setting and TaskId are cleared, so DataOutPage receives an
                    // empty id.
                    if (!string.IsNullOrEmpty(TaskId))
                    {
                        bool bret = MsgManager.SendFileManager.GetLastTaskInfo(TaskId);
                        Logcat.Log("GetLastTaskInfo===" + bret);
                        
                        if (!bret)
                        {
                            Properties.Settings.Default.LastMigId = "";
                            Properties.Settings.Default.Save();
                            TaskId = "";
                        }
                    }

                        // PageTurn touches WPF UI, so it is queued on the application dispatcher
                        // rather than run on this worker thread.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            if (Application.Current.MainWindow != null)
                            {
                                ((MainWindow)Application.Current.MainWindow).PageTurn("DataOutPage", TaskId);
                            }
                        }));
                }) { IsBackground = true }.Start();
                return true;
            }
            else
            {
                return false;
            }
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                MsgDeal.PostManager.PostGetDesInfo(DealGetDesInfo);

            }) { IsBackground = true }.Start();

        }
    }
}
