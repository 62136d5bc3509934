/*
 * Shows messages to the user on the WPF UI thread. A message appears either as a modal
 * MessageDialog placed at a fixed offset from the main window, or as a Windows Forms tray balloon.
 * Both methods go through Application.Current.Dispatcher.Invoke, so they can be called from worker
 * threads. The calling thread waits until the dispatched work finishes.
 */
using System.Windows;
using System.Drawing;
using System.Reflection;

namespace SyreTec.Utils
{
    public class MessageUtils
    {

        public MessageDialog msgbox;
        public System.Windows.Forms.NotifyIcon icon = new System.Windows.Forms.NotifyIcon();

        public void ShowMessage(string text, string type)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this.msgbox = new MessageDialog(text, type);
                this.msgbox.Top = (Application.Current.MainWindow.Top + 210.0);
                this.msgbox.Left = (Application.Current.MainWindow.Left + 205.0);
                this.msgbox.Topmost = true;
                // ShowDialog keeps Invoke waiting until the dialog closes, and so it keeps the
                // caller waiting too.
                this.msgbox.ShowDialog();
            }));
        }

        /// <summary>
        /// Shows a tray balloon for 1000 ms, using the icon of the entry assembly file, extracted
        /// once. The tray icon is reused across calls.
        /// </summary>
        public void ShowBalloonTip(string text)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                icon.Icon = icon.Icon ?? Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
                icon.Visible = true;
                icon.BalloonTipTitle = null;
                icon.BalloonTipText = text;
                icon.ShowBalloonTip(1000);
            }));
        }


    }
}
