/*
 * Exposes bindable state for the connect screen and sends button clicks to either the IKEv2 or the
 * OpenVPN process, passing itself as the IVPNCommon those processes report back to. Each process
 * calls SetStatus, which stores the status in a static field shared by all instances, redraws the
 * bound properties through UpdateUI, and then hands the old and new status to CheckStatus when
 * connection data exists. CheckStatus starts the fallback worker, the session checks or the
 * session teardown. Session results return through the WorkerCompleted event into CheckSession,
 * which can disconnect through BtnConnect. A ConnectionTimeUtils instance counts connected minutes
 * into TxtConnectionTime.
 */
using Microsoft.Xaml.Behaviors.Core;

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using SyreTec.Models;
using SyreTec.Properties;
using SyreTec.Utils;
using SyreTec.VpnServices;
using SyreTec.VpnServices.IKEv2;
using SyreTec.VpnServices.OpenVpn;
using SyreTec.UseCases;

namespace SyreTec.ViewModels
{
    /// <summary>
    /// Holds the connect screen state and decides what happens next from each status change:
    /// fallback, session checks and messages.
    /// </summary>
    public class ConnectionViewModel : ViewModelBase, IVPNCommon
    {
        /// <summary>
        /// Button label set by UpdateUI: "Connect" in Disconnect, "Connecting" in Connecting or
        /// Reconnecting, "Disconnecting" and "Disconnect" once Connected.
        /// </summary>
        private string statusButtonConnect;

        private string iconButtonConnect;

        /// <summary>
        /// Static, so every instance of this view model shares one status.
        /// </summary>
        public static VpnStatus _vpnStatus;

        /// <summary>
        /// Both process objects are created once per view model and reused; BtnConnect only
        /// switches which one _connection points to.
        /// </summary>
        public OpenVpnProcess openVpn = new OpenVpnProcess();

        public IKEv2Process ikeV2 = new IKEv2Process();

        /// <summary>
        /// Null until the first BtnConnect call, then holds whichever process was picked last.
        /// </summary>
        private IConnection _connection;

        private string labelServerText = "Select Server";

        private bool isSettingEnabled;

        private bool isBtnConnectEnabled;

        private string txtConnectionTime;

        private Style txtConnectionStyle;

        private Style ipAddressStyle;

        private Style ipImage;

        private Style buttonConnectStyle;

        private string ipAddressContent;

        /// <summary>
        /// Read from Config.client_ip once, when the view model is built, so a later reassignment
        /// of Config.client_ip does not change what OriginalIp returns.
        /// </summary>
        private readonly string originalIp = Config.client_ip;

        private bool isServerEnabled;

        /// <summary>
        /// Set to 1.0 in Disconnect and 0.3 in Connecting or Reconnecting, together with
        /// IconSetting2Opacity.
        /// </summary>
        private double buttonSettingOpacity;

        private double iconSetting2Opacity;

        /// <summary>
        /// Button font size by status: 18 for Disconnect and Connected, 16 for Connecting, 15 for
        /// Disconnecting.
        /// </summary>
        private int textSizeButtonConnect;

        /// <summary>
        /// Backing field only; none of the shown code sets IsShowWarning.
        /// </summary>
        private Visibility isShowWarning;

        private string connectIconStyle;

        private Logs _logs = new Logs();

        /// <summary>
        /// StartConnectTime replaces this instance on each Connected, and UpdateUI stops whichever
        /// instance is current on Disconnect.
        /// </summary>
        private ConnectionTimeUtils _connectionTime = new ConnectionTimeUtils();
        private int comboboxPortSelectedIndex = 0;
        private string comboboxPortItem;
        private string textLogs;
        private ObservableCollection<string> comboboxPortItemsSource = new ObservableCollection<string>();

        /// <summary>
        /// ShowMessage on this object blocks the calling thread until the dialog is closed, which
        /// matters for the worker-thread callers below.
        /// </summary>
        MessageUtils messageUtils = new MessageUtils();
        /// <summary>
        /// Started on Connecting to Connected and ended on Connected to Disconnecting; its
        /// WorkerCompleted event is routed to CheckSession by the constructor.
        /// </summary>
        private SessionUseCase sessionUseCase = new SessionUseCase();

        public event EventHandler eventCallResetProtocol;

        public string StatusButtonConnect
        {
            get
            {
                return statusButtonConnect;
            }
            set
            {
                statusButtonConnect = value;
                OnPropertyChanged("StatusButtonConnect");
            }
        }

