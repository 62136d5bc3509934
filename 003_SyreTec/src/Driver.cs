using System;

namespace SyreTec
{
    /// <summary>
    /// The TAP adapter that OpenVPN needs, handled by tapinstall.exe from app\bin\&lt;architecture&gt;.
    /// </summary>
    static class Driver
    {
        /// <summary>
        /// Removes the TAP adapter and installs it again, waiting for each step.
        /// </summary>
        public static void reinstallTapAdapter()
        {
            string dir = string.Format("{0}\\app\\bin\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, Config.architecture);
            Extensions.run(dir + "tapinstall.exe", "remove tap0901");
            Extensions.run(dir + "tapinstall.exe", "install \"" + dir + "OemVista.inf\" tap0901");
        }
    }
}
