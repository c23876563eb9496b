/*
 * Shows system settings that failed to migrate and lets the user open help for each one. On
 * Loaded, every SysData in TheTaskInfo.FailSysList is paired with the ErroTip of the entry with
 * the same name in SysManager's show list. The result, its count and PostManager.NewComName are
 * bound as FailSysPageData. The detail button is tagged with a system name; it reads that tip back
 * from the DataContext and treats it as an action, a command, a settings URI or plain text for a
 * dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using TelneTor.Dialog;
using TelneTor.MsgDeal;
using TelneTor.MsgManager;
using TelneTor.NetWork;
using TelneTor.Pages.OldCom;

namespace TelneTor.Pages.SubPage
{
    public class FailSysPageData
    {
        public string NewComName { get; set; }
        public int Count { get; set; }
        public BindingList<FailSysData> FailSysData { get; set; }
    }
    
    /// <summary>
    /// FailSysPage.xaml 的交互逻辑
    /// </summary>
    public partial class FailSysPage : Page
    {
        public TaskInfo TheTaskInfo;
        public FailSysPage()
        {
            InitializeComponent();
        }
        
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            FailSysPageData fdata = new FailSysPageData();
            BindingList<FailSysData> failSysList = new BindingList<FailSysData>();
            foreach(SysData data in TheTaskInfo.FailSysList)
            {
                // If no show-list entry has this name the tip stays empty, and an empty tip later
                // matches no prefix, so the detail button shows a dialog with empty text.
                string erroTip = "";
                
                foreach(SysShowInfo info in SysManager.Instance.TheSysShowList)
                {
                    if (data.SysName.Equals(info.SysName)){
                        erroTip = info.ErroTip; break;
                    }
                }
                failSysList.Add(new FailSysData{ SysName = data.SysName, ErroTip = erroTip});
            }
            
            fdata.FailSysData = failSysList;
            fdata.Count = failSysList.Count;
            fdata.NewComName = PostManager.NewComName;
            this.DataContext = fdata;
        }
        
        private void startSysWinByCmd(string cmd)
        {
            // Launch failures are swallowed, so a bad command does nothing.
            try{
                Process.Start(cmd);
            }catch{}
        }
        
        private void DetailBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            string sysName = (string)btn.Tag;
            FailSysPageData fdata = (FailSysPageData)(this.DataContext);
            // There is no break after a match, so every entry with this name is handled, and
            // duplicate entries open more than once.
            foreach(FailSysData data in fdata.FailSysData)
            {
                if (sysName.Equals(data.SysName))
                {
                    // A tip "action:X;Y" runs X with argument Y, or with none when there is no ';';
                    // a launch failure is swallowed like startSysWinByCmd's.
                    if (data.ErroTip.StartsWith("action:"))
                    {
                        // For "action:app.exe;/s;/q" items is ["app.exe", "/s", "/q"], and "/q" is
                        // dropped.
                        string[] items = data.ErroTip.Substring("action:".Length).Split(';');
                        try{
                            Process.Start(items[0], items.Length > 1 ? items[1] : "");
                        }catch{}
                    }else
                    if (data.ErroTip.StartsWith("cmd:"))
                    {
                        startSysWinByCmd(data.ErroTip.Substring("cmd:".Length));
                    }else
                    if (data.ErroTip.StartsWith("ms-settings:"))
                    {
                        // The whole tip, prefix included, is passed on, because the ms-settings
                        // scheme is part of the URI the shell opens.
                        startSysWinByCmd(data.ErroTip);
                    }
                    else
                     {   DialogUtils.ShowNotifyDialog(data.ErroTip, "如何设置" + data.SysName);}
                }
            }
        }
    }
}
