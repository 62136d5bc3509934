using System.Threading;
using System.Windows;

namespace SingleInstance
{
    /// <summary>
    /// Keeps one client running per user session.
    /// </summary>
    public static class SingleApplication
    {
        private static Mutex mutex;

        /// <summary>
        /// The first instance shows the window; a later one shuts itself down.
        /// </summary>
        public static void Run(Window window)
        {
            bool createdNew;
            mutex = new Mutex(true, "SyreTec.SingleInstance", out createdNew);
            if (createdNew)
            {
                window.Show();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }
    }
}
