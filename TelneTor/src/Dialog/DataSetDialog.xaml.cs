using System.Windows;

namespace TelneTor.Dialog
{
    /// <summary>Asks before moving an app whose data the new computer already has.</summary>
    public partial class DataSetDialog : Window
    {
        public DataSetDialog(string app)
        {
            InitializeComponent();
            DataContext = new AppBindInfo { AppRealName = app };
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
