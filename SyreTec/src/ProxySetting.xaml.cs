/*
 * Lets the user choose how the client reaches its server, and stores the choice in application
 * settings: a manual HTTP proxy with optional credentials, an internal proxy, HTTPS, and either a
 * typed domain or a named server picked from a list. On load, the window fills the server list
 * from the stored JSON and fetches fresh domain and proxy data on a background worker. It
 * refreshes the list when that fetch finishes, then copies the stored settings into the controls.
 * Checkbox handlers keep two pairs of options mutually exclusive: the manual and internal proxy,
 * and the manual domain and the server list. Saving validates the proxy input, writes the settings
 * and reloads the domain into Config.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SyreTec
{
    /// <summary>
    /// Interaction logic for ProxySetting.xaml
    /// </summary>
    public partial class ProxySetting : System.Windows.Window
    {
        /// <summary>
        /// Holds the last validation dialog opened by btnSave_Click; it is replaced each time a
        /// message is shown.
        /// </summary>
        public MessageDialog msgbox;
     
        public ProxySetting()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Runs load_smartlogin off the UI thread; its handlers are attached in Window_Loaded.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must exist before the worker starts, because setParam2post_smartlogin clears and
                // refills this shared static list.
                param2post = new List<KeyValuePair<string, string>>();
                // An exception here or in any later call jumps to the empty catch, so every step
                // after the failing one is skipped, including the worker start and loadSet.
                LoginWindow.checkDomain();//Check Null Domain
                // Fills the server list from the stored setting first, so the window shows the
                // cached entries while the worker fetches new ones.
                LoadAlterDomain();

                worker.DoWork += worker_DoWork;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                worker.RunWorkerAsync();
                // Runs while the worker may still be writing settings, so the controls reflect the
                // values stored before this load.
                loadSet();
            }
            catch
            {

            }
           
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
                load_smartlogin();
        }

        /// <summary>
        /// The worker was started on the UI thread, so this handler runs there too and can rebuild
        /// the combo box from the AlternateDomain value the worker just stored.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadAlterDomain();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Set from the HTTPS checkbox each time settings are saved; being static, the value
        /// remains after the window closes.
        /// </summary>
        public static bool checkuseHttps; 
        /// <summary>
        /// Rebuilds param2post as nonce, client_type, client_os and client_version, then appends a
        /// signature computed over those four pairs, keyed with the ASCII bytes of
        /// LoginWindow.keykey. The signature is appended last, so it is computed before the list
        /// contains it. A failure part way leaves the list partly filled, and setPost still
        /// serialises whatever the list holds.
        /// </summary>
        private void setParam2post_smartlogin()
        {
            try
            {
                param2post.Clear();
                // A fresh 16-character nonce for each request, also kept in the static
                // randomedString.
                randomedString = LoginWindow.GenerateRandomString(16, "");
                param2post.Add(new KeyValuePair<string, string>("nonce", randomedString));

                var keyBytes = new ASCIIEncoding().GetBytes(LoginWindow.keykey);

                param2post.Add(new KeyValuePair<string, string>("client_type", "windows"));

                param2post.Add(new KeyValuePair<string, string>("client_os", Config.OSName));

                param2post.Add(new KeyValuePair<string, string>("client_version", Config.version));

                param2post.Add(new KeyValuePair<string, string>("signature", LoginWindow.generateSignature(param2post, keyBytes)));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs on the worker thread. It posts the signed form to Config.urlSmartlogin and stores
        /// data from the reply only when the reply is non-empty and contains the text "proxy". The
        /// reply's domain field is later parsed as an array of objects with name and url. Its proxy
        /// field is parsed here as an object with ip, port, username and password.
        /// </summary>
        private void load_smartlogin()
        {
            try
            {
                setPost();
                string smartlogin = Extensions.post(Config.urlSmartlogin, postdata, true, 5000);
                if (smartlogin != "" && smartlogin.Contains("proxy"))
                {
                    JObject json = JObject.Parse(smartlogin);
                    // Kept as raw JSON text; LoadAlterDomain and loadChangedomain parse it again
                    // when needed.
                    Properties.Settings.Default.AlternateDomain = json["domain"].ToString();
                    Properties.Settings.Default.ProxyLogin = json["proxy"].ToString();
                    JObject jsonProxy = JObject.Parse(json["proxy"].ToString());
                    Properties.Settings.Default.internalProxyAddress = jsonProxy["ip"].ToString();
                    Properties.Settings.Default.internalProxyPort = jsonProxy["port"].ToString();
                    Properties.Settings.Default.internalProxyUser = jsonProxy["username"].ToString();
                    Properties.Settings.Default.internalProxyPassword = jsonProxy["password"].ToString();
                    // Reached only if every field above exists. A missing field makes ToString
                    // throw and the catch swallows it, so the values already assigned stay in
                    // memory without being saved here.
                    Properties.Settings.Default.Save();

                }
            }
            catch
            {

            }
        }
        public static List<KeyValuePair<string, string>> param2post;
        public static string randomedString;

        /// <summary>
        /// The form body built by setPost and sent by load_smartlogin.
        /// </summary>
        public static string postdata;

        /// <summary>
        /// Joins the pairs as key=value separated by ampersands, in list order, writing the values
        /// as they are. For example, nonce=N followed by client_type=windows gives
        /// "nonce=N&amp;client_type=windows". An empty list leaves postdata empty.
        /// </summary>
        public void setPost()
        {
            setParam2post_smartlogin();
            postdata = string.Empty;
            int count = 1;
            foreach (var item in param2post)
            {
                // Only the first pair is written without a leading ampersand.
                if (count == 1)
                {
                    postdata = postdata + item.Key + "=" + item.Value;
                }
                else
                {
                    postdata = postdata + "&" + item.Key + "=" + item.Value;
                }
                count++;
            }

        }

        #region --Proxy setting--
        /// <summary>
        /// Turning on the manual proxy turns off the internal proxy, and that box's own Checked
        /// handler does the reverse.
        /// </summary>
        private void checkboxUseProxy_Checked(object sender, RoutedEventArgs e)
        {
            textBoxProxyAdress.Visibility = textBoxProxyPort.Visibility = Visibility.Visible;
            checkboxUseInternalProxy.IsChecked = false;
            textBoxProxyAdress.Focus();
            blockProxy.IsEnabled = true;
            blockProxy.Opacity = 1.0;
            // With authentication off, the credential labels are dimmed rather than hidden.
            if(checkboxUseProxyAuthen.IsChecked == false)
            {
                authenUser.Opacity = authenPass.Opacity = 0.4;
            }
            else
            {
                textBoxProxyUsername.Visibility = textBoxProxyPassword.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Hides the four proxy fields but keeps their text and the authentication checkbox, so
        /// checking the box again brings back the earlier entries.
        /// </summary>
        private void checkboxUseProxy_Unchecked(object sender, RoutedEventArgs e)
        {
            textBoxProxyPort.Visibility = textBoxProxyAdress.Visibility =  textBoxProxyUsername.Visibility = textBoxProxyPassword.Visibility = System.Windows.Visibility.Hidden;
            blockProxy.IsEnabled = false;
            blockProxy.Opacity = 0.6;
            authenUser.Opacity = 1.0;
            authenPass.Opacity = 1.0;

        }
        private void checkboxUseProxyAuthen_Checked(object sender, RoutedEventArgs e)
        {
            textBoxProxyUsername.Visibility = textBoxProxyPassword.Visibility = Visibility.Visible;
            authenUser.IsEnabled = authenPass.IsEnabled = true;
            textBoxProxyUsername.IsEnabled = textBoxProxyPassword.IsEnabled = true;
            authenUser.Opacity = 1.0;
            authenPass.Opacity = 1.0;
        }
        /// <summary>
        /// The hidden fields keep their text; btnSave_Click stores empty credentials while this box
        /// is off.
        /// </summary>
        private void checkboxUseProxyAuthen_Unchecked(object sender, RoutedEventArgs e)
        {
            textBoxProxyUsername.Visibility = textBoxProxyPassword.Visibility = Visibility.Hidden;
            authenUser.IsEnabled = authenPass.IsEnabled = false;
            textBoxProxyUsername.IsEnabled = textBoxProxyPassword.IsEnabled = false;
            authenUser.Opacity = 0.4;
            authenPass.Opacity = 0.4;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region --ChangeAlterDomain--
        /// <summary>
        /// Manual domain and server-list login exclude each other, because each Checked handler
        /// unchecks the other box.
        /// </summary>
        private void checkboxUseManualDomain_Checked(object sender, RoutedEventArgs e)
        {
            usedomain.Visibility = Visibility.Visible;
            checkboxUseServerLogin.IsChecked = false;
            textBoxDomain.Focus();
        }

        private void checkboxUseManualDomain_Unchecked(object sender, RoutedEventArgs e)
        {
            usedomain.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Copies stored settings into the controls. Setting IsChecked raises the Checked handlers,
        /// so their exclusions apply here too. If UseManualDomain and UseChangeserver are both
        /// stored true, the later server-login assignment unchecks the manual-domain box. A stored
        /// UseProxy unchecks the internal-proxy box once checkboxUseProxy is set further down.
        /// </summary>
        private void loadSet()
        {

            checkboxUseHttps.IsChecked = Properties.Settings.Default.UseHttpsLogin;
            checkboxUseManualDomain.IsChecked = Properties.Settings.Default.UseManualDomain;
            checkboxUseServerLogin.IsChecked = Properties.Settings.Default.UseChangeserver;
            checkboxUseInternalProxy.IsChecked = Properties.Settings.Default.UseInternalProxy;

            //Manual domain
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Called from the UI thread, so the dispatcher runs this block at once. The stored
                // flag, not the checkbox state, decides whether the domain box is shown, and the
                // default domain appears as an empty field.
                if (Properties.Settings.Default.UseManualDomain == true)
                {
                    textBoxDomain.Text = Properties.Settings.Default.domain != Config.defaultDomain ? Properties.Settings.Default.domain : string.Empty;
                    usedomain.Visibility = Visibility.Visible;
                }
            }));
      
            //Proxy
            if (Properties.Settings.Default.UseProxy == true)
            {
                textBoxProxyPort.IsEnabled = textBoxProxyAdress.IsEnabled = textBoxProxyUsername.IsEnabled = checkboxUseProxyAuthen.IsEnabled = textBoxProxyPassword.IsEnabled = true;
                textBoxProxyPort.Visibility = textBoxProxyAdress.Visibility = Visibility.Visible;
                checkboxUseProxy.IsChecked = true;
                textBoxProxyAdress.Text = Properties.Settings.Default.HttpProxyAddress;
                textBoxProxyPort.Text = Properties.Settings.Default.HttpProxyPort;
                checkboxUseProxyAuthen.IsChecked = Properties.Settings.Default.HttpProxyIsAuthen;
                if(Properties.Settings.Default.HttpProxyIsAuthen == true)
                {
                    textBoxProxyUsername.Visibility = textBoxProxyPassword.Visibility = Visibility.Visible;
                    textBoxProxyUsername.Text = Properties.Settings.Default.HttpProxyUsername;
                    textBoxProxyPassword.Text = Properties.Settings.Default.HttpProxyPassword;
                }
            }
            else
            {
                // Only the controls are cleared; the stored address, port and credentials are left
                // as they were.
                textBoxProxyPort.Visibility = textBoxProxyAdress.Visibility = textBoxProxyUsername.Visibility = textBoxProxyPassword.Visibility = System.Windows.Visibility.Hidden;
                textBoxProxyAdress.Text = textBoxProxyPort.Text = textBoxProxyUsername.Text = textBoxProxyPassword.Text = "";
                checkboxUseProxyAuthen.IsChecked = false;
            }

        }
        /// <summary>
        /// Copies the four option flags into settings before validating the proxy fields. If
        /// validation fails, the method returns with those flags changed in memory but not saved,
        /// and the window stays open.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {

            Properties.Settings.Default.UseHttpsLogin = (bool)checkboxUseHttps.IsChecked;
            Properties.Settings.Default.UseManualDomain = (bool)checkboxUseManualDomain.IsChecked;
            Properties.Settings.Default.UseInternalProxy = (bool)checkboxUseInternalProxy.IsChecked;
            Properties.Settings.Default.UseChangeserver = (bool)checkboxUseServerLogin.IsChecked;


            //Proxy Save
            if (checkboxUseProxy.IsChecked == true)
            {
                // For example, a checked proxy with an address but an empty port shows the first
                // message and stops here.
                if (textBoxProxyAdress.Text == "" || textBoxProxyPort.Text == "")
                {
                    msgbox = new MessageDialog("Please input Address and Port.", "info");
                    msgbox.Top = this.Top + 120;
                    msgbox.Left = this.Left + 80;
                    msgbox.ShowDialog();
                    return;
                }
                else if (checkboxUseProxyAuthen.IsChecked == true && (textBoxProxyUsername.Text == "" || textBoxProxyPassword.Text == ""))
                {
                    msgbox = new MessageDialog("Please input Username and Password.", "info");
                    msgbox.Top = this.Top + 120;
                    msgbox.Left = this.Left + 80;
                    msgbox.ShowDialog();
                    return;
                }
                else
                {
                    if (checkboxUseProxyAuthen.IsChecked == true)
                    {
                        Properties.Settings.Default.HttpProxyUsername = textBoxProxyUsername.Text;
                        Properties.Settings.Default.HttpProxyPassword = textBoxProxyPassword.Text;
                    }
                    else
                    {
                        Properties.Settings.Default.HttpProxyUsername = "";
                        Properties.Settings.Default.HttpProxyPassword = "";
                    }
                    Properties.Settings.Default.UseProxy = (bool)checkboxUseProxy.IsChecked;
                    Properties.Settings.Default.HttpProxyIsAuthen = (bool)checkboxUseProxyAuthen.IsChecked;
                    Properties.Settings.Default.HttpProxyAddress = textBoxProxyAdress.Text;
                    Properties.Settings.Default.HttpProxyPort = textBoxProxyPort.Text;
                }

            }
            else
            {
                // The address, port and credentials stay stored; only the flag is turned off.
                Properties.Settings.Default.UseProxy = false;
            }

            // An empty entry, or the default domain, keeps the previously stored domain.
            if ((bool)checkboxUseManualDomain.IsChecked == true)
            {
                if (textBoxDomain.Text != "" && textBoxDomain.Text != Config.defaultDomain)
                {
                    Properties.Settings.Default.domain = textBoxDomain.Text.Trim();
                }
            }
            // With neither a manual domain nor a server chosen, the domain falls back to
            // Config.defaultDomain. With server login on, the domain is left as it was and the
            // choice goes to useAlterdomain and UseAlterUrl instead.
            if ((bool)checkboxUseManualDomain.IsChecked == false)
            {
                if ((bool)checkboxUseServerLogin.IsChecked == false)
                {
                    Properties.Settings.Default.domain = Config.defaultDomain;
                }
            }
            if ((bool)checkboxUseServerLogin.IsChecked == true)
            {
                // SelectedItem is null when the list is empty; the stored name is then empty.
                Properties.Settings.Default.useAlterdomain = Convert.ToString(comboBoxchServer.SelectedItem);
                // Runs before the Save below, so the UseAlterUrl it sets is saved in the same
                // call.
                loadChangedomain();
            }
            checkuseHttps = (bool)checkboxUseHttps.IsChecked;
            Properties.Settings.Default.Save();
            // Config is updated after saving, from the stored value rather than from the text box.
            Config.domain = Properties.Settings.Default.domain;
            Config.loadDomain();
            this.Close();
        }
        /// <summary>
        /// Finds the stored server entry whose name matches the selected item and copies its url
        /// into UseAlterUrl. With several matches the last one wins, and with none the setting is
        /// unchanged. A null selection or a missing field throws, and the catch swallows it.
        /// </summary>
        private void loadChangedomain()
        {
            try
            {
                var alternateDomains = JArray.Parse(Properties.Settings.Default.AlternateDomain);
                foreach (var item in alternateDomains)
                {
                    var itemUrl = item.SelectToken("url");
                    if (item.SelectToken("name").ToString() == comboBoxchServer.SelectedItem.ToString())
                    {
                        Properties.Settings.Default.UseAlterUrl = itemUrl.ToString();

                    }

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Rebuilds the server list from the stored JSON array and reselects the stored
        /// useAlterdomain name, falling back to index 0. Parsing comes before Clear, so an
        /// unparsable setting leaves the previous items in place and the catch sets index 0.
        /// </summary>
        private void LoadAlterDomain()
        {
            try
            {
                string domainAlter = Properties.Settings.Default.AlternateDomain;

                var alternateDomains = JArray.Parse(domainAlter);
                comboBoxchServer.Items.Clear();
                foreach (var item in alternateDomains)
                {
                    var itemName = item.SelectToken("name");

                    comboBoxchServer.Items.Add(itemName.ToString());
                }
                if (comboBoxchServer.Items.IndexOf(Properties.Settings.Default.useAlterdomain) >= 0)
                {
                    comboBoxchServer.SelectedIndex = comboBoxchServer.Items.IndexOf(Properties.Settings.Default.useAlterdomain);
                }
                else
                {
                    comboBoxchServer.SelectedIndex = 0;
                }
            }
            catch
            {
                comboBoxchServer.SelectedIndex = 0;
            }
        }




        /// <summary>
        /// Enables the server list and clears the manual domain, the counterpart of
        /// checkboxUseManualDomain_Checked.
        /// </summary>
        private void checkboxUseServerLogin_Checked(object sender, RoutedEventArgs e)
        {
            comboBoxchServer.IsEnabled = true;
            checkboxUseManualDomain.IsChecked = false;
        }

        private void checkboxUseServerLogin_Unchecked(object sender, RoutedEventArgs e)
        {
            comboBoxchServer.IsEnabled = false;
        }
        #endregion


        /// <summary>
        /// Only the Checked side is handled; unchecking the internal proxy changes no other
        /// control.
        /// </summary>
        private void checkboxUseInternalProxy_Checked(object sender, RoutedEventArgs e)
        {
            checkboxUseProxy.IsChecked = false;
        }
    }
}
