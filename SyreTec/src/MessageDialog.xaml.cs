/*
 * Shows a draggable WPF dialog with a message and either a single OK button (type "info") or
 * Yes/No buttons (any other type). Yes and No set DialogResult to true or false before closing. OK
 * closes without setting it. Pressing Return triggers OK or Yes according to the stored type.
 */
using System.Windows;
using System.Windows.Input;

namespace SyreTec {
    /// <summary>
    /// Logica di interazione per MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : Window {
        /// <summary>
        /// Any value other than "info" selects the question layout, both here and in the Return key
        /// handling.
        /// </summary>
        private string typedialog = "info";

        public MessageDialog(string message, string type) {
            try {
                InitializeComponent();

                txtMessage.Text = message;
                typedialog = type;

                if(type == "info") {
                    buttonInfo.Visibility = Visibility.Visible;
                    buttonQuestion.Visibility = Visibility.Hidden;
                }
                else {
                    buttonQuestion.Visibility = Visibility.Visible;
                    buttonInfo.Visibility = Visibility.Hidden;
                }
            }
            catch { }
        }


        void Yes_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }

        void No_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        void OK_Click(object sender, RoutedEventArgs e) {
            // DialogResult is left unset here, unlike the Yes and No handlers.
            Close();
        }

        void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                // DragMove only works while the left button is held, hence the check.
                if(e.ChangedButton == MouseButton.Left) {
                    DragMove();
                }
            }
            catch { }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            try {
                // This reads the live keyboard state rather than e.Key.
                if(Keyboard.IsKeyDown(Key.Return)) {
                    if(typedialog == "info") {
                        OK_Click(this, null);
                    }
                    else {
                        Yes_Click(this, null);
                    }
                }
            }
            catch { }
        }
    }
}
