/*
 * Lists the children of one selected directory, folders first and then files, in a BindingList
 * bound to UserListBox. It keeps the directory's tri-state DirState in step with the children's
 * checkboxes. ChangeData rebuilds the list for a new DirSelData and tells DataSelManager which
 * node is shown. The image toggle flips one child's state and recounts its size, while the target
 * select box's events hide every item's popup or recount the total.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelneTor.MsgDeal;
using TelneTor.MsgManager;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// DataOutFilePage.xaml 的交互逻辑
    /// </summary>
    public partial class DataOutFilePage : Page
    {
        public DataOutPage OutPage;
        public DirSelData UData;

        /// <summary>
        /// The same list instance is reused by every ChangeData call, so the ItemsSource set once
        /// in Page_Loaded keeps showing the current directory.
        /// </summary>
        public BindingList<DirData> UserDataList = new BindingList<DirData>();

        public DataOutFilePage(DirSelData data)
        {
            InitializeComponent();
            ChangeData(data);
        }
        
        public void ChangeData(DirSelData data)
        {
            this.UData = data;
            // The list is cleared first so that entries from the previously shown directory do not
            // remain.
            UserDataList.Clear();
            foreach(DirData info in this.UData.DirInfo.ChildrenDir)
            {
                UserDataList.Add(info);
            }
            foreach(DirData info in this.UData.DirInfo.ChildrenFile)
            {
                UserDataList.Add(info);
            }
            
            // DataSelManager is told about the new node only after the list has been rebuilt.
            DataSelManager.ChangeTheShowDirSelData(data);
        }

        public void HideAllPop()
        {
            foreach(DirData info in UserDataList)
            {
                info.PopupShow = false;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            UserListBox.ItemsSource = UserDataList;
        }
        
        /// <summary>
        /// Sets the shown directory's state to 2 (partial) if any of its files or folders, the
        /// clicked item's siblings, is unselected (0), otherwise 1; files are checked before
        /// folders and the first match returns. A Tag that is not DirData does nothing.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            DirData thedir = (((CheckBox)sender).Tag) as DirData;
            if (thedir != null)
            {
                foreach(DirData d in UData.DirInfo.ChildrenFile)
                {
                    if (d.DirState == 0)
                    {
                        UData.DirInfo.DirState = 2;
                        return;
                    }
                }

                foreach(DirData d in UData.DirInfo.ChildrenDir)
                {
                    if (d.DirState == 0)
                    {
                        UData.DirInfo.DirState = 2;
                        return;
                    }
                }
                    
                UData.DirInfo.DirState = 1;
            }
        }
        
        /// <summary>
        /// Mirror of CheckBox_Checked: any selected item (1) of the shown directory gives partial
        /// (2), otherwise the directory becomes 0.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            DirData thedir = (((CheckBox)sender).Tag) as DirData;
            if (thedir != null)
            {
                foreach(DirData d in UData.DirInfo.ChildrenFile)
                {
                    if (d.DirState == 1)
                    {
                        UData.DirInfo.DirState = 2;
                        return;
                    }
                }

                foreach(DirData d in UData.DirInfo.ChildrenDir)
                {
                    if (d.DirState == 1)
                    {
                        UData.DirInfo.DirState = 2;
                        return;
                    }
                }
                
                UData.DirInfo.DirState = 0;
            }
        }

        private void CheckBoxBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag holds the child's name, and children are matched by DirName, so if
            // two children share a name only the first is toggled.
            string dirName = (((Image)sender).Tag) as string;
            
            foreach(DirData info in UserDataList)
            {
                if (info.DirName.Equals(dirName))
                {
                    // Only a state of 1 becomes 0; both 0 and a partial 2 become 1. For example, a
                    // partly selected folder (2) becomes fully selected (1) when clicked.
                    info.DirState = info.DirState == 1 ? 0 : 1;
                    // The changed item is passed in, unlike the null that the target-change
                    // handler passes.
                    DataSelManager.CountTheTotalSize(info);
                    return;
                }
            }
        }

        private void TargetSelBox_SelectBoxBroad(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            HideAllPop();
        }

        private void TargetSelBox_TargetSelChange(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A new target selection triggers a full recount with no single item given.
            DataSelManager.CountTheTotalSize(null);
        }
    }
}
