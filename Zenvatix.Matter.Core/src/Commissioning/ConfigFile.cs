/*
 * Stored login, controller MAC and commissioned devices, read and written as JSON under each
 * JsonProperty key; username and password default to empty, the others to null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zenvatix.Matter.Core.Commissioning
{
    public class ConfigFile
    {
        [JsonProperty("username")]
        public string Username { get; set; } = string.Empty;

        [JsonProperty("password")]
        public string Password { get; set; } = string.Empty;

        [JsonProperty("processorMac")]
        public string ProcessorMac { get; set; }

        [JsonProperty("devices")]
        public List<CommissionedDevice> Devices { get; set; }
    }
}
