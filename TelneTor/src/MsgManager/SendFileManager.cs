/*
 * Copies a user's selected data to the machine at the TCP link's server address as a chain of
 * stages. The stages are user folders and selected file trees, then system settings, then each
 * chosen app's install check followed by its data. Each stage's selection becomes a list of
 * source/destination pairs that is handed to a TransFile client. All state lives in static fields:
 * TheTaskInfo, which CreateTask or GetLastTaskInfo must set before anything else runs, and the two
 * callbacks stored by StartTheTask. The client's finish handler advances the task: files lead to
 * CountSys or DealApp, settings to WaitingSysSet, and each app to the next app or TaskSuc.
 * SaveTaskInfo and GetLastTaskInfo persist and restore a task as JSON, while ResetTaskInfoByCancel
 * and CheckLastTaskDisk walk the remaining stages to list unfinished items or add up the disk
 * space they need.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using HjSocket;
using HjSocket.Info;
using HjSocket.Utils;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using TelneTor.Pages.OldCom;
using TelneTor.Data;
using TelneTor.Utils;
using AppList;
using TelneTor.MsgDeal;
using ToolManager;
using System.Windows;

namespace TelneTor.MsgManager
{
    public class SendFileManager
    {
        /// <summary>
        /// Root used on the receiving side: the saved settings file is placed under it, and entries
        /// of the network settings item have FileTools.UserProfile replaced by it.
        /// </summary>
        public static String UserPath = null;
        public static String TargetModel = null;
        /// <summary>
        /// The one task every method reads and writes; it is shared with the managers' live lists,
        /// so changes to selections here show up in those managers and the other way round.
        /// </summary>
        public static TaskInfo TheTaskInfo = null;
        /// <summary>
        /// Local path of the settings JSON saved by CreateAndSendTheFileSys; the success handler
        /// compares each finished source path with it so that this helper file is not counted in
        /// HasSendCount.
        /// </summary>
        public static string PathSys = null;

        private static bool OverHasOver = false;

        /// <summary>
        /// Progress report: current stage, app label, app progress text, current file name,
        /// percent, smoothed speed and a result code; directory read failures pass 2, every other
        /// call here passes 0.
        /// </summary>
        public delegate void SendInfoUpData(TheTaskState taskState,
            string appInfo, string appPro,string curFile, int percent, long speed,int result);
        /// <summary>
        /// Stored by StartTheTask; every use goes through a null-conditional call, so reports
        /// before that are dropped.
        /// </summary>
        static SendInfoUpData SendInfoUpDataFunc;

        public delegate void SendStateChanged(TheTaskState state);
        /// <summary>
        /// Also stored by StartTheTask, but several call sites invoke it directly, so StartTheTask
        /// must have run before those stages are reached.
        /// </summary>
        static SendStateChanged SendStateChangedFunc;

        /// <summary>
        /// The current transfer client; StartTransTask stops the previous one before creating a new
        /// one, and it stays unchanged when no server IP is known.
        /// </summary>
        private static TransFile transFile = null;

        /// <summary>
        /// Cache flag for AppNeedSendCount; cleared by StartTheTask so the count is taken again for
        /// the next run.
        /// </summary>
        public static bool appNeedSendCountSet = false;
        private static int appNeedSendCount = 0;
        /// <summary>
        /// The "(k/m)：" prefix built by CreateAndSendApp and put in front of every app progress
        /// label.
        /// </summary>
        private static string TheAppTip = "";
        /// <summary>
        /// Number of consecutive progress callbacks with zero flow; reset by any nonzero flow and
        /// by a live-check acknowledgement.
        /// </summary>
        static int LastZeroCount = 0;
        /// <summary>
        /// Sliding window of at most ten positive flow samples used by GetCurFlow; LastFlowSize
        /// holds the last averaged value, which is never below 512000 once computed.
        /// </summary>
        static List<long> CurFlowList = new List<long>();
        static long LastFlowSize = 0;

        private const AskCloseType StopCancel = AskCloseType.CANCEL;
        private const AskCloseType StopBreak = AskCloseType.BREAK;
        /// <summary>
        /// Sentinel meaning no stop was requested; StartTheTask resets TaskStopType to it, and the
        /// finish handler advances the task normally only while the stop type is neither CANCEL nor
        /// BREAK.
        /// </summary>
        private const AskCloseType StopNone = (AskCloseType)3;
        /// <summary>
        /// Conflict handling used for the settings and app pushes; the file stage instead reads its
        /// conflict handling from the FileCyPath setting.
        /// </summary>
        private const FileDealType DefaultDealType = FileDealType.Cover;

        /// <summary>
        /// Written by StopTrance before it cancels the client, so that the finish event that
        /// follows reports TaskBreak or TaskCancel instead of moving to the next stage.
        /// </summary>
        public static AskCloseType TaskStopType = StopNone;
        /// <summary>
        /// Lock that serializes the bodies of OnTransResInfo callbacks, which update the resume
        /// list, counters and the send list.
        /// </summary>
        private static readonly object obj = new object();

        private static string[] CurSkipDir = null;
        /// <summary>
        /// Appends every file under source, recursively, to the send list, mapping it to the same
        /// relative place under target. For example, source C:\Docs with target D:\Docs gives
        /// C:\Docs\a.txt → D:\Docs\a.txt and C:\Docs\Sub\b.txt → D:\Docs\Sub\b.txt. An empty or
        /// null target adds nothing. Files and subfolders are listed in separate try blocks, so a
        /// folder whose file list cannot be read still has its subfolders visited. Each failure
        /// records the folder as an AuthErro directory failure and reports result 2.
        /// </summary>
        private static void AddFileListByDir(String source,String target)
        {
            if (string.IsNullOrEmpty(target))
            {
                return;
            }
            // Destination names are built by plain concatenation, so target must end with a
            // backslash; recursive calls already pass one, so this does not add a second.
            if (!target.EndsWith("\\"))
            {
                target += "\\";
            }
            DirectoryInfo TheFolder = new DirectoryInfo(source);
            try
            {
                
                //遍历文件
                foreach (FileInfo NextFile in TheFolder.GetFiles())
                {
                    SendFileData fileData = new SendFileData();
                    fileData.SrcPath = NextFile.FullName;
                    fileData.DestPath = target + NextFile.Name;
                    TheTaskInfo.TheSendFileDataList.Add(fileData);
                }
            }
            catch
            {
                // The failure's display name is the last backslash-separated segment of the source
                // path.
                TheTaskInfo.FailFiles.Add(new SendFailFiles
                {
                    Type = SendFileType.Directory,
                    FailCode = SendFileFailCode.AuthErro,
                    FilePath = source,
                    FileName = source.Split('\\')[source.Split('\\').Length - 1]
                });
                SendInfoUpDataFunc?.Invoke(TheTaskInfo.TheState, null, null, source, 0, 0, 2);
            }
            try
            {
                //遍历文件夹
                foreach (DirectoryInfo NextFolder in TheFolder.GetDirectories())
                {
                    // Each subfolder keeps its own name under the target, which preserves the
                    // tree's shape on the receiving side.
                    AddFileListByDir(NextFolder.FullName, target + NextFolder.Name + "\\");
                }
            }
            catch
            {

                TheTaskInfo.FailFiles.Add(new SendFailFiles
                {
                    Type = SendFileType.Directory,
                    FailCode = SendFileFailCode.AuthErro,
                    FilePath = source,
                    FileName = source.Split('\\')[source.Split('\\').Length - 1]
                });
                SendInfoUpDataFunc?.Invoke(TheTaskInfo.TheState, null, null, source, 0, 0, 2);
            }
            
            return;
        }
        /// <summary>
        /// Starts or resumes the task held in TheTaskInfo. TotalSize and the app and settings flags
        /// are copied from DataSelManager only when the task's own values are still zero or false,
        /// so values restored by GetLastTaskInfo are kept. It then stores the callbacks, clears any
        /// earlier stop request and the cached app count, and builds a fresh client. The current
        /// stage is reported at the end, even when StartTransTask returned early for lack of a
        /// server IP.
        /// </summary>
        public static void StartTheTask(SendInfoUpData func, SendStateChanged changed)
        {
            if (TheTaskInfo.TotalSize == 0 && DataSelManager.TheDataSelInfo.TotalSize != 0)
            {
                TheTaskInfo.TotalSize = DataSelManager.TheDataSelInfo.TotalSize;
            }
            if (!TheTaskInfo.HasAppSend && DataSelManager.TheDataSelInfo.HasAppSend)
            {
                TheTaskInfo.HasAppSend = DataSelManager.TheDataSelInfo.HasAppSend;
            }
            if (!TheTaskInfo.HasSysSend && DataSelManager.TheDataSelInfo.HasSysSend)
            {
                TheTaskInfo.HasSysSend = DataSelManager.TheDataSelInfo.HasSysSend;
            }
            SendInfoUpDataFunc = func;
            SendStateChangedFunc = changed;
            TaskStopType = StopNone;
            appNeedSendCountSet = false;
            StartTransTask(); 
            SendStateChangedFunc(TheTaskInfo.TheState);
        }
        /// <summary>
        /// Adds the selected parts of one file tree node to the send list. DirState 0 drops the
        /// node and its whole subtree. DirState 1 with Flag 5 sends the whole directory via
        /// AddFileListByDir. Any other nonzero state adds the node's selected child files one by
        /// one and then recurses into every child directory, where each child checks its own state.
        /// A TargetDriver index outside the driver list is reset to 0 first.
        /// </summary>
        private static void CreateTheFilesSendDataList(DirData data)
        {
            if(data.TargetDriver <0 || data.TargetDriver >= data.TargetDriverList.Count)
            {
                data.TargetDriver = 0;
            }
            if (data.DirState == 0)
            {
                return;
            }
            else if (data.DirState == 1 && data.Flag==5)
            {
                string path = FileManager.GetDirPath(data);
                // The destination is the chosen target drive's path plus the source path with its
                // first three characters removed, which assumes a root such as "C:\". For example,
                // C:\Data\X with a target drive path of E:\ becomes E:\Data\X.
                AddFileListByDir(path, data.TargetDriverList[data.TargetDriver].Path + path.Substring(3));
            }
            else
            {
                foreach (DirData files in data.ChildrenFile)
                {
                    if(files.DirState == 1)
                    {
                        // A child file with no driver list of its own uses its parent's list, and
                        // an invalid index falls back to the parent's chosen drive.
                        if(files.TargetDriverList == null)
                        {
                            files.TargetDriverList = data.TargetDriverList;
                        }
                        if (files.TargetDriver < 0 || files.TargetDriver >= files.TargetDriverList.Count)
                        {
                            files.TargetDriver = data.TargetDriver;
                        }
                        string filepath = FileManager.GetFilePath(files);
                        TheTaskInfo.TheSendFileDataList.Add(new SendFileData()
                        {
                            SrcPath = filepath,
                            DestPath = files.TargetDriverList[files.TargetDriver].Path + filepath.Substring(3)
                        });
                    }
                }
                foreach (DirData dirs in data.ChildrenDir)
                {
                    CreateTheFilesSendDataList(dirs);
                }
            }
        }
        /// <summary>
        /// Records how far the receiving side has got with applying settings and returns a progress
        /// string for display. When index equals the number of settings entries, all settings are
        /// done: the stage becomes DealApp, the send list is cleared and an empty string is
        /// returned.
        /// </summary>
        public static string CheckSysSetTask(int index)
        {
            Logcat.Log("CheckSysSetTask==="+index.ToString());
            TheTaskInfo.CurSetSysIndex = index;
            if (index == TheTaskInfo.TheSysShowList.Count)
            {
                TheTaskInfo.TheState = TheTaskState.DealApp;
                TheTaskInfo.TheSendFileDataList.Clear();
                SendStateChangedFunc.Invoke(TheTaskState.DealApp);
                return "";
            }
            else
            {
                // count is the number of checked entries in total, and dealCount is the number of
                // checked entries at positions from index onward, because allCount is the 1-based
                // position. For example, with four checked entries and index 1, the entries at
                // positions 1 to 3 give "3/4", and HasSetSysCount is set to 3.
                int count = 0;
                int dealCount = 0;
                int allCount = 0;
                foreach(SysShowInfo info in TheTaskInfo.TheSysShowList)
                {
                    allCount++;
                    if (info.IsChecked)
                    {
                        if (index < allCount)
                        {
                            dealCount++;
                        }
                        count++;
                    }
                }
                TheTaskInfo.HasSetSysCount = dealCount;
                return dealCount.ToString()+"/"+count.ToString();
            }
        } 
        /// <summary>
        /// Starts the file stage. It sets CountFile, rebuilds the send list from the checked user
        /// folders first and then the selected file trees, and pushes the list. When nothing was
        /// selected it moves straight to the settings or app stage.
        /// </summary>
        public static void CreateSendFileDataListPartOne()
        {
            TheTaskInfo.TheState = TheTaskState.CountFile;
            
            TheTaskInfo.TheSendFileDataList.Clear();
            foreach(UserData data in UserManager.Instance.UserDataList)
            {
                if (data.IsChecked == 1)
                {
                    AddFileListByDir(data.Path, data.TargetPath);
                }
            }
            foreach (DirData data in TheTaskInfo.TheFiles)
            {
                CreateTheFilesSendDataList(data);
            }
            StartTransTheFileOne();
        }
        /// <summary>
        /// Handles the install check result for the app at CurSendAppIndex. A null result or suc 0
        /// records the app as failed, once per name, and moves on to the next app. suc 1 means
        /// installed: the app's data is queued and pushed, or the task moves on when it has no
        /// data. Any other value is an install progress report shown as text.
        /// </summary>
        public static void AppHasInstallByIndex(MsgSigAppInfo data)
        {
            AppShowInfo info = TheTaskInfo.TheAppShowList[TheTaskInfo.CurSendAppIndex];
            Logcat.Log("AppHasInstallByIndex AppShowInfo==="+info.AppRealName);
            if (data == null || data.suc == 0)
            {
                bool has = false;
                // Failures are keyed by the app's real name, so a repeated failure report for the
                // same app does not add a second entry.
                foreach (AppInfo fail in TheTaskInfo.FailAppList)
                {
                    if (fail.AppName.Equals(info.AppRealName))
                    {
                        has = true;
                        break;
                    }
                }
                if (!has)
                {
                    TheTaskInfo.FailAppList.Add(new AppInfo
                    {
                        AppName = info.AppRealName,
                        Icon = info.IconImg
                    });
                }
                
                TheTaskInfo.CurSendAppIndex ++;
                CreateAndSendApp();
            }
            else
            {
                if (data.suc == 1)
                {
                    string apppro = "应用已安装";
                    SendInfoUpDataFunc?.Invoke(TheTaskInfo.TheState, TheAppTip+info.AppName, apppro, "", 0, 0,0);
                    // The installed app's running task is closed before its data is copied.
                    AppManager.Instance.CloseTheAppTask(data.name);
                    // AppDataHasSending remembers which app index already had its data list built.
                    // A repeated "installed" result for the same app therefore keeps the current
                    // list and its resume data instead of rebuilding them.
                    if (TheTaskInfo.AppDataHasSending != TheTaskInfo.CurSendAppIndex)
                    {
                        TheTaskInfo.TheSendFileDataList.Clear();
                        TheTaskInfo.CurSenIndex = 0;
                        // For three apps matched by exact display name, each data path is copied
                        // as a whole directory tree under data.path; the two branches do the same
                        // thing.
                        if (info.AppName.Equals("QQ")
                            || info.AppName.Equals("微信"))
                        {
                            foreach (string path in info.DataPath)
                            {
                                AddFileListByDir(path, data.path);
                            }
                            
                        }
                        else if(info.AppName.Equals("火狐浏览器"))
                        {
                            foreach (string path in info.DataPath)
                            {
                                AddFileListByDir(path, data.path);
                            }
                        }
                        else
                        {
                            if (info.DataPath != null)
                            {
                                foreach (string path in info.DataPath)
                                {
                                    string filepath = path;
                                    // Other apps map each listed data path by swapping the
                                    // FileTools.LocalProfile prefix for data.path, so
                                    // <LocalProfile>\App\cfg becomes <data.path>\App\cfg.
                                    filepath = filepath.Replace(FileTools.LocalProfile, data.path);
                                    TheTaskInfo.TheSendFileDataList.Add(new SendFileData()
                                    {
                                        SrcPath = path,
                                        DestPath = filepath
                                    });
                                }
                            }
                        }
                    }
                    TheTaskInfo.AppDataHasSending = TheTaskInfo.CurSendAppIndex;
                    // An installed app with no data counts as done straight away. After the last
                    // app the task reports TaskSuc; otherwise it checks the next app.
                    if (TheTaskInfo.TheSendFileDataList.Count == 0)
                    {
                        TheTaskInfo.HasSetAppCount ++;
                        TheTaskInfo.CurSendAppIndex ++;
                        if(TheTaskInfo.CurSendAppIndex == TheTaskInfo.TheAppShowList.Count)
                        {
                            TheTaskInfo.TheSendFileDataList.Clear();
                            SendStateChangedFunc.Invoke(TheTaskState.TaskSuc);
                        }
                        else
                        {
                            CreateAndSendApp();
                        }
                    }
                    else
                    {
                        TheTaskInfo.CurSendName = GetTheSendFileName(0);
                        Logcat.Log("pushMultiFileEx==="+data.name);
                        // The resume data collected so far is passed as an array copy, and the
                        // list is emptied before the push starts so it only gathers NEXT results
                        // for this new push.
                        FileResourceInfo[] resume = TheTaskInfo.FileResInfoList!=null? TheTaskInfo.FileResInfoList.ToArray():null;
                        if (TheTaskInfo.FileResInfoList == null)
                        {
                            TheTaskInfo.FileResInfoList = new List<FileResourceInfo>();
                        }
                        TheTaskInfo.FileResInfoList.Clear();
                        // The push starts from offset 0 and carries the task's total and sent
                        // sizes, so percent stays relative to the whole task across stages.
                        transFile.pushMultiFileEx(TheTaskInfo.TheSendFileDataList, DefaultDealType,
                        TheTaskInfo.TotalSize, TheTaskInfo.HasSendSize,0, resume);
                    }
                }
                else
                {
                    string apppro = "";
                    // -1 and 101 are special progress codes given their own labels; any other
                    // value is shown as a percentage.
                    if(data.pro == -1)
                    {
                        apppro = "应用安装异常";
                    }else if (data.pro == 101)
                    {
                        apppro = "应用安装中";
                    }
                    else
                    {
                        apppro = data.pro.ToString() + "%";
                    }
                    SendInfoUpDataFunc?.Invoke(TheTaskInfo.TheState,TheAppTip+ info.AppName, apppro, "", 0, 0,0);
                }
            }
        }

        /// <summary>
        /// Number of checked apps other than chat-history entries, used as the denominator of the
        /// "(k/m)" label.
        /// </summary>
        private static int AppNeedSendCount
        {
            get
            {
                // Computed once per task and cached; StartTheTask clears appNeedSendCountSet so
                // the count follows the next task's app list.
                if (appNeedSendCountSet)
                {
                    return appNeedSendCount;
                }
                int count = 0;
                foreach(AppShowInfo info in TheTaskInfo.TheAppShowList)
                {
                    // Apps whose name contains the chat-history marker are not counted, matching
                    // CreateAndSendApp which skips them.
                    if (!info.AppName.Contains("聊天记录") && info.IsChecked)
                    {
                        count++;
                    }
                }
                appNeedSendCount = count;
                appNeedSendCountSet = true;
                return count;
            }
        }
        /// <summary>
        /// Checks the app at CurSendAppIndex, or ends the task. Unchecked apps and chat-history
        /// entries are skipped by moving the index on and calling itself again. The first app that
        /// qualifies gets a label such as "(3/5)：", where 3 is HasSetAppCount + 1 and 5 is
        /// AppNeedSendCount. Its install check is then posted with AppHasInstallByIndex as the
        /// reply handler. When apps are disabled or the index is past the end, the state becomes
        /// TaskSuc.
        /// </summary>
        public static void CreateAndSendApp()
        {
            Logcat.Log("AppHasInstallByIndex==="+ TheTaskInfo.CurSendAppIndex.ToString());
            TheTaskInfo.TheState = TheTaskState.DealApp;
            if (TheTaskInfo.HasAppSend && TheTaskInfo.CurSendAppIndex < TheTaskInfo.TheAppShowList.Count)
            {
                AppShowInfo info = TheTaskInfo.TheAppShowList[TheTaskInfo.CurSendAppIndex];
                Logcat.Log( "AppHasInstallByIndex===" + info.AppName);
                if (info.AppName.Contains("聊天记录") || !info.IsChecked)
                {
                    TheTaskInfo.CurSendAppIndex++;
                    CreateAndSendApp();
                }
                else
                {
                    TheAppTip = "(" + (TheTaskInfo.HasSetAppCount + 1).ToString() + "/" + AppNeedSendCount.ToString() + ")：";
                    SendInfoUpDataFunc?.Invoke(TheTaskInfo.TheState, TheAppTip + info.AppName, "0%", "", 0, 0,0);
                    PostManager.PostAppInstallByIndexCheck(new AppInfoTask() { appTip = TheAppTip, appName = info.AppName },
                        AppHasInstallByIndex);
                }
            }else
            {
                TheTaskInfo.TheState = TheTaskState.TaskSuc;
                SendStateChangedFunc.Invoke(TheTaskState.TaskSuc);
            }
        }
        
        /// <summary>
        /// Builds and pushes the settings stage. When settings are enabled, the settings list is
        /// saved as JSON in a local config file, and that file is queued first with a destination
        /// under UserPath's AppData\Roaming\TelneTor\config, so the receiving side gets the list of
        /// checked settings. The entries' own data files follow.
        /// </summary>
        public static void CreateAndSendTheFileSys()
        {
            TheTaskInfo.CurSendName = "迁移设置";
            TheTaskInfo.TheSendFileDataList.Clear();
            TheTaskInfo.CurSenIndex = 0;
            if (TheTaskInfo.HasSysSend)
            {
                string headInfos = TheTaskInfo.TheSysShowList.ObjectToJson();
                // SaveConfig's returned path becomes PathSys, which the success handler uses to
                // leave this file out of HasSendCount.
                PathSys = Logcat.SaveConfig("sys"+TheTaskInfo.Id, headInfos);
                TheTaskInfo.TheSendFileDataList.Add(new SendFileData()
                {
                    SrcPath = PathSys,
                    DestPath = Path.Combine(UserPath,@"AppData\Roaming\TelneTor\config\sys"+TheTaskInfo.Id)
                });
            }

            foreach (SysShowInfo info in TheTaskInfo.TheSysShowList)
            {
                if (info.IsChecked && info.DataPath!= null && info.DataPath.Count > 0)
                {
                    // The network settings entry is matched by its exact name and its paths are
                    // remapped from FileTools.UserProfile to UserPath. Every other entry sends
                    // only files that exist now, with forward slashes turned into backslashes, to
                    // the same path on the receiving side. Paths under FileTools.Windows are
                    // skipped.
                    if (info.SysName.Equals("网络配置"))
                    {
                        foreach (string path in info.DataPath)
                        {
                            string filepath = path;
                            filepath = filepath.Replace(FileTools.UserProfile, UserPath);
                            TheTaskInfo.TheSendFileDataList.Add(new SendFileData()
                            {
                                SrcPath = path,
                                DestPath = filepath
                            });
                        }
                    }
                    else
                    {
                        foreach (string path in info.DataPath)
                        {
                            if (File.Exists(path))
                            {
                                string destfilepath = path.Replace("/", "\\");
                                if (!destfilepath.StartsWith(FileTools.Windows))
                                {
                                    TheTaskInfo.TheSendFileDataList.Add(new SendFileData()
                                    {
                                        SrcPath = destfilepath,
                                        DestPath = destfilepath
                                    });
                                }
                            }
                            
                        }
                    }
                }
            }
            // The state is set to TranceSys before the push so that the finish handler moves to
            // WaitingSysSet.
            TheTaskInfo.TheState = TheTaskState.TranceSys;
            FileResourceInfo[] resume = TheTaskInfo.FileResInfoList != null ? TheTaskInfo.FileResInfoList.ToArray() : null;
            if (TheTaskInfo.FileResInfoList == null)
            {
                TheTaskInfo.FileResInfoList = new List<FileResourceInfo>();
            }
            TheTaskInfo.FileResInfoList.Clear();
            transFile.pushMultiFileEx(TheTaskInfo.TheSendFileDataList, DefaultDealType,
                TheTaskInfo.TotalSize, TheTaskInfo.HasSendSize,0, resume);
        }
        /// <summary>
        /// Returns false only when the server answers a ping. It returns true when no server IP is
        /// known, when the reply is anything other than Success, or when sending throws. A timeout
        /// gets one more try after one second.
        /// </summary>
        public static bool Ping()
        {
            Ping pingSender = new Ping();
            try
            {
                string serverip = SocketManager.TcpLinker.TheServerIp;
                if (string.IsNullOrEmpty(serverip))
                {
                    return true;
                }
                PingReply reply = pingSender.Send(serverip);
                Logcat.Log("Ping " + serverip + " PingReply==" + reply.Status.ToString());
                if (reply.Status == IPStatus.TimedOut)
                {
                    Thread.Sleep(1000);
                    reply = pingSender.Send(serverip);
                    Logcat.Log("Ping "+ serverip+ " PingReply==" + reply.Status.ToString());
                }
                return reply.Status != IPStatus.Success;
            }
            catch
            {

            }
            finally
            {
                pingSender.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Acknowledgement for PostCheckLive. Resetting the zero-flow counter restarts both the
        /// periodic live checks and the 20-tick escalation in OnProgressInfo.
        /// </summary>
        public static bool DealLiveMsgAck(SimpleMsgAck ack)
        {
            LastZeroCount = 0;
            return true;
        }
        /// <summary>
        /// Smooths the reported speed. Positive samples join a window of the last ten, and the
        /// result is their average with a floor of 512000. For example, samples 1000000 and 600000
        /// give 800000, while 200000 alone gives 512000. A zero or negative flow adds nothing and
        /// returns the current average, or the flow itself when the window is empty.
        /// </summary>
        public static long GetCurFlow(long flow)
        {
            if (flow > 0)
            {
                // Once the window has samples, a new sample that is at most 512000 and not above
                // the last average is replaced by 1024 × (500 + ticks mod 100). That gives a value
                // from 512000 to 613376.
                if (CurFlowList.Count > 0 && flow <= 512000 && flow <= LastFlowSize)
                {
                    flow = 1024 * (500 + DateTime.Now.Ticks % 100);
                }
                if(CurFlowList.Count >= 10)
                {
                    CurFlowList.RemoveAt(0);
                }
                CurFlowList.Add(flow);
            }
            if(CurFlowList.Count == 0)
            {
                return flow;
            }
            long count = 0;
            foreach(long i in CurFlowList)
            {
                count += i;
            }
            LastFlowSize = count / CurFlowList.Count;
            if(LastFlowSize < 512000)
            {
                LastFlowSize = 512000;
            }
            return LastFlowSize;
        }
        /// <summary>
        /// Replaces the transfer client for a new run. Without a server IP, it posts a disconnected
        /// status update to the main window on the UI dispatcher and returns without creating a
        /// client. Otherwise it creates a TransFile for that IP and wires the per-file result,
        /// progress and finish handlers, which carry the task through its stages.
        /// </summary>
        private static void StartTransTask()
        {
            if (transFile != null)
            {
                transFile.stopClient();
            }
            
            
            CurFlowList.Clear();
            Logcat.Log("StartTransTask TheServerIp==" + SocketManager.TcpLinker.TheServerIp);
            if (string.IsNullOrEmpty(SocketManager.TcpLinker.TheServerIp))
            {
                App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            ((MainWindow)Application.Current.MainWindow).doUpdateDisConnectedStatus();
                        }
                    }));
                return;
            }
            transFile = new TransFile(SocketManager.TcpLinker.TheServerIp);
            // Per-file result. NEXT carries resume data, stored with its index in FileResInfoList,
            // which every push site creates before pushing. SUC counts the file unless it is the
            // settings JSON file. Any other result records a failed file. On SUC or failure,
            // CurSenIndex moves to the next index, capped at the last one: with five files, index
            // 2 gives 3 and index 4 stays 4. Exceptions inside are swallowed.
            transFile.OnTransResInfo = ((TransResType transRes, SendFileData fileData, int index, FileResourceInfo reResourceInfo) =>
            {
                lock (obj)
                {
                    try
                    {
                        Console.WriteLine("TransFile OnTransResInfo======" + transRes.ToString() + "===index:" + index.ToString());
                        if (transRes == TransResType.NEXT)
                        {
                            if (reResourceInfo != null)
                            {
                                reResourceInfo.index = index;
                                TheTaskInfo.FileResInfoList.Add(reResourceInfo);
                            }
                            Logcat.Log("TransFile TheTaskInfo.CurSenIndex======" + TheTaskInfo.CurSenIndex.ToString());
                        }
                        else
                        {
                            if (transRes == TransResType.SUC)
                            {
                                if (string.IsNullOrEmpty(fileData.SrcPath) || string.IsNullOrEmpty(PathSys) || !fileData.SrcPath.Equals(PathSys))
                                {
                                    TheTaskInfo.HasSendCount++;
                                }
                            }
                            else
                            {
                                TheTaskInfo.FailFiles.Add(new SendFailFiles
                                {
                                    Type = SendFileType.File,
                                    FailCode = SendFileFailCode.Fail,
                                    FileName = GetTheSendFileName(index),
                                    FilePath = fileData.SrcPath
                                });
                            }
                            int maxCount = (TheTaskInfo.TheSendFileDataList.Count - 1);
                            TheTaskInfo.CurSenIndex = index == maxCount ? maxCount : index + 1;
                            if (index < TheTaskInfo.TheSendFileDataList.Count)
                            {
                                // A blank DestPath marks the entry as finished.
                                // ResetTaskInfoByCancel, CheckLastTaskDisk and AddFailFile skip
                                // such entries when they look for work that is left.
                                TheTaskInfo.TheSendFileDataList[index].DestPath = "";
                            }
                        }
                    }
                    catch {}
                }
            });
            transFile.OnProgressInfo = ((long totalSize, long curCompletedLength, long curFlow) =>
            {
                // Runs on every progress tick, before any other progress handling.
                Bios.SleepControl(true);
                Console.WriteLine("TransFile OnProgressInfo==== totalSize:"+ totalSize.ToString() + " ==curCompletedLength:"+curCompletedLength.ToString() + " ==curFlow:"+curFlow.ToString());
                // The completed length is the push's running total, which is stored as the task's
                // sent size and saved by SaveTaskInfo.
                TheTaskInfo.HasSendSize = curCompletedLength;
                long curshowflow = GetCurFlow(curFlow);
                // Percent is HasSendSize * 100 / TotalSize in long arithmetic, so 250 of 1000
                // bytes gives 25; a task of 0 bytes counts as 100.
                SendInfoUpDataFunc?.Invoke(TheTaskInfo.TheState,null,null,TheTaskInfo.CurSendName, TheTaskInfo.TotalSize == 0 ? 100 : (int)(TheTaskInfo.HasSendSize * 100 / TheTaskInfo.TotalSize), curshowflow,0);
                if (curFlow == 0)
                {
                    LastZeroCount += 1;
                }
                else
                {
                    LastZeroCount = 0;
                }
                // With LastZeroCount counting consecutive zero-flow ticks, this fires a live check
                // at 6, 11, 16 and so on, one probe every five silent ticks after the first five.
                if (LastZeroCount > 5 && LastZeroCount % 5 == 1)
                {
                    Logcat.Log("TransFile OnProgressInfo LastZeroCount==" + LastZeroCount.ToString());
                    PostManager.PostCheckLive(DealLiveMsgAck);
                }
                // From the twentieth consecutive zero-flow tick onward, every further silent tick
                // asks the main window on the UI dispatcher to run its Wi-Fi connection listener
                // with 2. Without a running application it returns first.
                if (LastZeroCount >= 20)
                {
                    Logcat.Log("TransFile OnProgressInfo LastZeroCount==" + LastZeroCount.ToString());
                    if (Application.Current == null)
                    {
                        return;
                    }
                    
                    App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            if (Application.Current.MainWindow == null)
                            {
                                return;
                            }
                            ((MainWindow)Application.Current.MainWindow).WiFiConnectListener(2);
                        }
                    }));
                }
            });
            // End of a push. A requested break or cancel is reported as TaskBreak or TaskCancel
            // and stops here. Otherwise the current stage decides what follows: files go to
            // CountSysFile, settings clear the list and report WaitingSysSet, and an app's data
            // counts that app as done before the next app is checked or TaskSuc is reported.
            transFile.OnTransFinish = ((TransFinishType type) =>
            {
                Logcat.Log("========TransFile OnTransFinish TransFinishType============" + type.ToString());
                Logcat.Log("========TransFile OnTransFinish TaskStopType============"+ TaskStopType.ToString());
                // While OverHasOver is true every finish event is ignored; nothing sets it.
                if (OverHasOver)
                {
                    return;
                }
                if (TaskStopType== StopBreak)
                {
                    SendStateChangedFunc(TheTaskState.TaskBreak);
                    return;
                }else if(TaskStopType == StopCancel)
                {
                    SendStateChangedFunc(TheTaskState.TaskCancel);
                    return;
                }
                if (TheTaskInfo.TheState == TheTaskState.TranceFile)
                {
                    CountSysFile();
                }else if (TheTaskInfo.TheState == TheTaskState.TranceSys)
                {
                    TheTaskInfo.TheSendFileDataList.Clear();
                    SendStateChangedFunc(TheTaskState.WaitingSysSet);
                }else if(TheTaskInfo.TheState == TheTaskState.DealApp)
                {
                    Logcat.Log("OnTransFinish==="+ TheTaskInfo.CurSendAppIndex.ToString());

                    TheTaskInfo.HasSetAppCount ++;
                    TheTaskInfo.CurSendAppIndex ++;
                    if(TheTaskInfo.CurSendAppIndex == TheTaskInfo.TheAppShowList.Count)
                    {
                        TheTaskInfo.TheSendFileDataList.Clear();
                        SendStateChangedFunc(TheTaskState.TaskSuc);
                    }
                    else
                    {
                        CreateAndSendApp();
                    }
                }
            });
        }

        /// <summary>
        /// Copies a task for reporting. Scalar fields are copied, while the selection lists, file
        /// trees, send list and resume list are shared with the source. The three failure lists are
        /// new lists with the same elements, so adding failures to the copy leaves TheTaskInfo
        /// unchanged. The stage and AppDataHasSending keep TaskInfo's defaults.
        /// </summary>
        private static TaskInfo TaskInfoClone(TaskInfo task)
        {
            TaskInfo newtask = new TaskInfo();
            newtask.Id = task.Id;
            newtask.StartDateTime = task.StartDateTime;
            newtask.RunTime = task.RunTime;

            newtask.HasAppSend = task.HasAppSend;
            newtask.HasSysSend = task.HasSysSend;
            newtask.HasSendCount = task.HasSendCount;
            newtask.CurSenIndex = task.CurSenIndex;
            newtask.CurSendName = task.CurSendName;
            newtask.TotalSize = task.TotalSize;
            newtask.HasSendSize = task.HasSendSize;
            newtask.HasSetAppCount = task.HasSetAppCount;
            newtask.HasSetSysCount = task.HasSetSysCount;
            newtask.FileResInfoList = task.FileResInfoList;
            newtask.CurSetSysIndex = task.CurSetSysIndex;
            newtask.CurSendAppIndex = task.CurSendAppIndex;
            newtask.TheSysShowList = task.TheSysShowList;
            newtask.TheAppShowList = task.TheAppShowList;
            newtask.UserDataList = task.UserDataList;
            newtask.TheFiles = task.TheFiles;
            newtask.TheSendFileDataList = task.TheSendFileDataList;

            newtask.FailFiles = new List<SendFailFiles>();
            foreach (SendFailFiles files in task.FailFiles)
            {
                newtask.FailFiles.Add(files);
            }
            newtask.FailAppList = new List<AppInfo>();
            foreach (AppInfo appinfo in task.FailAppList)
            {
                newtask.FailAppList.Add(appinfo);
            }
            newtask.FailSysList = new List<SysData>();
            foreach (SysData sysdata in task.FailSysList)
            {
                newtask.FailSysList.Add(sysdata);
            }
            return newtask;
        }
        /// <summary>
        /// Returns a copy of the task whose failure lists also hold everything not yet done,
        /// starting from the current stage and falling through to each later stage. In CountFile
        /// the send list is rebuilt first. Unfinished files, meaning those with a non-empty
        /// DestPath, are added as Canceled. Checked settings from CurSetSysIndex onward are added
        /// next, and checked non-chat-history apps from CurSendAppIndex onward are added when not
        /// already listed. TheTaskInfo itself changes only when the send list is rebuilt.
        /// </summary>
        public static TaskInfo ResetTaskInfoByCancel()
        {
            TaskInfo oldtask = TaskInfoClone(TheTaskInfo);
            TheTaskState taskState = TheTaskInfo.TheState;
            if (taskState == TheTaskState.CountFile)
            {
                TheTaskInfo.CurSenIndex = 0;
                TheTaskInfo.TheSendFileDataList.Clear();
                foreach (UserData data in UserManager.Instance.UserDataList)
                {
                    if (data.IsChecked == 1)
                    {
                        AddFileListByDir(data.Path, data.TargetPath);
                    }
                }
                foreach (DirData data in TheTaskInfo.TheFiles)
                {
                    CreateTheFilesSendDataList(data);
                }
                taskState = TheTaskState.TranceFile;
            }
            if (taskState == TheTaskState.TranceFile)
            {
                if (TheTaskInfo.TheSendFileDataList.Count > 0)
                {
                    // The whole list is scanned rather than starting at CurSenIndex; entries that
                    // already finished are recognised by their blank DestPath.
                    foreach (SendFileData file in TheTaskInfo.TheSendFileDataList)
                    {
                        if (!string.IsNullOrEmpty(file.DestPath))
                        {
                            string[] strs = file.SrcPath.Split('\\');
                            oldtask.FailFiles.Add(new SendFailFiles
                            {
                                Type = SendFileType.File,
                                FailCode = SendFileFailCode.Canceled,
                                FilePath = file.SrcPath,
                                FileName = strs[strs.Length - 1]
                            });
                        }
                    }
                }
                taskState = TheTaskState.CountSys;
            }
            if (taskState == TheTaskState.CountSys || taskState == TheTaskState.TranceSys || taskState == TheTaskState.WaitingSysSet)
            {
                for (int i = TheTaskInfo.CurSetSysIndex; i < TheTaskInfo.TheSysShowList.Count; i++)
                {
                    if (TheTaskInfo.TheSysShowList[i].isChecked)
                    {
                        oldtask.FailSysList.Add(new SysData
                        {
                            SysName = TheTaskInfo.TheSysShowList[i].SysName
                        });
                    }
                }
                taskState = TheTaskState.DealApp;
            }
            if (taskState == TheTaskState.DealApp)
            {
                for (int i = TheTaskInfo.CurSendAppIndex; i < TheTaskInfo.TheAppShowList.Count; i++)
                {
                    if (TheTaskInfo.TheAppShowList[i].IsChecked && !TheTaskInfo.TheAppShowList[i].AppName.Contains("聊天记录"))
                    {
                        bool has = false;
                        foreach (AppInfo fail in oldtask.FailAppList)
                        {
                            if (fail.AppName.Equals(TheTaskInfo.TheAppShowList[i].AppName))
                            {
                                has = true;
                                break;
                            }
                        }
                        if (!has)
                        {
                            oldtask.FailAppList.Add(new AppInfo
                            {
                                AppName = TheTaskInfo.TheAppShowList[i].AppName,
                                Icon = TheTaskInfo.TheAppShowList[i].IconImg
                            });
                        }

                    }
                }
            }
            return oldtask; 
        }
        /// <summary>
        /// Returns the file name part of the source path at index. It returns an empty string for
        /// an index out of range, an empty source path, or a path that Path.GetFileName rejects.
        /// </summary>
        private static String GetTheSendFileName(int index)
        {
            if (index >= 0 && TheTaskInfo.TheSendFileDataList.Count > index)
            {
                SendFileData data = TheTaskInfo.TheSendFileDataList[index];
                if (!string.IsNullOrEmpty(data.SrcPath))
                {
                    try
                    {
                        return Path.GetFileName(data.SrcPath);
                    }
                    catch { }
                }
            }
            return "";
        }
        /// <summary>
        /// Moves on after the file stage. With settings enabled, it resets the send index and list
        /// and reports CountSys; otherwise it reports DealApp. It only reports the state and does
        /// not set TheTaskInfo.TheState.
        /// </summary>
        private static void CountSysFile()
        {
            if (TheTaskInfo.HasSysSend)
            {
                TheTaskInfo.CurSenIndex = 0;
                TheTaskInfo.TheSendFileDataList.Clear();
                SendStateChangedFunc.Invoke(TheTaskState.CountSys);
            }
            else
            {
                SendStateChangedFunc.Invoke(TheTaskState.DealApp);
            }
            
        }
        /// <summary>
        /// Pushes the file stage's send list, or moves on to the next stage when the list is empty.
        /// The current name is taken from CurSenIndex, so a resumed task shows where it left off.
        /// The resume data collected so far goes with the push. Conflict handling comes from the
        /// FileCyPath setting cast to FileDealType.
        /// </summary>
        public static void StartTransTheFileOne()
        {
            if(TheTaskInfo.TheSendFileDataList.Count == 0)
            {
                CountSysFile();
                return;
            }
            TheTaskInfo.CurSendName = GetTheSendFileName(TheTaskInfo.CurSenIndex);
            FileResourceInfo[] resume = TheTaskInfo.FileResInfoList != null ? TheTaskInfo.FileResInfoList.ToArray() : null;
            if (TheTaskInfo.FileResInfoList == null)
            {
                TheTaskInfo.FileResInfoList = new List<FileResourceInfo>();
            }
            TheTaskInfo.FileResInfoList.Clear();
            transFile.pushMultiFileEx(TheTaskInfo.TheSendFileDataList, (FileDealType)
                Properties.Settings.Default.FileCyPath, TheTaskInfo.TotalSize, TheTaskInfo.HasSendSize,0, resume);
            // TranceFile is set after the push call, and the finish handler relies on it to move
            // to the settings stage.
            TheTaskInfo.TheState = TheTaskState.TranceFile;
        }
        public static void CreateSendFileDataListPartApp(MsgAppInfo data)
        {
        }

        /// <summary>
        /// Saves every settings entry with its checked state, so a restore can set each one back on
        /// or off.
        /// </summary>
        private static List<SysData> GetSysData(BindingList<SysShowInfo> infos)
        {
            List<SysData> datas = new List<SysData>();
            foreach(SysShowInfo info in infos)
            {
                SysData data = new SysData();
                data.SysName = info.SysName;
                data.IsChecked = info.IsChecked;
                datas.Add(data);
            }
            return datas;
        }

        /// <summary>
        /// Saves only checked apps; on restore, apps missing from this list keep whatever state
        /// they have.
        /// </summary>
        private static List<AppInfo> GetAppData(BindingList<AppShowInfo> apps)
        {
            List<AppInfo> datas = new List<AppInfo>();
            foreach (AppShowInfo app in apps)
            {
                if (app.IsChecked)
                {
                    AppInfo data = new AppInfo();
                    data.AppName = app.AppName;
                    data.Icon = app.IconImg;
                    data.IsChecked = app.IsChecked;
                    datas.Add(data);
                }
            }
            return datas;
        }
        /// <summary>
        /// Saves only checked user folders (IsChecked 1), together with their target path and
        /// drive.
        /// </summary>
        private static List<UserSaveData> GetUserData(BindingList<UserData> users)
        {
            List<UserSaveData> datas = new List<UserSaveData>();
            foreach (UserData user in users)
            {
                if (user.IsChecked == 1)
                {
                    UserSaveData data = new UserSaveData();
                    data.Name = user.Name;
                    data.IsChecked = user.IsChecked;
                    data.TargetPath = user.TargetPath;
                    data.TargetDriver = user.TargetDriver;
                    datas.Add(data);
                }
            }
            return datas;
        }
        /// <summary>
        /// Flattens one tree node into outs, recording each child directory and child file whose
        /// DirState is nonzero by its path, state and target drive. Child directories are recursed
        /// into only when their own state is nonzero, so an unselected branch is left out whole.
        /// The node passed in is not recorded itself.
        /// </summary>
        private static void AddByFileDir(DirData dir,List<FileData> outs)
        {
            if (dir.ChildrenDir != null)
            {
                foreach (DirData tempDir in dir.ChildrenDir)
                {
                    if (tempDir.DirState != 0)
                    {
                        FileData data = new FileData();
                        data.DirPath = FileManager.GetDirPath(tempDir);
                        data.DirState = tempDir.DirState;
                        data.TargetDriver = tempDir.TargetDriver;
                        outs.Add(data);
                        AddByFileDir(tempDir, outs);
                    }
                }
            }
            if (dir.ChildrenFile != null)
            {
                foreach (DirData tempFile in dir.ChildrenFile)
                {
                    if (tempFile.DirState != 0)
                    {
                        FileData data = new FileData();
                        data.DirPath = FileManager.GetDirPath(tempFile);
                        data.DirState = tempFile.DirState;
                        data.TargetDriver = tempFile.TargetDriver;
                        outs.Add(data);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the saved form of the selected file trees, skipping roots with DirState 0; a null
        /// list gives an empty result.
        /// </summary>
        private static List<FileData> GetFileList(List<DirData> dirs)
        {
            List<FileData> datas = new List<FileData>();
            if (dirs == null)
            {
                return datas;
            }
            foreach(DirData data in dirs)
            {
                if (data.DirState != 0)
                {
                    AddByFileDir(data,datas);
                }
            }
            return datas;
        }

        /// <summary>
        /// Restores checked states by name. The first settings entry with a matching name takes the
        /// saved value, saved names with no match are ignored, and entries not in the saved list
        /// keep their current state.
        /// </summary>
        private static void ResetSysData(List<SysData> listSave, BindingList<SysShowInfo> listSys)
        {
            if (listSave == null)
            {
                return;
            }
            foreach (SysData data in listSave)
            {
                foreach (SysShowInfo info in listSys)
                {
                    if (info.SysName.Equals(data.SysName))
                    {
                        info.IsChecked = data.IsChecked;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The same name matching for apps: the first shown app with the saved name takes the saved
        /// checked state.
        /// </summary>
        private static void ResetAppData(List<AppInfo> listSave, BindingList<AppShowInfo> listApp)
        {
            if (listSave == null)
            {
                return;
            }
            foreach (AppInfo data in listSave)
            {
                foreach (AppShowInfo info in listApp)
                {
                    if (info.AppName.Equals(data.AppName))
                    {
                        info.IsChecked = data.IsChecked;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Matches saved user folders by name and restores their checked state, target path and
        /// target drive.
        /// </summary>
        private static void ResetUserData(List<UserSaveData> listSave, BindingList<UserData> listUser)
        {
            if (listSave == null)
            {
                return;
            }
            foreach (UserSaveData data in listSave)
            {
                foreach (UserData info in listUser)
                {
                    if (info.Name.Equals(data.Name))
                    {
                        info.IsChecked = data.IsChecked;
                        info.TargetPath = data.TargetPath;
                        info.TargetDriver = data.TargetDriver;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Walks a live tree and restores each child directory's and child file's state and target
        /// drive from the first saved entry with the same path. It then descends into every child
        /// directory, whether or not it matched.
        /// </summary>
        private static void ResetByFileDir(DirData dir,List<FileData> listSave)
        {
            if (listSave == null)
            {
                return;
            }
            if (dir.ChildrenDir != null)
            {
                foreach (DirData tempDir in dir.ChildrenDir)
                {
                    foreach (FileData info in listSave)
                    {
                        if (FileManager.GetDirPath(tempDir).Equals(info.DirPath))
                        {
                            tempDir.DirState = info.DirState;
                            tempDir.TargetDriver = info.TargetDriver;
                            break;
                        }
                    }
                    ResetByFileDir(tempDir,listSave);
                }
            }
            if (dir.ChildrenFile != null)
            {
                foreach (DirData tempFile in dir.ChildrenFile)
                {
                    foreach (FileData info in listSave)
                    {
                        if (FileManager.GetDirPath(tempFile).Equals(info.DirPath))
                        {
                            tempFile.DirState = info.DirState;
                            tempFile.TargetDriver = info.TargetDriver;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Restores the root nodes by DirPath and then their descendants; a null saved list or null
        /// tree list does nothing.
        /// </summary>
        private static void ResetFilesData(List<FileData> listSave, List<DirData> listFiles)
        {
            if (listSave == null || listFiles == null)
            {
                return;
            }
            foreach (DirData dir in listFiles)
            {
                foreach (FileData info in listSave)
                {
                    if (dir.DirPath.Equals(info.DirPath))
                    {
                        dir.DirState = info.DirState;
                        dir.TargetDriver = info.TargetDriver;
                        break;
                    }
                }
                ResetByFileDir(dir,listSave);
            }
        }

        /// <summary>
        /// Requests a stop of the given type. During TranceSys, TranceFile, or DealApp with app
        /// data queued, the client is cancelled and true is returned. The final state then comes
        /// from the finish handler, which reads TaskStopType. In any other stage, or with no
        /// client, TaskBreak is reported for a break and TaskCancel for anything else. The method
        /// returns whether a client exists.
        /// </summary>
        public static bool StopTrance(AskCloseType type)
        {
            Logcat.Log("======StopTrance==============================" + type.ToString());
            // Must be set before DoCancel so that the finish event already sees the stop type.
            TaskStopType = type;
            if (transFile != null)
            {
                if (TheTaskInfo.TheState == TheTaskState.TranceSys
                    || TheTaskInfo.TheState == TheTaskState.TranceFile)
                {
                    transFile.DoCancel(type);
                    return true;
                }
                else if (TheTaskInfo.TheState == TheTaskState.DealApp
                   && TheTaskInfo.TheSendFileDataList.Count != 0)
                {
                    transFile.DoCancel(type);
                    return true;
                }
            }
            SendStateChangedFunc?.Invoke(TaskStopType== StopBreak?
                TheTaskState.TaskBreak: TheTaskState.TaskCancel);
            return transFile != null;
        }
        public static void SaveTaskInfo()
        {
            if (TheTaskInfo == null)
            {
                return;
            }
            // Lists are stored by reference, not copied, and selections are reduced to their saved
            // forms; the result is written as JSON under "task" plus the task Id.
            TaskInfoSave save = new TaskInfoSave();
            save.Id = TheTaskInfo.Id;
            save.StartDateTime = TheTaskInfo.StartDateTime;
            save.RunTime = TheTaskInfo.RunTime;
            save.HasSendCount = TheTaskInfo.HasSendCount;
            save.CurSenIndex = TheTaskInfo.CurSenIndex;
            save.FileResInfo = TheTaskInfo.FileResInfoList;
            save.FailFiles = TheTaskInfo.FailFiles;
            save.FailAppList = TheTaskInfo.FailAppList;
            save.HasAppSend = TheTaskInfo.HasAppSend;
            save.HasSysSend = TheTaskInfo.HasSysSend;
            save.TotalSize = TheTaskInfo.TotalSize;
            save.TheSendFileDataList = TheTaskInfo.TheSendFileDataList;
            save.HasSendSize = TheTaskInfo.HasSendSize;
            save.HasSetAppCount = TheTaskInfo.HasSetAppCount;
            save.HasSetSysCount = TheTaskInfo.HasSetSysCount;
            save.FailSysList = TheTaskInfo.FailSysList;
            save.TheState = TheTaskInfo.TheState;
            save.TheSysList = GetSysData(TheTaskInfo.TheSysShowList);
            save.TheAppList = GetAppData(TheTaskInfo.TheAppShowList);
            save.TheUseList = GetUserData(TheTaskInfo.UserDataList);
            save.TheFiles = GetFileList(TheTaskInfo.TheFiles);
            save.CurSendAppIndex = TheTaskInfo.CurSendAppIndex;
            save.AppDataHasSending = TheTaskInfo.AppDataHasSending;
            // Run time adds the UTC ticks since StartDateTime to the stored run time. For example,
            // 0 stored and a start 10 s earlier give 100,000,000 ticks.
            save.RunTime = TheTaskInfo.RunTime + DateTime.UtcNow.Ticks - TheTaskInfo.StartDateTime;
            string jsonTask = save.ObjectToJson();
            Logcat.SaveConfig("task" + save.Id, jsonTask);
        }

        /// <summary>
        /// Begins a new task. It clears the previous task's config, unchecks every app, setting,
        /// user folder and file tree root in the shared managers, and binds a new TaskInfo to those
        /// managers' live lists. The Id is an MD5 of the current UTC time string plus the serial
        /// number. AppDataHasSending starts at -1 so that no app index matches it at first.
        /// </summary>
        public static void CreateTask()
        {
            Logcat.ClearPreTask();
            foreach (AppShowInfo info in AppManager.Instance.TheAppShowList)
            {
                info.IsChecked = false;
            }
            foreach (SysShowInfo info in SysManager.Instance.TheSysShowList)
            {
                info.IsChecked = false;
            }
            foreach (UserData info in UserManager.Instance.UserDataList)
            {
                info.IsChecked = 0;
            }
            foreach (DirData data in FileManager.TheFiles)
            {
                data.DirState = 0;
            }
            TheTaskInfo = new TaskInfo()
            {
                Id = Strings.MD5(DateTime.UtcNow.ToString("yyyyMMddHHmmssffff")+Bios.GetSerialNumber()),
                HasAppSend = false,
                HasSysSend = false,
                TotalSize = 0,
                HasSendSize = 0,
                TheSysShowList = SysManager.Instance.TheSysShowList,
                TheAppShowList = AppManager.Instance.TheAppShowList,
                UserDataList = UserManager.Instance.UserDataList,
                TheFiles = FileManager.TheFiles,
                CurSendName = "", CurSenIndex = 0,
                FailFiles = new List<SendFailFiles>(),
                RunTime = 0,
                FailAppList = new List<AppInfo>(),
                FailSysList = new List<SysData>(),
                TheSendFileDataList = new List<SendFileData>(),
                AppDataHasSending = -1
            };
            SkipStart = false;
        }
        /// <summary>
        /// Clears counters, sizes, indexes, failures, resume data and every selection on the
        /// current task, so the same task can be set up again. Id, TheState, CurSenIndex,
        /// CurSendName and AppDataHasSending keep their values.
        /// </summary>
        public static void ResetTheTask()
        {
            TheTaskInfo.TheSendFileDataList.Clear();
            TheTaskInfo.HasSendCount = 0;
            TheTaskInfo.TotalSize = 0;
            TheTaskInfo.HasSendSize = 0;
            TheTaskInfo.HasSetAppCount = 0;
            TheTaskInfo.HasSetSysCount = 0;
            TheTaskInfo.CurSendAppIndex = 0;
            TheTaskInfo.CurSetSysIndex = 0;
            TheTaskInfo.FailFiles.Clear();
            TheTaskInfo.FailAppList.Clear();
            TheTaskInfo.FailSysList.Clear();
            TheTaskInfo.FileResInfoList = new List<FileResourceInfo>();
            foreach (DirData data in TheTaskInfo.TheFiles)
            {
                data.DirState = 0;
            }
            foreach (AppShowInfo info in TheTaskInfo.TheAppShowList)
            {
                info.IsChecked = false;
            }
            foreach (SysShowInfo info in TheTaskInfo.TheSysShowList)
            {
                info.IsChecked = false;
            }
            foreach (UserData info in TheTaskInfo.UserDataList)
            {
                info.IsChecked = 0;
            }
            TheTaskInfo.RunTime = 0;
            TheTaskInfo.HasAppSend = false;
            TheTaskInfo.HasSysSend = false;
        }
        /// <summary>
        /// Loads a saved task by Id into TheTaskInfo and returns true on success. It returns false
        /// when the config is missing, fails to parse, or was saved in Idel or CountFile, where
        /// nothing had been transferred yet. The restored task is bound to the managers' live
        /// lists, and their selections are set back from the saved data. Any exception returns
        /// false.
        /// </summary>
        public static bool GetLastTaskInfo(String taskId)
        {
            try
            {
                Console.WriteLine("GetLastTaskInfo START=========");
                string lastTask = Logcat.GetConfig("task" + taskId);
                if (lastTask == null)
                {
                    return false;
                }
                TaskInfoSave save = new TaskInfoSave();
                save = (TaskInfoSave)lastTask.JsonToObject(save);
                if (save == null)
                {
                    return false;
                }
                if (save.TheState == TheTaskState.Idel || save.TheState == TheTaskState.CountFile)
                {
                    return false;
                }
                TheTaskInfo = new TaskInfo();
                TheTaskInfo.Id = save.Id;
                TheTaskInfo.TheState = save.TheState;
                TheTaskInfo.RunTime = save.RunTime;
                TheTaskInfo.HasSendCount = save.HasSendCount;
                TheTaskInfo.TheSendFileDataList = save.TheSendFileDataList;
                TheTaskInfo.CurSenIndex = save.CurSenIndex;
                TheTaskInfo.FileResInfoList = save.FileResInfo;
                TheTaskInfo.FailFiles = save.FailFiles;
                TheTaskInfo.TotalSize = save.TotalSize;
                TheTaskInfo.HasSendSize = save.HasSendSize;
                TheTaskInfo.HasSetAppCount = save.HasSetAppCount;
                TheTaskInfo.HasSetSysCount = save.HasSetSysCount;
                TheTaskInfo.FailSysList = save.FailSysList;
                TheTaskInfo.FailAppList = save.FailAppList;
                TheTaskInfo.TheSysShowList = SysManager.Instance.TheSysShowList;
                ResetSysData(save.TheSysList, TheTaskInfo.TheSysShowList);
                TheTaskInfo.TheAppShowList = AppManager.Instance.TheAppShowList;
                ResetAppData(save.TheAppList, TheTaskInfo.TheAppShowList);
                TheTaskInfo.UserDataList = UserManager.Instance.UserDataList;
                ResetUserData(save.TheUseList, TheTaskInfo.UserDataList);
                TheTaskInfo.TheFiles = FileManager.TheFiles;
                ResetFilesData(save.TheFiles, TheTaskInfo.TheFiles);
                TheTaskInfo.HasAppSend = save.HasAppSend;
                TheTaskInfo.HasSysSend = save.HasSysSend;
                TheTaskInfo.CurSendAppIndex = save.CurSendAppIndex;
                TheTaskInfo.AppDataHasSending = save.AppDataHasSending;
                Console.WriteLine("GetLastTaskInfo END============");
                return true;
            }
            catch
            {
            }
            return false;
            
        }
        private static bool SkipStart = false;
        /// <summary>
        /// Adds the size of the source file at index to the first real target drive whose path
        /// prefixes its destination. Finished entries (blank DestPath) and missing source files add
        /// nothing, and an exception ends the drive search.
        /// </summary>
        private static void AddFailFile(int i)
        {
            if (string.IsNullOrEmpty(TheTaskInfo.TheSendFileDataList[i].DestPath))
            {
                return;
            }
            foreach (DriverInfo info in DataSelManager.RealTargetDrivers)
            {
                if (TheTaskInfo.TheSendFileDataList[i].DestPath.StartsWith(info.Real))
                {
                    try
                    {
                        if (File.Exists(TheTaskInfo.TheSendFileDataList[i].SrcPath))
                        {
                            FileInfo file = new FileInfo(TheTaskInfo.TheSendFileDataList[i].SrcPath);
                            info.totalSize += file.Length;
                        }
                        break;
                    }
                    catch { break; }
                }
            }
        }
        /// <summary>
        /// Adds up the space still needed on each real target drive and returns
        /// DataSelManager.CheckDisk's verdict. Like ResetTaskInfoByCancel, it starts at the current
        /// stage and falls through the later ones. Unfinished files from CurSenIndex onward add
        /// their source size to the drive that matches their destination. Remaining apps not yet
        /// failed add their sizes. Sizes are added to the drives' current totals; nothing here
        /// resets them.
        /// </summary>
        public static string CheckLastTaskDisk()
        {
            TaskInfo oldtask = TaskInfoClone(TheTaskInfo);
            TheTaskState taskState = TheTaskInfo.TheState;
            if (taskState == TheTaskState.CountFile)
            {
                TheTaskInfo.CurSenIndex = 0;
                TheTaskInfo.TheSendFileDataList.Clear();
                foreach (UserData data in UserManager.Instance.UserDataList)
                {
                    if (data.IsChecked == 1)
                    {
                        AddFileListByDir(data.Path, data.TargetPath);
                    }
                }
                foreach (DirData data in TheTaskInfo.TheFiles)
                {
                    CreateTheFilesSendDataList(data);
                }
                taskState = TheTaskState.TranceFile;
            }
            if (taskState == TheTaskState.TranceFile)
            {
                if (TheTaskInfo.TheSendFileDataList.Count > 0)
                {
                    for (int i = TheTaskInfo.CurSenIndex;i < TheTaskInfo.TheSendFileDataList.Count;i++)
                    {
                        if (!string.IsNullOrEmpty(TheTaskInfo.TheSendFileDataList[i].DestPath))
                        {
                            foreach (DriverInfo info in DataSelManager.RealTargetDrivers)
                            {
                                if (TheTaskInfo.TheSendFileDataList[i].DestPath.StartsWith(info.Real))
                                {
                                    try
                                    {
                                        if (File.Exists(TheTaskInfo.TheSendFileDataList[i].SrcPath))
                                        {
                                            FileInfo file = new FileInfo(TheTaskInfo.TheSendFileDataList[i].SrcPath);
                                            info.totalSize += file.Length;
                                        }
                                        break;
                                    }
                                    catch { break; }
                                }
                            }
                        }
                    }
                }
                taskState = TheTaskState.CountSys;
            }
            // The settings walk only fills the failure list of a copy that is thrown away, so
            // settings add no size here.
            if (taskState == TheTaskState.CountSys || taskState == TheTaskState.TranceSys || taskState == TheTaskState.WaitingSysSet)
            {
                for (int i = TheTaskInfo.CurSetSysIndex; i < TheTaskInfo.TheSysShowList.Count; i++)
                {
                    if (TheTaskInfo.TheSysShowList[i].isChecked)
                    {
                        oldtask.FailSysList.Add(new SysData
                        {
                            SysName = TheTaskInfo.TheSysShowList[i].SysName
                        });
                    }
                }
                taskState = TheTaskState.DealApp;
            }
            if (taskState == TheTaskState.DealApp)
            {
                for (int i = TheTaskInfo.CurSendAppIndex; i < TheTaskInfo.TheAppShowList.Count; i++)
                {
                    if (TheTaskInfo.TheAppShowList[i].IsChecked && !TheTaskInfo.TheAppShowList[i].AppName.Contains("聊天记录"))
                    {
                        bool has = false;
                        foreach (AppInfo fail in oldtask.FailAppList)
                        {
                            if (fail.AppName.Equals(TheTaskInfo.TheAppShowList[i].AppName))
                            {
                                has = true;
                                break;
                            }
                        }
                        if (!has)
                        {
                            // An app with no target drive has its size charged to the first real
                            // drive, so the drive list must not be empty.
                            if (TheTaskInfo.TheAppShowList[i].TargetDriver == null)
                                DataSelManager.RealTargetDrivers[0].totalSize += TheTaskInfo.TheAppShowList[i].Size;
                            else
                            {
                                // Otherwise the app's size goes to the first drive whose Real path
                                // occurs in its target, and its install size, from
                                // GetTheAppInsSize, is always charged to the first drive.
                                foreach (DriverInfo info in DataSelManager.RealTargetDrivers)
                                {
                                    if (TheTaskInfo.TheAppShowList[i].TargetDriver.Contains(info.Real))
                                    {
                                        info.totalSize += TheTaskInfo.TheAppShowList[i].Size;
                                        break;
                                    }
                                }
                                long size = DataSelManager.GetTheAppInsSize(TheTaskInfo.TheAppShowList[i]);
                                DataSelManager.RealTargetDrivers[0].totalSize += size;
                            }
                        }
                    }
                }
            }
            return DataSelManager.CheckDisk();
        }
    }
}
