using System;
using System.Collections;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TelneTor.Dialog;
using TelneTor.MsgDeal;
using TelneTor.MsgManager;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// The old computer chooses what to move: files by folder with their target drive, users, apps
    /// and settings; then the task starts on the new computer.
    /// </summary>
    public partial class DataOutPage : Page
    {
        /// <summary>"" for a new task, else the id of the task being resumed.</summary>
        public string TaskId = "";

        public DataOutPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = DataSelManager.TheDataSelInfo;
            SelTree.ItemsSource = DataSelManager.TheSubTitles;
            if (string.IsNullOrEmpty(TaskId))
            {
                SendFileManager.CreateTask();
            }
            CheckDisk();
        }

        /// <summary>
        /// Counts what each drive takes (for a resumed task only what is left) and returns what
        /// lacks room, or "".
        /// </summary>
        private string CheckDisk()
        {
            DataSelManager.CountTheTotalSize(null);
            if (string.IsNullOrEmpty(TaskId)) return DataSelManager.TheDataSelInfo.ErrorStr;
            foreach (DriverInfo driver in DataSelManager.RealTargetDrivers) driver.totalSize = 0;
            return SendFileManager.CheckLastTaskDisk();
        }

        private void SelTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(e.NewValue is DirSelData data)) return;
            switch (data.DirInfo.Type)
            {
                case 3:
                    DataSelPart.Content = CheckList(UserManager.Instance.UserDataList, u => ((UserData)u).Name + "  " + ((UserData)u).SizeStr,
                        u => ((UserData)u).IsChecked == 1, (u, on) => ((UserData)u).IsChecked = on ? 1 : 0);
                    break;
                case 4:
                    DataSelPart.Content = new DataOutAppPage(data);
                    break;
                case 5:
                    DataSelPart.Content = CheckList(SysManager.Instance.TheSysShowList, s => ((SysShowInfo)s).SysName,
                        s => ((SysShowInfo)s).IsChecked, (s, on) => ((SysShowInfo)s).IsChecked = on);
                    break;
                default:
                    if (DataSelPart.Content is DataOutFilePage filePage)
                    {
                        filePage.ChangeData(data);
                    }
                    else
                    {
                        DataSelPart.Content = new DataOutFilePage(data) { OutPage = this };
                    }
                    break;
            }
        }

        /// <summary>A list of check boxes for users or settings, which count as they are ticked.</summary>
        private static ListBox CheckList(IEnumerable items, Func<object, string> label, Func<object, bool> isChecked, Action<object, bool> check)
        {
            var list = new ListBox();
            foreach (object item in items)
            {
                var box = new CheckBox { Content = label(item), IsChecked = isChecked(item), Tag = item };
                box.Click += (s, e) =>
                {
                    check(item, box.IsChecked == true);
                    DataSelManager.CountTheTotalSize(null);
                };
                list.Items.Add(box);
            }
            return list;
        }

        private void TipBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogUtils.ShowMigTip();
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            string error = CheckDisk();
            if (!string.IsNullOrEmpty(error))
            {
                DialogUtils.ShowNotifyDialog(error);
                return;
            }
            StartBtn.IsEnabled = false;
            SendFileManager.TheTaskInfo.StartDateTime = DateTime.UtcNow.Ticks;
            string taskId = SendFileManager.TheTaskInfo.Id;
            string needTime = DataSelManager.TheDataSelInfo.NeedTime;
            new Thread(() => PostManager.PostStartTask(taskId, needTime)) { IsBackground = true }.Start();
        }
    }
}
