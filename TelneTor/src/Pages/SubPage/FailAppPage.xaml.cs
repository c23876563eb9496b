using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TelneTor.MsgManager;

namespace TelneTor.Pages.SubPage
{
    public class FailAppPageData
    {
        public int Count { get; set; }
        public BindingList<FailAppData> FailAppList { get; set; }
    }

    /// <summary>
    /// The apps that were not moved; TheTaskInfo is set after the page is shown and read on Loaded.
    /// </summary>
    public partial class FailAppPage : Page
    {
        public TaskInfo TheTaskInfo;

        public FailAppPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var list = new BindingList<FailAppData>();
            foreach (AppList.AppInfo app in TheTaskInfo.FailAppList)
            {
                list.Add(new FailAppData { Name = app.AppName, Icon = app.Icon });
            }
            DataContext = new FailAppPageData { FailAppList = list, Count = list.Count };
        }
    }
}
