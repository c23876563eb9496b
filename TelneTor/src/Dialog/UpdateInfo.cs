using System.ComponentModel;

namespace TelneTor.Dialog
{
    /// <summary>
    /// The offered update as UpdateDialog shows it. State: 0 offered, 1 downloading (UpProcess in
    /// percent), 2 download failed (can go on), 3 installing.
    /// </summary>
    public class UpdateInfo : INotifyPropertyChanged
    {
        public string downloadUrl { get; set; }
        public string SizeStr { get; set; }
        public long size { get; set; }
        public string VersionName { get; set; }
        public string ChangeLog { get; set; }
        /// <summary>1 when the update can't be declined.</summary>
        public int IsEnforced { get; set; }

        private int state;
        public int State
        {
            get { return state; }
            set { state = value; OnPropertyChanged(new PropertyChangedEventArgs("State")); }
        }

        private int upProcess;
        public int UpProcess
        {
            get { return upProcess; }
            set { upProcess = value; OnPropertyChanged(new PropertyChangedEventArgs("UpProcess")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
