/*
 * Outer JSON envelope that wraps a CommandMessage under a required key.
 */
using Newtonsoft.Json;

namespace ChimaeraPlatform
{
    internal struct NameUpdateMessage
    {
        [JsonProperty(PropertyName = "g", Required = Required.Always)]
        public CommandMessage Game { get; set; }
    }
}
