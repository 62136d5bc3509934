/*
 * Describes one server deserialized from JSON, with its address, protocol flags, ping and display
 * tags. Its port lists can arrive under either "open_vpn_ports" or "port", and both end up in
 * Port.
 */
using Newtonsoft.Json;
using System;

namespace SyreTec.Models
{
    internal class Server
    {
        /// <summary>
        /// Has no JSON attribute; GetAllServerList sets it from the object key, and lists saved by
        /// SetServerList write it as "Name".
        /// </summary>
        public string Name { get; set; }

        [JsonProperty("remote_id")]
        public string RemoteId { get; set; }

        [JsonProperty("ip")]
        public string Ip { get; set; }

        [JsonProperty("user_type")]
        public string User_type { get; set; }

        [JsonProperty("is_ikev2")]
        public bool IsIkev2 { get; set; }

        [JsonProperty("abbr")]
        public string Abbr { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("is_l2tp")]
        public bool IsL2Tp { get; set; }

        [JsonProperty("is_open_vpn")]
        public bool IsOpenVpn { get; set; }

        [JsonProperty("ping")]
        public int? Ping { get; set; }

        [JsonProperty("tag_shownew")]
        public bool TagShownew { get; set; }

        [JsonProperty("tag_expired")]
        public DateTime? TagExpired { get; set; }

        [JsonProperty("is_private")]
        public bool IsPrivate { get; set; }

        /// <summary>
        /// This private property is write-only, so Newtonsoft uses it only when reading and copies
        /// "open_vpn_ports" into Port. Serialized output therefore carries only "port". When both
        /// keys appear, whichever comes later in the JSON wins.
        /// </summary>
        [JsonProperty("open_vpn_ports")]
        private OpenVpnPort OpenVpnPorts
        {
            set
            {
                Port = value;
            }
        }


        [JsonProperty("port")]
        public OpenVpnPort Port { get; set; }
    }
}
