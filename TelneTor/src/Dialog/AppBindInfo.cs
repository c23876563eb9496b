/*
 * Holds one application name as a bindable value: setting AppRealName stores it and raises
 * PropertyChanged so any bound view refreshes.
 */
namespace TelneTor.Dialog
{
    using System.ComponentModel;

    public class AppBindInfo : INotifyPropertyChanged
    {
        private string appName;
        public string AppRealName
        {
            set
            {
                // The event fires on every set, even when the new value equals the old one.
                appName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("AppRealName"));
            }
            get
            {
                return this.appName;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers attached, raising the event does nothing.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }
    }
}
