/*
 * Runs a queue of app downloads one item at a time and reports progress through a single callback.
 * StartAppDownload builds the queue on a background thread from requested and already-present
 * names and merges in search results. StartDownLoadThread then resets the counters, and
 * StartDownLoadBy hands items one by one to the AppDownload task. Each finish or failure comes
 * back in OnAppTaskCallBack, which advances CurDealAppIndex and calls StartDownLoadBy again, so
 * the index, the size totals and NetError are shared across threads. SetNetError and DealAllFiles
 * end a run from outside by marking the remaining items as failed.
 */
using AppStore.NetWork;
using AppStore.Utils;
using System;
using System.Collections.Generic;
using System.Threading;

namespace AppStore.Apps
{
    public class PlugManager
    {

        /// <summary>
        /// Shared instance, created lazily by GetInstance and dropped by DelInstance.
        /// </summary>
        static PlugManager plugManager;

        /// <summary>
        /// Items in processing order. StartAppDownload either clears this list or replaces it with
        /// a new one, so a list taken from GetTheAppList may go stale.
        /// </summary>
        List<AppInfo> TheAppList = new List<AppInfo>();

        /// <summary>
        /// Holds -1 before the first run and reaches TheAppList.Count after the last item;
        /// OnAppTaskCallBack returns early at that value.
        /// </summary>
        int CurDealAppIndex = -1;

        AppDownload Downloader;

        public bool NetError = false;

        InterFace.DownloadCallBack downloadCallBack;

        /// <summary>
        /// Last percentage sent by OnAppTaskCallBack, used to drop repeated in-progress reports.
        /// </summary>
        int LastProcess = 0;

        /// <summary>
        /// Sum of the sizes of items that StartAppDownload matched with a download URL. When it is
        /// zero, every computed percentage falls back to a constant.
        /// </summary>
        long TotalSize = 0;
        /// <summary>
        /// Sizes of the items already finished, failed or skipped in this run; the base that the
        /// current item's progress is added to.
        /// </summary>
        long HasFileSize = 0;
        /// <summary>
        /// Estimated bytes done, including the current item's partial share; SendData passes it to
        /// the callback with TotalSize.
        /// </summary>
        long HasDownSize = 0;

        string[] AppNames;
        /// <summary>
        /// Creating the instance also prepares the app directory and builds Downloader through
        /// Start, so the members that use Downloader depend on this having run.
        /// </summary>
        public static PlugManager GetInstance()
        {
            if (plugManager == null)
            {
                plugManager = new PlugManager();
                Files.CreateAppDir();
                plugManager.Start();
            }
            return plugManager;
        }

        /// <summary>
        /// Only the reference is dropped; the next GetInstance builds a fresh instance with a new
        /// downloader.
        /// </summary>
        public static void DelInstance()
        {
            plugManager = null;
        }
        public List<AppInfo> GetTheAppList()
        {
            return TheAppList;
        }
        /// <summary>
        /// Snapshot for reporting, in which states 3 and 4 always show 100 percent.
        /// </summary>
        public List<AppInfoForPipe> GetRunTaskData()
        {
            List<AppInfoForPipe> list = new List<AppInfoForPipe>();
            foreach (AppInfo info in TheAppList)
            {
                list.Add(new AppInfoForPipe()
                {
                    appName = info.appName,
                    State = info.State,
                    upPercent = info.State == 3 || info.State == 4 ? 100 : info.upPercent,
                    errorCode = info.errorCode,
                    Size = info.size
                });
            }
            return list;
        }

        /// <summary>
        /// SendData invokes this delegate without a null check, so it must be set before a run
        /// starts or before SetNetError is called with broad set.
        /// </summary>
        public void SetCallBack(InterFace.DownloadCallBack callBack)
        {
            this.downloadCallBack = callBack;
        }
        public void Start()
        {
            NetError = false;
            // Every download and install result comes back through OnAppTaskCallBack.
            Downloader = new AppDownload(OnAppTaskCallBack);
        }

