/*
 * Holds lists of TCP and UDP port strings for OpenVPN, read from the "tcp" and "udp" JSON keys.
 */
using Newtonsoft.Json;

namespace SyreTec.Models
{
    public class OpenVpnPort
    {
        [JsonProperty("tcp")]
        public string[] TCP { get; set; }

        [JsonProperty("udp")]
        public string[] UDP { get; set; }
    }
}
