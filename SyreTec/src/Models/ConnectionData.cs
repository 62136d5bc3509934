/*
 * Holds the current connection settings in one shared instance that is reached only through static
 * getters and setters. Each accessor dereferences the static connectionData field, so
 * SetConnectionData must run first or every call throws NullReferenceException. SetServerName
 * resolves the server's IP and domain from the public server list saved in settings.
 * SetPortAndProtocol stores the protocol and port and copies the auto flag from saved settings.
 */
using System.Linq;
using SyreTec.Properties;
using SyreTec.UseCases;

namespace SyreTec.Models
{
    public class ConnectionData
    {
        /// <summary>
        /// Used by every SetServerName call, which rereads the saved public list each time.
        /// </summary>
        private static ServerUseCase serverUseCase = new ServerUseCase();
        /// <summary>
        /// The single instance all accessors read and write; it stays null until SetConnectionData
        /// assigns it.
        /// </summary>
        public static ConnectionData connectionData;

        private string ServerIP { get; set; }
        private string ServerName { get; set; }
        private string Domain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        private string Port { get; set; }
        private bool UseBypass { get; set; }
        private string BypassServer { get; set; }
        private bool IsAuto { get; set; }
        private string Protocol { get; set; }
        private string Config { get; set; }

        public static string GetServerIP()
        {
            return GetConnectionData().ServerIP;
        }

        public static void SetServerIP(string serverIp)
        {
            GetConnectionData().ServerIP = serverIp;
        }

        public static string GetServerName()
        {
            return GetConnectionData().ServerName;
        }

        public static void SetServerName(string name)
        {
            // Any exception is swallowed, such as unreadable list JSON or a server with a null
            // Name. Fields assigned before the failure keep their new values, so the IP and domain
            // stay empty.
            try
            {
                GetConnectionData().ServerName = name;
                // Cleared first, so a failed lookup never leaves the previous server's address.
                GetConnectionData().ServerIP = "";
                SetDomain("");
                var SERVER = serverUseCase.GetServerList();
                // Matching uses a substring test, so the first list entry whose Name contains name
                // wins; for example, "JP" matches both "JP1" and "JP2" and takes whichever comes
                // first.
                var ipserver = SERVER.Where(x => x.Name.Contains(name)).Select(x => x.Ip).FirstOrDefault();
                // Uses the same predicate as the line above, so the domain comes from the RemoteId
                // of the same first match.
                var domainServer = SERVER.Where(x => x.Name.Contains(name)).Select(x => x.RemoteId).FirstOrDefault();
                // When no server matches, the lookup yields null and the IP is stored as an empty
                // string.
                GetConnectionData().ServerIP = string.IsNullOrEmpty(ipserver) ? "" : ipserver;
                SetDomain(string.IsNullOrEmpty(domainServer) ? "" : domainServer.Trim());
            }
            catch { }
        }

        public static void SetConnectionData(ConnectionData connection)
        {
            connectionData = connection;
        }

        public static ConnectionData GetConnectionData()
        {
            return connectionData;
        }

        public static string GetPort()
        {
            return GetConnectionData().Port;
        }

        public static void SetPort(string port)
        {
            GetConnectionData().Port = port;
        }

        public static string GetDomain()
        {
            return GetConnectionData().Domain;
        }

        public static void SetDomain(string domain)
        {
            GetConnectionData().Domain = domain;
        }

        public static bool GetUseBypass()
        {
            return GetConnectionData().UseBypass;
        }

        public static void SetUseBypass(bool useBypass)
        {
            GetConnectionData().UseBypass = useBypass;
        }

        public static string GetBypassServer()
        {
            return GetConnectionData().BypassServer;
        }

        public static void SetBypassServer(string bypassServer)
        {
            GetConnectionData().BypassServer = bypassServer;
        }

        public static bool GetIsAuto()
        {
            return GetConnectionData().IsAuto;
        }

        public static void SetIsAuto(bool isAuto)
        {
            GetConnectionData().IsAuto = isAuto;
        }

        public static string GetProtocol()
        {
            return GetConnectionData().Protocol;
        }

        public static void SetProtocol(string protocol)
        {
            GetConnectionData().Protocol = protocol;
        }

        public static string GetConfig()
        {
            return GetConnectionData().Config;
        }

        public static void SetConfig(string config)
        {
            GetConnectionData().Config = config;
        }

        public static void SetPortAndProtocol(string protocol, string port)
        {
            // The auto flag comes from saved settings rather than from a parameter.
            SetIsAuto(Settings.Default.IsAuto);
            SetProtocol(protocol);
            SetPort(port);
        }
    }
}
