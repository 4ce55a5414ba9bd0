/*
 * JSON envelope for a list of commands, written under a short required key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ChimaeraPlatform
{
    internal struct CommandMessage
    {
        [JsonProperty(PropertyName = "tftr", Required = Required.Always)]
        public List<Command> Commands { get; set; }
    }
}
