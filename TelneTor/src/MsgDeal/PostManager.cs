/*
 * Sends request messages over SocketManager.TcpLinker and retries each one until a reply is
 * accepted, then drives MainWindow pages from the replies. Each public Post method that sends goes
 * through one of two blocking loops. PostSimpleMsg keeps retrying while the shared
 * MigOutTaskComplete flag is false. PostOverMsg sets that flag, which stops the first kind, and
 * then retries on its own. A reply counts only when its index echoes the one just sent, and a
 * per-message handler then returns true to end the loop. Handlers run on the sending thread and
 * queue UI work through the dispatcher, so every call blocks its caller for the whole retry.
 */
using HjSocket;
using TelneTor.Data;
using TelneTor.MsgManager;
using TelneTor.NetWork;
using TelneTor.Utils;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ToolManager;
using Application = System.Windows.Application;

namespace TelneTor.MsgDeal
{
    /// <summary>
    /// 发送信令消息管理工具
    /// </summary>
    public class PostManager
    {

        /// <summary>
        /// Shared stop flag for every retry loop. While it is true, PostSimpleMsg sends nothing,
        /// and a running loop ends at its next check. PostOverMsg sets it, and PostStartTask and
        /// PostReStartTask clear it.
        /// </summary>
        public static bool MigOutTaskComplete=false;

        /// <summary>
        /// Read from Bios.Model once, when the class is first used. Most requests send it as
        /// comName.
        /// </summary>
        public static string ComName= Bios.Model;

        /// <summary>
        /// Counts consecutive "SE" replies across all PostSimpleMsg calls, not per message. Any
        /// other reply resets it to 0.
        /// </summary>
        private static int SeMsgCount = 0;

        /// <summary>
        /// 当前消息处理回调
        /// </summary>
        public delegate bool DealMsgAck(SimpleMsgAck ack);

        public delegate void DealTaskIDAck(SimpleMsgAck ack);

        /// <summary>
        /// Convenience overload that sends the class-wide ComName.
        /// </summary>
        private static void PostSimpleMsg(string code, string taskID,DealMsgAck ack, string needTime = "")
        {
            PostSimpleMsg(code,taskID, ComName,ack, needTime);
        }

