using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SocketManager;
using TelneTor.MsgManager;
using WlanManager;

namespace TelneTor.Pages.NewCom
{
    /// <summary>
    /// The new computer opens its hotspot, shows its name and match code, and waits for the old
    /// computer to pair and send its messages.
    /// </summary>
    public partial class CreatePage : Page
    {
        public CreatePage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            WlanCreator.SetWiFiDirectAdListener(WiFiDirectAdListener);
            int index = Properties.Settings.Default.PointIndex % 10;
            new Thread(() =>
            {
                string name = WlanCreator.StartWifi(index);
                string code = WlanCreator.GetTheMatchCode();
                bool ok = name != "ERROpen" && name != "ERRStart";
                if (ok)
                {
                    TcpCreator.CreateServer(code, null);
                    TcpCreator.StartMsgServer(RevManager.DealMsg);
                }
                Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    if (!ok)
                    {
                        StateLabel.Text = name == "ERROpen" ? "无法打开Wi-Fi热点，请确认本机Wi-Fi可用后重启换机助手" : "热点创建失败，请返回后重试";
                        return;
                    }
                    StateLabel.Text = "请在旧电脑上打开换机助手，选择这台电脑并核对配对码";
                    NameLabel.Text = name;
                    CodeLabel.Text = code;
                }));
            }) { IsBackground = true }.Start();
        }

        public void WiFiDirectAdListener(WlanCreator.WiFiAdvertMessage state)
        {
            Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                switch (state)
                {
                    case WlanCreator.WiFiAdvertMessage.WifiOpening:
                        StateLabel.Text = "正在打开Wi-Fi…";
                        break;
                    case WlanCreator.WiFiAdvertMessage.Connect:
                        StateLabel.Text = "旧电脑已连接，等待配对…";
                        break;
                }
            }));
        }

        public void DealDisNetMsg()
        {
            (Application.Current.MainWindow as MainWindow).PageTurn("RolerPage");
        }

        private void PreBtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).PageTurn("RolerPage");
        }
    }
}
