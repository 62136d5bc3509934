using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using SyreTec.Properties;

namespace SyreTec
{
    /// <summary>
    /// Requests to the web API and the Windows commands the connections run.
    /// </summary>
    static class Extensions
    {
        private const string letterAndDigit = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Sends data form-encoded and returns the reply body, or "" on any failure. Unless direct,
        /// it goes through the internal proxy of the smart login when that is on.
        /// </summary>
        public static string post(string url, string data, bool direct, int timeout)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.UserAgent = Config.userAgent;
                request.Timeout = timeout;
                if (!direct && Settings.Default.UseInternalProxy)
                {
                    request.Proxy = new WebProxy(Settings.Default.internalProxyAddress, Convert.ToInt32(Settings.Default.internalProxyPort))
                    {
                        Credentials = new NetworkCredential(Settings.Default.internalProxyUser, Settings.Default.internalProxyPassword)
                    };
                }
                byte[] body = Encoding.UTF8.GetBytes(data);
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The client's address as the web API sees it, or "" on failure.
        /// </summary>
        public static string getRemoteIp()
        {
            return post(Config.urlClientIp, string.Empty, false, 5000).Trim();
        }

        /// <summary>
        /// Random characters from chars; "" means letters and digits.
        /// </summary>
        public static string GenerateRandomString(int length, string chars = "")
        {
            if (string.IsNullOrEmpty(chars))
            {
                chars = letterAndDigit;
            }
            byte[] bytes = new byte[length];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            StringBuilder builder = new StringBuilder(length);
            foreach (byte b in bytes)
            {
                builder.Append(chars[b % chars.Length]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Removes the route to ip; an empty mask leaves the mask out.
        /// </summary>
        public static void routeDelete(string ip, string mask)
        {
            run("route", "delete " + ip + (string.IsNullOrEmpty(mask) ? "" : " mask " + mask));
        }

        /// <summary>
        /// Turns IPv6 off on every network adapter.
        /// </summary>
        public static void IPV6support()
        {
            run("powershell", "-NoProfile -Command \"Disable-NetAdapterBinding -Name '*' -ComponentID ms_tcpip6\"");
        }

        /// <summary>
        /// Runs a command without a window and waits for it; a command that can't start is ignored.
        /// </summary>
        public static void run(string fileName, string arguments)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                }
            }
            catch
            {
            }
        }
    }
}
