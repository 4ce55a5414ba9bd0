/*
 * JSON shape of one goody entry inside an authored bundle, keyed by short property names.
 */
namespace TreatFighterCalculator.Models
{
    using System;
    using Newtonsoft.Json;

    public class AuthoredBundledGoody
    {
        [JsonProperty("g")]
        public Guid GoodyId { get; set; }

        [JsonProperty("q")]
        public int Quantity { get; set; }
    }
}
