/*
 * Settings page that binds a custom select box to the persisted integer setting FileCyPath. Loaded
 * fills three choices for handling files with the same name and registers a callback that writes
 * the chosen index to the setting in memory. Unloaded saves Properties.Settings to disk. A left or
 * right click anywhere on the page closes the select box's popup list, and the about link asks the
 * main window to turn to AbortPage.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelneTor.Control;
using TelneTor.MsgDeal;

namespace TelneTor.Pages.Common
{
    /// <summary>
    /// SettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingPage : Page
    {
        private bool CanChangeSet = true;

        public SettingPage()
        {
            InitializeComponent();
        }
        
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SetFileCopyPath();
        }
        
        private void SetFileCopyPath()
        {
            List<string> dest = new List<string>();
            // The stored setting is an index into this list, so the order of these three Add calls
            // defines what each saved value means.
            dest.Add("保留所有同名文件");
            dest.Add("跳过旧电脑的同名文件");
            dest.Add("覆盖新电脑的同名文件");
            
            TrSelectBox.ItemsSource = dest;
            TrSelectBox.ItemsSelect = Properties.Settings.Default.FileCyPath;
            TrSelectBox.IsEnable = true;
            TrSelectBox.SetSelectionChangedCallback(SelectionChanged);
        }
        
        public void SelectionChanged(int index)
        {
            // This only changes the in-memory setting; it reaches disk when Page_Unloaded calls
            // Save.
            Properties.Settings.Default.FileCyPath = index;
        }

        private void SetPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HidePopCard();
        }

        private void SetPage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            HidePopCard();
        }

        public void HidePopCard()
        {
            TrSelectBox.HidePopList();
        }

        private void AboutLine_Click(object sender, RoutedEventArgs e)
        {
            MainWindow win = (MainWindow)(Application.Current.MainWindow);
            win.PageTurn("AbortPage", "", "");
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Save();
        }
    }
}
