/*
 * Describes a proxy entry read from JSON. ServerUseCase.GetProxyList overwrites Name with the
 * entry's JSON object key, replacing any "name" value.
 */
using Newtonsoft.Json;

namespace SyreTec.Models
{
    public class Proxy
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("ip_address")]
        public string IpAddress { get; set; }

        [JsonProperty("proxy_port")]
        public string ProxyPort { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("pass")]
        public string Pass { get; set; }
    }
}
