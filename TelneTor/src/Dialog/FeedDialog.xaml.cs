/*
 * Collects a problem description and a mobile number, checks that neither is empty, and sends both
 * through MagicNet.EncRAInsert after passing each through Strings.RSAEncrypt. Each field's state
 * lives in a FeedbackData object used as DataContext: 0 when the text is empty, 1 when it has
 * text, and 2 when OK was pressed while it was empty. FeedbackConver maps such a state to a border
 * color or a visibility. The TextChanged handlers limit the description to ten lines and the
 * number to one. The dialog closes with true only after the send returns a non-null result.
 */
using TelneTor.NetWork;
using TelneTor.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace TelneTor.Dialog
{
    /// <summary>
    /// FeedDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FeedDialog : Window
    {
        private FeedbackData feedbackData = new FeedbackData();
        public FeedDialog()
        {
            InitializeComponent();
            this.DataContext = feedbackData;
        }

        private void AcCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void AcOkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Both fields are checked before returning, so both empty fields are flagged in one
            // click; a state of 2 stays until the user types again, which resets it to 0 or 1.
            if (QsInput.Text.Length == 0)
            {
                feedbackData.QsInputState = 2;
            }
            if (MobileInput.Text.Length == 0)
            {
                feedbackData.MobileInputState = 2;
            }
            if (feedbackData.QsInputState == 2 || feedbackData.MobileInputState == 2)
            {
                return;
            }

            // A null result is treated as a network failure and leaves the dialog open for a
            // retry; any non-null string counts as success.
            string net = MagicNet.EncRAInsert(Strings.RSAEncrypt(QsInput.Text), Strings.RSAEncrypt(MobileInput.Text));
            if (net == null)
            {
                DialogUtils.ShowToast("网络异常，请确认网络连接状态");
                return;
            }
            DialogUtils.ShowToast("已反馈给管理员");
            // Setting DialogResult ends ShowDialog, so DialogUtils.ShowFeedDialog returns true.
            DialogResult = true;
        }

        private void QsInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            feedbackData.QsInputState = QsInput.Text.Length == 0 ? 0 : 1;
            int lineNumber = QsInput.GetLineIndexFromCharacterIndex(QsInput.CaretIndex);
            // Input is limited to 10 lines; on reaching the eleventh, the two characters before the
            // caret, the CRLF newline just typed, are removed.
            if (lineNumber >= 10)
            {
                int caret = QsInput.CaretIndex;
                QsInput.Text = QsInput.Text.Remove(caret - 2, 2);
                QsInput.CaretIndex = caret - 2;
                QsInput.ScrollToEnd();
            } else {
                QsInput.ScrollToLine(lineNumber);
            }
        }

        private void QsInput_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event moves exactly one line whatever the size of Delta: positive scrolls
            // up, zero or negative scrolls down.
            if (e.Delta > 0)
            {
                QsInput.LineUp();

            }
            else
            {
                QsInput.LineDown();

            }
        }

        private void MobileInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            feedbackData.MobileInputState = MobileInput.Text.Length == 0 ? 0 : 1;
            int lineNumber = MobileInput.GetLineIndexFromCharacterIndex(MobileInput.CaretIndex);
            // The mobile field is single-line, so a newline typed is removed the same way.
            if (lineNumber >= 1)
            {
                int caret = MobileInput.CaretIndex;
                MobileInput.Text = MobileInput.Text.Remove(caret - 2, 2);
                MobileInput.CaretIndex = caret - 2;
                MobileInput.ScrollToEnd();
            }
        }
    }

    /// <summary>
    /// The parameter selects the output; a null value or a non-string parameter gives
    /// Visibility.Collapsed.
    /// </summary>
    public class FeedbackConver : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(parameter is string))
            {
                return Visibility.Collapsed;
            }

            if (((string)parameter).Equals("BorderColor"))
            {
                // States 0 and 1 share the normal border color; 2, the empty-on-OK state, gets the
                // other color.
                switch ((int)value)
                {
                    case 0:
                    case 1:
                        return "#FFD8D8D8";
                    default:
                        return "#FFD82828";
                }
            }

            if (((string)parameter).Equals("HideShow"))
            {
                // Hides the element only for state 1, a field with text, and shows it for 0 and 2.
                return (int)value == 1 ? Visibility.Collapsed : Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
