/*
 * Holds two bindable data classes: DataSelInfo, a summary of a selection with size, error and time
 * text and send flags, and DirData, a tree node for directories and files. A DirData node keeps a
 * three-state selection that spreads down to every descendant and up through its ancestors. It
 * also passes a target drive down to every descendant. Both classes raise PropertyChanged through
 * their own OnPropertyChanged, so bound views refresh whenever a notifying setter runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using System.Windows.Controls;


namespace TelneTor.MsgManager
{
    /// <summary>
    /// Only TotalSizeStr, ErrorStr, NeedTime and HasAppSend raise change notifications; TotalSize
    /// and HasSysSend change without any event.
    /// </summary>
    public class DataSelInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public long TotalSize { get; set; }
        
        private string totalSizeStr = null;
        public string TotalSizeStr
        {
            get { return totalSizeStr; }
            set
            {
                totalSizeStr = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TotalSizeStr"));
            }
        }

        private string errorStr = null;
        public string ErrorStr
        {
            get { return errorStr; }
            set
            {
                errorStr = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ErrorStr"));
            }
        }

        /// <summary>
        /// Unlike the other text fields, NeedTime starts with a non-null value.
        /// </summary>
        private string needTime = "St";
        public string NeedTime
        {
            get { return needTime; }
            set
            {
                needTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs("NeedTime"));
            }
        }

        /// <summary>
        /// Writing the public hasAppSend field directly skips the notification that the HasAppSend
        /// setter raises.
        /// </summary>
        public bool hasAppSend = false;
        public bool HasAppSend 
        { 
            get { return hasAppSend; }
            set 
            {
                hasAppSend = value;
                OnPropertyChanged(new PropertyChangedEventArgs("HasAppSend"));
            }
        }
        

        public bool HasSysSend = false;

        /// <summary>
        /// With no subscribers the event is null, and the call does nothing.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

    }
    /// <summary>
    /// Files are also DirData nodes and are kept in ChildrenFile, so selection and drive settings
    /// treat files and subdirectories the same way.
    /// </summary>
    public class DirData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string DirPath { get; set; }
        public string DirName { get; set; }
        public DirData Parent { get; set; }
        private readonly List<DirData> childrenDir = new List<DirData>();
        public List<DirData> ChildrenDir
        { get { return childrenDir; } }
        private readonly List<DirData> childrenFile = new List<DirData>();
        public List<DirData> ChildrenFile
        { get { return childrenFile; } }
        private int dirState = 0;//0-未选中；1-选中；2-部分选中
        public int DirState
        {
            get { return dirState; }
            set
            {
                // Stopping on an unchanged value is what ends the recursion. Parents push states
                // down to children and children push states up to parents, so without this check
                // the setters would call each other forever.
                if (dirState == value) return;
                dirState = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DirState"));
                }
                // For example, parent P has children A and B, both 0. Setting A to 1 selects A's
                // subtree, then finds B at 0, so P becomes 2 and passes 2 up. Setting B to 1 next
                // leaves every sibling at 1, so P becomes 1. P then pushes 1 to A and B, which
                // stop at once, and P re-checks its own parent.
                if (this.dirState == 1)
                {
                    foreach (DirData i in ChildrenDir)
                    {
                        i.DirState = 1;
                    }
                    foreach (DirData i in ChildrenFile)
                    {
                        i.DirState = 1;
                    }
                    if (Parent != null)
                    {
                        foreach (DirData i in Parent.ChildrenDir)
                        {
                            if (i.DirState != 1)
                            {
                                Parent.DirState = 2;
                                return;
                            }
                        }
                        foreach (DirData i in Parent.ChildrenFile)
                        {
                            if (i.DirState != 1)
                            {
                                Parent.DirState = 2;
                                return;
                            }
                        }
                        Parent.DirState = 1;
                    }

                }
                else if (this.dirState == 0)
                {
                    // Deselecting mirrors selecting. The whole subtree is cleared, and the parent
                    // becomes 0 only when every sibling directory and file is 0; otherwise the
                    // parent becomes 2.
                    foreach (DirData i in ChildrenDir)
                    {
                        i.DirState = 0;
                    }
                    foreach (DirData i in ChildrenFile)
                    {
                        i.DirState = 0;
                    }
                    if (Parent != null)
                    {
                        foreach (DirData i in Parent.ChildrenDir)
                        {
                            if (i.DirState != 0)
                            {
                                Parent.DirState = 2;
                                return;
                            }
                        }
                        foreach (DirData i in Parent.ChildrenFile)
                        {
                            if (i.DirState != 0)
                            {
                                Parent.DirState = 2;
                                return;
                            }
                        }
                        Parent.DirState = 0;
                    }

                }
                else if (this.dirState == 2)
                {
                    // A partial state changes no children. It only marks each ancestor as partial,
                    // one level at a time, until an ancestor already holds 2.
                    if (Parent != null)
                        Parent.DirState = 2;
                }
            }
        }
        public int Flag { get; set; }
        public int Type { get; set; }
        public int HasSend { get; set; }
        public long TotalSize { get; set; }	
        public long Size {  get; set; }
        private int targetDriver = 0;
        public int TargetDriver
        {
            get { return targetDriver; }
            set
            {
                // A value of -1 is ignored: the stored drive stays the same and no notification is
                // raised.
                if (value == -1)
                    return;
                targetDriver = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TargetDriver"));
                // Each descendant gets the same drive through its own setter, so the value reaches
                // the whole subtree. Each descendant's AllTargetSame is also set back to 1.
                if (this.ChildrenDir != null)
                {
                    foreach (DirData i in ChildrenDir)
                    {
                        i.TargetDriver = value;
                        i.AllTargetSame = 1;
                    }
                }
                if (this.ChildrenFile != null)
                {
                    foreach (DirData i in ChildrenFile)
                    {
                        i.TargetDriver = value;
                        i.AllTargetSame = 1;
                    }
                }
                // AllTargetSame is a plain field, so resetting it here raises no change event.
                AllTargetSame = 1;
            }
        }
        /// <summary>
        /// The list stays null until it is assigned; each assignment notifies bindings even if the
        /// same list is passed again.
        /// </summary>
        private List<DriverInfo> targetDriverList = null;
        public List<DriverInfo> TargetDriverList {
            get
            {
                return targetDriverList;
            }

            set {
                targetDriverList = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TargetDriverList"));
            }
        }
        public int AllTargetSame = 1;
        private int error = 0;
        public int Error
        {
            get { return error; }
            set
            {
                error = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Error"));
            }
        }

        private bool popupShow = false;

        /// <summary>
        /// Every assignment raises a notification, even when the value has not changed.
        /// </summary>
        public bool PopupShow
        {
          set {
                popupShow = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PopupShow"));
            }
          get { return popupShow; }
        }

        /// <summary>
        /// This works the same way as DataSelInfo.OnPropertyChanged: with no subscribers it does
        /// nothing.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }


    }
  
}
