using System.ComponentModel;

namespace TelneTor.Dialog
{
    /// <summary>State of FeedDialog's two inputs: 0 empty, 1 filled, 2 error.</summary>
    public class FeedbackData : INotifyPropertyChanged
    {
        private int qsInputState;
        public int QsInputState
        {
            get { return qsInputState; }
            set { qsInputState = value; OnPropertyChanged(new PropertyChangedEventArgs("QsInputState")); }
        }

        private int mobileInputState;
        public int MobileInputState
        {
            get { return mobileInputState; }
            set { mobileInputState = value; OnPropertyChanged(new PropertyChangedEventArgs("MobileInputState")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
