/*
 * Starts and stops a Wi-Fi hotspot on the PC through Windows tethering. Starting it turns on the
 * Wi-Fi radio and builds an SSID that carries the PC name plus digit codes, from which a joining
 * device can rebuild the passphrase and a match code. StartWifi drops the user's current Wi-Fi
 * connection while StartWifiReal runs and rejoins it afterwards. StopWiFi stops the Wi-Fi Direct
 * advertisement and tethering, and on reset writes a fallback access-point configuration. The
 * generators and the GetThe* parsers share one SSID layout and the same lookup tables, so a change
 * to one side must be matched on the other; all state is static and shared by event handlers and
 * background polling threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Security.Cryptography;

using Windows.Devices;
using Windows.Devices.WiFiDirect;
using Windows.Devices.Radios;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;
using Windows.Foundation;

using System.Management;

using ToolManager;
using WlanManager;

namespace WlanManager
{
    public partial class WlanCreator
    {
        /// <summary>
        /// Codes passed to the WiFiDirectAdvertisementHandler listener. Connect is raised when a
        /// client joins; WifiOpening and WifiOpen bracket turning the radio on in StartWifiReal.
        /// </summary>
        public enum WiFiAdvertMessage
        {
            Connect = 1,
            WifiClosing = 2,
            WifiClosed = 3,
            WifiOpening = 4,
            WifiOpen = 5,
            WifiNone = 6
        };

        /// <summary>
        /// Substitution tables indexed by a decimal digit. CodeII maps each match-code digit,
        /// PassII maps each password digit, and PassI supplies the fixed characters placed around
        /// them. The generators and parsers index the same positions, so reordering an entry
        /// changes every SSID already produced.
        /// </summary>
        readonly static private string[] CodeII = { "9", "4", "1", "2", "6", "7", "5", "8", "0", "3" };
        readonly static private string[] PassII = { "@", "#", "P", "q", "u", "O", "p", "s", "Z", "v" };
        readonly static private string[] PassI = { "!", "w", "f", "b", "j" };

        /// <summary>
        /// Counts consecutive null results from StartWiFiAsync in StartWifiReal; it is reset to
        /// zero only by a successful start.
        /// </summary>
        public static int ErrorCount = 0;
        private static bool TimeoutEnabled = true;

        /// <summary>
        /// Polling threads for tethering client count; the "on" thread starts the "off" thread, and
        /// StopWiFi aborts both and clears these references.
        /// </summary>
        private static Thread DeviceOnConnectionThread = null;
        private static Thread DeviceOffConnectionThread = null;


        /// <summary>
        /// The int state passed to WfdDeviceStatusChanged is 1 for connected and 2 for
        /// disconnected, as raised by WfdDeviceOnConnectionStatusChanged and the off-connection
        /// polling thread.
        /// </summary>
        public delegate void WiFiDirectAdvertisementHandler(WiFiAdvertMessage state);
        public delegate void WfdDeviceStatusChanged(WiFiDirectDevice wiFiDirectDevice, int state);

        private static WiFiDirectAdvertisementPublisher AdPublisher;
        private static WiFiDirectConnectionListener ConnectionListener;
        private static NetworkOperatorTetheringManager NetTetheringManager;

        /// <summary>
        /// Set as a side effect of GenPasswordMix and GenMatchCodeMix, and read right after in
        /// StartWifiReal; a later call overwrites them.
        /// </summary>
        private static String PassWord;
        private static String MatchCode;
        private static WiFiDirectAdvertisementHandler WiFiDirectAdListener;
        private static WfdDeviceStatusChanged WfdDeviceListener;

        /// <summary>
        /// When null, StopWiFi with reset builds a fallback configuration from the machine name
        /// instead of restoring this one.
        /// </summary>
        private static NetworkOperatorTetheringAccessPointConfiguration userApConfig = null;
        private static WiFiDirectAdvertisementPublisher publisher = null;
        /// <summary>
        /// Filled by OnConnectionRequested with the endpoint pairs of the last device that
        /// requested a connection.
        /// </summary>
        static IReadOnlyList<EndpointPair> EndpointPairs = null;

        public static void SetWiFiDirectAdListener(WiFiDirectAdvertisementHandler listener)
        {
            WiFiDirectAdListener = listener;
        }
        public static void SetWfdDeviceListener(WfdDeviceStatusChanged listener)
        {
            WfdDeviceListener = listener;
        }

        /// <summary>
        /// Created lazily from the first connection profile. If no profile exists it stays null and
        /// the next access tries again, so callers such as StopWiFi can hit a null reference, which
        /// its catch turns into an error string.
        /// </summary>
        public static NetworkOperatorTetheringManager NetworkOperatorTetheringManager
        {
            get
            {
                if (NetTetheringManager == null)
                {
                    ConnectionProfile connectionProfile = NetworkInformation.GetConnectionProfiles().FirstOrDefault();
                    if (connectionProfile != null)
                    {
                        NetTetheringManager = NetworkOperatorTetheringManager.CreateFromConnectionProfile(connectionProfile);
                    }
                }

                return NetTetheringManager;
            }
        }

        private static WiFiDirectAdvertisementPublisher WiFiDirectPublisher
        {
            get
            {
                if (AdPublisher == null)
                {
                    Logcat.Log("WiFiDirectAdvertisementPublisher NEW");
                    AdPublisher = new WiFiDirectAdvertisementPublisher();
                }
                return AdPublisher;
            }
        }

        private static WiFiDirectConnectionListener WiFiDirectListener
        {
            get
            {
                if (ConnectionListener == null)
                {
                    ConnectionListener = new WiFiDirectConnectionListener();
                }

                return ConnectionListener;
            }
        }

        /// <summary>
        /// Returns "OK" or the message of the first exception. The advertisement is stopped first,
        /// then tethering, then the polling threads, and only on reset is the access point
        /// reconfigured.
        /// </summary>
        public static async Task<string> StopWiFi(bool reset)
        {
            Logcat.Log("=============StopWiFi Start==============");
            try
            {
                int count = 0;
                // The outer loop repeats Stop until the status leaves Started. The inner loop
                // polls every 100 ms and calls Stop again on every tenth poll, so a stuck
                // publisher gets a new Stop about once per second.
                while (WiFiDirectPublisher.Status == WiFiDirectAdvertisementPublisherStatus.Started)
                {
                    WiFiDirectPublisher.Stop();
                    Logcat.Log("WiFiDirectPublisher.Status==" + WiFiDirectPublisher.Status);
                    while (WiFiDirectPublisher.Status == WiFiDirectAdvertisementPublisherStatus.Started)
                    {
                        Logcat.Log("WiFiDirectPublisher.Status==" + WiFiDirectPublisher.Status);
                        Thread.Sleep(100);
                        count++;
                        if (count % 10 == 0)
                        {
                            WiFiDirectPublisher.Stop();
                        }
                    }
                }
                Logcat.Log("WiFiDirectPublisher.Stop");

                if (NetworkOperatorTetheringManager.TetheringOperationalState == TetheringOperationalState.On)
                {
                    // On reset the stop call is not awaited, so the access-point configuration
                    // below is issued right away; otherwise the method waits for tethering to
                    // stop.
                    if(reset)
                        NetworkOperatorTetheringManager.StopTetheringAsync();
                    else
                        await NetworkOperatorTetheringManager.StopTetheringAsync();

                    Logcat.Log(string.Format("{0}", WiFiDirectPublisher.Status));

                }
                Logcat.Log("NetworkOperatorTetheringManager.StopTetheringAsync");
                if (DeviceOnConnectionThread != null)
                {
                    try
                    {
                        DeviceOnConnectionThread.Abort();
                        DeviceOnConnectionThread = null;
                        Logcat.Log("DeviceOnConnectionThread.Abort");
                    }
                    catch { }
                }
                if (DeviceOffConnectionThread != null)
                {
                    try
                    {
                        DeviceOffConnectionThread.Abort();
                        DeviceOffConnectionThread = null;
                        Logcat.Log("DeviceOffConnectionThread.Abort");
                    }
                    catch { }
                }

                // Reset writes either the saved user configuration or a fallback on the 5 GHz band
                // named after the computer name environment variable, with a fixed passphrase and
                // a fixed name when that variable is empty.
                if (reset)
                {
                    if (userApConfig == null)
                    {
                    String computerName = System.Environment.GetEnvironmentVariable("computername");
                        if (string.IsNullOrEmpty(computerName))
                        {
                            computerName = "MiPC";
                        }
                        NetworkOperatorTetheringAccessPointConfiguration apConfig = new NetworkOperatorTetheringAccessPointConfiguration();

                        apConfig.Band = TetheringWiFiBand.FiveGigahertz;
                        apConfig.Ssid = computerName;
                        apConfig.Passphrase = "12345678";

                    await NetworkOperatorTetheringManager.ConfigureAccessPointAsync(apConfig);
                        Logcat.Log("NetworkOperatorTetheringManager.ConfigureAccessPointAsync");
                    }
                    else
                    {
                        await NetworkOperatorTetheringManager.ConfigureAccessPointAsync(userApConfig);
                        Logcat.Log("NetworkOperatorTetheringManager.ConfigureAccessPointAsync");
                    }

                    // The no-connections timeout setting is applied only on the reset path.
                    if (TimeoutEnabled)
                        NetworkOperatorTetheringManager.EnableNoConnectionsTimeout();
                     else
                        NetworkOperatorTetheringManager.DisableNoConnectionsTimeout();
                }
            }
            catch (Exception e)
            {
                Logcat.Log(e.Message);
                return e.Message;
            }


            Logcat.Log("=============StopWiFi End==============");
            return "OK";
        }

        /// <summary>
        /// Maps a digit 0–9 to its CodeII entry; any other index throws IndexOutOfRangeException.
        /// </summary>
        private static string GetMatCode(int index)
        {
            return CodeII[index];
        }

        /// <summary>
        /// Reads four random bytes as an unsigned int and folds it into the half-open range by
        /// modulo. For (1, 10) the span is 9, so a raw value of 20 gives 1 + 20 % 9 = 3, and
        /// results run from 1 through 9.
        /// </summary>
        private static int NextSecure(int minValue, int maxValue)
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                rng.GetBytes(buffer);
                uint value = BitConverter.ToUInt32(buffer, 0);
                return (int)(minValue + value % (uint)(maxValue - minValue));
            }
        }

        /// <summary>
        /// Builds two forms of the match code from five random digits followed by index. The raw
        /// digits go into the SSID; the CodeII-mapped digits are stored in MatchCode. With digits
        /// 3,1,4,1,5 and index 2 it returns "314152", and MatchCode becomes
        /// CodeII[3]+CodeII[1]+CodeII[4]+CodeII[1]+CodeII[5]+"2".
        /// </summary>
        private static string GenMatchCodeMix(int index)
        {
            string outcode = "";
            string key = "";
            for (int i = 0; i < 5; i++)
            {
                int value = NextSecure(1, CodeII.Length) % CodeII.Length;
                outcode += value;
                key += GetMatCode(value);
            }
            outcode += index;
            key += index;
            MatchCode = key;
            return outcode;
        }
        /// <summary>
        /// Draws three digits, returns them as text for the SSID, and stores the password. The
        /// password starts with PassI[3], then each pair PassI[i] and PassII[digit] for i = 0..2,
        /// and ends with PassI[4]. GetThePassword rebuilds the same string from those three digits.
        /// </summary>
        private static string GenPasswordMix()
        {
            string pass = "";
            string outcode = "";

            pass += PassI[3];
            for (int i = 0; i < 3; i++)
            {
                int value = NextSecure(1, CodeII.Length) % CodeII.Length;
                pass += PassI[i];
                pass += PassII[value];
                outcode += value;
            }
            pass += PassI[4];

            PassWord = pass;

            return outcode;
        }
        /// <summary>
        /// Takes the Model property of the first Win32_ComputerSystem object from WMI, trimmed, or
        /// an empty string when the query yields nothing.
        /// </summary>
        public static string GetModel()
        {
            string strModel = "";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
            using (ManagementObjectCollection shares = searcher.Get())
            {
                foreach (ManagementObject share in shares)
                {
                    strModel = share["Model"].ToString().Trim();
                    break;
                }
            }
            return strModel;
        }
        /// <summary>
        /// Tries the Bios model first, then the WMI model, then a fixed fallback, and cuts the
        /// result to at most 20 characters so the SSID stays short.
        /// </summary>
        private static String GetPcName()
        {
            String computerName = Bios.Model;
            if (string.IsNullOrEmpty(computerName))
            {
                computerName = GetModel();
            }
            if (string.IsNullOrEmpty(computerName))
            {
                computerName = "MiPC";
            }
            if (computerName.Length >= 20)
            {
                computerName = computerName.Substring(0, 20);
            }
            return computerName;
        }
        /// <summary>
        /// Returns the PC name on success, "ERROpen" when Wi-Fi is absent or starts keep failing,
        /// and "ERRStart" otherwise. Every Wi-Fi radio that is off is switched on before the
        /// hotspot is started.
        /// </summary>
        private static async Task<String> StartWifiReal(int index)
        {
            Logcat.Log("StartWifiReal index==" + index);

            bool pc_has_wifi = await WlanLinker.CheckWifiHas();
            Logcat.Log("StartWifiReal CheckWifiHas==" + pc_has_wifi);
            if (pc_has_wifi == false) return "ERROpen";

            var radios = await Radio.GetRadiosAsync();
            foreach (var radio in radios)
            {
                if (radio.Kind == RadioKind.WiFi)
                {
                    Logcat.Log("StartWifiReal WiFi State==" + radio.State);
                    if (radio.State == RadioState.Off)
                    {
                        if(WiFiDirectAdListener!=null)
                            WiFiDirectAdListener(WiFiAdvertMessage.WifiOpening);
                        await radio.SetStateAsync(RadioState.On);

                        WiFiDirectAdListener?.Invoke(WiFiAdvertMessage.WifiOpen);
                    }
                }
            }

            // Gives the radio a short settling time after being switched on before tethering is
            // attempted.
            Thread.Sleep(500);

            String pcName = GetPcName();
            // Password digits must be generated before the match code, because the SSID layout
            // puts three password digits first and the parsers read them from that position.
            String passwordMix = WlanCreator.GenPasswordMix();
            String matchCodeMix = WlanCreator.GenMatchCodeMix(index);

            // SSID layout is "L" + name + "j" + three password digits + five match digits + index.
            // For name "PC", password digits "305", match digits "12345" and index 2 it is
            // "LPCj305123452".
            var ssidKey = "L" + pcName + "j" + passwordMix + matchCodeMix;

            Logcat.Log("ssid==>" + ssidKey);

            Logcat.Log("PassWord==>******");

            Logcat.Log("MatchCode==>" + WlanCreator.MatchCode);

            NetworkOperatorTetheringOperationResult status = await WlanCreator.StartWiFiAsync(ssidKey, WlanCreator.PassWord);

            // Null results are counted. The first three return "ERRStart" and raise ErrorCount to
            // 3; from the fourth in a row on, "ERROpen" is returned until a success resets the
            // count.
            if (status == null)
            {
                if (WlanCreator.ErrorCount > 2)
                {
                    //明明打开了，还说是关闭的，让他重启下，概率很小了
                    return "ERROpen";
                }
                else
                {
                    WlanCreator.ErrorCount++;
                }
                return "ERRStart";
            }
            else
            {
                Logcat.Log("NetworkOperatorTetheringOperationResult==>" + status.Status);
                if (status.Status == TetheringOperationStatus.Success)
                {
                    WlanCreator.ErrorCount = 0;
                    return pcName;
                }
            }

            // A non-null result whose status is not Success also lands here without changing
            // ErrorCount.
            return "ERRStart";
        }

        /// <summary>
        /// Blocks the caller until the hotspot attempt finishes. Only the first interface in
        /// Connected state is remembered and disconnected, because the hotspot is started while
        /// that Wi-Fi link is dropped.
        /// </summary>
        public static String StartWifi(int index)
        {
            Logcat.Log("=============StartWifi Start==============");
            WlanClient wlanClient = new WlanClient();
            Logcat.Log("WlanClient Create====");
            WlanClient.WlanInterface wlanInterface = null;
            foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)
            {
                if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                {
                    wlanInterface = wlanIface;
                    break;
                }
            }
            
                // Connection parameters are captured before the disconnect so the same profile can
                // be rejoined in the finally block.
                Wlan.WlanConnectionParameters curProfile = new Wlan.WlanConnectionParameters();
                Guid id = Guid.Empty;
            if (wlanInterface != null)
            {
                id = wlanInterface.info.interfaceGuid;
                curProfile.wlanConnectionMode = Wlan.WlanConnectionMode.Profile;
                curProfile.profile = wlanInterface.CurrentConnection.profileName;
                curProfile.dot11BssType = Wlan.Dot11BssType.Any;
                curProfile.flags = 0;
                Wlan.WlanDisconnect(wlanClient.clientHandle, wlanInterface.info.interfaceGuid, IntPtr.Zero);
            }

            Task<String> task = StartWifiReal(index);
            try
            {
                // Wait rethrows a fault from StartWifiReal wrapped in an AggregateException, after
                // the finally block has run.
                task.Wait();
            }
            finally
            {
                // The user's Wi-Fi is joined again even when starting the hotspot throws.
                if (wlanInterface != null)
                {
                    Wlan.ThrowIfError(Wlan.WlanConnect(wlanClient.clientHandle, id, ref curProfile, IntPtr.Zero));

                }
            }
            wlanClient = null;
            Logcat.Log("=============StartWifi END==============");

            return task.Result;
        }
        /// <summary>
        /// The only action taken is restarting the advertisement when it aborts; the other statuses
        /// are left alone or only logged.
        /// </summary>
        private static async void OnPublisherStatusChanged(WiFiDirectAdvertisementPublisher sender, WiFiDirectAdvertisementPublisherStatusChangedEventArgs args)
        {
            switch (args.Status)
            {
                case WiFiDirectAdvertisementPublisherStatus.Created:
                    // Ad has been created, not yet started
                    break;

                case WiFiDirectAdvertisementPublisherStatus.Started:
                    // Ad has been started, can now advertise to other WFD enabled devices
                    Logcat.Log("WiFiDirectAdvertisementPublisherStatus.Started");
                    break;

                case WiFiDirectAdvertisementPublisherStatus.Stopped:
                    break;

                case WiFiDirectAdvertisementPublisherStatus.Aborted:
                    // Some error has caused Ad to abort. Ad needs to be stopped and started again if needed for new connection.
                    Logcat.Log("WiFiDirectAdvertisementPublisherStatus.Aborted");

                    sender.Start();
                    break;
            }
        }
        /// <summary>
        /// Resolves the requesting device and keeps its endpoint pairs in EndpointPairs; failures
        /// are only logged and the previous value is kept.
        /// </summary>
        private static async void OnConnectionRequested(WiFiDirectConnectionListener sender, WiFiDirectConnectionRequestedEventArgs args)
        {
            try
            {
                EndpointPairs = (await WiFiDirectDevice.FromIdAsync(args.GetConnectionRequest().DeviceInformation.Id)).GetConnectionEndpointPairs();
            }
            catch (Exception e)
            {
                Logcat.Log(e.Message);
            }
        }

        /// <summary>
        /// Background thread that polls the tethering client count every 500 ms. On the first
        /// client it logs the host names, raises Connect, hands over to the disconnect monitor and
        /// ends. It is a background thread so it does not keep the process alive.
        /// </summary>
        private static void CreateDeviceOnConnectionStatusChanged()
        {
            DeviceOnConnectionThread = new Thread(() =>
            {
                while (true)
                {
                    if (NetworkOperatorTetheringManager.ClientCount > 0)
                    {
                        IReadOnlyList<NetworkOperatorTetheringClient> Clients = NetworkOperatorTetheringManager.GetTetheringClients();
                        foreach (NetworkOperatorTetheringClient client in Clients)
                        {
                            Logcat.Log(client.HostNames.ToString());
                        }
                        WiFiDirectAdListener?.Invoke(WiFiAdvertMessage.Connect);

                        //注销此启用此线程
                        CreateDeviceOffConnectionStatusChanged();
                        break;
                    }
                    Thread.Sleep(500);
                }
            });
            DeviceOnConnectionThread.IsBackground = true;
            DeviceOnConnectionThread.Start();
        }
        /// <summary>
        /// Polls every second until the client count drops to zero, then reports state 2 with a
        /// null device to WfdDeviceListener and ends.
        /// </summary>
        private static void CreateDeviceOffConnectionStatusChanged()
        {
            DeviceOffConnectionThread = new Thread(() =>
            {
                while (true)
                {
                    if (NetworkOperatorTetheringManager.ClientCount==0)
                    {
                        Logcat.Log("NetworkOperatorTetheringManager.ClientCount == 0");
                        WfdDeviceListener?.Invoke(null, 2);
                        break;
                    }

                    Thread.Sleep(1000);
                }
            });
            DeviceOffConnectionThread.IsBackground = true;
            DeviceOffConnectionThread.Start();
        }
        /// <summary>
        /// Raises Connect as soon as a request arrives, without resolving the device or waiting for
        /// the connection.
        /// </summary>
        private static void OnSysConnectionRequested(WiFiDirectConnectionListener sender, WiFiDirectConnectionRequestedEventArgs connectionEventArgs)
        {
            try
            {
                Logcat.Log("OnSysConnectionRequested============");
                //处理连接请求时要小心，因为只有开始处理请求而且最后将ConnectionRequested事件设置为处理之后，
                //WiFiDirectConnectionListener类才会监听后续的ConnectionRequested事件。
                var connectionRequest = connectionEventArgs.GetConnectionRequest();
                if (connectionRequest != null)
                {
                    var deviceInfo = connectionRequest.DeviceInformation;
                    Logcat.Log("OnSysConnectionRequested deviceInfo===" + deviceInfo);

                    WiFiDirectAdListener?.Invoke(WiFiAdvertMessage.Connect);
                }
            }
            catch (Exception e)
            {
                Logcat.Log(e.ToString());
            }
        }

        /// <summary>
        /// Resolves the requesting device and raises Connect only when it is already connected,
        /// then watches its later status changes.
        /// </summary>
        private static async void OnDirectConnectionRequested(WiFiDirectConnectionListener sender, WiFiDirectConnectionRequestedEventArgs connectionEventArgs)
        {
            try
            {
                Logcat.Log("OnConnectionRequested============");
                //处理连接请求时要小心，因为只有开始处理请求而且最后将ConnectionRequested事件设置为处理之后，
                //WiFiDirectConnectionListener类才会监听后续的ConnectionRequested事件。
                var connectionRequest = connectionEventArgs.GetConnectionRequest();
                if (connectionRequest != null)
                {
                    var deviceInfo = connectionRequest.DeviceInformation;
                    Logcat.Log("OnConnectionRequested deviceInfo===" + deviceInfo);

                    var wiFiDirectDevice = await WiFiDirectDevice.FromIdAsync(deviceInfo.Id);
                    if (wiFiDirectDevice != null)
                    {
                        wiFiDirectDevice.GetConnectionEndpointPairs();
                        Logcat.Log("OnConnectionRequested wiFiDirectDevice===" + wiFiDirectDevice);

                        Logcat.Log("OnConnectionRequested ConnectionStatus===" + wiFiDirectDevice.ConnectionStatus);
                        if (wiFiDirectDevice.ConnectionStatus == WiFiDirectConnectionStatus.Connected)
                        {
                            WiFiDirectAdListener?.Invoke(WiFiAdvertMessage.Connect);
                        }


                        // Removing the handler before adding it keeps a device that asks again
                        // from being subscribed twice and reporting each change twice.
                        wiFiDirectDevice.ConnectionStatusChanged -= WfdDeviceOnConnectionStatusChanged;
                        wiFiDirectDevice.ConnectionStatusChanged += WfdDeviceOnConnectionStatusChanged;
                    }
                }
            }
            catch (Exception exp)
            {
                Logcat.Log(exp.ToString());
            }
        }

        /// <summary>
        /// Forwards Connected as state 1 and Disconnected as state 2 to WfdDeviceListener; other
        /// statuses are ignored.
        /// </summary>
        private static void WfdDeviceOnConnectionStatusChanged(WiFiDirectDevice wiFiDirectDevice, object args)
        {
            Logcat.Log("WfdDeviceOnConnectionStatusChanged==>");
            Logcat.Log("WfdDeviceOnConnectionStatusChanged status==>" + wiFiDirectDevice.ConnectionStatus);
            switch (wiFiDirectDevice.ConnectionStatus)
            {
                case WiFiDirectConnectionStatus.Connected:
                    Logcat.Log("WiFiDirectConnectionStatus.Connected==>");
                    WfdDeviceListener?.Invoke(wiFiDirectDevice, 1);
                    break;

                case WiFiDirectConnectionStatus.Disconnected:
                    {
                        Logcat.Log("WiFiDirectConnectionStatus.Disconnected==>");
                        WfdDeviceListener?.Invoke(wiFiDirectDevice, 2);
                    }
                    break;
            }
        }



        /// <summary>
        /// Parses an SSID built by StartWifiReal and returns null for anything else. It needs a
        /// leading "L", at least 11 characters, a name of at least one character before the last
        /// 'j', and exactly nine characters after that 'j', so only single-digit indexes pass.
        /// </summary>
        public static WlanLinker.LinkData GetLinkRealPointFrom(string ssid)
        {
            if (string.IsNullOrEmpty(ssid))
            {
                return null;
            }
            if (!ssid.StartsWith("L"))
            {
                return null;
            }
            if (ssid.Length < 11)
            {
                return null;
            }
            // LastIndexOf is used because the PC name may itself contain 'j', while everything
            // after the separator is digits.
            int index = ssid.LastIndexOf('j');
            if (index <= 1)
            {
                return null;
            }
            // This substring includes the 'j', so a length of 10 means nine trailing characters:
            // three password digits, five match digits and the index.
            String cod = ssid.Substring(index);
            if (cod.Length != 10)
            {
                return null;
            }

            String match = GetTheMatchCode(ssid);
            if (string.IsNullOrEmpty(match))
            {
                return null;
            }
            string password = GetThePassword(ssid);
            if (string.IsNullOrEmpty(password))
            {
                return null;
            }

            WlanLinker.LinkData linkData = new WlanLinker.LinkData();
            linkData.name = GetTheSSName(ssid);
            linkData.ssid = ssid;
            linkData.code = match;
            linkData.word = password;

            return linkData;
        }

        public static String GetTheSSName(String ssid)
        {
            // Returns the text between the leading "L" and the last 'j', which is the PC name as
            // written by StartWifiReal.
            return ssid.Substring(1,ssid.LastIndexOf('j') - 1);
        }

        public static String GetThePassword(String ssid)
        {
            // Uses the first three characters after the separator, in the same order as
            // GenPasswordMix. A non-digit makes int.Parse throw, so null is returned.
            String outcode = ssid.Substring(ssid.LastIndexOf('j')+1);
            String pass = PassI[3];
            try
            {
                //位数少，容易破解，只用当作身体验码，不能当作密钥使用
                for (int i = 0; i < 3; i++)
                {
                    pass += PassI[i];
                    pass += PassII[int.Parse(outcode[i] + "")];
                }
            }
            catch
            {
                return null;
            }
            pass += PassI[4];
            return pass;
        }

        public static String GetTheMatchCode()
        {
            return MatchCode;
        }
        /// <summary>
        /// Maps the five characters after the three password digits through CodeII, then appends
        /// the final character as the index. This gives the same string GenMatchCodeMix stored in
        /// MatchCode; non-digits or a short suffix return null.
        /// </summary>
        public static String GetTheMatchCode(String ssid)
        {
            String outcode = ssid.Substring(ssid.LastIndexOf('j')+1);
            String match = "";
            try
            {
                for(int i=0;i<5;i++)
                {
                    match += GetMatCode(int.Parse(outcode[i + 3] + ""));
                }
            }
            catch
            {
                return null;
            }
            match += outcode[outcode.Length-1] + "";

            return match;
        }
    }
}
