using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TelneTor.MsgDeal;
using TelneTor.Pages.OldCom;

namespace TelneTor.Pages.SubPage
{
    /// <summary>
    /// Holds the failed-file rows and their total for binding; Count is set separately from the
    /// list, so it must be refreshed whenever the list changes.
    /// </summary>
    public class FailFilePageData
    {
        public int Count { get; set; }
        public BindingList<FailFileData> FailFileList { get; set; }
    }
}
