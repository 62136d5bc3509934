/*
 * The connect window loads the stored credentials, port and protocol into ConnectionData. It then
 * builds the view model and fills the SSH and proxy combos from the server lists, with "Off"
 * first. The selection handlers write each choice to Settings and save it. They then rebuild the
 * port list or recompute the port and protocol, so Settings holds the current choice before those
 * calls run. The connect button checks the user's role and that a server is chosen before handing
 * control to the view model's command.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using SyreTec.Models;
using SyreTec.Properties;
using SyreTec.UseCases;
using SyreTec.Utils;
using SyreTec.ViewModels;

namespace SyreTec
{
    /// <summary>
    /// The connect screen: server, port, bypass, connect button, logs and notifications, bound to
    /// a ConnectionViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sentinel placed first in both bypass combos; selecting it means that bypass mode is off,
        /// and it is never stored as LastSsh or LastProxy.
        /// </summary>
        private const string off = "Off";

        /// <summary>
        /// Static handle to this window's log control, assigned in the constructor, so it stays
        /// null until a MainWindow has been built.
        /// </summary>
        public static ViewLogs _viewLogs;

        private readonly ConnectionViewModel viewModel;
        private readonly PortUseCase portUseCase = new PortUseCase();
        private readonly ServerUseCase serverUseCase = new ServerUseCase();
        private readonly UserUseCase userUseCase = new UserUseCase();
        private readonly MessageUtils messageUtils = new MessageUtils();

        public MainWindow()
        {
            InitializeComponent();
            _viewLogs = viewLogs;

            // Stored credentials are kept Base64-encoded in Settings and decoded here.
            ConnectionData.SetConnectionData(new ConnectionData
            {
                Username = LoginWindow.Base64Decode(Settings.Default.Username),
                Password = LoginWindow.Base64Decode(Settings.Default.Password)
            });
            setPortAndProtocol();
            new SessionUseCase().SetPasswordChange();

            // The view model is created before the combos get their selections, because setting
            // SelectedItem can raise the selection handlers, and they call fillPorts, which uses
            // viewModel.
            viewModel = new ConnectionViewModel();
            DataContext = viewModel;
            if (!string.IsNullOrEmpty(Settings.Default.Lastserver))
            {
                ConnectionData.SetServerName(Settings.Default.Lastserver);
                viewModel.LabelServerText = Settings.Default.Lastserver;
            }

            comboSsh.ItemsSource = new[] { off }.Concat(serverUseCase.GetSshServerList().Select(x => x.Name)).ToList();
            // The last SSH server is selected only while bypass mode 1 is still on; otherwise
            // "Off" is shown.
            comboSsh.SelectedItem = Settings.Default.UseBypassmode1 ? Settings.Default.LastSsh : off;
            comboProxy.ItemsSource = new[] { off }.Concat(serverUseCase.GetProxyList().Select(x => x.Name)).ToList();
            comboProxy.SelectedItem = Settings.Default.UseBypassmode2 ? Settings.Default.LastProxy : off;
            fillPorts();

            checkboxStartup.IsChecked = Settings.Default.StartWithWindows;
            listNotifications.ItemsSource = new NotificationUseCase().GetNotificationList(false);
        }

        private void setPortAndProtocol()
        {
            DataConnect dataConnect = portUseCase.GetPortAndProtocol();
            ConnectionData.SetPortAndProtocol(dataConnect.Protocol, dataConnect.Port);
        }

        private void fillPorts()
        {
            viewModel.ComboboxPortItemsSource = portUseCase.GetInitialPortSource();
            viewModel.ComboboxPortItem = portUseCase.GetSelectedItem();
        }

        /// <summary>
        /// A connect needs a user who may connect and a chosen server; any other click disconnects.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.GetStatus() == VpnStatus.Disconnect)
            {
                if (!userUseCase.GetRoleConnect(Settings.Default.IsExpireUser, Settings.Default.IsBanUser))
                {
                    return;
                }
                if (string.IsNullOrEmpty(ConnectionData.GetServerIP()))
                {
                    messageUtils.ShowMessage("Please select a server.", "info");
                    return;
                }
                // Records that the coming command is a connect, not a user disconnect.
                Settings.Default.DisFromUser = false;
            }
            else
            {
                // Any status other than Disconnect makes this click a user-requested disconnect.
                Settings.Default.DisFromUser = true;
            }
            viewModel.BtnConnectCommand.Execute(null);
        }

        private void comboPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection can be null, for example while the port items are being replaced, and
            // nothing is stored then.
            if (comboPort.SelectedItem == null)
            {
                return;
            }
            Settings.Default.lastPortselected = comboPort.SelectedItem.ToString();
            // Auto mode is on exactly when the chosen entry equals Protocol.auto.
            Settings.Default.IsAuto = Settings.Default.lastPortselected == Protocol.auto;
            Settings.Default.Save();
            setPortAndProtocol();
        }

        /// <summary>
        /// An SSH server turns bypass mode 1 on and the proxy off; the port list follows.
        /// </summary>
        private void comboSsh_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string name = comboSsh.SelectedItem as string;
            if (name == null)
            {
                return;
            }
            Settings.Default.UseBypassmode1 = name != off;
            if (name != off)
            {
                Settings.Default.LastSsh = name;
                Settings.Default.serverSsh = serverUseCase.GetSshServerList().First(x => x.Name == name).Cmd;
                // Setting the proxy combo to "Off" raises its handler, which clears bypass mode 2
                // and saves. So the settings are saved and fillPorts runs twice for one SSH
                // choice.
                comboProxy.SelectedItem = off;
            }
            Settings.Default.Save();
            fillPorts();
        }

        /// <summary>
        /// A proxy turns bypass mode 2 on and the SSH tunnel off; the port list follows.
        /// </summary>
        private void comboProxy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string name = comboProxy.SelectedItem as string;
            if (name == null)
            {
                return;
            }
            Settings.Default.UseBypassmode2 = name != off;
            if (name != off)
            {
                Settings.Default.LastProxy = name;
                comboSsh.SelectedItem = off;
            }
            Settings.Default.Save();
            fillPorts();
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            new ProxySetting { Owner = this }.ShowDialog();
        }

        private void checkboxStartup_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked.
            Settings.Default.StartWithWindows = checkboxStartup.IsChecked == true;
            tool.setTaskStartup(Settings.Default.StartWithWindows);
            Settings.Default.Save();
        }

        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI with the system's default handler.
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