        /// <summary>
        /// Acts only when the flag actually changes, and reports only when it turns true with broad
        /// set.
        /// </summary>
        public void SetNetError(bool flag ,bool broad)
        {
            if(NetError != flag)
            {
                Console.WriteLine("SetNetError=>" + flag);
                NetError = flag;
                if (NetError&& broad)
                {
                    Console.WriteLine("SetNetError CurDealAppIndex=>"+CurDealAppIndex);
                    // With no item in progress yet the error is attributed to the first item, or
                    // to no name while the list is still empty.
                    if (CurDealAppIndex == -1)
                    {
                        SendData(new AppInfoForPipe()
                        {
                            appName = TheAppList.Count > 0 ? TheAppList[0].appName : "",
                            State = 6,
                            errorCode = 1,
                            appDownPro = 0,
                            Piece =0
                        });
                    }
                    else
                    {
                        // Marks the current and every later item as failed; code 2 is kept so an
                        // item that was not found stays distinguishable from a network failure.
                        // After a finished run no item is left, and the error carries no name.
                        for (int i = CurDealAppIndex; i < TheAppList.Count; i++)
                        {
                            Console.WriteLine("SetNetError i=>" + i);
                            TheAppList[i].State = 6;
                            if(TheAppList[i].errorCode != 2)
                                TheAppList[i].errorCode = 1;
                        }
                        SendData(new AppInfoForPipe()
                        {
                            appName = CurDealAppIndex < TheAppList.Count ? TheAppList[CurDealAppIndex].appName : "",
                            State = 6,
                            errorCode = 1,
                            appDownPro = 0,
                            Piece = 0
                        });
                    }
                }
                
            }
        }

      

        /// <summary>
        /// Ignores reports after a network error or once the queue is exhausted. Otherwise it turns
        /// the item's percent into overall progress, and on state 4 or 6 it moves on to the next
        /// item.
        /// </summary>
        public void OnAppTaskCallBack(string tag, int process,int state,int errCode, long piece)
        {
            if (NetError)
            {
                return;
            }
            if (CurDealAppIndex == TheAppList.Count)
                return;
            AppInfo info = TheAppList[CurDealAppIndex];
            // The current item counts for 95% of its size until it finishes. Example: size 1000,
            // process 50, HasFileSize 2000, TotalSize 4000 gives curSize 2475 and upPercent 61,
            // while HasDownSize becomes 2500.
            long curSize = info.size * 95 * process / 10000+HasFileSize;
            int upPercent = TotalSize == 0 ? 0 : (int)(curSize * 100 / TotalSize);
            HasDownSize = HasFileSize + (info.size * process) /100;
            
            // Only in-progress reports (state 1) are deduplicated, so state changes and final
            // reports always go out.
            if (info.State == state && upPercent == LastProcess&&state == 1)//如果进度和状态都相同 退出
            {
                return;
            }
            info.State = state;
            info.errorCode = errCode;
            //进度条记录
            if (state == 4 || state == 6) //下载完毕后处理累计值
            {
                // The whole size of a finished or failed item moves into HasFileSize, so the next
                // item's estimate starts from there.
                HasFileSize += info.size;
                upPercent = TotalSize == 0 ? 0 : (int)(HasFileSize * 100 / TotalSize);
            }
            // 100 is held back here; only the end-of-run message from StartDownLoadBy reports 100.
            upPercent = upPercent == 100 ? 99 : upPercent;
            LastProcess = upPercent;

            AppInfoForPipe infoForPipe = new AppInfoForPipe()
            {
                appName = tag,
                State = state,
                upPercent = upPercent,
                Piece = piece,
                appDownPro = process,
                errorCode = NetError?1: errCode
            };
            SendData(infoForPipe);

            // Advancing here keeps the chain going, with StartDownLoadBy running on the thread
            // that delivered this callback.
            if (state == 4 || state == 6)
            {
                CurDealAppIndex++;
                StartDownLoadBy();
            }
        }



