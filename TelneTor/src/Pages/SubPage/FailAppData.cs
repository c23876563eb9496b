/*
 * Bindable item holding a name and an icon string; each setter raises PropertyChanged with its
 * property name so bound views refresh.
 */
using System.ComponentModel;

namespace TelneTor.Pages.SubPage
{
    public class FailAppData : INotifyPropertyChanged
    {
        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged(new PropertyChangedEventArgs("Name")); }
        }
        private string icon;

        public string Icon
        {
            get { return icon; }
            set { icon = value; OnPropertyChanged(new PropertyChangedEventArgs("Icon")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Skips raising the event when nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
