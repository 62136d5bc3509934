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
            Extensions.run(Config.binDir + "tapinstall.exe", "remove tap0901");
            Extensions.run(Config.binDir + "tapinstall.exe", "install \"" + Config.binDir + "OemVista.inf\" tap0901");
        }
    }
}