        /// <summary>
        /// Items not already in state 4 go back to state 0, and every error code is cleared before
        /// processing starts from the first item.
        /// </summary>
        private void StartDownLoadThread()
        {
            CurDealAppIndex = 0;
            HasFileSize = 0;
            foreach (AppInfo info in TheAppList)
            {
                info.errorCode = 0;
                if (info.State != 4)
                    info.State = 0;
            }
            StartDownLoadBy();
        }

       
        /// <summary>
        /// Walks the queue recursively. Items it cannot download are reported and skipped with a
        /// one-second pause between reports. Past the end, or after a network error, it sends the
        /// end message: no name, state 0, 100 percent.
        /// </summary>
        private void StartDownLoadBy()
        {
            if (CurDealAppIndex >= TheAppList.Count || NetError)
            {
                AppInfoForPipe infoForPipe2 = new AppInfoForPipe()
                {
                    appName = "",
                    State = 0,
                    errorCode = 0,
                    Piece = 0,
                    upPercent = 100
                };
                SendData(infoForPipe2);
                return;
            }
            Console.WriteLine("StartDownLoadBy");
            AppInfo info = TheAppList[CurDealAppIndex];

            // Already-present items add their size to the finished total and are reported as done
            // without downloading.
            if (info.State == 4)
            {
                
                HasFileSize += info.size;
                int upPercent = TotalSize == 0 ? 0 : (int)(HasFileSize * 100 / TotalSize);
                AppInfoForPipe data = new AppInfoForPipe()
                {
                    appName = info.appName,
                    State = 4,
                    errorCode = 0,
                    Piece = 0,
                    upPercent = upPercent,
                    appDownPro = 100
                };
                SendData(data);
                try
                {
                    Thread.Sleep(1000);
                }
                catch { }
                CurDealAppIndex++;
                StartDownLoadBy();
                return;
            }
            // StartDownLoadThread clears every errorCode, so the empty-downloadUrl test is what
            // routes an item without a URL here. Such an item is reported with code 2 and the
            // current overall percentage.
            if (info.errorCode == 2 || string.IsNullOrEmpty(info.downloadUrl))
            {
                
                AppInfoForPipe data = new AppInfoForPipe()
                {
                    appName = info.appName,
                    State = 6,
                    errorCode = 2,
                    Piece = 0,
                    upPercent = TotalSize == 0 ? 100 : (int)(HasFileSize * 100 / TotalSize),
                    appDownPro = 0
                };
                SendData(data);
                try
                {
                    Thread.Sleep(1000);
                }
                catch { }
                CurDealAppIndex++;
                StartDownLoadBy();
                return;
            }
            // Only items that pass the checks above reach the download task; completion comes back
            // through OnAppTaskCallBack.
            Downloader.CheckAndDoTask(info);
        }
        /// <summary>
        /// For an empty name or a missing path, the method returns a message text in place of a
        /// path, so a caller cannot tell these cases apart by a null.
        /// </summary>
        public string GetTheAppPath(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                Console.WriteLine("GetTheAppPath 请输入正确的应用名称");
                return "请输入正确的应用名称";
            }
            string path = Downloader.CheckAppPath(name);
            path = path == null ? "未查找到相关路径" : path;
            return path;
        }

