/*
 * Static values shared across the client: this machine's MAC address, OS, version and
 * architecture, the folders for user config and bundled tools, and the web API urls. The identity
 * fields are read once, when the class is first used, and never change, while domain and the url
 * fields stay writable. loadDomain must run before any url is read, because until then every url
 * is null. It must run again after domain or the login settings change, since the urls are built
 * copies that do not follow later edits.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using SyreTec.Properties;

namespace SyreTec
{
    /// <summary>
    /// Values of this machine and the web API's urls, which loadDomain builds from domain.
    /// </summary>
    static class Config
    {
        public const string defaultDomain = "api.vpnprovider.example";

        public static string domain = defaultDomain;

        public static string client_ip = string.Empty;

        /// <summary>
        /// Takes the first adapter that is up and not loopback, in the order Windows lists them;
        /// its address is hex digits without separators, e.g. "001A2B3C4D5E", and with no such
        /// adapter the value is "".
        /// </summary>
        public static readonly string mac_address = NetworkInterface.GetAllNetworkInterfaces()
            .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(x => x.GetPhysicalAddress().ToString())
            .FirstOrDefault() ?? string.Empty;

        public static readonly string OSName = Environment.OSVersion.VersionString;

        public static readonly string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static readonly string userAgent = "SyreTec/" + version;

        /// <summary>
        /// Follows the OS, not the process, so a 32-bit build running on 64-bit Windows still picks
        /// the x64 tools.
        /// </summary>
        public static readonly string architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";

        public static readonly string configDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SyreTec\config";

        /// <summary>
        /// The folder of the bundled tools (openvpn.exe, plink.exe, tapinstall.exe).
        /// </summary>
        public static readonly string binDir = string.Format("{0}\\app\\bin\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, architecture);

        public static readonly string sshTunnelFile = binDir + "plink.exe";

        public static string urlLogin;
        public static string urlSessionConnect;
        public static string urlCheckSession;
        public static string urlDisconnect;
        public static string urlUserinfo;
        public static string urlSmartlogin;
        public static string urlPayment;
        public static string urlClientIp;

        /// <summary>
        /// The urls start with https:// or http:// and domain, or with the chosen alternate url when
        /// the alternate login server is on.
        /// </summary>
        public static void loadDomain()
        {
            string site = (Settings.Default.UseHttpsLogin ? "https://" : "http://") + domain;
            if (Settings.Default.UseChangeserver)
            {
                // The alternate url replaces both scheme and domain; trimming its trailing '/'
                // avoids a "//" before each path, and an empty value leaves bare paths such as
                // "/api/login".
                site = Settings.Default.UseAlterUrl.TrimEnd('/');
            }

            urlLogin = site + "/api/login";
            urlSessionConnect = site + "/api/session/connect";
            urlCheckSession = site + "/api/session/check";
            urlDisconnect = site + "/api/session/disconnect";
            urlUserinfo = site + "/api/user/info";
            urlSmartlogin = site + "/api/smartlogin";
            urlPayment = site + "/payment";
            urlClientIp = site + "/api/ip";
        }
    }
}
