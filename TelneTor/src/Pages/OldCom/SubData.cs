/*
 * View-model classes for selection pages. SysShowInfo describes one selectable entry, DirSelData
 * forms a directory tree whose Items hold child nodes, and SubTitle groups DirSelData nodes under
 * a title. Each implements INotifyPropertyChanged so WPF bindings can update, but only some
 * properties raise the event.
 */
using TelneTor.MsgManager;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace TelneTor.Pages.OldCom
{
    public class SysShowInfo : INotifyPropertyChanged
    {

        private string sysName;
        public string SysName
        {
            get { return sysName; }
            set { sysName = value; OnPropertyChanged(new PropertyChangedEventArgs("SysName")); }
        }
        /// <summary>
        /// Public backing field: assigning it directly skips the IsChecked notification, so bound
        /// check boxes would not refresh.
        /// </summary>
        public bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged(new PropertyChangedEventArgs("IsChecked")); }
        }
        /// <summary>
        /// ErroTip, Icon, JasonStr, DataPath and Size are auto-properties that raise no change
        /// notification, so later reassignment is not reflected in bound controls.
        /// </summary>
        public string ErroTip
        {
            get; set;
        }
        
        public string Icon
        {
            get; set;
        }
        public string JasonStr
        {
            get;set;
        }
        public List<string> DataPath
        {
            get; set;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        public long Size
        {
            get;set;
        }
    }
    public class DirSelData : INotifyPropertyChanged
    {
        
        private DirData dirInfo;
        /// <summary>
        /// Items starts as an empty collection so a leaf node never has null children; the
        /// collection itself signals additions and removals.
        /// </summary>
        public DirSelData()
        {
            Items = new ObservableCollection<DirSelData>();
        }
        public DirData DirInfo
        {
            get
            {
                return dirInfo;
            }
            set
            {
                dirInfo = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DirInfo"));
            }
        }
        #region 子集
        public ObservableCollection<DirSelData> Items
        {
            get;set;
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
    public class SubTitle : INotifyPropertyChanged
    {
        public string Title
        {
            get; set;
        }

        public ObservableCollection<DirSelData> Items
        {
            get; set;
        }
        public SubTitle()
        {
            Items = new ObservableCollection<DirSelData>();

        }
        /// <summary>
        /// No member shown here raises this event, so a new Title or Items value after binding is
        /// not signalled.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }

}
