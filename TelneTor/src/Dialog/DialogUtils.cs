/*
 * Static helpers that open the application's modal dialogs and a non-modal toast. The modal
 * helpers first call ClearAllDialog to close other windows, then fill the new dialog's public
 * fields, take Application.Current.MainWindow as Owner and block in ShowDialog. The bool helpers
 * return true only when the dialog set DialogResult to true; a window closed any other way gives
 * false through GetValueOrDefault. ShowToast instead queues its work on the UI dispatcher and
 * reuses a single ToastDialog. These helpers create WPF windows, so all but ShowToast must be
 * called on the UI thread.
 */
using AppStore.NetWork;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using static TelneTor.Dialog.WaitingDialog;

namespace TelneTor.Dialog
{
    public class DialogUtils
    {
        /// <summary>
        /// Copies the CheckUpRes fields into a new UpdateInfo, with State and UpProcess both
        /// starting at 0, and returns the dialog's result.
        /// </summary>
        public static bool ShowUpdateDialog(CheckUpRes update)
        {
            ClearAllDialog();
            UpdateDialog updateDialog = new UpdateDialog();
            updateDialog.UpdateInfo = new UpdateInfo() {
                downloadUrl = update.downloadUrl,
                SizeStr = update.sizeStr,
                size = update.size,
                VersionName = update.versionName,
                ChangeLog = update.changeLog,
                IsEnforced = update.isEnforced,
                State = 0,
                UpProcess = 0
            };
            // 因为告警框的父窗口也是MainWindow，有一方的Owner是MainWindow，会导致模态框不能被点中；有窗体存在告警框的父窗体被设为空。
            if (Application.Current.MainWindow is TipDialog) {
                updateDialog.Owner = null;
            }
            else {
                updateDialog.Owner = Application.Current.MainWindow;
            }
            return updateDialog.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// Keeps MainWindow, AuthorityWindow, UpdateDialog and VerErrDialog open and closes every
        /// other window, including any TipDialog or ToastDialog, so a new modal dialog does not
        /// stack over an earlier one. Because UpdateDialog and VerErrDialog windows are kept, a
        /// second one can open while another is still showing.
        /// </summary>
        public static void ClearAllDialog()
        {
            foreach (Window win in Application.Current.Windows)
            {
                if (!(win is MainWindow) && !(win is Windows.AuthorityWindow) && !(win is UpdateDialog) && !(win is VerErrDialog))
                {
                    win.Close();
                }
            }
        }

        /// <summary>
        /// Passing an empty cancel text makes TipDialog collapse its cancel button, leaving only
        /// the OK button, so the result is true only when OK is clicked.
        /// </summary>
        public static bool ShowNotifyDialog(string tipStr, string title = "提示")
        {
            return ShowTipDialog(tipStr, "我知道了", title, "");
        }

        /// <summary>
        /// Works like ShowTipDialog, except the owner check tests whether the main window is a
        /// VerErrDialog, and the dialog's single button always returns true.
        /// </summary>
        public static bool ShowVerErrDialog(string comStr) {
            ToolManager.Logcat.Log("ShowVerErrDialog==>" + comStr);
            DialogUtils.ClearAllDialog();
            VerErrDialog errDialog = new VerErrDialog();
            errDialog.TipStr = comStr;
            if (Application.Current.MainWindow is VerErrDialog)
            {
                errDialog.Owner = null;
            }
            else {
                errDialog.Owner = Application.Current.MainWindow;
            }
            bool result = errDialog.ShowDialog().GetValueOrDefault();
            return result;
        }

        public static bool ShowTipDialog(string tipStr, string okStr = "确认", string title = "提示", string CancelStr = "取消")
        {
            ToolManager.Logcat.Log("ShowTipDialog==>" + tipStr);
            DialogUtils.ClearAllDialog();
            TipDialog tipDialog = new TipDialog();
            tipDialog.TitleStr = title;
            tipDialog.TipStr = tipStr;
            tipDialog.OkStr = okStr;
            tipDialog.CancelStr = CancelStr;
            // 因为告警框的父窗口也是MainWindow，有一方的Owner是MainWindow，会导致模态框不能被点中；有窗体存在告警框的父窗体被设为空。
            if (Application.Current.MainWindow is TipDialog)
            {
                tipDialog.Owner = null;
            }
            else {
                tipDialog.Owner = Application.Current.MainWindow;
            }

            bool result = tipDialog.ShowDialog().GetValueOrDefault();
            return result;
        }

        public static bool ShowFeedDialog()
        {
            DialogUtils.ClearAllDialog();
            FeedDialog feedDialog = new FeedDialog();
            feedDialog.Owner = Application.Current.MainWindow;
            bool result = feedDialog.ShowDialog().GetValueOrDefault();
            return result;
        }

        /// <summary>
        /// Reports whether a TipDialog or VerErrDialog is open; since ClearAllDialog keeps
        /// VerErrDialog windows, one can still be open after another dialog was shown.
        /// </summary>
        public static bool HasShowTipDialog() {
            foreach (Window win in Application.Current.Windows) {
                if (win is MainWindow) {
                    continue;
                }
                if (win is TipDialog || win is VerErrDialog) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Blocks the caller until WaitingDialog closes itself, which it does after running deal on
        /// a worker thread, so deal cannot touch UI objects directly.
        /// </summary>
        public static void ShowWaitingDialog(DealWaiting deal, string tip = "等待执行") {
            DialogUtils.ClearAllDialog();
            WaitingDialog waitingDialog = new WaitingDialog();
            waitingDialog.dealWaiting = deal;
            waitingDialog.TipStr = tip;
            waitingDialog.Owner = Application.Current.MainWindow;
            waitingDialog.ShowDialog();
            return;
        }

        /// <summary>
        /// deal receives the chosen mode, 0 or 1, only if OK is pressed; Cancel returns false
        /// without calling it.
        /// </summary>
        public static bool ShowWarningDialog(WarningDialog.DealTaskCanel deal) {
            DialogUtils.ClearAllDialog();
            WarningDialog warningDialog = new WarningDialog(deal);
            warningDialog.Owner = Application.Current.MainWindow;
            bool result = warningDialog.ShowDialog().GetValueOrDefault();
            return result;
        }

        public static bool ShowAppSetDialog(string app)
        {
            DialogUtils.ClearAllDialog();
            DataSetDialog dataSetDialog = new DataSetDialog(app);
            dataSetDialog.Owner = Application.Current.MainWindow;
            bool result = dataSetDialog.ShowDialog().GetValueOrDefault();
            return result;
        }

        public static void ShowMigTip() {
            DialogUtils.ClearAllDialog();
            MigTipDialog tipDialog = new MigTipDialog();
            tipDialog.Owner = Application.Current.MainWindow;
            tipDialog.ShowDialog();
            return;
        }

        /// <summary>
        /// 供DialogUtils提示的广播
        /// </summary>
        /// <param name="toast">提示的字符串</param>
        public static void ShowToast(string toast, bool force = false, int marginBottom = 0)
        {
            if (Application.Current == null)
            {
                //程序可能已经关停了
                return;
            }
            //在主线程刷新界面
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                //获取主窗口
                Window main = Application.Current.MainWindow;
                //全局设为最小化时，则不响应
                if (main == null || main.WindowState == WindowState.Minimized)
                {
                    return;
                }
                //防止主窗口为空
                if (main != null)
                {
                    //已存在显示框
                    ToastDialog dialog = null;
                    // Reuses the first open ToastDialog found, so repeated calls show their text
                    // in one window instead of opening several.
                    foreach (Window item in Application.Current.Windows)
                    {
                        if (item is ToastDialog)
                        {
                            dialog = (ToastDialog)item;
                            break;
                        }
                    }
                    //没有显示提示信息的窗口
                    if (dialog == null)
                    {
                        // A new toast window takes the main window's current size and
                        // marginBottom; an already open toast keeps the margin it was created
                        // with, so marginBottom has no effect on reuse.
                        dialog = new ToastDialog
                        {
                            Width = main.Width,
                            Height = main.Height,
                            Owner = main,
                            MarginBottom = marginBottom
                        };
                        // Show, not ShowDialog, so the toast does not block the dispatcher;
                        // ShowToast itself has already returned before this runs, because of
                        // BeginInvoke.
                        dialog.Show();
                        dialog.ShowToast(toast);
                    }
                    else
                    {
                        dialog.ShowToast(toast);
                    }
                }
            }));
        }
    }
}
