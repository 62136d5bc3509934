/*
 * Keeps the login session alive by posting a signed check to the server on a timer and reacting to
 * the status it returns. Each check runs on a BackgroundWorker. RunBackgroundWorker starts a check
 * at once and restarts the timer, and each tick starts another check unless one is still running.
 * The first post goes to the session-connect URL and later ones go to the check URL, because
 * isConnected is set after a post returns. Finished checks flag expired, banned or
 * password-changed accounts in settings, stop the timer, and raise WorkerCompleted.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Threading;
using SyreTec.Models;
using SyreTec.Properties;
using SyreTec.Utils;

namespace SyreTec.UseCases
{
    internal class SessionUseCase
    {
        /// <summary>
        /// Holds the latest reply: the status string after parsing, the raw text of a short reply,
        /// or empty after an exception.
        /// </summary>
        public string replyData = string.Empty;
        /// <summary>
        /// Set true once a post returns without throwing, and reset by SessionDisconnect; it
        /// chooses between the connect and check URLs.
        /// </summary>
        public bool isConnected = false;
        public event EventHandler WorkerCompleted;

        private MessageUtils messageUtils = new MessageUtils();
        private DispatcherTimer timer;
        private BackgroundWorker worker;

        public SessionUseCase()
        {
            timer = new DispatcherTimer();
            timer.Tick += timer_Tick;
            // sessionTime is read as seconds, so "30" gives a tick every 30 seconds; a non-numeric
            // value makes the constructor throw.
            timer.Interval = new TimeSpan(0, 0, Convert.ToInt32(Settings.Default.sessionTime));

            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        public void RunBackgroundWorker()
        {
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
                // Stopping and then starting the timer resets it, so the next tick comes a full
                // interval after this immediate check. A call made while a check is running does
                // nothing, not even restart the timer.
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// A tick that comes while a check is still running is skipped.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        public void CancelBackgroundWorker()
        {
            if (worker.IsBusy)
            {
                // CancelAsync only sets CancellationPending, and DoWork checks it only at its
                // start. A post already under way still finishes, and its result is handled
                // normally.
                worker.CancelAsync();
            }
        }
        /// <summary>
        /// Rebuilds the shared LoginWindow.param2post from scratch with a fresh 16-character nonce.
        /// The signature is computed over every pair added before it, so it must stay last.
        /// </summary>
        private void SetParam2post_Checksess()
        {
            LoginWindow.param2post.Clear();
            LoginWindow.randomedString = LoginWindow.GenerateRandomString(16, "");

            LoginWindow.param2post.Add(new KeyValuePair<string, string>("mac_address", Config.mac_address));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("server_ip", ConnectionData.GetServerIP()));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("client_ip", Config.client_ip));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("connect_type", (ConnectionData.GetProtocol() == Protocol.ikev2 ? "ikev2" : "openvpn")));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("connect_port", ConnectionData.GetPort()));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("connect_proto", ConnectionData.GetProtocol()));
            // Runs only when deviceID is empty, and always before uuid reads that setting below.
            if (Settings.Default.deviceID == "")
            {
                LoginWindow.existDeviceID();
            }
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("os_version", Config.OSName));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("client_os", Config.OSName));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("client_version", Config.version));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("client_type", "windows"));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("nonce", LoginWindow.randomedString));
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("uuid", Settings.Default.deviceID));
            // The token is the lowercase SHA-1 of three parts: the lowercase SHA-1 of the decoded
            // password, then keykey, then the lowercased decoded username. Invalid Base64 in
            // either setting throws FormatException.
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("user_token", LoginWindow.sha1(LoginWindow.sha1(Base64Decode(Settings.Default.Password)).ToLower() + LoginWindow.keykey + Base64Decode(Settings.Default.Username).ToLower()).ToLower()));
            var bytes = new ASCIIEncoding().GetBytes(LoginWindow.keykey);
            // Signs every pair added so far, using the ASCII bytes of keykey.
            LoginWindow.param2post.Add(new KeyValuePair<string, string>("signature", LoginWindow.generateSignature(LoginWindow.param2post, bytes)));
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // The remote IP is looked up only once; later checks reuse the cached
                // Config.client_ip.
                Config.client_ip = string.IsNullOrEmpty(Config.client_ip) ? Extensions.getRemoteIp() : Config.client_ip;
                SetParam2post_Checksess();
                LoginWindow.setPost();
                // While isConnected is false, the check goes to the session-connect URL instead of
                // the check URL.
                this.replyData = Extensions.post(!isConnected ? Config.urlSessionConnect : Config.urlCheckSession, LoginWindow.postdata, false, 10000);
                isConnected = true;

                // Replies of three characters or fewer are left as they are, not parsed as JSON;
                // on success replyData holds only the status value.
                if (!string.IsNullOrEmpty(replyData) && replyData.Length > 3)
                {
                    JObject o = JObject.Parse(replyData);
                    replyData = o["status"].ToString();
                    // A JSON boolean true becomes "True" through ToString, so this warning appears
                    // only when the status is true and the user's confirm value is "0".
                    if (replyData == "True" && LoginWindow.userData["confirm"].ToString() == "0")
                    {
                        messageUtils.ShowMessage("Your account not confirmed \nPlease check your E-mail.", "info");
                    }
                }

            }
            catch (Exception)
            {
                // Any failure empties replyData, such as a missing status key, bad JSON or a
                // failed post, so the completion handler matches no code. If the post itself threw
                // before any post had returned, isConnected stays false and no event is raised.
                replyData = string.Empty;
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run skips everything, including the settings save and the event.
            if (e.Cancelled) { return; }
            // Each matching code sets its settings flag and stops the timer so no more checks run;
            // any other reply leaves the timer running.
            switch (replyData)
            {
                case ErrorCode.ExpireUser:
                    Settings.Default.IsExpireUser = true;
                    timer.Stop();
                    break;
                case ErrorCode.PasswordChange:
                    Settings.Default.IsPasswordChange = true;
                    timer.Stop();
                    break;
                case ErrorCode.BanUser:
                    Settings.Default.IsBanUser = true;
                    timer.Stop();
                    break;
            }

            Settings.Default.Save();

            // The event is raised only after at least one post has returned. Its sender is a
            // DataSender holding the reply, not this object.
            if (isConnected)
            {
                DataSender dataSender = new DataSender { returnData = replyData, isConnected = isConnected };
                WorkerCompleted?.Invoke(dataSender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs on the caller's thread and leaves a running worker alone. Resetting isConnected
        /// sends the next check to the connect URL.
        /// </summary>
        public void SessionDisconnect()
        {
            timer.Stop();
            isConnected = false;
            LoginWindow.setParam2post("");
            Extensions.post(Config.urlDisconnect, LoginWindow.postdata, false, 5000);
        }

        private string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Clears the password-changed flag, then runs one synchronous check and sets it back if
        /// the reply's status is code 102.
        /// </summary>
        public void SetPasswordChange()
        {
            Config.client_ip = string.IsNullOrEmpty(Config.client_ip) ? Extensions.getRemoteIp() : Config.client_ip;
            Settings.Default.IsPasswordChange = false;
            SetParam2post_Checksess();
            LoginWindow.setPost();
            // Posts straight to the check URL on the calling thread, outside the worker, and
            // leaves isConnected and the timer unchanged.
            replyData = Extensions.post(Config.urlCheckSession, LoginWindow.postdata, false, 10000);
            try
            {
                // As in worker_DoWork, only a reply longer than three characters is JSON.
                if (replyData.Length > 3)
                {
                    replyData = JObject.Parse(replyData)["status"].ToString();
                }
            }
            catch (Exception) { }

            if (replyData == ErrorCode.PasswordChange)
            {
                Settings.Default.IsPasswordChange = true;
            }

            Settings.Default.Save();
        }
    }



}