        /// <summary>
        /// The ComName parameter hides the field, so callers can put something other than the
        /// machine name into comName.
        /// </summary>
        private static void PostSimpleMsg(string code, string taskID, string ComName, DealMsgAck ack, string needTime = "")
        {
            // The request body is built once. Only the envelope and its index are rebuilt on each
            // retry.
            SimpleMsgReq req = new SimpleMsgReq { taskId = taskID , comName = ComName, needTime = needTime };
            while (!MigOutTaskComplete)
            {
                // Each attempt gets a fresh index from MagicNet.GetTimeTmp, so the check below can
                // reject a reply that belongs to an earlier attempt.
                PostMsgData<SimpleMsgReq> dataInfo = new PostMsgData<SimpleMsgReq>
                {
                    code = code,
                    data = req,
                    index = MagicNet.GetTimeTmp()
                };
                string retStr = SocketManager.TcpLinker.PostMsg(dataInfo.ObjectToJson());
                // Six "SE" replies in a row end the call. The first five only raise SeMsgCount to
                // 5. The sixth tells MainWindow through WiFiConnectListener(2) and returns. The
                // counter stays at 5 afterwards, so until some other reply resets it, a single
                // "SE" is enough to end a call.
                if (!string.IsNullOrEmpty(retStr)&& retStr.Equals("SE"))
                {
                    if (SeMsgCount < 5)
                    {
                        SeMsgCount++;
                    }
                    else
                    {
                        // The notice is skipped when no WPF Application exists.
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                ((MainWindow)Application.Current.MainWindow).WiFiConnectListener(2);
                            }));
                        }
                        return;
                    }
                }
                else
                {
                    SeMsgCount = 0;
                }

                // An "SE" reply that was only counted still reaches this parse.
                PostMsgData<SimpleMsgAck> dataInfoAck = (PostMsgData<SimpleMsgAck>)retStr.JsonToObject(new PostMsgData<SimpleMsgAck>());
                // Checked after the blocking send, so a stop requested meanwhile ends the loop
                // before any handler runs.
                if (MigOutTaskComplete)
                {
                    return;
                }
                // No usable reply: wait one second, then send again with a new index.
                if (dataInfoAck == null || dataInfoAck.data == null)
                {
                    try
                    {
                        Thread.Sleep(1000);
                    }
                    catch
                    {
                        //ignore
                    }
                }
                else
                {
                    // A null handler means any reply with a matching index ends the loop.
                    if (dataInfoAck.index.Equals(dataInfo.index))
                    {
                        if (ack == null ? true : ack(dataInfoAck.data))
                        {
                            return;
                        }
                    }
                    else
                    {//"index mismatching!"
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { return; }));
                    }

                    // After a rejected or mismatched reply, the loop waits 1.5 s in two sleeps and
                    // checks the stop flag before, between and after them, so a stop never waits
                    // more than one sleep. A break here ends the call just as return does.
                    if (MigOutTaskComplete)
                    {
                        break;
                    }

                    try
                    {
                        Thread.Sleep(500);
                    }
                    catch
                    {
                        //ignore
                    }

                    if (MigOutTaskComplete)
                    {
                        break;
                    }

                    try
                    {
                        Thread.Sleep(1000);
                    }
                    catch
                    {
                        //ignore
                    }

                    if (MigOutTaskComplete)
                    {
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Sets the stop flag first so running PostSimpleMsg loops end, then retries this message
        /// without watching the flag. It ends only on an accepted reply, "SE", or the first send
        /// when quickReturn is true.
        /// </summary>
        private static void PostOverMsg(string code, string taskID, DealMsgAck ack, bool quickReturn=false)
        {
            // Besides stopping loops on other threads, this leaves later PostSimpleMsg calls
            // sending nothing until PostStartTask or PostReStartTask clears the flag.
            MigOutTaskComplete = true;
            while (true)
            {
                // Unlike PostSimpleMsg, no needTime is set, and the request is rebuilt on every
                // attempt.
                SimpleMsgReq req = new SimpleMsgReq { taskId = taskID , comName = ComName};
                PostMsgData<SimpleMsgReq> dataInfo = new PostMsgData<SimpleMsgReq>
                {
                    code = code,
                    data = req,
                    index = MagicNet.GetTimeTmp()
                };
                string retStr = SocketManager.TcpLinker.PostMsg(dataInfo.ObjectToJson());
                // Here a single "SE" reply ends the call at once. SeMsgCount is neither read nor
                // changed, and the handler is not called.
                if (!string.IsNullOrEmpty(retStr) && retStr.Equals("SE"))
                {
                    return;
                }
                if (quickReturn)
                {
                    return;
                }

                PostMsgData<SimpleMsgAck> dataInfoAck = (PostMsgData<SimpleMsgAck>)retStr.JsonToObject(new PostMsgData<SimpleMsgAck>());
                // An unparsable or empty reply waits one second and retries. The continue skips
                // the two-second wait below.
                if (dataInfoAck==null||dataInfoAck.data == null)
                {
                    try
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    catch
                    {
                        continue;
                    }
                }
                else
                {
                    if (dataInfoAck.index.Equals(dataInfo.index))
                    {
                        if (ack == null ? true : ack(dataInfoAck.data))
                        {
                            return;
                        }
                    }
                    else
                    {//"index mismatching!"
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { return; }));
                    }
                }

                // Rejected or mismatched replies wait two seconds before the next attempt, on top
                // of any sleep inside the handler.
                try
                {
                    Thread.Sleep(2000);
                }
                catch
                {
                    //ignore
                }
            }
        }

        /// <summary>
        /// 询问链路是否正在
        /// </summary>
        public static void PostCheckLive(DealMsgAck ack)
        {
            // Sends an empty taskId. The caller's handler decides when the link counts as alive.
            PostSimpleMsg("checkLive", "", ack);
        }

        public static void PostTaskIdMessage(DealMsgAck dealAck)
        {
            Logcat.WriteLine("PostTaskIdMessage====>" + TelneTor.Properties.Settings.Default.LastMigId);
            // Here the taskId field carries JSON, not a bare id: a MsgVersion holding
            // MagicNet.VERSION and the saved LastMigId.
            string arg =(new MsgVersion { version = MagicNet.VERSION, taskId = TelneTor.Properties.Settings.Default.LastMigId }).ObjectToJson();
            PostSimpleMsg("taskID", arg, dealAck);
        }
        #region "--------------------------基础设置询问----------------------------------"
        public static void PostGetDesInfo(DealMsgAck ack)
        {
            PostSimpleMsg("getDesInfo", "", ack);
        }
        #endregion

        #region ------------------------------任务开始------------------------------
        /// <summary>
        /// Set on the UI thread from the comName of an accepted startTask reply.
        /// </summary>
        public static string NewComName;
        /// <summary>
        /// 开始任务
        /// </summary>
        private static bool DealStartTaskAck(SimpleMsgAck ack)
        {
            if (ack == null)
            {
                return false;
            }
            // Only result 0 accepts. The id from jsonMsg and the new comName are stored on the UI
            // thread, and then MigOutPage opens.
            if (ack.result == 0)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    TelneTor.Properties.Settings.Default.LastMigId = ack.jsonMsg;
                    NewComName = ack.comName;
                    ((MainWindow)Application.Current.MainWindow).PageTurn("MigOutPage");
                }));
                // Returns true at once, before the queued UI work has run, which ends the send
                // loop.
                return true;
            }
            else
            {
                if (ack.result == 2) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                    }));
                }
                
            }
            // Any other result makes the loop retry after its 1.5 s wait.
            return false;
        }
        public static void PostStartTask(string taskId, string needTime)
        {
            // Clearing the flag first lets PostSimpleMsg send even after an earlier PostOverMsg
            // set it.
            MigOutTaskComplete = false;
            // This is the only sender in this class that fills needTime.
            PostSimpleMsg("startTask", taskId, DealStartTaskAck, needTime);
        }

        #endregion

        #region --------------------------任务结束-----------------------------------
        /// <summary>
        /// ack is never null here, because both loops call handlers only after checking the reply
        /// data. Result 0 opens EndOutPage. Otherwise this 3 s sleep plus PostOverMsg's 2 s spaces
        /// retries about 5 s apart.
        /// </summary>
        private static bool DealCompleteAck(SimpleMsgAck ack)
        {
            if (ack.result == 0)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    ((MainWindow)Application.Current.MainWindow).PageTurn("EndOutPage");
                }));
                return true;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { return; }));
            }

            try
            {
                Thread.Sleep(3000);
            }
            catch
            {
            }

            return false;
        }
        /// <summary>
        /// 任务完成验证
        /// </summary>
        public static void PostCompleteSucCheck()
        {
            // A successful finish clears and saves the id, so PostTaskIdMessage later reports no
            // task to resume.
            TelneTor.Properties.Settings.Default.LastMigId = "";
            TelneTor.Properties.Settings.Default.Save();
            // Sends an empty taskId on success. PostCompleteStopCheck sends the task's id instead.
            PostOverMsg("completeCheck", "", DealCompleteAck);
        }

        /// <summary>
        /// 任务完成验证
        /// </summary>
        public static void PostCompleteStopCheck()
        {
            // A stopped task keeps its id saved, and PostTaskIdMessage sends it on the next link.
            TelneTor.Properties.Settings.Default.LastMigId = SendFileManager.TheTaskInfo.Id;
            TelneTor.Properties.Settings.Default.Save();
            PostOverMsg("completeCheck", SendFileManager.TheTaskInfo.Id, DealCompleteAck);
        }
        #endregion

        #region --------------------------任务重启开始-----------------------------------
        /// <summary>
        /// On result 0, the in-memory LastMigId is cleared and DataOutPrePage opens with "Re".
        /// Other results retry about every 4.5 s: 3 s here plus 1.5 s in PostSimpleMsg.
        /// </summary>
        private static bool DealReStartAck(SimpleMsgAck ack)
        {
            if (ack.result == 0)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    TelneTor.Properties.Settings.Default.LastMigId = "";
                    ((MainWindow)Application.Current.MainWindow).PageTurn("DataOutPrePage", "", "Re");
                }));
                return true;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { return; }));
            }

            try
            {
                Thread.Sleep(3000);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// 任务重启验证
        /// </summary>
        public static void PostReStartTask()
        {
            // Like PostStartTask, this clears the stop flag so the request is actually sent.
            MigOutTaskComplete = false;
            PostSimpleMsg("reStart", "", DealReStartAck);
        }
        /// <summary>
        /// 发送窗口关闭信号
        /// </summary>
        public static void PostCloseWindow(string taskId)
        {
            // Sends once with no handler, since quickReturn returns right after the first send. It
            // still sets the stop flag through PostOverMsg.
            PostOverMsg("windowClose", taskId, null,true);
        }
        #endregion

        #region "--------------------------终止处理-------------------------------------"
        /// <summary>
        /// Same pattern as DealCompleteAck: result 0 opens EndOutPage, and other results retry
        /// after 3 s plus 2 s.
        /// </summary>
        private static bool DealCancelTaskAck(SimpleMsgAck ack)
        {
            if (ack.result == 0)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    ((MainWindow)Application.Current.MainWindow).PageTurn("EndOutPage");
                }));
                return true;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { return; }));
            }

            try
            {
                Thread.Sleep(3000);
            }
            catch
            {
            }

            return false;
        }

        public static void PostCancelTask()
        {
            PostOverMsg("cancelTask", "", DealCancelTaskAck);

        }


        /// <summary>
        /// This class only moves the value from 1 to 2 and checks for 0. A break closes the window
        /// only while the value is 0.
        /// </summary>
        public static int TaskHasBreak = 0;

        private static bool DealBreakTaskAck(SimpleMsgAck ack)
        {
            // Always returns true, so the first reply with a matching index ends the breakTask
            // loop, whatever its result.
            if (TaskHasBreak==0)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                    ((MainWindow)Application.Current.MainWindow).CloseTheWindow();
                }));
            }
            return true;
        }

        public static void PostBreakTask()
        {
            // Set before the early return below, so running send loops stop even when no breakTask
            // message is sent.
            MigOutTaskComplete = true;
            if (TaskHasBreak == 1)
            {
                TaskHasBreak = 2;
            }
            // When RevManager reports the task complete, nothing is sent and the window is not
            // closed here.
            if (RevManager.TaskHasComplete)
            {
                return;
            }
            // Blocks until a reply with a matching index or an "SE" reply arrives. On "SE" the
            // handler is skipped, so only the thread below closes the window.
            PostOverMsg("breakTask", "", DealBreakTaskAck);
            if (TaskHasBreak == 0)
            {
                // A background thread waits one second, then closes the main window on the UI
                // thread. It runs whether or not DealBreakTaskAck already queued a close.
                // IsBackground keeps it from holding the process open.
                new Thread(new ThreadStart(delegate
                {
                    Thread.Sleep(1000);
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            // After the one-second wait, the main window may already be gone, so
                            // the close is skipped then.
                            if (Application.Current.MainWindow != null)
                            {
                                ((MainWindow)Application.Current.MainWindow).CloseTheWindow();
                            }
                        }));
                    }
                }))
                { IsBackground = true }.Start();
            }
        }
        #endregion

        #region --------------------------安装包询问-----------------------------------
        public delegate void AppHasInstall(MsgAppInfo data);
        public delegate void AppHasInstallByIndex(MsgSigAppInfo data);
        public delegate bool SysHasSet(int index);
        /// <summary>
        /// Single static slots. Each Post call stores its callback here before sending, and a later
        /// call of the same kind replaces it.
        /// </summary>
        private static AppHasInstall AppHasInstallFunc;
        private static AppHasInstallByIndex AppHasInstallByIndexFunc;
        private static SysHasSet SysHasSetFunc;
        private static bool DealAppInstallCheckAck(SimpleMsgAck ack)
        {
            // Result 1 ends the check: the callback gets null for an empty jsonMsg, otherwise the
            // parsed MsgAppInfo. Other results sleep 5 s, so together with the loop's 1.5 s,
            // retries come about 6.5 s apart.
            if (ack.result == 1)
            {
                if (string.IsNullOrEmpty(ack.jsonMsg))
                {
                    AppHasInstallFunc(null);
                }
                else
                {
                    MsgAppInfo info = (MsgAppInfo)ack.jsonMsg.JsonToObject(new MsgAppInfo());
                    AppHasInstallFunc(info);
                }
                return true;
            }
            else
            {
                try
                {
                    Thread.Sleep(5000);
                }
                catch
                {
                }
                return false;
            }
        }
        /// <summary>
        /// 询问应用安装状态
        /// </summary>
        public static void PostAppInstallCheck(AppHasInstall func)
        {
            AppHasInstallFunc = func;
            PostSimpleMsg("appInstallCheck", "", DealAppInstallCheckAck);
        }

        #endregion

        #region --------------------------安装包索引询问-----------------------------------
        private static bool DealAppInstallByIndexCheckAck(SimpleMsgAck ack)
        {
            Logcat.WriteLine("DealAppInstallByIndexCheckAck===" + ack.result);
            // A stop request ends the check without calling the callback.
            if (MigOutTaskComplete)
            {
                return true;
            }
            else if (ack.result == 1)
            {
                // Result 1 is final. The callback gets null when jsonMsg is empty.
                if (string.IsNullOrEmpty(ack.jsonMsg))
                {
                    AppHasInstallByIndexFunc(null);
                }
                else
                {
                    MsgSigAppInfo info = (MsgSigAppInfo)ack.jsonMsg.JsonToObject(new MsgSigAppInfo());
                    AppHasInstallByIndexFunc(info);
                }
                return true;
            }
            else
            {
                // Other results may still carry interim data, so the callback can run several
                // times before the final call on result 1.
                if (!string.IsNullOrEmpty(ack.jsonMsg))
                {
                    MsgSigAppInfo info = (MsgSigAppInfo)ack.jsonMsg.JsonToObject(new MsgSigAppInfo());
                    AppHasInstallByIndexFunc(info);
                }

                // The flag checks around the one-second sleep let a stop end the loop without
                // waiting out the retry delays.
                if (MigOutTaskComplete)
                {
                    return true;
                }

                try
                {
                    Thread.Sleep(1000);
                }
                catch
                {

                }

                if (MigOutTaskComplete)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 询问应用安装状态
        /// </summary>
        public static void PostAppInstallByIndexCheck(AppInfoTask task, AppHasInstallByIndex func)
        {
            // The task is serialized into the taskId field of the request.
            string msg = task.ObjectToJson();
            AppHasInstallByIndexFunc = func;
            PostSimpleMsg("appInstallByIndexCheck", msg, DealAppInstallByIndexCheckAck);
        }
        #endregion

        #region --------------------------系统设置询问-----------------------------------
        private static bool DealSysSetCheckAck(SimpleMsgAck ack)
        {
            // SysHasSetFunc alone decides, from the raw result, whether the check is done. If it
            // returns false, the next try comes about 2.5 s later.
            if (SysHasSetFunc(ack.result))
            {
                return true;
            }
            else
            {
                try
                {
                    Thread.Sleep(1000);
                }
                catch
                {
                }
                return false;
            }
        }
        /// <summary>
        /// 询问系统设置状态
        /// </summary>
        public static void PostSysSetCheck(SysHasSet func)
        {
            SysHasSetFunc = func;
            // taskId is "0", and the comName slot carries "1" when TheTaskInfo.HasAppSend is true,
            // else "0". So Bios.Model is not sent with this request.
            PostSimpleMsg("sysSetCheck", "0", SendFileManager.TheTaskInfo.HasAppSend?"1":"0", DealSysSetCheckAck);
        }

        #endregion

    }
}