        public string IconButtonConnect
        {
            get
            {
                return iconButtonConnect;
            }
            set
            {
                iconButtonConnect = value;
                OnPropertyChanged("IconButtonConnect");
            }
        }

        public bool IsSettingEnabled
        {
            get
            {
                return isSettingEnabled;
            }
            set
            {
                isSettingEnabled = value;
                OnPropertyChanged("IsSettingEnabled");
            }
        }

        public bool IsBtnConnectEnabled
        {
            get
            {
                return isBtnConnectEnabled;
            }
            set
            {
                isBtnConnectEnabled = value;
                OnPropertyChanged("IsBtnConnectEnabled");
            }
        }

        public string TxtConnectionTime
        {
            get
            {
                return txtConnectionTime;
            }
            set
            {
                txtConnectionTime = value;
                OnPropertyChanged("TxtConnectionTime");
            }
        }

        public Style TxtConnectionStyle
        {
            get
            {
                return txtConnectionStyle;
            }
            set
            {
                txtConnectionStyle = value;
                OnPropertyChanged("TxtConnectionStyle");
            }
        }

        public Style IpAddressStyle
        {
            get
            {
                return ipAddressStyle;
            }
            set
            {
                ipAddressStyle = value;
                OnPropertyChanged("IpAddressStyle");
            }
        }

        public Style IpImage
        {
            get
            {
                return ipImage;
            }
            set
            {
                ipImage = value;
                OnPropertyChanged("IpImage");
            }
        }

        public Style ButtonConnectStyle
        {
            get
            {
                return buttonConnectStyle;
            }
            set
            {
                buttonConnectStyle = value;
                OnPropertyChanged("ButtonConnectStyle");
            }
        }

        public string IpAddressContent
        {
            get
            {
                return ipAddressContent;
            }
            set
            {
                ipAddressContent = value;
                OnPropertyChanged("IpAddressContent");
            }
        }

        public string OriginalIp
        {
            get
            {
                return originalIp;
            }
        }

        public bool IsServerEnabled
        {
            get
            {
                return isServerEnabled;
            }
            set
            {
                isServerEnabled = value;
                OnPropertyChanged("IsServerEnabled");
            }
        }

        public double ButtonSettingOpacity
        {
            get
            {
                return buttonSettingOpacity;
            }
            set
            {
                buttonSettingOpacity = value;
                OnPropertyChanged("ButtonSettingOpacity");
            }
        }

        public double IconSetting2Opacity
        {
            get
            {
                return iconSetting2Opacity;
            }
            set
            {
                iconSetting2Opacity = value;
                OnPropertyChanged("IconSetting2Opacity");
            }
        }

        public int TextSizeButtonConnect
        {
            get
            {
                return textSizeButtonConnect;
            }
            set
            {
                textSizeButtonConnect = value;
                OnPropertyChanged("TextSizeButtonConnect");
            }
        }

        public Visibility IsShowWarning
        {
            get
            {
                return isShowWarning;
            }
            set
            {
                isShowWarning = value;
                OnPropertyChanged("IsShowWarning");
            }
        }

        public string ConnectIconStyle
        {
            get
            {
                return connectIconStyle;
            }
            set
            {
                connectIconStyle = value;
                OnPropertyChanged("ConnectIconStyle");
            }
        }

        public string LabelServerText
        {
            get
            {
                return labelServerText;
            }
            set
            {
                // Any assignment works as a refresh: the stored text comes from
                // ConnectionData.GetServerName(), whatever value was assigned.
                labelServerText = ConnectionData.GetServerName();
                OnPropertyChanged("LabelServerText");
            }
        }

        public int ComboboxPortSelectedIndex
        {
            get
            {
                return comboboxPortSelectedIndex;
            }
            set
            {
                // Setting the same index does not raise a change notification.
                if (comboboxPortSelectedIndex == value)
                {
                    return;
                }

                comboboxPortSelectedIndex = value;
                OnPropertyChanged("ComboboxPortSelectedIndex");
            }
        }

        public string ComboboxPortItem
        {
            get
            {
                return comboboxPortItem;
            }
            set
            {
                comboboxPortItem = value;
                OnPropertyChanged("ComboboxPortItem");
            }
        }

        public ObservableCollection<string> ComboboxPortItemsSource
        {
            get
            {
                return comboboxPortItemsSource;
            }
            set
            {
                comboboxPortItemsSource = value;
                OnPropertyChanged("ComboboxPortItemsSource");
            }
        }

        /// <summary>
        /// Each read builds a new ActionCommand around BtnConnect, so no command state carries over
        /// between reads.
        /// </summary>
        public ICommand BtnConnectCommand
        {
            get
            {
                return new ActionCommand(BtnConnect);
            }
        }


