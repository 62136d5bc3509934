/*
 * Connects and disconnects an IKEv2 VPN through a Windows RAS phone-book entry and the rasdial.exe
 * tool, and reports status and logs through an IVPNCommon. Connect works as a toggle. From
 * Disconnect, it rebuilds the phone-book entry, starts rasdial with the stored credentials, and
 * waits on a BackgroundWorker whose completion turns the exit code into a status. From any other
 * status, it runs Disconnect on a worker. The process field links the dial that Connect starts to
 * that exit-code check.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using SyreTec.Models;
using SyreTec.Properties;
using DotRas;
using Microsoft.Win32;

namespace SyreTec.VpnServices.IKEv2
{
    public class IKEv2Process : IConnection
    {
        private IVPNCommon _vpnCommon;
        private Process process = new Process();
        private RasPhoneBook rasPhoneBook;
        private RasEntry entry;
        /// <summary>
        /// The same name is used for the phone-book entry and as rasdial's connection argument, so
        /// the two must match.
        /// </summary>
        private readonly string connectionName = "SyreTec(IKEv2)";

        public IKEv2Process()
        {
        }

        private Process[] GetProcessByName()
        {
            // Finds every running rasdial process, not only the ones started here. KillIKEv2 ends
            // each of them.
            return Process.GetProcessesByName("rasdial");
        }

        private void KillIKEv2()
        {
            foreach (Process process in GetProcessByName())
            {
                process.Kill();
            }
        }

        public void Connect(IVPNCommon vpnCommon)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _vpnCommon = vpnCommon;
                // Any status other than Disconnect, such as Connecting or Connected, takes the
                // disconnect branch.
                if (_vpnCommon.GetStatus() == VpnStatus.Disconnect)
                {
                    _vpnCommon.SetStatus(VpnStatus.Connecting);
                    _vpnCommon.WriteLogs(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), false);
                    _vpnCommon.WriteLogs("SyreTec Version : " + FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion, false);
                    _vpnCommon.WriteLogs("Starting Connection IKEv2: " + ConnectionData.GetServerName(), false);
                    ChangeRegistryConfig();
                    // Running rasdial processes are captured before the entry is rebuilt. They are
                    // killed only afterwards, just before the new dial starts.
                    Process[] runningDials = GetProcessByName();
                    OpenRasPhoneBook();
                    // The existing entry with the same name is removed first. If removal throws,
                    // nothing is dialed and the status stays Connecting.
                    if (DeleteRasPhoneBook())
                    {
                        AddRasPhoneBook(GetEntry());
                        if (runningDials.Length > 0)
                        {
                            KillIKEv2();
                        }
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.FileName = "rasdial.exe";
                        // Each argument is quoted so that a name or credential containing spaces
                        // or quotes reaches rasdial as a single argument.
                        process.StartInfo.Arguments = QuoteArgument(connectionName) + " " + QuoteArgument(ConnectionData.GetConnectionData().Username) + " " + QuoteArgument(ConnectionData.GetConnectionData().Password);
                        process.OutputDataReceived += outputDataReceived;
                        process.ErrorDataReceived += outputDataReceived;
                        process.StartInfo.RedirectStandardError = true;
                        process.Start();
                        // The wait for rasdial runs on a worker so that the UI thread is not
                        // blocked. The worker is started on the UI thread, so its completion
                        // handler runs back there.
                        BackgroundWorker backgroundWorker = new BackgroundWorker
                        {
                            WorkerSupportsCancellation = true
                        };
                        backgroundWorker.DoWork += bg_waitforexit_dowork;
                        backgroundWorker.RunWorkerCompleted += bg_waitforexit_complete;
                        backgroundWorker.RunWorkerAsync();
                    }
                }
                else
                {
                    // Disconnect blocks until rasdial /d exits, which is why it runs on a worker.
                    BackgroundWorker backgroundWorker = new BackgroundWorker
                    {
                        WorkerSupportsCancellation = true
                    };
                    backgroundWorker.DoWork += bg_disconnect_dowork;
                    backgroundWorker.RunWorkerAsync();
                }
            }));
        }

        /// <summary>
        /// Quotes a value for Windows command-line parsing. Backslashes stay literal unless they
        /// come before a quote or the closing quote. For example, a"b becomes "a\"b", and c\
        /// becomes "c\\". An empty or null value becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // A run of n backslashes before a quote becomes 2n+1. The 2n backslashes stand
                    // for the n literal ones, and the extra one escapes the quote.
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }
                backslashes = 0;
                builder.Append(c);
            }
            // Trailing backslashes are doubled so they are read as literal characters and do not
            // escape the closing quote.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Blocks the caller until rasdial exits. It uses its own local Process and leaves the
        /// process field from Connect untouched.
        /// </summary>
        public void Disconnect()
        {
            _vpnCommon.SetStatus(VpnStatus.Disconnecting);
            Process process = new Process();
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = "rasdial.exe";
            process.StartInfo.Arguments = connectionName + " /d";
            process.Start();
            process.WaitForExit();
            process.StandardOutput.ReadToEnd();
            process.Dispose();
            // A "Not Connect" time text is logged as zero minutes. Otherwise the view model's
            // current duration text is logged.
            string text = (_vpnCommon.GetConnectionViewModel().TxtConnectionTime == "Not Connect") ? "0  minutes" : _vpnCommon.GetConnectionViewModel().TxtConnectionTime;
            _vpnCommon.WriteLogs("Disconnect with connected time : " + text, true);
            _vpnCommon.WriteLogs("Forcing Connection to terminate.", false);
            _vpnCommon.SetStatus(VpnStatus.Disconnect);
        }

        private void outputDataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
            _vpnCommon.WriteLogs(data, false);
        }

        private void ChangeRegistryConfig()
        {
            try
            {
                // Opens the RasMan parameters under HKLM for writing, which needs administrator
                // rights. Any failure is swallowed, so connecting continues either way.
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\RasMan\\Parameters", true))
                {
                    if (registryKey != null)
                    {
                        registryKey.SetValue("NegotiateDH2048_AES256", "0", RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public void OpenRasPhoneBook()
        {
            rasPhoneBook = new RasPhoneBook();
            // Opens the phone book shared by all users. DeleteRasPhoneBook and AddRasPhoneBook
            // work on this instance, so this must run before them.
            rasPhoneBook.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.AllUsers));
        }

        public RasEntry GetEntry()
        {
            if (string.IsNullOrEmpty(ConnectionData.GetDomain()))
            {
                throw new Exception("Server domain is empty.");
            }

            // Takes the first RAS device whose name contains the IKEv2 miniport text.
            // FirstOrDefault gives null when no device matches.
            RasDevice device = RasDevice.GetDevices().Where(x => x.Name.Contains("WAN Miniport (IKEv2)")).FirstOrDefault();

            entry = RasEntry.CreateVpnEntry(connectionName, ConnectionData.GetDomain(), RasVpnStrategy.IkeV2Only, device);
            return entry;
        }

        public bool AddRasPhoneBook(RasEntry entry)
        {
            try
            {
                rasPhoneBook.Entries.Add(entry);
                rasPhoneBook.Entries[entry.Name].UpdateCredentials(RasPreSharedKey.Client, "YOUR_PRE_SHARED_KEY");
                if (entry != null)
                {
                    // The network protocols are read, changed to turn IPv6 off, and assigned back,
                    // and then Update saves the entry.
                    RasNetworkProtocols networkProtocols = entry.NetworkProtocols;
                    networkProtocols.IPv6 = false;
                    entry.NetworkProtocols = networkProtocols;
                    entry.Update();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteRasPhoneBook()
        {
            try
            {
                // A missing entry counts as success. Only an exception while removing returns
                // false.
                if (rasPhoneBook.Entries.Contains(connectionName))
                {
                    rasPhoneBook.Entries[connectionName].Remove();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void bg_waitforexit_dowork(object sender, DoWorkEventArgs e)
        {
            // Blocks the worker thread until the rasdial process started in Connect exits.
            process.WaitForExit();
        }

        private void bg_waitforexit_complete(object sender, RunWorkerCompletedEventArgs e)
        {
            // A success exit marks the connection as Connected only when the user did not start a
            // disconnect, the status is neither Connected nor Disconnect, and IKEv2 is the chosen
            // protocol. Any other exit code sets ForceDisconnect.
            switch (process.ExitCode)
            {
                case ExitStatus.success:
                    if (!Settings.Default.DisFromUser && _vpnCommon.GetStatus() != VpnStatus.Connected && _vpnCommon.GetStatus() != VpnStatus.Disconnect && ConnectionData.GetProtocol() == Protocol.ikev2)
                    {
                        _vpnCommon.WriteLogs(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), false);
                        _vpnCommon.WriteLogs("Connected Successfully", true);
                        _vpnCommon.SetStatus(VpnStatus.Connected);
                        _vpnCommon.SetIP(ConnectionData.GetServerIP());
                    }
                    break;
                default:
                    _vpnCommon.SetStatus(VpnStatus.ForceDisconnect);
                    break;
            }
        }

        private void bg_disconnect_dowork(object sender, DoWorkEventArgs e)
        {
            Disconnect();
        }
    }
}
