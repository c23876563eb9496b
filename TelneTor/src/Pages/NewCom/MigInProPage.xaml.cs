/*
 * Shows migration progress in a WPF page: file-transfer percentage, speed and remaining time, the
 * current step text, and app download and install status. Each Start method runs a background
 * thread that posts a status line through the UI dispatcher and then passes this page's callbacks
 * to AppManager or SysManager. Those callbacks, and the RevFileManager ones registered when the
 * page loads, queue their changes onto the dispatcher and write them into one shared MigProData
 * that is the page's DataContext. Several callbacks also store app-install and system-setting
 * state in static fields on RevManager.
 */
using AppStore.InterFace;
using TelneTor.Data;
using TelneTor.MsgManager;
using TelneTor.Utils;
using System;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static ToolManager.Logcat;
using ToolManager;
using System.Windows.Threading;

namespace TelneTor.Pages.NewCom
{
    /// <summary>
    /// MigInProPage.xaml 的交互逻辑
    /// </summary>
    public partial class MigInProPage : Page
    {


        /// <summary>
        /// The page's view model, created once in the constructor and bound as DataContext, so
        /// every callback that writes here is reflected by the XAML bindings.
        /// </summary>
        public MigProData migProData;



        public MigInProPage()
        {
            InitializeComponent();

            // Starting values show an empty source name, zero progress and "0MB/s" until the first
            // transfer callback replaces them.
            migProData = new MigProData() { SrcComName = "" ,Process = 0,Speed="0MB/s" ,Remainder=""};
            this.DataContext = migProData;


        }
        #region 安装过程回调

