using HjSocket.Info;
using TelneTor.Data;
using TelneTor.Dialog;
using TelneTor.MsgManager;
using TelneTor.MsgDeal;
using TelneTor.Pages;
using TelneTor.Pages.NewCom;
using TelneTor.Pages.OldCom;
using TelneTor.Utils;
using SocketManager;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using ToolManager;
using WlanManager;
using static TelneTor.Utils.ProMsg;
using Windows.Networking.Sockets;
using static TelneTor.Pages.NewCom.CreatePage;
using static TelneTor.Pages.OldCom.LinkPage;
using Windows.Devices.WiFiDirect;
using TelneTor.NetWork;
using AppStore.NetWork;

namespace TelneTor
{
    /// <summary>
    /// PageType 0 shows only MainPage. With 1, the XAML triggers show the SubPage overlay and the
    /// back button.
    /// </summary>
    public class PageMainData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        private int pageType = 0;
        public int PageType
        {
            get{return pageType; }
            set
            {
                pageType = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("PageType"));
                }
            }
        }

        public PageMainData()
        { 
        
        }
    }

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private PageMainData PageMainData;
        private bool WindowClosing = false;
        HwndSourceHook TheHwndSourceHook;
        private bool CloseByPre = false;
        private bool CloseWaitShow = false;
        private bool WaitTcp = true;
        /// <summary>
        /// 1 means the new-machine role and 0 the old-machine role. 2 means no role is chosen yet
        /// (RolerPage); Window_Closed treats it like 0.
        /// </summary>
        private int IsNewCom = 2;

        public MainWindow()
        {
            InitializeComponent();
            PageMainData = new PageMainData();
            PageMainData.PageType = 0;
            this.DataContext = PageMainData;
        }

        public void WiFiConnectListener(int state)
        {
            if (state == 2) ShowDisDialog(DisNetMsgFrom.WlanConnectionNotification);
        }

        public void WfdDeviceListener(WiFiDirectDevice wiFiDirectDevice, int state)
        {
            if (state == 2) ShowDisDialog(DisNetMsgFrom.WiFiDirectDevice);
        }

        public void doUpdateDisConnectedStatus()
        {
            ShowDisDialog(DisNetMsgFrom.ServerSocketStop);
        }

        public void DealWaiting()
        {
            // Polls once per second and stops when TaskHasBreak becomes 2, giving up after 150
            // tries, about 150 seconds.
            for (int waited = 0; PostManager.TaskHasBreak != 2 && waited < 150; waited++)
            {
                Thread.Sleep(1000);
            }
        }

        enum DisNetMsgFrom
        {
            WlanConnectionNotification,
            WiFiDirectDevice,
            ServerSocketStop,
            QuitByDisnet,
        }

        private void ShowDisDialog(DisNetMsgFrom from)
        {
            Logcat.Log("ShowDisDialog from == " + from.ToString());
            // The three connection listeners can all report the same drop; after closing starts or
            // the quit dialog is under way, later reports are ignored so only one dialog appears.
            if (Application.Current == null || WindowClosing || CloseWaitShow) return;
            // Listeners can fire on worker threads, so all page and window access is marshalled
            // onto the UI dispatcher.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() => {
                this.WindowState = System.Windows.WindowState.Normal;
                this.Activate();
                // If a tip dialog is already open, the whole notification is dropped, including
                // the quit path below.
                if(!DialogUtils.HasShowTipDialog())
                {
                    // QuitByDisnet skips this branch and always takes the quit path.
                    if (from != DisNetMsgFrom.QuitByDisnet)
                    {
                        // On pairing, role and end pages a drop is not fatal. Link and Create
                        // pages get a reconnect prompt. Role and end pages ignore it without a
                        // message.
                        if (MainPage.Content is EndOutPage || MainPage.Content is EndInPage || MainPage.Content is LinkPage || MainPage.Content is RolerPage || MainPage.Content is CreatePage)
                        {
                            if (MainPage.Content is LinkPage)
                            {
                                DialogUtils.ShowTipDialog("新旧机网络连接不稳定或已中断，请重新连接","确认","提示","取消");
                                (MainPage.Content as LinkPage).DealDisNetMsg();
                            }
                            else if (MainPage.Content is CreatePage)
                            {
                                DialogUtils.ShowTipDialog("新旧机网络连接不稳定或已中断，请重新连接","确认","提示","取消");
                                (MainPage.Content as CreatePage).DealDisNetMsg();
                            }
                            return;
                        }
                    }
                    if (MainPage.Content is MigInPage)
                    {
                        // The Wi-Fi stop waits on a task, so it runs on a background thread to
                        // keep the dispatcher free for the dialogs that follow.
                        TelneTor.Properties.Settings.Default.Save();
                        new Thread((ThreadStart)(() => {
                            WlanCreator.StopWiFi(true).Wait();
                        }))
                        {
                            IsBackground = true
                        }.Start();
                    }
                    else if (MainPage.Content is MigOutPage)
                    {
                        new Thread((ThreadStart)(() => {
                            WlanLinker.ResetWifi();
                        }))
                        {
                            IsBackground = true
                        }.Start();
                    }
                    Logcat.Log("ShowDisDialog from == PostManager.TaskHasBreak = 1");
                    PostManager.TaskHasBreak = 1;
                    // Set before StopTrance and the modal dialogs so that further disconnect
                    // notifications arriving while those dialogs pump messages are dropped by the
                    // guard at the top.
                    CloseWaitShow = true;
                    bool bPostSave = SendFileManager.StopTrance(AskCloseType.toCloseApp);
                    RevManager.TaskHasComplete = true;
                    // Wi-Fi connection drops and QuitByDisnet report one event id; device and
                    // socket drops report the other.
                    OneTraceToolsEx.SendEventExpose((from == DisNetMsgFrom.WlanConnectionNotification || from == DisNetMsgFrom.QuitByDisnet) ? "1327.1.0.1.33214" : "1327.1.0.1.33202");
                    DialogUtils.ShowTipDialog("新旧机连接已中断或不稳定，请重启新机和旧机上的换机助手再次尝试。部分文件已迁移成功，重新连接后可继续迁移。", "立即退出", "提示", "");
                    // Waits only when StopTrance reports that task info still has to be saved.
                    if (bPostSave)
                    {
                        DialogUtils.ShowWaitingDialog(DealWaiting, "等待执行");
                    }
                    // CloseTheWindow sets CloseByPre, so Window_Closing skips the exit prompt and
                    // a second StopTrance.
                    CloseTheWindow();
                }
            }));
        }

        private void doSave()
        {
            SendFileManager.SaveTaskInfo();
        }

        public void DoSomeThingBeforeShut()
        {
            DialogUtils.ShowWaitingDialog(doSave, "等待执行");
        }

        private void StartCheckUp()
        {
            new Thread((ThreadStart)(() => {
                // The dialog is shown only when CheckUpgrade returns a CheckUpRes. The result is
                // posted to the dispatcher because this is a worker thread.
                if (AppStore.NetWork.AppUtils.CheckUpgrade(MagicNet.VERSION, "your-app-id", "common") is CheckUpRes upInfo)
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() => {
                        DialogUtils.ShowUpdateDialog(upInfo);
                    }));
                }
            }))
            {
                IsBackground = true
            }.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow = this;
            // Hooked in Loaded because the HwndSource exists only once the window has a handle.
            TheHwndSourceHook = new HwndSourceHook(WndProc);
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(TheHwndSourceHook);

            RolerPage HomePage = new RolerPage();
            MainPage.Content = HomePage;

            WlanManager.WlanCreator.SetWfdDeviceListener(WfdDeviceListener);
            TcpCreator.SetDisConnectedStatusListener(doUpdateDisConnectedStatus);
            WlanLinker.SetWiFiConnectListener(WiFiConnectListener);
            var tmp = FileTools.MyDownload;
            new Thread(new ThreadStart(() =>
            {
                DataSelManager.CreateAllData("", "", "", true);
            }))
            { IsBackground = true }.Start();
            StartCheckUp();
        }

        public void DealWaitingTest()
        {
            while (true)
            {
                Thread.Sleep(100000);
            }
        }

        public void DealWaitingCreator()
        {
            Logcat.Log("========DealWaitingCreator 1=========");
            // A new Thread is a foreground thread by default, so the process stays alive until
            // CloseServer returns, even though nothing waits for it here.
            new Thread(delegate ()
            {
                TcpCreator.CloseServer(WaitTcp);
            }).Start();
            Logcat.Log("========DealWaitingCreator 2=========");
            AppManager.Instance.StopDownload();//停止应用下载 
            Logcat.Log("========DealWaitingCreator 3=========");
            Task<string> stopTask = WlanCreator.StopWiFi(true);
            Logcat.Log("========DealWaitingCreator 4=========");
            // Blocks the waiting dialog's worker until the hotspot is stopped.
            stopTask.Wait();
            Logcat.Log("========DealWaitingCreator 5=========");
        }

        public void DealWaitingLinker()
        {
            TcpLinker.Close();
             WlanLinker.StopWifiIf();
            WlanLinker.ResetWifi();
        }

        public  void WaitResetWlan()
        {
            // True only when leaving the new machine's end page; it is passed to CloseServer.
            WaitTcp = (MainPage.Content is EndInPage);
            // Pages not listed in either branch get no network teardown.
            if (MainPage.Content is LinkPage|| MainPage.Content is DataOutPage || MainPage.Content is MigOutPage || MainPage.Content is EndOutPage)
            {
                //旧机
                DialogUtils.ShowWaitingDialog(DealWaitingLinker, "正在恢复网络连接，请稍候");
            }
            else if (MainPage.Content is CreatePage || MainPage.Content is DataInPage || MainPage.Content is MigInPage || MainPage.Content is EndInPage)
            {
                //新机
                 DialogUtils.ShowWaitingDialog(DealWaitingCreator, "正在恢复网络连接，请稍候");
            }
        }

        /// <summary>
        /// Does nothing unless MigInPage is the current page; the same applies to the next two
        /// methods.
        /// </summary>
        public void DoInstallAppTask()
        {
            (MainPage.Content as MigInPage)?.StartInstallAppList();
        }

        public void DoInstallAppByIndexTask(AppInfoTask atask)
        {
            (MainPage.Content as MigInPage)?.StartInstallApp(atask);
        }

        public void DoSysSetTask(bool hasSendComplete)
        {
            (MainPage.Content as MigInPage)?.StartDoSysSetTask(hasSendComplete);
        }

        public void SetAllComplete()
        {
            // The 500 ms sleep runs on a worker thread, so the UI keeps rendering between
            // SetAllComplete and the switch to EndInPage.
            new Thread((ThreadStart)(() => {               
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() => {
                    (MainPage.Content as MigInPage)?.SetAllComplete();
                }));
                Thread.Sleep(500);//等待App安装界面推到最后第1个了再停止
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() => {
                    PageTurn("EndInPage");
                }));
            }))
            {
                IsBackground = true
            }.Start();
           
        }

        /// <summary>
        /// Main pages replace MainPage content and record the role in IsNewCom. The Fail pages and
        /// AbortPage go into the SubPage overlay instead. Unknown names do nothing.
        /// </summary>
        public  void PageTurn(string pageName, string taskId = "", string jsonData = "", TaskInfo task = null)
        {
            switch (pageName)
            {
                case "RolerPage":

                    // Must run before MainPage.Content is replaced, because WaitResetWlan picks
                    // the teardown from the page being left.
                    WaitResetWlan();
                    RevManager.TaskHasComplete = false;
                    RolerPage RolerPage = new RolerPage();
                    MainPage.Content = RolerPage;
                    IsNewCom = 2;
                    break;
                case "CreatePage":
                    CreatePage CreatePage = new CreatePage();
                    MainPage.Content = CreatePage;
                    IsNewCom = 1;
                    break;
                case "LinkPage":
                    LinkPage LinkPage = new LinkPage();
                    MainPage.Content = LinkPage;
                    IsNewCom = 0;
                    break;
                case "DataInPage":
                    DataInPage DataInPage = new DataInPage();
                    MainPage.Content = DataInPage;
                    IsNewCom = 1;
                    break;
                case "DataOutPage":
                    DataOutPage DataOutPage = new DataOutPage();
                    DataOutPage.TaskId = taskId;
                    MainPage.Content = DataOutPage;
                    IsNewCom = 0;
                    break;
                case "DataOutPrePage":
                    DataOutPrePage DataOutPrePage = new DataOutPrePage();
                    DataOutPrePage.TaskId = taskId;
                    // ReStart is true only for the exact string "Re".
                    DataOutPrePage.ReStart = !string.IsNullOrEmpty(jsonData) && jsonData.Equals("Re");
                    Logcat.WriteLine("DataOutPrePage====>" + DataOutPrePage.TaskId);
                    MainPage.Content = DataOutPrePage;
                    IsNewCom = 0;
                    break;
                case "MigInPage":
                    MigInPage MigInPage = new MigInPage();
                    MainPage.Content = MigInPage;
                    IsNewCom = 1;
                    break;
                case "MigOutPage":
                    MigOutPage MigOutPage = new MigOutPage();
                    MigOutPage.targetName = PostManager.NewComName;
                    MainPage.Content = MigOutPage;
                    IsNewCom = 0;
                    break;
                case "AbortPage":
                    Pages.Common.AbortPage AbortPage = new Pages.Common.AbortPage();
                    SubPage.Navigate(AbortPage);
                    PageMainData.PageType = 1;
                    break;
                case "EndOutPage":
                    EndOutPage EndOutPage = new EndOutPage();
                    MainPage.Content = EndOutPage;
                    IsNewCom = 0;
                    break;
                case "EndInPage":
                    EndInPage EndInPage = new EndInPage();
                    MainPage.Content = EndInPage;
                    IsNewCom = 1;
                    break;
                case "FailFile":
                    Pages.SubPage.FailFilePage FailFilePage = new Pages.SubPage.FailFilePage();
                    SubPage.RemoveBackEntry();
                    SubPage.Content = FailFilePage;
                    FailFilePage.TheTaskInfo = task;
                    PageMainData.PageType = 1;
                    break;
                case "FailApp":
                    Pages.SubPage.FailAppPage FailAppPage = new Pages.SubPage.FailAppPage();
                    SubPage.RemoveBackEntry();
                    SubPage.Content = FailAppPage;
                    FailAppPage.TheTaskInfo = task;
                    PageMainData.PageType = 1;
                    break;
                case "FailSys":
                    Pages.SubPage.FailSysPage FailSysPage = new Pages.SubPage.FailSysPage();
                    SubPage.RemoveBackEntry();
                    SubPage.Content = FailSysPage;
                    FailSysPage.TheTaskInfo = task;
                    PageMainData.PageType = 1;
                    break;
                case "QuitByDisnet":
                    ShowDisDialog(DisNetMsgFrom.QuitByDisnet);
                    break;
            }
        }

        /// <summary>
        /// Popups are separate windows and do not follow a dragged or deactivated window, so they
        /// are closed first.
        /// </summary>
        private void HideAllPop()
        {
            if(MainPage.Content is DataOutPage)
            {
                if ((MainPage.Content as DataOutPage).DataSelPart.Content is DataOutFilePage)
                {
                    ((MainPage.Content as DataOutPage).DataSelPart.Content as DataOutFilePage).HideAllPop();
                }
            }    
        }

        #region 窗体行为
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                HideAllPop();
                // DragMove throws unless the left button is down, hence the check above.
                DragMove();//这句必须加上才可以拖动窗体    
            }
        }

        private void BarBtnSet_Click(object sender, RoutedEventArgs e)
        {
            // Clicking again while settings are already shown keeps the existing page.
            if (SubPage.Visibility == Visibility.Visible && SubPage.Content is Pages.Common.SettingPage) return;
            Pages.Common.SettingPage SettingPage = new Pages.Common.SettingPage();
            SubPage.RemoveBackEntry();
            SubPage.Content = SettingPage;
            PageMainData.PageType = 1;
        }

        void BarBtnMin_Click(object sender, RoutedEventArgs e)
        {
            //最小化
            WindowState = WindowState.Minimized;
        }

        public void CloseTheWindow()
        {
            CloseByPre = true;
            Close();
        }

        void BarBtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BarBackBtn_Click(object sender, RoutedEventArgs e)
        {
            // When the overlay history is exhausted, PageType 0 hides the overlay and the back
            // button.
            if (SubPage.CanGoBack)
            {
                SubPage.GoBack();
            }
            else
            {
                SubPage.Content = null;
                PageMainData.PageType = 0;
            }
        }
        private void MainWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideAllPop();
            if (SubPage.Visibility == Visibility.Visible && SubPage.Content is Pages.Common.SettingPage)
            {
                (SubPage.Content as Pages.Common.SettingPage).HidePopCard();
            }
        }
        #endregion

        private void SaveCurTask()
        {
            if (SendFileManager.TheTaskInfo != null)
            {
                TelneTor.Properties.Settings.Default.LastMigId = SendFileManager.TheTaskInfo.Id;
            }
            TelneTor.Properties.Settings.Default.Save();
            SendFileManager.SaveTaskInfo();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Logcat.Log("========Window_Closing=========");
            // Only a close started by the user prompts during migration; answering no cancels the
            // close.
            if (!CloseByPre)
            {
                if (MainPage.Content is MigInPage || MainPage.Content is MigOutPage)
                {
                    OneTraceToolsEx.SendEventExpose((MainPage.Content is MigOutPage) ? "1327.1.0.1.33200" : "1327.1.0.1.33212");
                    bool bReturn = DialogUtils.ShowTipDialog("已有部分文件迁移成功，退出后需要重新配对连接，是否退出？", "确认", "提示", "取消");
                    OneTraceToolsEx.SendEventClick((MainPage.Content is MigOutPage) ? "1327.1.0.1.33201" : "1327.1.0.1.33213", bReturn ? "确认" : "取消");
                    if (bReturn == false)
                    { 
                        e.Cancel = true;
                        return;
                    }
                    TelneTor.Properties.Settings.Default.Save();
                }
            }

            Logcat.Log("========SendEventExpose End=========");
            if (!CloseByPre)
            {
                // Marks the task as broken before stopping the transfer. Without a pending save,
                // old-machine pages notify the peer instead of waiting.
                PostManager.TaskHasBreak = 1;
                bool bPostSave = SendFileManager.StopTrance(AskCloseType.toCloseApp);
                if (bPostSave)
                {
                    // Set before the wait dialog so disconnect notices during the wait are
                    // ignored.
                    CloseWaitShow = true;
                    DialogUtils.ShowWaitingDialog(DealWaiting, "等待执行");
                }
                else if(MainPage.Content is LinkPage || MainPage.Content is DataOutPage || MainPage.Content is MigOutPage)
                { 
                    PostManager.PostCloseWindow("");
                }
            }
            Logcat.Log("========PostCloseWindow End=========");
            // From here on ShowDisDialog returns immediately.
            WindowClosing = true;
            RevManager.TaskHasComplete = true;

            WaitResetWlan();
            // FromVisual returns null once the source is gone; the resulting exception is
            // swallowed.
            try
            {
                (PresentationSource.FromVisual(this) as HwndSource).RemoveHook(TheHwndSourceHook);
            }
            catch
            {
               
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            HideAllPop();
        }

        private void NormalWindow()
        {
            // Toggling through Minimized restores a minimized window and raises it before
            // Activate.
            WindowState = WindowState.Minimized;
            WindowState = WindowState.Normal;
            this.Activate();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)ProMsg.msg)
            {
                Logcat.Log("==========WndProc=======================" + msg);
                try
                {
                    NormalWindow();
                }
                catch
                {
                }
            }

            // 0x004A is WM_COPYDATA. Only dwData 20086 restores the window; other values are just
            // logged.
            if (0x004A == msg)
            {
                try
                {
                    Logcat.Log("==========WndProc WM_COPYDATA=======================");
                    COPYDATASTRUCT copyData = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                    Logcat.Log("=====WndProc WM_COPYDATA==========="+copyData.dwData);
                    Logcat.Log("=====WndProc WM_COPYDATA==========="+copyData.lpData);
                    if (copyData.dwData.ToInt64() == 20086)
                    {
                        NormalWindow();
                    }
                }
                catch { }
            }
            // The return value only counts when handled is true; handled is never set here, so
            // every message still gets WPF's default processing.
            return hwnd;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The hotspot stop task is not awaited here. Roles 0 and 2 both reset the Wi-Fi
            // client.
            if (IsNewCom == 1)
            {
                //新机
                WlanCreator.StopWiFi(true);
            }
            else
            {
                WlanLinker.ResetWifi();
            }
            Logcat.Log("========Window_Closed=========" + WindowClosing);
        }
    }
}