        /// <summary>
        /// Requested names start as failed with code 2 until the search supplies a URL, and names
        /// in has start as finished (state 4). The whole build-and-run sequence happens on one
        /// background thread.
        /// </summary>
        public void StartAppDownload(string[] names,string[] has)
        {
            NetError = false;
            Thread t = new Thread(delegate ()
           {
               AppNames = names;
               Files.CreateAppDir();
               TheAppList.Clear();
               TotalSize = 0;
               foreach (string name in names)
               {
                   if (String.IsNullOrEmpty(name))
                   {
                       continue;
                   }
                   AppInfo info = new AppInfo()
                   {
                       appName = name,
                       State = 6,
                       errorCode = 2
                   };
                   TheAppList.Add(info);
               }
               if(has != null)
               {
                   foreach (string name in has)
                   {
                       if (String.IsNullOrEmpty(name))
                       {
                           continue;
                       }
                       AppInfo info = new AppInfo()
                       {
                           appName = name,
                           State = 4,
                           errorCode = 0
                       };
                       TheAppList.Add(info);
                   }
               }
               
               // SetNetError may set NetError on another thread while the search runs, so the flag
               // is checked only after it returns.
               List<AppInfo> lists = AppUtils.SearchAppBy(names);
               if (NetError)
               {
                   foreach(AppInfo info in TheAppList)
                   {
                       info.errorCode = 1;
                   }
                   // Ends the run here with one failure message; StartDownLoadThread is not
                   // reached.
                   SendData(new AppInfoForPipe()
                   {
                       appName = TheAppList.Count > 0 ? TheAppList[0].appName : "",
                       upPercent = 100,
                       State = 6,
                       errorCode = 1,
                       appDownPro = 0,
                       Piece = 0
                   });
                   return;
               }
               else if (lists == null || lists.Count == 0)
               {
                   
                   Console.WriteLine("未获取任何应用信息====》");
               }
               else
               {
                   Console.WriteLine("获取到应用信息====》");
                   List<AppInfo> newAppList = new List<AppInfo>();
                   // Each item takes the first search result with the same name and a non-empty
                   // URL, and that result's size enters TotalSize. Example: names A and B, with a
                   // result only for A (size 300), gives [A ready, B placeholder] and TotalSize
                   // 300.
                   foreach (AppInfo info in TheAppList)
                   {
                       
                       bool noFound = true;
                       foreach (AppInfo info2 in lists)
                       {
                           if (info.appName.Equals(info2.appName)&&!string.IsNullOrEmpty(info2.downloadUrl))
                           {
                               noFound = false;
                               info2.State = 0;
                               info2.errorCode = 0;
                               newAppList.Add(info2);
                               TotalSize += info2.size;
                               break;
                           }
                           
                       }
                       if (noFound)
                       {
                           newAppList.Add(info);
                       }

                   }
                   TheAppList=newAppList;
               }
               // Runs even when the search found nothing, so placeholders are reported one by one
               // as not found.
               StartDownLoadThread();
           })
            {
                IsBackground = true,
                Name = "MainDownload"
            };
            t.Start();
        }


        /// <summary>
        /// Every report passes through here together with the current HasDownSize and TotalSize.
        /// </summary>
        private void SendData(AppInfoForPipe data)
        {
            if (NetError)
            {
                Console.WriteLine("SendData=>"+data.appName+ "errorCode==>"+data.errorCode);
            }
            downloadCallBack(data.appName, data.upPercent, data.appDownPro, data.Piece, HasDownSize, TotalSize, data.State, data.errorCode);
        }


        public void DealAllFiles()
        {
            DealAllFiles(false);
        }

        /// <summary>
        /// Stops downloads and installs on a background thread, then fixes final states. State 3
        /// counts as finished, and anything else not finished and not already code 2 becomes state
        /// 6 with code 5.
        /// </summary>
        private void DealAllFiles(bool killIf)
        {
            Thread t = new Thread(delegate ()
            {
                AppNames = null;
                Downloader.AbortAllDownloadThread();
                Downloader.AbortAllInstallThread();
                Console.WriteLine("等待下载线程结束=");
                // Waits a single 500 ms pause when tasks remain, not until the count reaches zero.
                if (FileDownTask.TASKCOUNT > 0)
                {
                    Console.WriteLine("=");
                    Thread.Sleep(500);
                }
                
                Downloader.ClearDownloadList();

                foreach (AppInfo info in TheAppList)
                {
                    if (info.State == 3)//正在安装的，退出后直接认为成功
                        info.State = 4;
                    if (info.State != 4&&info.errorCode !=2)
                    {
                        info.State = 6;
                        info.errorCode = 5;
                    }
                }
            });

            t.Start();
        }
        public void DealKill()
        {
            DealAllFiles(true);
        }
    }
}