        #region App安装回调
        /// <summary>
        /// 应用下载过程回调
        /// </summary>
        /// <param name="name">应用名称</param>
        /// <param name="process">应用进度</param>
        /// <param name="downPro">下载进度</param>
        /// <param name="piece">已传输量</param>
        /// <param name="size">文件总大小</param>
        /// <param name="total">文件总个数</param>
        /// <param name="state">状态 1.正在下载应用 2.下载过程中错误 3.已下载应用包 4.下载完成</param>
        /// <param name="errorCode">状态码</param>
        public void DownloadCallBack(String name, int process, int downPro, long piece, long size, long total, int state, int errorCode)
        {

            // Every call is logged, including states 2 and 4, which make no further change here.
            Logcat.WriteLine(name + "===process==" + process + "===downPro==" + downPro + "===state==" + state + "===errorCode==" + errorCode);
            // State 1 (downloading) publishes the download percentage to RevManager with suc 2 and
            // shows it as text, e.g. downPro 42 becomes "42%".
            if (state == 1)
            {
                RevManager.msgSigAppInfo = new MsgSigAppInfo
                {
                    name = name,
                    suc = 2,
                    pro = downPro
                };
                AppInstallCallback(downPro + "%", 0);

            }
            else if (state == 3)           //已下载应用包
            {
                // State 3 (package downloaded) stores pro 101, one past the 0–100 download range,
                // alongside the text that the app is now installing.
                RevManager.msgSigAppInfo = new MsgSigAppInfo
                {
                    name = name,
                    suc = 2,
                    pro = 101
                };
                AppInstallCallback("应用安装中", 0);
            }
        }
        /// <summary>
        /// 一组应用安装完毕回调
        /// </summary>
        /// <param name="msgApp"></param>
        public void AppTaskComplete(MsgAppInfo msgApp)
        {
        }
        #endregion
        #region 系统安装回调
        /// <summary>
        /// 系统设置状态回调
        /// </summary>
        /// <param name="state"></param>
        /// <param name="index"></param>
        public void SysSetCallback(String state, int index)
        {

            // The step index is stored on RevManager on the calling thread; only the label change
            // is queued to the dispatcher.
            RevManager.SysSetIndex = index;
            (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                migProData.CurStepInfo = "[" + state + "]";


            }));

        }

        #endregion
        #region 应用安装回调
        /// <summary>
        /// 安装应用状态回调
        /// </summary>
        /// <param name="state"></param>
        /// <param name="index"></param>
        public void AppInstallCallback(String state, int index)
        {
            (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {

                // A null state is shown as empty text.
                migProData.CurAppStepInfo = (state != null) ? state : "";

            }));
        }
        /// <summary>
        /// 开始安装应用
        /// </summary>
        public void StartInstallAppList()
        {

            // Runs on a background thread so AppManager's install call does not block the UI;
            // IsBackground lets the process exit without waiting for it.
            new Thread(new ThreadStart(() =>
            {
                (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
           {
               migProData.CurStepInfo = "[正在检测是否需安装应用]";
           }));

                AppManager.Instance.StartInstallAppList(new DownloadCallBack(DownloadCallBack), new AppManager.AppTaskComplete(AppTaskComplete));

            })) { IsBackground = true }.Start();
        }
        /// <summary>
        /// 全部任务安装完毕回调
        /// </summary>
        public void SetAllComplete()
        {
            // Fixes the bar at 100 and sets the remaining-time text to a fixed value.
            migProData.Process = 100;
            migProData.Remainder = "1分钟";
        }
        #endregion
        #endregion

        /// <summary>
        /// 一个应用安装完成的回调
        /// </summary>
        /// <param name="msgApp"></param>
        public void OneAppTaskComplete(MsgSigAppInfo msgApp)
        {
            ToolManager.Logcat.Log("OneAppTaskComplete====" + msgApp.suc);
            // suc 1 is shown as installed; any other value is shown as an install error.
            if (msgApp.suc == 1)
            {
                AppInstallCallback("应用已安装", 0);
            }
            else
            {
                AppInstallCallback("应用安装异常", 0);

            }
            // After the text update is queued, the result is handed to RevManager and
            // AppInstallState is set to 1.
            RevManager.msgSigAppInfo = msgApp;
            RevManager.AppInstallState = 1;
        }
        /// <summary>
        /// 开始安装应用
        /// </summary>
        /// <param name="task"></param>
        public void StartInstallApp(AppInfoTask task)
        {
            new Thread(new ThreadStart(() =>
            {
                (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    // Hides the file-transfer label, shows the app-wait label, and shows the app
                    // tip followed by the app name.
                    FileTranceLabel.Visibility = Visibility.Collapsed;
                    AppWaitLabel.Visibility = Visibility.Visible;
                    migProData.AppInfo = task.appTip + task.appName;


                }));
                // The same DownloadCallBack used for the list install reports this app's download
                // states, and OneAppTaskComplete reports its final result.
                AppManager.Instance.StartInstallApp(task.appName, new AppStore.InterFace.DownloadCallBack(DownloadCallBack), new AppManager.OneAppTaskComplete(OneAppTaskComplete));
            })) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 开始设置系统
        /// </summary>
        public void StartDoSysSetTask()
        {
            new Thread(new ThreadStart(() =>
            {
                (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    migProData.CurStepInfo = "[正在检测是否需设置系统配置]";                
                }));

                // SysManager reports each setting step through SysSetCallback with a state text
                // and an index.
                SysManager.Instance.SetTheSysInfo(new SysManager.SysSetCallback(SysSetCallback));

            })) { IsBackground = true }.Start();
        }


        /// <summary>
        /// 文件传输进度回调
        /// </summary>
        /// <param name="totalSize"></param>
        /// <param name="curCompletedLength"></param>
        /// <param name="curFlow"></param>
        public void RevFile(long totalSize, long curCompletedLength, long curFlow)
        {
            // A zero total returns before the division below, so nothing is updated.
            if (totalSize == 0)
            {
                return;
            }
            // Integer arithmetic truncates: 1,500 of 4,000 bytes gives 150,000 / 4,000 = 37.
            int process = (int)(curCompletedLength * 100 / totalSize);
            // Skips the update when there is no current Application, since the dispatcher comes
            // from it.
            if (Application.Current == null)
            {
                return;
            }
            (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Capped at 100 in case completed bytes exceed the total.
                migProData.Process = process > 100 ? 100 : process;
                // curFlow is formatted by FileTools and shown per second.
                migProData.Speed = FileTools.GetSizeStrPiece(curFlow) + "/S";
                if (curFlow != 0)
                {
                    // Remaining bytes come from the truncated percentage, e.g. total 4,000 at 37
                    // gives 4,000 × 63 / 100 = 2,520, passed with curFlow to GetNeedTime. With
                    // zero flow the previous estimate stays.
                    migProData.Remainder = FileTools.GetNeedTime(totalSize * (100 - process) / 100, curFlow);
                }

            }));

        }
        /// <summary>
        /// 文件传输名称回调
        /// </summary>
        /// <param name="name"></param>
        public void RevFileName(string name)
        {
            (Application.Current.Dispatcher).BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Shares CurStepInfo with the system-setting and app-list steps, so the latest
                // caller's text replaces the others.
                migProData.CurStepInfo = "[" + name + "]";


            }));
        }
        /// <summary>
        /// 开始文件传输回调监听
        /// </summary>
        public void StartRevFiles()
        {
            // Registers RevFile for progress and RevFileName for the current file name with
            // RevFileManager.
            RevFileManager.SetRevFileCallback(new RevFileManager.RevFileProcess(RevFile), new RevFileManager.RevFileName(RevFileName));
        }

        /// <summary>
        /// Loading the page is where the file-transfer callbacks get registered.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            StartRevFiles();
        }
    }

    /// <summary>
    /// 安装进度界面数据类
    /// </summary>
    public class MigProData : INotifyPropertyChanged
    {
        /// <summary>
        /// Each setter below raises this with its own property name, even when the value is
        /// unchanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        private string srcComName;

        public string SrcComName
        {
            get
            {
                return srcComName;
            }
            set
            {
                srcComName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SrcComName"));
        }
        }
        private string curStepInfo;

        public string CurStepInfo
        {
            get
            {
                return curStepInfo;
            }
            set
            {
                curStepInfo = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CurStepInfo"));
            }
        }

        private string curAppStepInfo;

        public string CurAppStepInfo
        {
            get
            {
                return curAppStepInfo;
            }
            set
            {
                curAppStepInfo = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CurAppStepInfo"));
            }
        }
        /// <summary>
        /// Written as a 0–100 percentage: RevFile caps it at 100, and SetAllComplete sets it to
        /// 100.
        /// </summary>
        private double process;

        public double Process
        {
            get
            {
                return process;
            }
            set
            {
                process = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Process"));
            }
        }
        private string speed;

        public string Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Speed"));
            }
        }
        private string remainder;

        public string Remainder
        {
            get
            {
                return remainder;
            }
            set
            {
                remainder = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Remainder"));
            }
        }
        private string appInfo;

        public string AppInfo
        {
            get
            {
                return appInfo;
            }
            set
            {
                appInfo = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AppInfo"));
            }
        }




    }



}