        public string TextLogs
        {
            get
            {
                return textLogs;
            }
            set
            {
                textLogs = value;
                OnPropertyChanged("TextLogs");
            }
        }

        private string logs;

        /// <summary>
        /// Only testSetTitle writes this in the shown code; log lines go through WriteLogs instead.
        /// </summary>
        public string LOGS
        {
            get
            {
                return logs;
            }
            set
            {
                logs = value;
                OnPropertyChanged("LOGS");
            }
        }

        public ConnectionViewModel()
        {
            // Because _vpnStatus is static, building another view model puts the shared status
            // back to Disconnect for every instance.
            SetStatus(VpnStatus.Disconnect);
            UpdateUI();
            // Subscribed after the first SetStatus, so session results can only arrive once the
            // screen state exists.
            sessionUseCase.WorkerCompleted += CheckSession;
        }

        public ConnectionViewModel GetConnectionViewModel()
        {
            // Lets IVPNCommon callers reach the view model itself, as IKEv2Process.Disconnect does
            // to read TxtConnectionTime.
            return this;
        }

        /// <summary>
        /// Picks the OpenVPN process for any protocol other than "IKEv2". Calling this while
        /// connected disconnects, so it is also used to tear down the connection.
        /// </summary>
        public void BtnConnect()
        {
            // Protocol is read fresh on each click, so a protocol changed by ChangeProtocol takes
            // effect on the next BtnConnect.
            if (ConnectionData.GetProtocol() != Protocol.ikev2)
            {
                _connection = openVpn;
            }
            else
            {
                _connection = ikeV2;
            }
            _connection.Connect(this);
        }

        /// <summary>
        /// Acts only on these transitions. Connecting to ForceDisconnect on IKEv2, when the user
        /// did not ask for it, starts the fallback. Connecting to Connected starts session checks.
        /// Connected to Disconnecting ends the session.
        /// </summary>
        private void CheckStatus(VpnStatus oldStatus, VpnStatus newStatus, string oldProtocol)
        {
            // IKEv2Process sets ForceDisconnect when rasdial exits with a nonzero code, so this
            // branch sees a failed IKEv2 dial.
            if (oldStatus == VpnStatus.Connecting && newStatus == VpnStatus.ForceDisconnect)
            {
                if (oldProtocol == Protocol.ikev2 && !Settings.Default.DisFromUser)
                {
                    // The fallback runs on a worker, so the blocking ShowMessage and the server
                    // request in bg_fallback_dowork wait there and not on the thread that called
                    // SetStatus.
                    BackgroundWorker bg = new BackgroundWorker
                    {
                        WorkerSupportsCancellation = true
                    };
                    bg.DoWork += bg_fallback_dowork;
                    bg.RunWorkerAsync();
                }
            }
            else if (oldStatus == VpnStatus.Connecting && newStatus == VpnStatus.Connected)
            {
                // Starting the session worker leads to WorkerCompleted, which CheckSession
                // handles.
                sessionUseCase.RunBackgroundWorker();
                // The connected balloon is not shown when an expired, password-changed or banned
                // flag is set.
                if (!Settings.Default.IsExpireUser && !Settings.Default.IsPasswordChange && !Settings.Default.IsBanUser)
                {
                    messageUtils.ShowBalloonTip(ConnectionData.GetServerName() + " is Connected. Assigned IP : " + ConnectionData.GetServerIP());
                }

            }
            else if (oldStatus == VpnStatus.Connected && newStatus == VpnStatus.Disconnecting)
            {
                // A user disconnect passes through Disconnecting first, since
                // IKEv2Process.Disconnect sets it before running rasdial /d, so the session is
                // ended here.
                sessionUseCase.SessionDisconnect();
            }

        }

        /// <summary>
        /// Fallback target is fixed at UDP 1194. Setting it before BtnConnect makes BtnConnect
        /// choose the OpenVPN process.
        /// </summary>
        private void ChangeProtocol()
        {
            // If the text does not split into exactly two parts on a space, the stored protocol
            // and port stay as they were and BtnConnect still runs.
            string[] arr = Protocol.udp1194.Split(' ');
            if (arr.Length == 2)
            {
                DataConnect dataConnect = new DataConnect(arr[0], arr[1]);
                ConnectionData.SetPortAndProtocol(dataConnect.Protocol, dataConnect.Port);
            }
            // When reached from bg_fallback_dowork the status was just set to Disconnect, so the
            // chosen process sees a fresh connect and not a second click.
            BtnConnect();
        }

