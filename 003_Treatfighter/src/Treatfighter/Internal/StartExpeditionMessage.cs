/*
 * JSON message naming an expedition and a fighter, both required, under keys eid and fid.
 */
using Newtonsoft.Json;

namespace Treatfighter.Internal
{
    public struct StartExpeditionMessage
    {
        [JsonProperty(PropertyName = "eid"), JsonRequired]
        public int ExpeditionId { get; set; }
        [JsonProperty(PropertyName = "fid"), JsonRequired]
        public int FighterId { get; set; }
    }
}
