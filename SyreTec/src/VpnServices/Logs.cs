/*
 * Appends one line to the main window's log RichTextBox on the UI thread, coloured light green or
 * a fixed hex colour, then scrolls to the end.
 */
using System;
using System.Windows.Documents;
using System.Windows.Media;
using SyreTec.ViewModels;

namespace SyreTec.VpnServices
{
    public class Logs : ViewModelBase
    {
        /// <summary>
        /// Any exception raised while reaching the box or invoking the dispatcher is swallowed, so
        /// logging never fails the caller.
        /// </summary>
        public void WriteLogs(String TextLogs, string text, bool withColor)
        {
            try
            {
                var rtbLogs = MainWindow._viewLogs.richTextBoxLog;

                System.Windows.Application.Current.Dispatcher.Invoke((Action)(
                delegate
                {
                    // An empty range at ContentEnd makes setting Text insert at the end instead of
                    // replacing existing content.
                    var range = new TextRange(rtbLogs.Document.ContentEnd, rtbLogs.Document.ContentEnd);
                    range.Text = text + "\r";
                    TextLogs = range.Text;
                    if (withColor)
                    {
                        range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.LightGreen);
                    }
                    else
                    {
                        range.ApplyPropertyValue(TextElement.ForegroundProperty, "#FFBF9264");
                    }

                    rtbLogs.ScrollToEnd();
                }));
            }
            catch
            {

            }

        }
    }


}
