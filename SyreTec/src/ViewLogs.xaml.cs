/*
 * Log pane: a rich text box that scrolls as text changes, with buttons to clear it and to copy its
 * whole text to the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SyreTec
{
    /// <summary>
    /// Interaction logic for ViewLogs.xaml
    /// </summary>
    public partial class ViewLogs : System.Windows.Controls.UserControl
    {
        public ViewLogs()
        {
            InitializeComponent();
        }

        private SyreTec.Utils.MessageUtils messageUtils = new SyreTec.Utils.MessageUtils();


        private void richTextBoxLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolls one line per change, so text added in a single large change can leave the
            // view short of the end.
            richTextBoxLog.LineDown();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            richTextBoxLog.Document.Blocks.Clear();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            TextRange logText = new TextRange(richTextBoxLog.Document.ContentStart, richTextBoxLog.Document.ContentEnd);

            // The click handler already runs on the UI thread, so Invoke runs this delegate at
            // once, before the handler returns.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                string copiedLog = logText.Text.Replace("\r", Environment.NewLine);
                System.Windows.Clipboard.Clear();
                System.Windows.Clipboard.SetText(copiedLog);
                messageUtils.ShowMessage("Log coppied.\r\nPress Ctrl+v or Paste for use.", "info");
            }));

        }
    }

}
