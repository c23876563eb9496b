/*
 * Lets the user tick apps from a list shared through AppManager.Instance, so the IsChecked flags
 * changed here are the ones other code sees. Checking or unchecking keeps two pairs of entries
 * together, and an installed app must be confirmed in a dialog or it is unticked again. Every
 * change ends in CountTheApp, which turns the checked flags into the tri-state DirState of the
 * node in UData and asks DataSelManager to recount the total size. ChangeData swaps UData without
 * touching the list.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TelneTor.Dialog;
using TelneTor.MsgDeal;
using TelneTor.MsgManager;
using TelneTor.NetWork;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// DataOutAppPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataOutAppPage : Page
    {
        /// <summary>
        /// The selection node whose DirInfo.DirState summarises the app checkboxes; CountTheApp
        /// writes it on every change.
        /// </summary>
        public DirSelData UData;
        /// <summary>
        /// This is the singleton's own list, not a copy, so the checkbox bindings and the flags set
        /// here act on shared state.
        /// </summary>
        private readonly BindingList<AppShowInfo> TheAppShowList = AppManager.Instance.TheAppShowList;

        public DataOutAppPage(DirSelData data)
        {
            InitializeComponent();
            this.UData = data;
        }
        
        public void ChangeData(DirSelData data)
        {
            this.UData = data;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            AppListBox.ItemsSource = TheAppShowList;
            bool isShowTip = false;
            // The tip is shown only when an entry with exactly this name is in the list; the match
            // is ordinal and case-sensitive.
            foreach(AppShowInfo info in TheAppShowList)
            {
                if (info.AppName.Equals("360浏览器"))
                {
                    isShowTip = true; break;
                }
            }
            if (isShowTip)
            {
                TipLabel.Visibility = Visibility.Visible;
            }else
            {
                TipLabel.Visibility = Visibility.Collapsed;
            }
        }
        
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The Tag carries the app name, and entries are looked up by that name, so if two
            // entries share a name the first one wins.
            string tag = (string)(((CheckBox)sender).Tag);
            
            AppShowInfo theApp = null;
            foreach(AppShowInfo info in TheAppShowList)
            {
                if (tag.Equals(info.AppName))
                {
                    theApp = info; break;
                }
            }

            // For a tag with no matching entry the handler returns before pairing and counting, so
            // DirState is left as it was.
            if (theApp == null)
            {
                return;
            }
            
            // This block and the next three keep two pairs of entries together: checking either
            // member of a pair also sets its partner's IsChecked to true.
            if (tag.Equals("QQ"))
            {
                foreach(AppShowInfo info in TheAppShowList)
                {
                    if (info.AppName.Equals("QQ聊天记录"))
                    {
                        info.IsChecked = true;
                        break;
                    }
                }
            }
            if (tag.Equals("QQ聊天记录"))
            {
                foreach(AppShowInfo info in TheAppShowList)
                {
                    if (info.AppName.Equals("QQ"))
                    {
                        info.IsChecked = true;
                        break;
                    }
                }
            }
            
            if (tag.Equals("微信"))
            {
                foreach(AppShowInfo info in TheAppShowList)
                {
                    if (info.AppName.Equals("微信聊天记录"))
                    {
                        info.IsChecked = true;
                        break;
                    }
                }
            }
            if (tag.Equals("微信聊天记录"))
            {
                foreach(AppShowInfo info in TheAppShowList)
                {
                    if (info.AppName.Equals("微信"))
                    {
                        info.IsChecked = true;
                        break;
                    }
                }
            }
            // For an installed app, the dialog must return true to keep the tick; otherwise both
            // the CheckBox and the list entry are cleared.
            if (theApp.HasInstalled)
            {
                if (!DialogUtils.ShowAppSetDialog(tag))
                {
                    (((CheckBox)sender)).IsChecked = false;
                    foreach(AppShowInfo info in TheAppShowList)
                    {
                        if (info.AppName.Equals(tag))
                        {
                            info.IsChecked = false;
                            break;
                        }
                    }
                }
            }
            // The count runs whether the dialog kept or undid the selection.
            CountTheApp();
        }
        
        /// <summary>
        /// Derives the state from the list. With three entries and one checked, isEmpty and
        /// isAllSet both end false, giving 2. With all checked the state is 1, and with none
        /// checked it is 0. An empty list leaves both flags true, and the isEmpty test comes first,
        /// so the result is 0.
        /// </summary>
        private void CountTheApp()
        {
            bool isAllSet = true;
            bool isEmpty = true;

            foreach(AppShowInfo info in this.TheAppShowList)
            {
                if (info.IsChecked)
                {
                    isEmpty = false;
                    continue;
                }else
                {
                    isAllSet = false;
                }
            }
            
            int state = -1;
            if (isEmpty)
            {
                state = 0;
            }else
            if (isAllSet)
            {
                state = 1;
            }else
            {
                state = 2;
            }
            
            this.UData.DirInfo.DirState = state;
            // A null argument asks DataSelManager to recount without naming a single changed item.
            DataSelManager.CountTheTotalSize(null);
        }
        
        /// <summary>
        /// Mirrors the pairing in CheckBox_Checked but clears partners instead. There is no entry
        /// lookup and no dialog here, so even an unknown tag still triggers a recount.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            string tag = (string)(((CheckBox)sender).Tag);
            if (tag.Equals("QQ"))
            {
                foreach(AppShowInfo info in TheAppShowList)
                {
                    if (info.AppName.Equals("QQ聊天记录"))
                    {
                        info.IsChecked = false;
                        break;
                    }
                }
            }
            if (tag.Equals("QQ聊天记录"))
            {
                foreach(AppShowInfo info in TheAppShowList)
                {
                    if (info.AppName.Equals("QQ"))
                    {
                        info.IsChecked = false;
                        break;
                    }
                }
            }
            
            if (tag.Equals("微信"))
            {
                foreach(AppShowInfo info in TheAppShowList)
                {
                    if (info.AppName.Equals("微信聊天记录"))
                    {
                    info.IsChecked = false;
                    break;
                    }
                }
            }
            
            if (tag.Equals("微信聊天记录"))
            {
                foreach(AppShowInfo info in TheAppShowList)
                {
                    if (info.AppName.Equals("微信"))
                    {
                        info.IsChecked = false;
                        break;
                    }
                }
            }
                
            CountTheApp();
        }
    }
}
