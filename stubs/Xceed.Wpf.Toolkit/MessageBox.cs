// Stand-in for the MessageBox of the Xceed WPF toolkit, which no package registry reachable here
// serves: it holds the texts and the close button visibility that tool.customBox sets.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class MessageBox
    {
        public object CancelButtonContent { get; set; }

        public Visibility CloseButtonVisibility { get; set; }

        public object NoButtonContent { get; set; }

        public object YesButtonContent { get; set; }

        public object OkButtonContent { get; set; }

        public string Caption { get; set; }

        public string Text { get; set; }
    }
}
