/*
 * Wraps a LinkData in RealPoint and gives it a display name for binding. Setting ShowName raises
 * PropertyChanged, but setting RealPoint or the public showName field raises nothing.
 */
using System.ComponentModel;
using static WlanManager.WlanLinker;

namespace TelneTor.Data
{
    public class LinkPoint : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public LinkData RealPoint
        {
            get;set;
        }

        public string showName;
        public string ShowName
        {
            get { return showName; }
            set
            {
                showName = value;
                // The string must match the property name, or bound views will not pick up the
                // change.
                OnPropertyChanged(new PropertyChangedEventArgs("ShowName"));
            }
        } 
    }
}
