/*
 * Feeds JSON strings into Settings.Default and checks how ServerUseCase, PortUseCase,
 * ConnectionData and NotificationUseCase read them. The cases cover names taken from keys, private
 * servers placed first, stored lists read back, a chosen server resolved to its address and
 * domain, ports offered per bypass mode, and notifications shown in one language. The assembly
 * attribute stops xUnit from running test classes side by side, because these tests and
 * ConfigTests change the same Settings.Default and reach ConnectionData through static calls.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SyreTec.Models;
using SyreTec.Properties;
using SyreTec.UseCases;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyreTec.Tests
{
    /// <summary>
    /// The use cases read and write Settings.Default, the client's per-user state, so each test
    /// sets the settings it reads.
    /// </summary>
    public class UseCaseTests
    {
        /// <summary>
        /// The two servers differ in shape. SG1's remote_id has spaces around it and its ports sit
        /// under "port", while JP1's ports sit under "open_vpn_ports".
        /// </summary>
        private const string servers = "{\"SG1\": {\"ip\": \"192.0.2.10\", \"remote_id\": \" sg1.vpn.example \", \"country\": \"Singapore\", \"port\": {\"tcp\": [\"443\"], \"udp\": [\"1194\", \"53\"]}},"
            + " \"JP1\": {\"ip\": \"192.0.2.20\", \"remote_id\": \"jp1.vpn.example\", \"country\": \"Japan\", \"open_vpn_ports\": {\"tcp\": [\"443\"], \"udp\": [\"1194\"]}}}";

        private readonly ServerUseCase serverUseCase = new ServerUseCase();
        private readonly PortUseCase portUseCase = new PortUseCase();

        [Fact]
        public void Lists_keyed_by_name_give_items_named_by_their_keys()
        {
            // The inner "name" differs from the key, so the assert on the name shows that the key
            // is used.
            Settings.Default.sshServer = "{\"SSH-SG\": {\"name\": \"ignored\", \"cmd\": \"-D 4444 user@ssh.vpn.example\"}}";
            Settings.Default.proxyServer = "{\"PX-TH\": {\"ip_address\": \"proxy.vpn.example\", \"proxy_port\": \"8080\", \"user\": \"u\", \"pass\": \"p\"}}";

            List<Server> list = serverUseCase.GetAllServerList(servers);
            Ssh ssh = serverUseCase.GetSshServerList().Single();
            Proxy proxy = serverUseCase.GetProxyList().Single();

            Assert.Equal(new[] { "SG1", "JP1" }, list.Select(x => x.Name));
            Assert.Equal("192.0.2.20", list[1].Ip);
            Assert.Equal("SSH-SG", ssh.Name);
            Assert.Equal("-D 4444 user@ssh.vpn.example", ssh.Cmd);
            Assert.Equal("PX-TH", proxy.Name);
            Assert.Equal("8080", proxy.ProxyPort);
        }

        [Fact]
        public void Private_servers_come_first_marked_private_and_pay()
        {
            // The entry says trial and not private, yet the asserts expect IsPrivate true and
            // UserStatus.Pay, so AllServerList sets both itself rather than reading them.
            Settings.Default.privateList = "[{\"Name\": \"MY-VPS\", \"ip\": \"192.0.2.30\", \"user_type\": \"trial\", \"is_private\": false}]";
            Settings.Default.ServerList = servers;

            List<Server> all = serverUseCase.AllServerList();

            Assert.Equal(new[] { "MY-VPS", "SG1", "JP1" }, all.Select(x => x.Name));
            Assert.True(all[0].IsPrivate);
            Assert.Equal(UserStatus.Pay, all[0].User_type);
            Assert.False(all[1].IsPrivate);
        }

        [Fact]
        public void A_stored_server_list_is_read_back_with_its_ports_from_either_key()
        {
            // Ping is set before storing to show that it survives the round trip through
            // SetServerList and GetServerList.
            List<Server> list = serverUseCase.GetAllServerList(servers);
            list[0].Ping = 42;

            serverUseCase.SetServerList(list, false);
            List<Server> stored = serverUseCase.GetServerList();

            Assert.Equal(new[] { "SG1", "JP1" }, stored.Select(x => x.Name));
            Assert.Equal(42, stored[0].Ping);
            Assert.Equal(new[] { "1194", "53" }, list[0].Port.UDP);
            // JP1 has no "port" key, so its UDP ports come from "open_vpn_ports", both when parsed
            // and after being stored.
            Assert.Equal(new[] { "1194" }, list[1].Port.UDP);
            Assert.Equal(new[] { "1194" }, stored[1].Port.UDP);
        }

        [Fact]
        public void Choosing_a_server_sets_the_connection_ip_and_trimmed_domain()
        {
            serverUseCase.SetServerList(serverUseCase.GetAllServerList(servers), false);
            // A new ConnectionData is installed so the checks do not depend on what an earlier
            // test left behind.
            ConnectionData.SetConnectionData(new ConnectionData());

            ConnectionData.SetServerName("SG1");
            Assert.Equal("192.0.2.10", ConnectionData.GetServerIP());
            Assert.Equal("sg1.vpn.example", ConnectionData.GetDomain());

            // A name missing from the list is still kept, but the address and domain are blanked
            // rather than left over from SG1.
            ConnectionData.SetServerName("US9");
            Assert.Equal("US9", ConnectionData.GetServerName());
            Assert.Equal("", ConnectionData.GetServerIP());
            Assert.Equal("", ConnectionData.GetDomain());

            ConnectionData.SetServerName("SG1");
            // After keepListIP is emptied, even the listed JP1 comes back blank, so the lookup
            // depends on that setting.
            Settings.Default.keepListIP = "";
            ConnectionData.SetServerName("JP1");
            Assert.Equal("", ConnectionData.GetServerIP());
            Assert.Equal("", ConnectionData.GetDomain());
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void Either_bypass_mode_allows_tcp_443_alone(bool sshTunnel, bool proxy)
        {
            // Each case turns on one mode alone. With either one, only TCP 443 is offered, and it
            // replaces the stored UDP 1194 choice.
            Settings.Default.UseBypassmode1 = sshTunnel;
            Settings.Default.UseBypassmode2 = proxy;
            Settings.Default.lastPortselected = Protocol.udp1194;

            Assert.Equal(new[] { Protocol.tcp443 }, portUseCase.GetInitialPortSource());
            Assert.Equal(Protocol.tcp443, portUseCase.GetSelectedItem());
        }

        [Fact]
        public void Without_bypass_every_port_is_offered_and_the_last_choice_kept()
        {
            Settings.Default.UseBypassmode1 = false;
            Settings.Default.UseBypassmode2 = false;
            // An empty last choice falls back to Auto, and a stored choice is returned as it is.
            Settings.Default.lastPortselected = "";
            Assert.Equal(new[] { "Auto", "IKEv2", "UDP 1194", "UDP 53", "TCP 443" }, portUseCase.GetInitialPortSource());
            Assert.Equal(Protocol.auto, portUseCase.GetSelectedItem());

            Settings.Default.lastPortselected = Protocol.udp53;
            Assert.Equal(Protocol.udp53, portUseCase.GetSelectedItem());
        }

        [Fact]
        public void The_chosen_port_gives_protocol_and_port_and_auto_starts_with_ikev2()
        {
            Settings.Default.IsAuto = false;
            Settings.Default.lastPortselected = Protocol.udp1194;
            // The choice UDP 1194 splits into protocol "UDP" and port "1194".
            DataConnect udp = portUseCase.GetPortAndProtocol();
            Assert.Equal("UDP", udp.Protocol);
            Assert.Equal("1194", udp.Port);

            Settings.Default.IsAuto = true;
            Settings.Default.lastPortselected = Protocol.auto;
            // Auto mode with the Auto choice starts with IKEv2 and gives an empty port.
            DataConnect auto = portUseCase.GetPortAndProtocol();
            Assert.Equal(Protocol.ikev2, auto.Protocol);
            Assert.Equal("", auto.Port);
        }

        [Fact]
        public void Notifications_show_the_chosen_language_with_image_link_and_date()
        {
            // The culture is pinned so results do not vary by machine. Even under en-US the date
            // comes out day first, so the use case sets the date format itself.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Settings.Default.Notifications = "[{\"id\": 1, \"title_en\": \"Maintenance\", \"title_th\": \"TH title\", \"message_en\": \"SG1 is down\", \"message_th\": \"TH message\","
                + " \"link_url_en\": \"https://status.vpn.example\", \"link_url_th\": \"\", \"type\": \"fix\", \"created\": \"2024-03-05T10:00:00\"},"
                + " {\"id\": 2, \"title_en\": \"Hello\", \"type\": \"other\", \"created\": \"2024-12-31T00:00:00\"}]";

            List<Notification> english = new NotificationUseCase().GetNotificationList(false);
            // The flag picks the Thai fields. The first item's Thai link is empty, so its link is
            // hidden there, while the English one shows.
            Notification thai = new NotificationUseCase().GetNotificationList(true)[0];

            Assert.Equal("Maintenance", english[0].Title);
            Assert.Equal("SG1 is down", english[0].Message);
            Assert.Equal("https://status.vpn.example", english[0].Url);
            Assert.Equal("Visible", english[0].LinkVisible);
            Assert.Equal("Resources/noti_fix.png", english[0].PhotoNoti);
            Assert.Equal("05/03/2024", english[0].Date);
            // The second notification has no link and a different type, so it gets a hidden link
            // and the news image.
            Assert.Equal("Hidden", english[1].LinkVisible);
            Assert.Equal("Resources/noti_news.png", english[1].PhotoNoti);
            Assert.Equal("TH title", thai.Title);
            Assert.Equal("Hidden", thai.LinkVisible);
        }
    }
}
