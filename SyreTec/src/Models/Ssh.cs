/*
 * Describes a named command entry; GetSshServerList sets Name from the JSON object key.
 */
using Newtonsoft.Json;

namespace SyreTec.Models
{
    public class Ssh
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("cmd")]
        public string Cmd { get; set; }
    }
}
