/*
 * Describes one item for a bound list: name, size, display text, icon, check and send state, and
 * source and target paths. Only SizeStr and IsChecked raise PropertyChanged, so changes to the
 * other properties are not pushed to a bound view.
 */
namespace TelneTor.MsgManager
{
    using System.ComponentModel;

    public class UserData : INotifyPropertyChanged
    {
        public string Name { set; get; }

        /// <summary>
        /// SizeStr is not computed from Size; callers must set both themselves.
        /// </summary>
        public long Size { set; get; }

        private string sizeStr;
        public string SizeStr
        {
            set
            {
                sizeStr = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("SizeStr"));
            }
            get
            {
                return this.sizeStr;
            }

        }
        public string Icon { set; get; }


        /// <summary>
        /// Stored as an int, not a bool; this class places no limit on its values.
        /// </summary>
        private int isChecked;
        public int IsChecked
        {
            set
            {
                this.isChecked = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
            }
            get
            {
                return this.isChecked;
            }

        }


        public int HasSend { set; get; }


        public string Path { set; get; }

        public string TargetDriver { set; get; }
        public string TargetPath { set; get; }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Skips raising the event when no handler is attached.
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