        public void SetIP(string ip)
        {
            IpAddressContent = ip;
        }

        /// <summary>
        /// Updates every bound property from the shared status. Waiting and Authenticating leave
        /// the screen as it is.
        /// </summary>
        public void UpdateUI()
        {
            // Reads the static status, so the screen follows whatever status was last set through
            // any instance.
            switch (_vpnStatus)
            {
                case VpnStatus.Disconnect:
                    IsSettingEnabled = true;
                    IsServerEnabled = true;
                    ButtonSettingOpacity = IconSetting2Opacity = 1.0;
                    IsBtnConnectEnabled = true;
                    StatusButtonConnect = "Connect";
                    IconButtonConnect = "Resources/connect.png";
                    // TryFindResource returns null for an unknown key, and casting null to Style
                    // gives null, so a missing style clears the style instead of throwing.
                    ButtonConnectStyle = (Style)Application.Current.TryFindResource("ButtonConnect");
                    TxtConnectionTime = "Not Connect";
                    TextSizeButtonConnect = 18;
                    TxtConnectionStyle = (Style)Application.Current.TryFindResource("txtNotconnect");
                    IpImage = (Style)Application.Current.TryFindResource("IPNotConnect");
                    IpAddressStyle = (Style)Application.Current.TryFindResource("lblgray");
                    _connectionTime.ResetConnectTime();
                    // Going back to Disconnect stops the timer and shows the original client IP
                    // again.
                    SetIP(OriginalIp);
                    break;
                case VpnStatus.Connecting:
                case VpnStatus.Reconnecting:
                    IsSettingEnabled = false;
                    // The chained assignment gives both opacities 0.3.
                    ButtonSettingOpacity = IconSetting2Opacity = 0.3;
                        IsServerEnabled = false;
                        // The button stays enabled while connecting, so a second click runs the
                        // disconnect path.
                        IsBtnConnectEnabled = true;
                    StatusButtonConnect = "Connecting";
                    IconButtonConnect = "Resources/disconnect.png";
                    TxtConnectionStyle = (Style)Application.Current.TryFindResource("txtNotconnect");
                    TxtConnectionTime = "Not Connect";
                    TextSizeButtonConnect = 16;
                    break;
                case VpnStatus.Disconnecting:
                    StatusButtonConnect = "Disconnecting";
                    TextSizeButtonConnect = 15;
                    // The button is disabled during Disconnecting so a second disconnect can't
                    // start.
                    IsBtnConnectEnabled = false;
                    break;
                case VpnStatus.Waiting:
                case VpnStatus.Authenticating:
                    break;

                case VpnStatus.Connected:
                    IsSettingEnabled = true;
                    IsServerEnabled = true;
                    IsBtnConnectEnabled = true;
                    StatusButtonConnect = "Disconnect";
                    TextSizeButtonConnect = 18;
                    // Only Connected switches the button to the ButtonDisconnect style; Disconnect
                    // switches it back to ButtonConnect.
                    ButtonConnectStyle = (Style)Application.Current.TryFindResource("ButtonDisconnect");
                    TxtConnectionStyle = (Style)Application.Current.TryFindResource("txtConnected");
                    IpAddressStyle = (Style)Application.Current.TryFindResource("lblUser");
                    IpImage = (Style)Application.Current.TryFindResource("IPNotConnect");
                    // IKEv2Process sets the server IP right after SetStatus(Connected) returns, so
                    // this original IP is shown only until then.
                    SetIP(OriginalIp);
                    // TxtConnectionTime is not set in this branch; CountConnectTime writes "0
                    // minutes", and the first tick changes it a minute later.
                    StartConnectTime();
                    break;
            }

        }

        public void testSetTitle(string text)
        {
            // Replaces LOGS outright with the given text; nothing is appended.
            LOGS = text;
        }

        private void StartConnectTime()
        {
            // A fresh instance each time, so the count starts at zero. The old timer is stopped
            // first, as Connected can come again without a Disconnect between.
            _connectionTime.ResetConnectTime();
            _connectionTime = new ConnectionTimeUtils();
            _connectionTime.CountConnectTime(this);
        }

        /// <summary>
        /// The screen is updated before CheckStatus runs. Without connection data, only the screen
        /// changes.
        /// </summary>
        public void SetStatus(VpnStatus status)
        {

            // The old status is read before the static field is overwritten, so CheckStatus can
            // match transitions such as Connecting to Connected.
            VpnStatus oldStatus = GetStatus();
            _vpnStatus = status;
            // UpdateUI runs even when the status is unchanged, so setting the same status again
            // redraws every bound property.
            UpdateUI();
            if (ConnectionData.GetConnectionData() != null)
            {
                CheckStatus(oldStatus, status, ConnectionData.GetProtocol());

            }
        }

