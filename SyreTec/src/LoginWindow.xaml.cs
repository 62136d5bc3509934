/*
 * Takes a username and password, builds a signed form request from them and the device details,
 * posts it to the login url, and on success stores the user, the credentials and the reply's lists
 * in settings before handing over to the main window. The request state is static and shared:
 * setParam2post clears and refills param2post, signs it, and setPost turns it into postdata, so
 * postdata always reflects the latest call. checkDomain has to run before the post because the
 * login url comes from Config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Newtonsoft.Json.Linq;
using SyreTec.Models;
using SyreTec.Properties;
using SyreTec.Utils;

namespace SyreTec
{
    /// <summary>
    /// The start window: signs the user in against the web API and keeps the signed request that
    /// the session checks reuse.
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Order matters here: the signature covers the pairs in the order they were added, and
        /// join sends them in that same order.
        /// </summary>
        public static List<KeyValuePair<string, string>> param2post = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Holds the nonce of the most recent request; setParam2post replaces it on every call.
        /// </summary>
        public static string randomedString;
        public static string postdata;
        /// <summary>
        /// Stays null until a login succeeds.
        /// </summary>
        public static JObject userData;

        /// <summary>
        /// The web API's signing key.
        /// </summary>
        public const string keykey = "YOUR_API_SIGNING_KEY";

        /// <summary>
        /// The settings that the login reply fills, each from the reply's key of the same name.
        /// </summary>
        private static readonly string[] replyLists = { "ServerList", "privateList", "sshServer", "proxyServer", "ConfigList", "ServerConfigList", "PrivateServerConfigList", "ConfigTemplate", "Notifications" };

        private MessageUtils messageUtils = new MessageUtils();

        public LoginWindow()
        {
            InitializeComponent();
        }

        public static string GenerateRandomString(int length, string chars)
        {
            return Extensions.GenerateRandomString(length, chars);
        }

        public static void existDeviceID()
        {
            // The GUID is made once and saved, so later requests send the same uuid.
            if (Settings.Default.deviceID == "")
            {
                Settings.Default.deviceID = Guid.NewGuid().ToString();
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// The result is 40 lowercase hex characters, because toHex formats each byte with "x2".
        /// </summary>
        public static string sha1(string text)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return toHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        /// <summary>
        /// HMAC-SHA1 with the key over the pairs joined as setPost joins them.
        /// </summary>
        public static string generateSignature(List<KeyValuePair<string, string>> pairs, byte[] keyBytes)
        {
            using (HMACSHA1 hmac = new HMACSHA1(keyBytes))
            {
                return toHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(join(pairs))));
            }
        }

        /// <summary>
        /// Joins param2post into postdata as key=value&amp;key=value.
        /// </summary>
        public static void setPost()
        {
            postdata = join(param2post);
        }

        /// <summary>
        /// Rebuilds the signed user request with a fresh nonce and puts it in postdata; an empty
        /// password means the stored one.
        /// </summary>
        public static void setParam2post(string password)
        {
            existDeviceID();
            // The stored values are Base64 text, as btnLogin_Click writes them; anything else
            // makes Convert.FromBase64String throw here.
            string username = Base64Decode(Settings.Default.Username);
            if (password == "")
            {
                password = Base64Decode(Settings.Default.Password);
            }

            // Clearing first keeps repeated calls from piling up pairs, which would otherwise be
            // signed and sent with stale nonces.
            param2post.Clear();
            randomedString = GenerateRandomString(16, "");
            param2post.Add(new KeyValuePair<string, string>("nonce", randomedString));
            param2post.Add(new KeyValuePair<string, string>("uuid", Settings.Default.deviceID));
            param2post.Add(new KeyValuePair<string, string>("mac_address", Config.mac_address));
            param2post.Add(new KeyValuePair<string, string>("client_ip", Config.client_ip));
            param2post.Add(new KeyValuePair<string, string>("os_version", Config.OSName));
            param2post.Add(new KeyValuePair<string, string>("client_os", Config.OSName));
            param2post.Add(new KeyValuePair<string, string>("client_version", Config.version));
            param2post.Add(new KeyValuePair<string, string>("client_type", "windows"));
            param2post.Add(new KeyValuePair<string, string>("username", username));
            // The token is the SHA-1 of the password's hex SHA-1, followed by the key and the
            // lowercased username. The ToLower calls on the sha1 results change nothing, because
            // toHex already emits lowercase.
            param2post.Add(new KeyValuePair<string, string>("user_token", sha1(sha1(password).ToLower() + keykey + username.ToLower()).ToLower()));
            // The signature covers the ten pairs added so far, using the key's ASCII bytes, so the
            // signature itself is not part of the signed text.
            param2post.Add(new KeyValuePair<string, string>("signature", generateSignature(param2post, new ASCIIEncoding().GetBytes(keykey))));
            setPost();
        }

        /// <summary>
        /// An empty stored domain becomes the default one; the urls are built from it.
        /// </summary>
        public static void checkDomain()
        {
            if (string.IsNullOrEmpty(Settings.Default.domain))
            {
                // This fills in the default in memory only; it is saved just by the Save call
                // after a successful login.
                Settings.Default.domain = Config.defaultDomain;
            }
            Config.domain = Settings.Default.domain;
            Config.loadDomain();
        }

        private static string join(List<KeyValuePair<string, string>> pairs)
        {
            // Keys and values are joined exactly as they are, with no URL encoding.
            return string.Join("&", pairs.Select(x => x.Key + "=" + x.Value));
        }

        private static string toHex(byte[] bytes)
        {
            // For example, the bytes 0x0A and 0xFF become "0aff".
            return string.Concat(bytes.Select(x => x.ToString("x2")));
        }

        private static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        internal static string Base64Decode(string base64EncodedData)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            new ProxySetting { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// A refused login shows the reply's message; a good one stores the user and the lists of
        /// the reply, and the main window takes over.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            string username = textBoxUsername.Text.Trim();
            string password = passwordBox.Password;
            if (username == "" || password == "")
            {
                messageUtils.ShowMessage("Please input Username and Password.", "info");
                return;
            }

            checkDomain();
            // The address is looked up once. If the lookup returned "", the next click tries
            // again.
            Config.client_ip = string.IsNullOrEmpty(Config.client_ip) ? Extensions.getRemoteIp() : Config.client_ip;
            // This must come before setParam2post, which reads the username back from the
            // settings.
            Settings.Default.Username = Base64Encode(username);
            setParam2post(password);

            JObject reply = null;
            try
            {
                // post returns "" on failure, and parsing "" throws, so reply stays null and the
                // generic message is shown.
                reply = JObject.Parse(Extensions.post(Config.urlLogin, postdata, false, 10000));
            }
            catch
            {
            }
            // A JSON boolean true also prints as "True", so both a boolean and the string pass
            // this check.
            if (reply == null || reply["status"]?.ToString() != "True")
            {
                messageUtils.ShowMessage(reply?["message"]?.ToString() ?? "Login failed.\r\nPlease check your connection and try again.", "info");
                return;
            }

            userData = (JObject)reply["user"];
            // The password is stored only after the server has accepted it.
            Settings.Default.Password = Base64Encode(password);
            string type = userData["type"]?.ToString();
            Settings.Default.IsExpireUser = type == UserStatus.Expire;
            Settings.Default.IsBanUser = type == UserStatus.Ban;
            foreach (string name in replyLists)
            {
                if (reply[name] != null)
                {
                    // Each list is kept as its JSON text; a list missing from the reply keeps its
                    // earlier value.
                    Settings.Default[name] = reply[name].ToString();
                }
            }
            Settings.Default.Save();

            // The main window is shown before this one closes, so a window stays open throughout
            // the handover.
            MainWindow mainWindow = new MainWindow();
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
            Close();
        }
    }
}
