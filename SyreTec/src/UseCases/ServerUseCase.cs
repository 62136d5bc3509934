/*
 * Reads and writes server, SSH and proxy lists stored as JSON strings in application settings.
 * Public servers live in keepListIP and private ones in privateList, both as JSON arrays. The full
 * server catalogue, the SSH servers and the proxies are JSON objects keyed by name, and each key
 * becomes the item's Name. setPing measures each server and writes the list back through
 * SetServerList, which saves the settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using SyreTec.Models;
using SyreTec.Properties;

namespace SyreTec.UseCases
{
    internal class ServerUseCase
    {
        public List<Server> GetServerList(bool isPrivate = false)
        {
            var serverList = new List<Server>();

            // Private entries are always marked IsPrivate and given the Pay user type, whatever
            // the stored values say.
            if (isPrivate)
            {
                serverList = JsonConvert.DeserializeObject<List<Server>>(Settings.Default.privateList).Select(x =>
                {
                    x.IsPrivate = true;
                    x.User_type = UserStatus.Pay;
                    return x;
                }).ToList();
            }
            else
            {
                serverList = JsonConvert.DeserializeObject<List<Server>>(Settings.Default.keepListIP);
            }

            return serverList;
        }

        public List<Server> GetAllServerList(string servers)
        {
            List<Server> serverList = new List<Server>();

            // Each property value is deserialized as a Server and its key becomes Name; for
            // example, {"JP1": {...}} yields one Server named JP1.
            foreach (var item in JObject.Parse(servers))
            {
                var server = JsonConvert.DeserializeObject<Server>(item.Value.ToString());
                server.Name = item.Key;
                serverList.Add(server);
            }

            return serverList;
        }

        public string SetServerList(List<Server> serverList, bool isPrivate)
        {
            // The indented JSON of the whole list replaces the stored list, and Save persists it;
            // the same string is returned to the caller.
            var json = JsonConvert.SerializeObject(serverList, Newtonsoft.Json.Formatting.Indented);

            if (isPrivate)
            {
                Settings.Default.privateList = json;
            }
            else
            {
                Settings.Default.keepListIP = json;
            }

            Settings.Default.Save();

            return json;
        }

        public List<Server> AllServerList()
        {
            // The result lists private servers first, followed by the catalogue entries from
            // ServerList.
            var privateList = GetServerList(true);
            var gameKeepList = GetAllServerList(Settings.Default.ServerList);
            List<Server> serverList = new List<Server>();
            serverList.AddRange(privateList);
            serverList.AddRange(gameKeepList);
            return serverList;
        }

        public string setPing(List<Server> serverList, bool isPrivate = false)
        {
            foreach (var server in serverList)
            {
                // If the ping result cannot be converted to an int, an exception is thrown and
                // nothing is saved.
                server.Ping = System.Convert.ToInt32(ViewServer.pingServerRes(server.Ip));
            }

            return SetServerList(serverList, isPrivate);
        }

        public List<Ssh> GetSshServerList()
        {
            List<Ssh> serverList = new List<Ssh>();

            // Uses the same key-to-Name pattern as GetAllServerList.
            foreach (var item in JObject.Parse(Settings.Default.sshServer))
            {
                var server = JsonConvert.DeserializeObject<Ssh>(item.Value.ToString());
                server.Name = item.Key;
                serverList.Add(server);
            }

            return serverList;
        }

        public List<Proxy> GetProxyList()
        {
            List<Proxy> serverList = new List<Proxy>();

            foreach (var item in JObject.Parse(Settings.Default.proxyServer))
            {
                var server = JsonConvert.DeserializeObject<Proxy>(item.Value.ToString());
                server.Name = item.Key;
                serverList.Add(server);
            }

            return serverList;
        }
    }
}