        public VpnStatus GetStatus()
        {
            return _vpnStatus;
        }

        public void WriteLogs(string text, bool withColor)
        {
            // Logs.WriteLogs receives the current TextLogs value with the new text; TextLogs is
            // not assigned here.
            _logs.WriteLogs(TextLogs, text, withColor);
        }

        /// <summary>
        /// Handles the session check result while connected. Codes 110 (expired), 102 (password
        /// changed) and 107 (banned) disconnect first, then show the reason. Any other code is
        /// ignored.
        /// </summary>
        private void CheckSession(object sender, EventArgs e)
        {
            // The sender must be a DataSender whose isConnected holds a bool; other senders or a
            // null flag make these casts throw.
            DataSender result = (DataSender)sender;
            if ((bool)result.isConnected)
            {
                string returnData = result.returnData;

                // BtnConnect is called while the status is Connected, so the process runs its
                // disconnect branch; for IKEv2 that disconnect runs on its own worker, so the
                // message can appear before it ends.
                if ((returnData != null) && returnData == ErrorCode.ExpireUser)
                {
                    //Expired 
                    BtnConnect();
                    // The three codes share one shape: disconnect, then a blocking message; only
                    // the expired case also opens the payment page.
                    messageUtils.ShowMessage("User time remaining has been Expired.\r\nPlease recharge to get premium again.", "info");
                    // Opens the payment page with the default handler after the message is closed.
                    Process.Start(Config.urlPayment);
                }
                else
                if ((returnData != null) && returnData == ErrorCode.PasswordChange)
                {
                    //Change Password 
                    BtnConnect();
                    messageUtils.ShowMessage("Your account's password has been changed.\r\nPlease check your account and try again.", "info");
                }
                else if (( returnData!= null) &&  returnData == ErrorCode.BanUser)
                {
                    //BAN
                    BtnConnect();
                    messageUtils.ShowMessage("Banned!\r\n Your account has been banned.\r\nPlease contact SyreTec support.", "info");
                }
            }
        }

        /// <summary>
        /// Runs after a failed IKEv2 dial. Auto mode resets the status to Disconnect first, because
        /// IKEv2Process.Connect dials only from Disconnect, then retries over UDP 1194. Otherwise
        /// it asks the server for user info and shows the reason.
        /// </summary>
        private void bg_fallback_dowork(object sender, DoWorkEventArgs e)
        {
            // The IsAuto choice comes from ConnectionData here, not from Settings.Default.IsAuto
            // used by PortUseCase.
            if (ConnectionData.GetIsAuto())
            {
                // Sets Disconnect from the worker, which also runs UpdateUI and CheckStatus; the
                // Connecting-to-ForceDisconnect branch does not match again, so no second fallback
                // starts.
                SetStatus(VpnStatus.Disconnect);          
                ChangeProtocol();
            }
            else
            {
                // The post body is prepared first; the server reply is then compared only against
                // the password-changed code.
                LoginWindow.setParam2post("");
                String responseData = Extensions.post(Config.urlUserinfo, LoginWindow.postdata, false, 5000);
                // The expired and banned cases are read from settings flags, not from this reply,
                // so a null or other reply falls through to them.
                if (responseData == ErrorCode.PasswordChange)
                {
                    //Change Password 
                    messageUtils.ShowMessage("Your account's password has been changed.\r\nPlease check your account and try again.", "info");
                }
                else if (Settings.Default.IsExpireUser)
                {
                    messageUtils.ShowMessage("User time remaining has been Expired.\r\nPlease recharge to get premium again.", "info");
                    // Runs only after the user closes the dialog, because ShowMessage blocks this
                    // worker until then.
                    Process.Start(Config.urlPayment);

                }
                else if (Settings.Default.IsBanUser)
                {
                    messageUtils.ShowMessage("Banned!\r\n Your account has been banned.\r\nPlease contact SyreTec support.", "info");
                }
                else
                {
                    // Shown when the reply is not password-changed and neither the expired nor the
                    // banned flag is set.
                    messageUtils.ShowMessage("The connection fail!!\n Please change server.", "info");
                }
                // The status is not Disconnect here, so BtnConnect runs the disconnect path and
                // ends in Disconnect.
                BtnConnect();
            }
        }

    }
}
