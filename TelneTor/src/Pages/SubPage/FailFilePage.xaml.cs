/*
 * Builds the bound view of files that failed to move. On Loaded, each entry in
 * TheTaskInfo.FailFiles becomes a FailFileData with its name, path and a reason text. The list and
 * its count are then wrapped in FailFilePageData and set as the DataContext.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TelneTor.MsgDeal;
using TelneTor.Pages.OldCom;

namespace TelneTor.Pages.SubPage
{
    public class FailFilePageData
    {
        public int Count { get; set; }
        public BindingList<FailFileData> FailFileList { get; set; }
    }

    /// <summary>
    /// The files and folders that were not moved; TheTaskInfo is set after the page is shown and
    /// read on Loaded.
    /// </summary>
    public partial class FailFilePage : Page
    {
        public MsgManager.TaskInfo TheTaskInfo;

        public FailFilePage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var list = new BindingList<FailFileData>();
            foreach (MsgManager.SendFailFiles file in TheTaskInfo.FailFiles)
            {
                list.Add(new FailFileData
                {
                    FileName = file.FileName,
                    FilePath = file.FilePath,
                    FailReason = file.FailCode == MsgManager.SendFileFailCode.AuthErro ? "无访问权限" : file.FailCode == MsgManager.SendFileFailCode.Canceled ? "已取消" : "迁移失败",
                });
            }
            // Count is copied from the list once, and because it is a plain property, later
            // changes to the list do not update it.
            DataContext = new FailFilePageData { FailFileList = list, Count = list.Count };
        }
    }
}
