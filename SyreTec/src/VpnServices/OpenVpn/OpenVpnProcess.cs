/*
 * Runs an OpenVPN client as an IConnection: Connect toggles between starting and tearing down,
 * Authen writes a per-session .ovpn file from a stored template plus proxy, route and DNS
 * settings, and StartConnect launches OpenVPN directly or first starts an SSH tunnel process and
 * waits for it to print 'Connect success'. Both child processes feed every output line into
 * outputDataReceived, which detects success, authentication failure, TAP adapter errors and
 * repeated restarts, and reacts by reporting status, reinstalling the adapter once, rotating to
 * the next port or disconnecting. The flags and counters in the fields are its shared state and
 * are reset in statusDisconnected. UI-bound work is marshalled onto the WPF dispatcher, and a
 * 20-second watchdog disconnects when the log goes quiet.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SyreTec.Models;
using SyreTec.Properties;
using SyreTec.UseCases;
using SyreTec.Utils;

namespace SyreTec.VpnServices.OpenVpn
{
    public class OpenVpnProcess : IConnection
    {
        private MessageUtils messageUtils = new MessageUtils();
        private ServerUseCase serverUseCase = new ServerUseCase();
        private string serverIp;
        private string configFile;
        private string configTemplate;
        private bool connected;
        private string ovpnFile;
        private bool running;
        /// <summary>
        /// The arguments the current SSH tunnel was started with, compared in StartConnect against
        /// Settings.Default.serverSsh.
        /// </summary>
        private string lastSsh;
        /// <summary>
        /// True from the moment startSshTunnel begins until the tunnel process raises Exited;
        /// StartConnect uses it to decide whether an existing tunnel can be reused.
        /// </summary>
        private bool initSsh;
        private bool sessionFail;
        /// <summary>
        /// Failed restarts counted before the session connected; 1 triggers auto port rotation,
        /// above 2 triggers a disconnect.
        /// </summary>
        private int CountRestart;
        /// <summary>
        /// Index into the PortUseCase port list for the next automatic retry; it starts at 3 and is
        /// reset to 3 when the session ends or the list is exhausted, so rotation never picks
        /// entries 0 to 2.
        /// </summary>
        private int CountPortItem = 3;
        /// <summary>
        /// Set when OpenVPN reports an unresolvable host, so that the following 'process
        /// restarting' line ends the session.
        /// </summary>
        private bool isHostUnknown;
        /// <summary>
        /// Allows one TAP reinstall-and-retry per session for fatal errors, completion with errors
        /// and missing adapters; cleared only when auto rotation moves to a new port.
        /// </summary>
        private bool renewTap;
        /// <summary>
        /// Separate single-retry guard for the 'adapters in use' case, cleared in
        /// statusDisconnected.
        /// </summary>
        private bool resetTap;

        private DispatcherTimer cTimer = new DispatcherTimer();
        private Process sshTunnelProcess;
        private Process ovpnProcess;
        /// <summary>
        /// Watchdog restarted on each '[nonblock]' log line and stopped by statusConnected or
        /// statusDisconnected; if it ticks, logwaiting ends the attempt.
        /// </summary>
        private DispatcherTimer timewaitconnecting;
        private DispatcherTimer connectingTimer;

        public OpenVpnProcess()
        {
            // The watchdog is created here but only started by outputDataReceived, so nothing runs
            // until OpenVPN logs a '[nonblock]' line.
            timewaitconnecting = new DispatcherTimer();
            timewaitconnecting.Interval = new TimeSpan(0, 0, 20);
            timewaitconnecting.Tick += logwaiting;
        }

        /// <summary>
        /// Kills every process named openvpn, including ones this instance did not start;
        /// per-process failures, such as a process that already exited, are ignored.
        /// </summary>
        private void KillOpenVPN()
        {
            Process[] processes = Process.GetProcessesByName("openvpn");
            foreach (Process _process in processes)
            {
                try
                {
                    _process.Kill();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Resolves the server IP, writes the config file and starts the connection on the UI
        /// thread. Dispatcher.Invoke rethrows exceptions from the delegate, so a failure anywhere
        /// in config building, such as a missing server entry, lands in the catch, which logs it
        /// and resets the status. Connect must have set _vpnCommon first.
        /// </summary>
        public void Authen()
        {
            try
            {

                Application.Current.Dispatcher.Invoke((Action)(
                delegate
                {
                    serverIp = ConnectionData.GetServerIP();
                    makeConfigFile(serverIp, ConnectionData.GetPort(), ConnectionData.GetBypassServer());
                    StartConnect();
                }));
            }
            catch (Exception ex)
            {
                _vpnCommon.WriteLogs(ex.Message, false);
                _vpnCommon.WriteLogs("Could not start Connection", false);
                statusDisconnected();
            }
        }

        /// <summary>
        /// Writes a new randomly named .ovpn file under Config.configDir and keeps its path in
        /// configFile, which disconnect later deletes. The file starts with client, dev tun, proto
        /// and remote lines built here, then any proxy lines, then the template's remaining lines.
        /// </summary>
        private void makeConfigFile(string ip, string port, string bypass = "")
        {
            loadConfig();

            var proxyLocalConfig = string.Empty;
            var proxyConfig = string.Empty;
            if (!Directory.Exists(Config.configDir))
{
                Directory.CreateDirectory(Config.configDir);
            }

            configFile = string.Format("{0}\\{1}.ovpn", Config.configDir, Extensions.GenerateRandomString(10));
            // The protocol follows the current port: 443 gives tcp, any other port gives udp.
            var p = ConnectionData.GetPort() == "443" ? "tcp" : "udp";

            // Template lines that would duplicate the generated header are dropped; matching is by
            // substring, so any line containing 'client' anywhere is removed as well.
            var tmp = new List<string>(configTemplate.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            tmp.RemoveAll(a => a.Contains("client"));
            tmp.RemoveAll(a => a.Contains("dev tun"));
            tmp.RemoveAll(a => a.Contains("proto "));
            tmp.RemoveAll(a => a.Contains("remote "));
            if (Settings.Default.DNSLeak) {
                tmp.Add("block-outside-dns");
            }
            if (!string.IsNullOrEmpty(Settings.Default.ListException)) {
                var list = Settings.Default.ListException.Split('\n'); 
                for (int i = 0; i < list.Length; i++)
                {
                    if (list[i].Split(',')[1] == "Active")
                    {
                        tmp.Add("route " + list[i].Split(',')[2] + " 255.255.255.255 net_gateway");
                    }
                }
            }
            if (Settings.Default.UseProxy)
            {

                if (Settings.Default.UseSocksProxy)
                {
                    proxyLocalConfig = string.Format("socks-proxy-retry\r\nsocks-proxy {0} {1}", Settings.Default.SocksProxyAddress, Settings.Default.SocksProxyPort);
                }
                else
                {
                    var userFile = string.Empty;
                    var credentials = string.Empty;
                    var agent = string.Format("http-proxy-option AGENT {0}", Config.userAgent);
                    // With authentication, the username and password go on two lines of a side
                    // file named after the config plus 'p'; disconnect deletes it along with the
                    // config.
                    if (Settings.Default.HttpProxyIsAuthen)
                    {
                        userFile = configFile + "p";
                        credentials = string.Format("{0}\r\n{1}", Settings.Default.HttpProxyUsername, Settings.Default.HttpProxyPassword);
                        File.WriteAllText(userFile, credentials);
                    }

                    // Backslashes in the file path are doubled because OpenVPN's config parser
                    // treats a backslash as an escape character.
                    proxyConfig = string.Format("http-proxy {0} {1} {2}\r\n{3}\r\nhttp-proxy-retry",
                        Settings.Default.HttpProxyAddress, Settings.Default.HttpProxyPort, userFile.Replace(@"\", @"\\"), agent);
                }

            } else
            if (Settings.Default.UseBypassmode1)
            {
                // Bypass mode 1 sends OpenVPN through a SOCKS proxy on local port 4444.
                proxyLocalConfig = "socks-proxy-retry\r\nsocks-proxy 127.0.0.1 4444";
            } else
             if (Settings.Default.UseBypassmode2)
            {    
                   var agent = string.Format("http-proxy-option AGENT {0}", Config.userAgent);
              // Bypass mode 2 reads the proxy named by Settings.Default.LastProxy from the
              // proxyServer JSON object, whose entries carry ip_address, proxy_port, user and
              // pass, and writes the same kind of credential side file as the HTTP proxy branch.
              JObject proxyServers = JObject.Parse(Settings.Default.proxyServer);
                JObject proxy = JObject.Parse(proxyServers[Settings.Default.LastProxy].ToString());
                  var userFile = configFile + "p";
                   var credentials = string.Format("{0}\r\n{1}", proxy["user"], proxy["pass"]);
                   File.WriteAllText(userFile, credentials);
                  proxyConfig = "http-proxy " + proxy["ip_address"]?.ToString() + " " + proxy["proxy_port"]?.ToString() + " " + userFile.Replace(@"\", @"\\") + "\r\n" + agent +
                        "\r\nhttp-proxy-retry";
            }



            var content = string.Format("client\r\ndev tun\r\nproto {0}\r\nremote {1} {2}\r\n{3}\r\n{4}\r\n{5}",
                p, ip, port, proxyLocalConfig, proxyConfig, string.Join(Environment.NewLine, tmp.ToArray()));

            File.WriteAllText(configFile, content);
        }

        /// <summary>
        /// In bypass mode 1 only the SSH tunnel is started here; OpenVPN follows when the tunnel
        /// prints 'Connect success'. If the tunnel is still running and lastSsh equals
        /// Settings.Default.serverSsh, the method returns without launching anything. Other modes
        /// launch OpenVPN at once.
        /// </summary>
        private void StartConnect()
        {
            connected = false;
            _vpnCommon.WriteLogs("SyreTec Version : " + FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion,false);
            _vpnCommon.WriteLogs("Starting Connection", false);
            if (Settings.Default.UseBypassmode1)
            {
                if (initSsh)
                {
                    if (sshTunnelProcess.HasExited)
                    {
                        startSshTunnel();
                    }
                    else
                    {
                        if (lastSsh != Settings.Default.serverSsh)
                        {
                            Thread.Sleep(1000);
                            startSshTunnel();
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    startSshTunnel();
                }
            }
            else
            {
                OvpnStart();
            }
        }
        /// <summary>
        /// Tears down only what this instance started. It does nothing unless running is set, and
        /// exited_event clears running when OpenVPN exits by itself; in that case the config files
        /// and SSH tunnel are left in place.
        /// </summary>
        private void disconnect()
        {
            if (!running)
            {
                return;
            }
            try
            {
                ovpnProcess.Kill();
            }
            catch (Exception ex)
            {
                _vpnCommon.WriteLogs("Could not stop Connection: " + ex.Message, false);
            }
            // Deletes the generated config and, if one was written, its credential side file.
            File.Delete(configFile);
            if (File.Exists(configFile + "p"))
  {
                File.Delete(configFile + "p");
            }

            StopSshTunnel();
            running = false;
            return;
        }


        /// <summary>
        /// Restarts the SSH tunnel with the cmd string from the sshServer JSON entry for
        /// Settings.Default.LastSsh. Its output and errors go through outputDataReceived, where
        /// host-key prompts are answered and 'Connect success' starts OpenVPN. The one-second sleep
        /// blocks the calling thread, which is the UI thread when this is reached through Authen.
        /// </summary>
        private void startSshTunnel()
        {
            StopSshTunnel();
            try
            {
                initSsh = true;
                sshTunnelProcess = new Process();
                var s = new ProcessStartInfo();
                s.Verb = "runas";
                s.FileName = Config.sshTunnelFile;
                string ssh = JObject.Parse(Settings.Default.sshServer)[Settings.Default.LastSsh]["cmd"].ToString();
                s.Arguments = ssh;
                lastSsh = ssh;
                s.UseShellExecute = false;
                s.CreateNoWindow = true;
                s.RedirectStandardError = true;
                s.RedirectStandardOutput = true;
                s.RedirectStandardInput = true;
                sshTunnelProcess.StartInfo = s;
                sshTunnelProcess.EnableRaisingEvents = true;
                sshTunnelProcess.Exited += exited_sshTunnel;
                sshTunnelProcess.OutputDataReceived += outputDataReceived;
                sshTunnelProcess.ErrorDataReceived += outputDataReceived;
                sshTunnelProcess.Start();
                sshTunnelProcess.BeginErrorReadLine();
                sshTunnelProcess.BeginOutputReadLine();
                Thread.Sleep(1000);

            }
            catch (Exception ex)
            {
                _vpnCommon.WriteLogs(ex.Message, false);
                _vpnCommon.WriteLogs("ssh Tunnel not start", false);
            }
        }

        /// <summary>
        /// Kills every process named plink; an exception from Kill is not caught here and
        /// propagates to the caller.
        /// </summary>
        private void KillPlink()
        {
            Process[] processes = Process.GetProcessesByName("plink");
            foreach (Process _process in processes)
            {
                _process.Kill();
            }
        }

        /// <summary>
        /// Kills the last tunnel process if one was created, ignoring errors such as an already
        /// exited process; initSsh is cleared only by the Exited event.
        /// </summary>
        private void StopSshTunnel()
        {
            if (sshTunnelProcess != null) {
                try
                {
                    sshTunnelProcess.Kill();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Launches openvpn.exe with the generated config and wires both output streams into
        /// outputDataReceived. It then writes the username, waits one second and writes the
        /// password to standard input for OpenVPN's credential prompts. running becomes true only
        /// if all of this succeeds, and disconnect depends on that flag.
        /// </summary>
        private void OvpnStart()
        {
            try
            {
                ovpnProcess = new Process();
                var s = new ProcessStartInfo();
                s.Verb = "runas";
                s.FileName = ovpnFile;
                s.Arguments = string.Format("--config \"{0}\"", configFile);
                s.UseShellExecute = false;
                s.CreateNoWindow = true;
                s.RedirectStandardError = true;
                s.RedirectStandardOutput = true;
                s.RedirectStandardInput = true;
                ovpnProcess.StartInfo = s;
                ovpnProcess.EnableRaisingEvents = true;

                ovpnProcess.Exited += exited_event;
                ovpnProcess.OutputDataReceived += outputDataReceived;
                ovpnProcess.ErrorDataReceived += outputDataReceived;
                ovpnProcess.Start();
                ovpnProcess.BeginErrorReadLine();
                ovpnProcess.BeginOutputReadLine();
                ovpnProcess.StandardInput.Write(ConnectionData.GetConnectionData().Username);
                Thread.Sleep(1000);
                ovpnProcess.StandardInput.Write(ConnectionData.GetConnectionData().Password);
                running = true;
            }
            catch (Exception ex)
            {
                _vpnCommon.WriteLogs(ex.Message, false);
                _vpnCommon.WriteLogs("Could not start Connection", false);
            }
        }

        /// <summary>
        /// Raised on a worker thread when OpenVPN exits for any reason; clearing running makes a
        /// later disconnect skip cleanup.
        /// </summary>
        private void exited_event(object sender, EventArgs args)
        {
            running = false;
        }

        /// <summary>
        /// Tells StartConnect that the tunnel must be started again.
        /// </summary>
        private void exited_sshTunnel(object sender, EventArgs e)
        {
            initSsh = false;
        }

        /// <summary>
        /// Handles each line from both the OpenVPN and SSH tunnel processes on a thread-pool
        /// thread; a null line marks end of stream. Checks run in order and the else-if chain picks
        /// at most one reaction, so 'Initialization Sequence Completed With Errors' must stay above
        /// the shorter 'Initialization Sequence Completed'. Every line that does not return early
        /// is logged at the end.
        /// </summary>
        private void outputDataReceived(object sender, DataReceivedEventArgs e)
        {
            var data = e.Data;
            if (data != null)
            {
                if (!sessionFail)
                {
                    // A restart caused by a TLS error or a failed or reset connection counts
                    // toward CountRestart only before the session has connected.
                    if (data.Contains("process restarting"))
                    {
                        if (data.Contains("tls-error") || data.Contains("connection failed") || data.Contains("connection-reset"))
                        {
                            if (!connected)
                                CountRestart += 1;
                        }
                    }
                }
                // OpenVPN logs the resolve failure before its restart line, so the flag set here
                // is acted on by the later 'process restarting' line.
                if (data.Contains("Cannot resolve host address"))
                {
                    isHostUnknown = true;
                }

                if (data.Contains("process restarting") && isHostUnknown)
                {
                    // Called directly from the worker thread; Disconnect marshals itself onto the
                    // UI thread.
                    Disconnect();
                    isHostUnknown = false;

                    messageUtils.ShowMessage("No such host is known.", "info");
                    return;
                }

                // Noise lines, including the credential prompts answered by OvpnStart, return
                // before logging.
                if (data.Contains("TCPv4_CLIENT link local")
                    || data.Contains("Enter Auth Username")
                    || data.Contains("Enter Auth Password")
                    || data.Contains("UDPv4 link local: [undef]"))
                {
                    return;
                }
                if (data.Contains("AUTH_FAILED"))
                {
                    Application.Current.Dispatcher.Invoke((Action)(
                        delegate
                        {
                            Disconnect();
                            messageUtils.ShowMessage("Authentication Failed!!", "info");

                        }));
                }
                else if (data.Contains("Exiting due to fatal error"))
                {
                    Application.Current.Dispatcher.Invoke((Action)(
                    delegate
                    {
                        // On the first fatal error of a session, tears down, reinstalls the TAP
                        // adapter, rebuilds the config for the same server and reconnects; a
                        // second occurrence gives up. Because renewTap is shared, fatal errors,
                        // completion with errors and missing adapters together get one retry.
                        if (!renewTap)
                        {
                            renewTap = true;
                            disconnect();
                            Driver.reinstallTapAdapter();
                            _vpnCommon.WriteLogs(data, false);
                            makeConfigFile(serverIp, ConnectionData.GetPort(), "");
                            StartConnect();
                        }
                        else
                        {
                            messageUtils.ShowMessage("The connection fail!!\n Please contact SyreTec support.", "info");
                            statusDisconnected();
                        }
                    }));
                }
                else if (data.Contains("If you trust this host, enter"))
                {
                    // Answers the SSH host-key prompt with 'y' on the tunnel's input and records
                    // the answer in the logged line.
                    sshTunnelProcess.StandardInput.Write("y");
                    data += "\r\nsystem input y";
                }
                else if (data.Contains("Store key in cache?"))
                {
                    sshTunnelProcess.StandardInput.Write("y");
                    data += "\r\nsystem input y";
                }
                else if (data.Contains("Initialization Sequence Completed With Errors"))
                {
                    Application.Current.Dispatcher.Invoke((Action)(
                    delegate
                    {
                        if (!renewTap)
                        {
                            renewTap = true;
                            disconnect();
                            Driver.reinstallTapAdapter();
                            _vpnCommon.WriteLogs(data, false);
                            makeConfigFile(serverIp, ConnectionData.GetPort(), "");
                            StartConnect();
                        }
                        else
                        {
                            messageUtils.ShowMessage("The connection fail!!\n Please contact SyreTec support.", "info");
                            statusDisconnected();
                        }
                    }));
                }
                else if (data.Contains("Initialization Sequence Completed"))
                {
                    Application.Current.Dispatcher.Invoke((Action)(
                    delegate
                    {
                        // Skipped when Settings.Default.DisFromUser is set. Invoke is synchronous,
                        // so the marker appended to data here is seen by the split logging at the
                        // end of this method.
                        if (!Settings.Default.DisFromUser)
                        {
                            statusConnected();
                            data += "Connected Successfully!!";
                        }
                    }));
                }
                else if (data.Contains("process exiting"))
                {
                    // OpenVPN is shutting down, so the session is reported as ended.
                    statusDisconnected();
                }
                else if ((data.ToLower().Contains("ping-restart") && data.ToLower().Contains("inactivity timeout")) || data.Contains("TUN/TAP I/O operation aborted"))
                {
                    Application.Current.Dispatcher.Invoke((Action)(
                    delegate
                    {
                        Disconnect();
                        messageUtils.ShowMessage("The connection fail!!\nPlease change port or server.", "info");

                    }));
                }
                else if (data.Contains("All TAP-Windows adapters on this system are currently in use"))
                {
                    Application.Current.Dispatcher.Invoke((Action)(
                    delegate
                    {
                        // Same single reinstall-and-retry as above, guarded by its own resetTap
                        // flag; a second occurrence disconnects.
                        if (!resetTap)
                        {
                            resetTap = true;
                            disconnect();
                            Driver.reinstallTapAdapter();
                            _vpnCommon.WriteLogs(data, false);
                            makeConfigFile(serverIp, ConnectionData.GetPort(), "");
                            StartConnect();
                        }
                        else
                        {
                            Disconnect();
                            messageUtils.ShowMessage("All TAP-Windows adapters on this system are currently in use.", "info");
                        }
                    }));
                }
                else if (data.Contains("There are no TAP-Windows adapters on this system"))
                {
                    Application.Current.Dispatcher.Invoke((Action)(
                    delegate
                    {
                        if (!renewTap)
                        {
                            renewTap = true;
                            disconnect();
                            Driver.reinstallTapAdapter();
                            _vpnCommon.WriteLogs(data, false);
                            makeConfigFile(serverIp, ConnectionData.GetPort(), "");
                            StartConnect();
                        }
                        else
                        {
                            Disconnect();
                            messageUtils.ShowMessage("There are no TAP-Windows adapters on this system.", "info");
                        }
                    }));
                }
                else if (data.Contains("Connect success"))
                {
                 // The SSH tunnel is up, so OpenVPN starts now; returning skips the logging at the
                 // end so the line is not written twice.
                 _vpnCommon.WriteLogs(data, false);
                    OvpnStart();
                    return;
                }
                else if ((data.Contains("Access denied") || (data.Contains("Connection timed out")))
                    )
                {
                    Application.Current.Dispatcher.Invoke((Action)(
                    delegate
                    {
                        Disconnect();
                        messageUtils.ShowMessage("The connection fail!!\n Please contact SyreTec support.", "info");
                    }));
                }

                // Each '[nonblock]' line restarts the 20-second watchdog, so it fires only when
                // that long passes after the last one without a connect or disconnect stopping it.
                if (data.Contains("[nonblock]"))
                {
                    timewaitconnecting.Stop();
                    timewaitconnecting.Start();
                }
                // In auto mode the first counted restart moves to the next port in the list. With
                // five ports, CountPortItem 3 uses entry 3 and becomes 4, the next failure uses
                // entry 4 and becomes 5, and the one after finds 5 not below 5, resets to 3 and
                // gives up.
                if (CountRestart == 1 && ConnectionData.GetIsAuto())
                {
                    CountRestart = 0;
                    List<Server> servers;
                    // An empty keepListIP setting selects the full server list, otherwise the
                    // filtered one.
                    if (Settings.Default.keepListIP == "")
                    {
                        servers = serverUseCase.AllServerList();
                    }
                    else
                    {
                        servers = serverUseCase.GetServerList(false);
                    }

                    try
                    {
                        PortUseCase portUseCase = new PortUseCase();
                        System.Collections.ObjectModel.ObservableCollection<string> ipPorts = portUseCase.GetInitialPortSource();
                        if (CountPortItem < ipPorts.Count)
                        {
                            // Entries are 'protocol port'; an entry that does not split into
                            // exactly two parts leaves the current port unchanged but still
                            // advances the index.
                            var portSelect = ipPorts[CountPortItem].Split(' ');
                            if (portSelect.Length == 2)
                            {
                                var requestData = new DataConnect(portSelect[0], portSelect[1]);
                                ConnectionData.SetPortAndProtocol(requestData.Protocol, requestData.Port);
                            }
                            CountPortItem += 1;
                            // reTrydisconnect tears down without touching the status or
                            // CountPortItem, so the UI stays in the connecting state while the
                            // next port is tried.
                            reTrydisconnect();
                            Application.Current.Dispatcher.Invoke((Action)(
                            delegate
                            {
                                connectingStart();
                                renewTap = false;
                                // The new server IP is taken from the first server whose name
                                // contains Settings.Default.Lastserver; with no match it is null.
                                serverIp = servers.Where(x => x.Name.Contains(Settings.Default.Lastserver)).Select(x => x.Ip).FirstOrDefault();
                                makeConfigFile(serverIp, ConnectionData.GetPort(), "");
                                StartConnect();
                            }));
                        }
                        else
                        {
                            CountPortItem = 3;
                            Application.Current.Dispatcher.Invoke((Action)(
                            delegate
                            {
                                // Connect takes its Disconnect branch whenever the status is not
                                // Disconnect, so here it ends the attempt instead of starting a
                                // new one.
                                Connect(_vpnCommon);
                                messageUtils.ShowMessage("The connection fail!!\n Please change server.", "info");
                            }));
                        }
                    }
                    catch (Exception exx)
                    {
                        _vpnCommon.WriteLogs(exx.Message, false);
                        Disconnect();
                    }


                }
                else if (CountRestart > 2)
                {
                    Application.Current.Dispatcher.Invoke((Action)(
                    delegate
                    {
                        CountRestart = 0;
                        Disconnect();
                        messageUtils.ShowMessage("The connection fail!!\nPlease change port or server.", "info");
                    }));
                }



                // The success marker is split off and logged on its own line in the highlight
                // colour.
                if (data.Contains("Connected Successfully!!"))
                {
                    _vpnCommon.WriteLogs(data.Replace("Connected Successfully!!", ""), false);
                    _vpnCommon.WriteLogs("Connected Successfully!!",true);
                }
                else
                {
                    _vpnCommon.WriteLogs(data, false);
                }
            }
        }


        /// <summary>
        /// Resets the session on the UI thread: the status goes Disconnecting then Disconnect,
        /// counters and flags return to their starting values, the watchdog and cTimer stop, and
        /// every exception route is deleted whether or not it was marked Active. A nested Invoke
        /// from the UI thread runs inline. If anything throws, the status is still forced to
        /// Disconnect.
        /// </summary>
        private void statusDisconnected()
        {
            try
            {
                Application.Current.Dispatcher.Invoke((Action)(
                delegate
                {
                    _vpnCommon.SetStatus(VpnStatus.Disconnecting);
                    CountPortItem = 3;
                    timewaitconnecting.Stop();
                    string timeConnected = _vpnCommon.GetConnectionViewModel().TxtConnectionTime == "Not Connect" ? "0  minutes" : _vpnCommon.GetConnectionViewModel().TxtConnectionTime;
                    _vpnCommon.WriteLogs("Disconnect with connected time : " + timeConnected, true);
                    _vpnCommon.WriteLogs("Forcing Connection to terminate.", false);
                    _vpnCommon.SetStatus(VpnStatus.Disconnect);
                    CountRestart = 0;
                    connected = false;
                    resetTap = false;
                    cTimer.Stop();
                    Application.Current.Dispatcher.Invoke((Action)(
                    delegate
                    {
                        if (!string.IsNullOrEmpty(Settings.Default.ListException))
                        {
                            foreach (var l in Settings.Default.ListException.Split('\n'))
                            {
                                Extensions.routeDelete(l.Split(',')[2], "");
                            }
                        }
                    }));
                }));
            }
            catch (Exception)
            {
                _vpnCommon.SetStatus(VpnStatus.Disconnect);
            }
        }

        /// <summary>
        /// Replaces the one-second connecting timer, stopping any previous instance first so only
        /// the newest one runs.
        /// </summary>
        private void connectingStart()
        {
            if (connectingTimer != null)
            {
                connectingTimer.Stop();
            }
            connectingTimer = new DispatcherTimer();
            connectingTimer.Interval = new TimeSpan(0, 0, 1);
            connectingTimer.Start();
        }



        /// <summary>
        /// Stopping the watchdog and setting connected keep later restarts from being timed out or
        /// counted.
        /// </summary>
        private void statusConnected()
        {
            timewaitconnecting.Stop();
            connected = true;
  _vpnCommon.SetStatus(VpnStatus.Connected);
  _vpnCommon.SetIP(ConnectionData.GetServerIP());
        }
        /// <summary>
        /// Like Disconnect but without statusDisconnected, so counters, flags, the port index and
        /// the UI status carry over to the retry.
        /// </summary>
        private void reTrydisconnect()
        {
            Application.Current.Dispatcher.Invoke((Action)(
            delegate
            {
                disconnect();
                KillOpenVPN();
            }));
        }
        /// <summary>
        /// Sets the openvpn.exe path and picks the config template. The server found by name
        /// decides between the private and public server-config maps, that map turns the server IP
        /// into a key, and the key selects a config from the ConfigList array. A config that is
        /// empty or lacks 'begin certificate' in any case falls back to
        /// Settings.Default.ConfigTemplate. If no server or key matches, FirstOrDefault returns
        /// null and the next member access throws.
        /// </summary>
        private void loadConfig()
        {
            ovpnFile = Config.binDir + "openvpn.exe";
            JObject j;
            List<Server> servers = serverUseCase.GetServerList(false);
            var isPrivate = servers.Where(x => x.Name.Contains(ConnectionData.GetServerName())).FirstOrDefault().IsPrivate;
            if (isPrivate)
            {
                j = JObject.Parse(Settings.Default.PrivateServerConfigList);
            }
            else
            {
                j = JObject.Parse(Settings.Default.ServerConfigList);
            }
            string configKey = (string)j[ConnectionData.GetServerIP()];
            ConnectionData.SetConfig(
                JToken.Parse(Settings.Default.ConfigList)
                .Where(r => r["key"].Value<string>() == configKey)
                .FirstOrDefault()["config"].ToString());
            configTemplate = ConnectionData.GetConfig();
            if (configTemplate == "" || (!configTemplate.ToLower().Contains("begin certificate")))
            {
                configTemplate = Settings.Default.ConfigTemplate;
            }
        }

        /// <summary>
        /// Watchdog tick, already on the UI thread: ends the attempt and resets the port index,
        /// showing the message unless protocol plus port equals Protocol.ikev2. Disconnect stops
        /// this timer through statusDisconnected.
        /// </summary>
        private void logwaiting(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke((Action)(
            delegate
            {
                Disconnect();
                CountPortItem = 3;
                if (((ConnectionData.GetProtocol() + " " + ConnectionData.GetPort()).Trim() != Protocol.ikev2))
                {
                    messageUtils.ShowMessage("The connection fail!!\n Please change server.", "info");
                }
            }));
          
        }

        /// <summary>
        /// Full teardown on the UI thread: this instance's cleanup, then every openvpn process,
        /// then the status reset. It can be called from worker threads because it marshals itself.
        /// </summary>
        public void Disconnect()
        {
            Application.Current.Dispatcher.Invoke((Action)(
            delegate
            {
                disconnect();
                KillOpenVPN();
                statusDisconnected();
            }));
        }
        /// <summary>
        /// Set by Connect; logging and status calls throughout dereference it, so Connect must run
        /// before any other member.
        /// </summary>
        IVPNCommon _vpnCommon;
        /// <summary>
        /// Acts as a toggle: from Disconnect it starts a new attempt after clearing leftover
        /// openvpn and plink processes, and from any other status it disconnects. The IPv6 change
        /// runs in the background while connecting proceeds.
        /// </summary>
        public void Connect(IVPNCommon vpnCommon)
        {
            _vpnCommon = vpnCommon;
            Application.Current.Dispatcher.Invoke((Action)(
            delegate
            {
                if (_vpnCommon.GetStatus() == VpnStatus.Disconnect)
                {
                    _vpnCommon.SetStatus(VpnStatus.Connecting);
                    connectingStart();
                    if (Settings.Default.DisableIPV6)
                    {
                        Task.Factory.StartNew(Extensions.IPV6support);
                    }
                    KillOpenVPN();
                    KillPlink();
                    Authen();

                }
                else
                {
                    Disconnect();
                }

            }));
        }
    }
}
