/*
 * Answers each message from the peer during a migration. DealMsg parses the JSON into
 * PostMsgData<SimpleMsgReq>, branches on its code and returns a JSON ack built by MakeAckMsg.
 * Progress between calls lives in static fields, so the peer drives long steps by polling: the
 * first request for a step starts it and gets result 2, and repeats of that code keep getting 2
 * until the step is ready. Page turns and dialogs are queued on the WPF dispatcher with
 * BeginInvoke, which returns at once, so the ack is normally built before the queued callback
 * runs.
 */
using TelneTor.Data;
using TelneTor.Dialog;
using TelneTor.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace TelneTor.MsgManager
{
    public class RevManager
    {

        public static MsgAppInfo msgAppInfo;
        /// <summary>
        /// Built by the getDesInfo worker thread and serialized into the reply once DesInfoState is
        /// 2.
        /// </summary>
        private static MsgTaskID TheMsgTaskInfo;

        /// <summary>
        /// Install progress for appInstallByIndexCheck; DealMsg clears it when an install starts
        /// and otherwise only reads it.
        /// </summary>
        public static MsgSigAppInfo msgSigAppInfo;

        //app task 3:1,2,-1   -1 未开启   1 成功  2 失败
        //data temp 2:1,2   1 成功  2 失败
        public static bool MigInTaskComplete = false;
        /// <summary>
        /// As DealMsg uses it: 0 starts an install on the next check, 2 means an install is
        /// running, and 1 makes the next check report the end and go back to 0.
        /// </summary>
        public static int AppInstallState = 0;
        /// <summary>
        /// Stays -1 until a sysSetCheck stores the index parsed from its taskId; every startTask
        /// puts it back to -1.
        /// </summary>
        public static int SysSetIndex = -1;
        public static string OldComName = "";
        public static string Remainder = "";

        //desInfo    2：success   1 wait.   0 fail
        public static int DesInfoState = 0;
        /// <summary>
        /// 0 means no power dialog is pending. 1 means the dialog is queued or showing, and
        /// startTask is answered with 2. 2 means its callback has finished, so the next startTask
        /// gets 0 and resets this to 0.
        /// </summary>
        private static int HasShowTipDialog = 0;
        /// <summary>
        /// Once true, DealMsg returns an empty string for every message without parsing it.
        /// </summary>
        public static bool TaskHasComplete = false;
        /// <summary>
        /// Counts consecutive empty messages; any non-empty message resets it to 0.
        /// </summary>
        private static int EmptyMsgCount = 0;

        /// <summary>
        /// Set when taskID version negotiation fails. While it is set, every parsed message gets
        /// the error ack until the UI callback that shows the version dialog clears it.
        /// </summary>
        private static bool TaskVersionError = false;


        /// <summary>
        /// Echoes the request's code and index so the peer can match the ack, adds this machine's
        /// model name, and serializes the whole envelope. json carries the step's payload. Error
        /// acks in DealMsg use code Error, index -1 and result 3.
        /// </summary>
        public static string MakeAckMsg(string code, string index, int result, string json = "")
        {
            SimpleMsgAck simpleMsgAck =
                new SimpleMsgAck()
                {
                    result = result,
                    comName = ToolManager.Bios.Model,
                    jsonMsg = json
                };
            PostMsgData<SimpleMsgAck> postMsgData = new PostMsgData<SimpleMsgAck>()
            {
                data = simpleMsgAck,
                code = code,
                index = index
            };
            string reply = Strings.ObjectToJson(postMsgData);
            ToolManager.Logcat.Log("MakeAckMsg========" + reply);
            return reply;
        }



        /// <summary>
        /// Returns the reply text for one message. An empty string means no reply, and an unhandled
        /// code returns null. Polled steps answer 2 while work is pending and 0 when it is done.
        /// </summary>
        public static string DealMsg(string msg)
        {

            if (TaskHasComplete)
            {
                return "";
            }

            ToolManager.Logcat.Log("DealMsg========" + msg);


            if (string.IsNullOrEmpty(msg))
            {
                // Trace: the first five consecutive empty messages raise the count to 5, and each
                // still gets an error ack below. The sixth and later return an empty string until
                // a non-empty message resets the count.
                if (EmptyMsgCount < 5)
                {
                    EmptyMsgCount += 1;
                }
                else
                {
                    //发现不应答，马上停止迁移
                    return "";
                }

            }
            else
            {
                EmptyMsgCount = 0;
            }


            // A message that fails to parse, or lacks its code or data, gets an error ack.
            var postMsg = (PostMsgData<SimpleMsgReq>)Strings.JsonToObject(msg, new PostMsgData<SimpleMsgReq>());
            if (postMsg == null || postMsg.code == null || postMsg.data == null)
            {

                if (string.IsNullOrEmpty(msg))
                {
                    return MakeAckMsg("Error", "-1", 3);
                }

                // A six-character message that does not parse is answered with the plain string
                // "0" instead of an ack.
                if (msg.Length == 6)
                {
                    return "0";
                }

                return MakeAckMsg("Error", "-1", 3);
            }

            // Checked before the code branches, so even a new taskID is refused until the dialog
            // callback clears the flag.
            if (TaskVersionError)
            {
                return MakeAckMsg("Error", "-1", 3);
            }



            if (postMsg.code.Equals("taskID"))
            {

                //求新版本版本协商
                MsgVersion msgVersion = VersionUtils.CheckVersionNeed(postMsg.data.taskId);

                // A null result from CheckVersionNeed means the versions could not be negotiated.
                TaskVersionError = msgVersion == null;

                //旧电脑版本
                if (TaskVersionError)
                {
                    // Both the dialog and the reset of TaskVersionError wait for the UI thread, so
                    // messages that arrive before then are refused.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() => {
                        MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                        TheInfo.PageTurn("RolerPage");
                        DialogUtils.ShowVerErrDialog("旧电脑");

                        TaskVersionError = false;

                    }));
                    //通知对方中断,直接挂起
                    return MakeAckMsg("Error", "-1", 3);
                }


                //UI 显示界面
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        DialogUtils.ClearAllDialog();

                        MigInTaskComplete = false;

                        //记录上次任务，用于异常重试
                        Properties.Settings.Default.LastMigId = msgVersion?.taskId ?? "";

                        OldComName = postMsg.data.comName;
                        Remainder = postMsg.data.needTime;

                        // The static state above is set even without a main window; only the page
                        // turn is skipped.
                        if (System.Windows.Application.Current.MainWindow == null)
                        {
                            return;
                        }

                        MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                        TheInfo.PageTurn("DataInPage");

                    }));


                // The reply carries the negotiated id itself; the UI callback above may not have
                // stored it in LastMigId yet.
                var data = new MsgVersion()
                {
                    taskId = msgVersion.taskId ?? "",
                    version = NetWork.MagicNet.VERSION
                };

                string version_reply = Strings.ObjectToJson(data);


                // Result 0, with the serialized MsgVersion (negotiated task id plus this side's
                // VERSION) as payload.
                return MakeAckMsg(postMsg.code, postMsg.index, 0, version_reply);
            }
            else if (postMsg.code.Equals("getDesInfo"))
            {
                // On the first request the state is marked running and the data is gathered on a
                // worker thread; this call, and every call while the state is 1, falls through to
                // result 2.
                if (DesInfoState == 0)
                {
                    DesInfoState = 1;

                    System.Threading.Thread worker = new System.Threading.Thread(() =>
                    {
                        string dirvers = FileTools.GetDrivesStr();

                        System.ComponentModel.BindingList<UserData> Users = UserManager.Instance.UserDataList;
                        string users = "";

                        foreach (UserData user_item in Users)
                        {
                            // Each user is appended as "Name,Path;", so two users give
                            // "A,PathA;B,PathB;".
                            users += user_item.Name + "," + user_item.Path + ";";
                        }


                        string apps = "";

                        List<OutAppInfo> theAppLists = AppManager.Instance.GetTheAppList(false);
                        // GetTheAppList(false) can return null. The worker retries once a second
                        // until it gets a list, and DesInfoState stays 1 meanwhile.
                        while (theAppLists == null)
                        {
                            try
                            {
                                //子线程睡眠
                                System.Threading.Thread.Sleep(1000);
                            }
                            catch { }
                            theAppLists = AppManager.Instance.GetTheAppList(false);
                        }
                        foreach (OutAppInfo app_item in theAppLists)
                        {
                            apps += app_item.AppName + ";";
                        }


                        TheMsgTaskInfo = new MsgTaskID()
                        {
                            dirvers = dirvers,
                            users = users,
                            apps = apps,
                            usrPath = FileTools.UserProfile,
                            modal = ToolManager.Bios.Model
                        };
                        // The state stays 2 from here on, so later getDesInfo requests get this
                        // same snapshot until reStart.
                        DesInfoState = 2;

                    }
                   )
                    { IsBackground = true };
                    // As a background thread, the worker does not keep the process alive when the
                    // application exits.
                    worker.Start();
                }
                else if (DesInfoState == 2)
                {
                    string reply = Strings.ObjectToJson(TheMsgTaskInfo);
                     return MakeAckMsg(postMsg.code, postMsg.index , 0, reply);
                }



                return MakeAckMsg(postMsg.code, postMsg.index , 2);
            }
            else if (postMsg.code.Equals("startTask"))
            {
                // Clearing the index here lets the next sysSetCheck start DoSysSetTask again.
                SysSetIndex = -1;

                if (HasShowTipDialog == 1)
                {
                    return MakeAckMsg(postMsg.code, postMsg.index, 2, postMsg.data.taskId);
                }
                else if (HasShowTipDialog == 2)
                {
                    HasShowTipDialog = 0;
                    return MakeAckMsg(postMsg.code, postMsg.index, 0, postMsg.data.taskId);
                }


                // When Power.GetTheBatteryChanged() returns true, no dialog is shown: the page
                // goes straight to MigInPage and the ack is 0.
                if (Power.GetTheBatteryChanged())
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {

                            DialogUtils.ClearAllDialog();
                            MigInTaskComplete = false;

                            //记录上次任务，用于异常重试
                            Properties.Settings.Default.LastMigId = postMsg.data.taskId;

                            OldComName = postMsg.data.comName;
                            Remainder = postMsg.data.needTime;

                            if (System.Windows.Application.Current.MainWindow == null)
                            {
                                return;
                            }

                            MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                            TheInfo.PageTurn("MigInPage");

                        }));

                    HasShowTipDialog = 0;

                    return MakeAckMsg(postMsg.code, postMsg.index, 0, postMsg.data.taskId);

                }
                else
                {
                    // Marked here, not only in the queued callback, so a repeated startTask that
                    // arrives before it runs is held instead of queueing another dialog.
                    HasShowTipDialog = 1;
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                               new Action(() =>
                               {
                                   HasShowTipDialog = 1;

                                   Utils.OneTraceToolsEx.SendEventExpose("1327.1.0.1.33209");

                                   DialogUtils.ShowNotifyDialog("请确保电源连接，避免迁移数据过程中电量耗尽，造成迁移失败。", "请连接电源");

                                   //记录上次任务，用于异常重试
                                   Properties.Settings.Default.LastMigId = postMsg.data.taskId;

                                   OldComName = postMsg.data.comName;
                                   Remainder = postMsg.data.needTime;

                                   if (System.Windows.Application.Current.MainWindow == null)
                                   {
                                       return;
                                   }
                                   MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                                   TheInfo.PageTurn("MigInPage");

                                   // Set only after the page turn. With no main window the
                                   // callback returns early, the flag stays 1, and startTask keeps
                                   // getting 2.
                                   HasShowTipDialog = 2;

                               }));

                    return MakeAckMsg(postMsg.code, postMsg.index, 2, postMsg.data.taskId);
                }

            }
            else if (postMsg.code.Equals("completeCheck"))
            {

                // Set just before the ack is built, so the result below is 0.
                MigInTaskComplete = true;

                ToolManager.Logcat.Log("completeCheck====" + MigInTaskComplete.ToString());

                // Stops app downloads, then on the UI thread clears LastMigId and saves it, so no
                // retry id is kept, and marks everything complete.
                AppManager.Instance.StopDownload();

                // 任务完成, 清除未完成任务
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() => {

                        Properties.Settings.Default.LastMigId = "";
                        Properties.Settings.Default.Save();

                        if (System.Windows.Application.Current.MainWindow == null)
                        {
                            return;
                        }

                        MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                        TheInfo.SetAllComplete();


                    }));

                return MakeAckMsg(postMsg.code, postMsg.index, MigInTaskComplete ? 0 : 1);
            }
            else if (postMsg.code.Equals("sysSetCheck"))
            {
                ToolManager.Logcat.Log("sysSetCheck SysSetIndex====" + SysSetIndex.ToString());

                if (SysSetIndex == -1)
                {
                    // int.Parse throws on a non-numeric taskId, and that exception leaves DealMsg.
                    // Only the first sysSetCheck after a reset starts the task; later ones just
                    // echo the stored index.
                    SysSetIndex = int.Parse(postMsg.data.taskId);

                    string comName = postMsg.data.comName;

                    //执行任务
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => {

                            if (System.Windows.Application.Current.MainWindow == null)
                            {
                                return;
                            }

                            MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                            // comName works as a flag here: the string "0" passes true and
                            // anything else passes false.
                            TheInfo.DoSysSetTask(comName == "0");


                        }));
                }
                // The result field carries the stored index, not a status code.
                return MakeAckMsg(postMsg.code, postMsg.index, SysSetIndex);
            }
            else if (postMsg.code.Equals("appInstallByIndexCheck"))
            {

                ToolManager.Logcat.Log("appInstallByIndexCheck app====" + postMsg.data.taskId);
                ToolManager.Logcat.Log("appInstallByIndexCheck====" + AppInstallState.ToString());
                //首次发包
                if (AppInstallState == 0)
                {

                    // Marked running before the install is queued, so later checks are answered
                    // from the state-2 branch instead of starting it again.
                    AppInstallState = 2;
                    msgSigAppInfo = null;

                    // In this message taskId holds a serialized AppInfoTask.
                    AppInfoTask appInfoTask = (AppInfoTask)Strings.JsonToObject(postMsg.data.taskId, new AppInfoTask());

                    //执行任务
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => {

                            MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                            TheInfo.DoInstallAppByIndexTask(appInfoTask);

                        }));
                }
                else if (AppInstallState == 1)
                {
                    // Reports the end once and resets to 0, so the next check starts a new
                    // install; the reply forces progress to 100.
                    AppInstallState = 0;

                    if (msgSigAppInfo == null)
                    {
                        return MakeAckMsg(postMsg.code, postMsg.index, 1);
                    }

                    msgSigAppInfo.pro = 100;

                    string reply = Strings.ObjectToJson(msgSigAppInfo);
                    return MakeAckMsg(postMsg.code, postMsg.index, 1, reply);
                }
                else if (AppInstallState == 2)
                {

                    //app进度返回
                    if (msgSigAppInfo != null)
                    {
                        string reply = Strings.ObjectToJson(msgSigAppInfo);

                        return MakeAckMsg(postMsg.code, postMsg.index, 2, reply);
                    }
                }

                // Reached on the first request and in state 2 before any progress exists.
                return MakeAckMsg(postMsg.code, postMsg.index, 2);

            }

            else if (postMsg.code.Equals("reStart"))
            {

                // Resets both polled steps so the next getDesInfo and appInstallByIndexCheck start
                // from scratch, and reloads the app list with true.
                DesInfoState = 0;
                AppInstallState = 0;

                AppManager.Instance.GetTheAppList(true);

                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() => {
                        Properties.Settings.Default.LastMigId = "";
                        MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                        TheInfo.PageTurn("DataInPage");

                    }));

                // Blocks the calling thread for 500 ms before it answers.
                System.Threading.Thread.Sleep(500);
                return MakeAckMsg(postMsg.code, postMsg.index, 0);
            }
            else if (postMsg.code.Equals("windowClose"))
            {

                // Stops downloads and queues a WfdDeviceListener(null, 2) call on the UI thread;
                // the ack does not wait for it.
                AppManager.Instance.StopDownload();

                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() => {

                    if (System.Windows.Application.Current.MainWindow == null)
                    {
                        return;
                    }

                    MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                    TheInfo.WfdDeviceListener(null, 2);

                }));
                return MakeAckMsg(postMsg.code, postMsg.index, 0);


            }
            else if (postMsg.code.Equals("cancelTask"))
            {

                // Unlike breakTask, this branch clears and saves LastMigId, so the task id is not
                // kept for retry, and it moves to EndInPage.
                MigInTaskComplete = true;

                AppManager.Instance.StopDownload();

                // 任务完成, 清除未完成任务
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() => {

                        Properties.Settings.Default.LastMigId = "";

                        Properties.Settings.Default.Save();

                        if (System.Windows.Application.Current.MainWindow == null)
                        {
                            return;
                        }

                        MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                        TheInfo.PageTurn("EndInPage");

                    }));

                return MakeAckMsg(postMsg.code, postMsg.index, 0);
            }
            else if (postMsg.code.Equals("breakTask"))
            {

                // Sets the completion flag and saves settings without clearing LastMigId, so the
                // interrupted task id stays stored.
                MigInTaskComplete = true;

                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        Properties.Settings.Default.Save();

                        if (System.Windows.Application.Current.MainWindow == null)
                        {
                            return;
                        }
                        MainWindow TheInfo = (MainWindow)System.Windows.Application.Current.MainWindow;
                        TheInfo.WfdDeviceListener(null, 2);

                    }));

                return MakeAckMsg(postMsg.code, postMsg.index, 0);


            }
            else if (postMsg.code.Equals("checkLive"))
            {
                // Besides the ack, resetting RevFileManager.LastZeroCount is this message's only
                // effect.
                RevFileManager.LastZeroCount = 0;

                return MakeAckMsg(postMsg.code, postMsg.index, 0);
            }

            // A code not handled above gets null, not an ack.
            return null;
        }

    }
}
