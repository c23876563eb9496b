using System.Windows.Controls;
using TelneTor.Data;
using TelneTor.MsgManager;

namespace TelneTor.Pages.NewCom
{
    /// <summary>
    /// The new computer's progress: hosts MigInProPage, as MigOutPage hosts MigOutProPage, and
    /// hands it the calls of MainWindow.
    /// </summary>
    public partial class MigInPage : Page
    {
        private readonly MigInProPage proPage = new MigInProPage();

        public MigInPage()
        {
            InitializeComponent();
            proPage.migProData.SrcComName = RevManager.OldComName;
            proPage.migProData.Remainder = RevManager.Remainder;
            PageContent.Content = proPage;
        }

        public void StartInstallAppList()
        {
            proPage.StartInstallAppList();
        }

        public void StartInstallApp(AppInfoTask task)
        {
            proPage.StartInstallApp(task);
        }

        /// <summary>The settings are applied alike whether or not apps follow.</summary>
        public void StartDoSysSetTask(bool hasSendComplete)
        {
            proPage.StartDoSysSetTask();
        }

        public void SetAllComplete()
        {
            proPage.SetAllComplete();
        }
    }
}
