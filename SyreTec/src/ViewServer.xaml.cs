using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using SyreTec.Models;
using SyreTec.Properties;
using SyreTec.UseCases;
using SyreTec.ViewModels;

namespace SyreTec
{
    /// <summary>
    /// The server list with each server's ping; the picked server becomes the connection's.
    /// </summary>
    public partial class ViewServer : UserControl
    {
        /// <summary>
        /// The ping shown for a server that does not answer.
        /// </summary>
        private const long noAnswer = 9999;

        private readonly ServerUseCase serverUseCase = new ServerUseCase();
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public ViewServer()
        {
            InitializeComponent();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        /// <summary>
        /// The echo round trip to ip in ms, or noAnswer.
        /// </summary>
        public static long pingServerRes(string ip)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(ip, 1000);
                    if (reply.Status == IPStatus.Success)
                    {
                        return reply.RoundtripTime;
                    }
                }
            }
            catch
            {
            }
            return noAnswer;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Pings every server and stores the list in keepListIP, which the connections read.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            serverUseCase.setPing(serverUseCase.AllServerList());
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            listServers.ItemsSource = serverUseCase.GetServerList();
        }

        private void listServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Server server = listServers.SelectedItem as Server;
            if (server == null)
            {
                return;
            }
            ConnectionData.SetServerName(server.Name);
            Settings.Default.Lastserver = server.Name;
            Settings.Default.Save();
            ((ConnectionViewModel)DataContext).LabelServerText = server.Name;
        }
    }
}
