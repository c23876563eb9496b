/*
 * Drives the connection steps of a migration link by hosting one child page at a time in the
 * PageContent area and swapping it when PageTurn is called with a step name. Each child page gets
 * this page as ParentPage so it can report back, and LinkPointList is shared with those pages,
 * with its positions used as the index for the Connect step. Once linked, GoNextPage sends a task
 * ID message, and DealTaskIDAck moves the main window either back to the role page or on to the
 * data-out page.
 */
using TelneTor.MsgManager;
using TelneTor.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using static WlanManager.WlanLinker;
using System.Net.NetworkInformation;

namespace TelneTor.Pages.OldCom
{
    /// <summary>
    /// LinkPage.xaml 的交互逻辑
    /// </summary>
    public partial class LinkPage : Page
    {
        /// <summary>
        /// The Connect step reads this list by position, so it must be filled before an index is
        /// passed to PageTurn.
        /// </summary>
        public BindingList<LinkPoint> LinkPointList = new BindingList<LinkPoint>();

        public LinkPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The search page is always the first step shown when the page loads.
            LinkSearchPage NextPage = new LinkSearchPage();
            NextPage.ParentPage = this;
            PageContent.Content = NextPage;

           
        }

        /// <summary>
        /// 任务ID，版本号 的连续发送
        /// </summary>
        public bool DealTaskIDAck(SimpleMsgAck ack)
        {
            System.Console.WriteLine("DealTaskIDAck====>"+ ack.result.ToString());
            // A null result means the version check failed. The code returns to the role page and
            // shows the version error dialog instead of continuing.
            MsgVersion msg = TelneTor.Utils.VersionUtils.CheckVersionNeed(ack.jsonMsg);
            if (msg == null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    MainWindow mw = Application.Current.MainWindow as MainWindow;
                    mw.PageTurn("RolerPage");
                    //版本不匹配,返回老机，弹窗提示
                    TelneTor.Dialog.DialogUtils.ShowVerErrDialog("新电脑");
                }));
                return true;
            }
            string TheTaskId = msg.taskId;
            // The task ID is carried forward only when both it and the saved LastMigId are
            // non-empty and equal. For example, "A7" with a saved "A7" keeps "A7", while "A7" with
            // a saved "B2", or an empty saved value, gives "".
            if (string.IsNullOrEmpty(Properties.Settings.Default.LastMigId) || string.IsNullOrEmpty(TheTaskId))
            {
                TheTaskId = "";
            }
            else
            {
                if (!TheTaskId.Equals(Properties.Settings.Default.LastMigId))
                {
                    TheTaskId = "";
                }

            }

            // BeginInvoke queues the page change on the application dispatcher and returns at
            // once, so true is returned before the page actually turns.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                MainWindow mw = Application.Current.MainWindow as MainWindow;
                //进入下一步操作
                mw.PageTurn("DataOutPrePage", TheTaskId);
            }));
            return true;
        }


        public void DealWaitingNewComMsg()
        {
            // DealTaskIDAck is passed along as the handler for the reply to the task ID message.
            TelneTor.MsgDeal.PostManager.PostTaskIdMessage(DealTaskIDAck);
        }

        private void GoNextPage()
        {
            TelneTor.Dialog.DialogUtils.ShowWaitingDialog(DealWaitingNewComMsg, "等待执行");
        }

        public void DealDisNetMsg()
        {
            // A disconnect only sends the user back when the match step is showing. On any other
            // step it is ignored.
            if (PageContent.Content is LinkMatchPage)
            {
                PageTurn("PrePage");
            }
        }



        public void PageTurn(string pageName, object data = null)
        {
            // Unknown page names fall through the switch and change nothing.
            switch (pageName)
            {
                case "PrePage":
                    {
                        MainWindow mw = Application.Current.MainWindow as MainWindow;
                        mw.PageTurn("RolerPage");
                        break;
                    }

                case "NextPage":
                    {
                        GoNextPage();
                        break;
                    }

                case "Retry":
                    {
                        // The list is cleared so indexes from an earlier search cannot point at
                        // stale entries.
                        LinkPointList.Clear();

                        //重试
                        LinkSearchPage NextPage = new LinkSearchPage();
                        NextPage.ParentPage = this;
                        PageContent.Content = NextPage;
                        break;
                    }

                case "List":
                    {
                        LinkListPage NextPage = new LinkListPage();
                        NextPage.ParentPage = this;
                        PageContent.Content = NextPage;

                       
                        break;
                    }

                case "Connect":
                    {
                        LinkConnectPage NextPage = new LinkConnectPage();
                        NextPage.ParentPage = this;
                        // Data must be a boxed int. A null value or an index outside LinkPointList
                        // throws here.
                        NextPage.WifiData = LinkPointList[(int)data];
                        PageContent.Content = NextPage;
                        break;
                    }



                case "LinkFail":
                    {
                        LinkFailPage NextPage = new LinkFailPage();
                        NextPage.ParentPage = this;
                        PageContent.Content = NextPage;
                        break;
                    }

                case "SearchFail":
                    {
                        SearchFailPage NextPage = new SearchFailPage();
                        NextPage.ParentPage = this;
                        PageContent.Content = NextPage;
                        break;
                    }

                case "Match":
                    {
                        //互传AP身份信息，确认通信的一致
                        LinkMatchPage NextPage = new LinkMatchPage();
                        NextPage.ParentPage = this;
                        // This is a reference cast, so null data stays null, but any other type
                        // throws InvalidCastException.
                        NextPage.RealPoint = ((LinkData)data);
                        PageContent.Content = NextPage;
                        break;
                    }
            }

        }
    }
}
