/*
 * JSON shape of an authored bundle: its identifier, name, price and the goody entries with their
 * quantities, under short keys.
 */
namespace TreatFighterCalculator.Models
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class AuthoredGoodyBundle
    {
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }

        [JsonProperty("n")]
        public string Name { get; set; }

        [JsonProperty("p")]
        public int Price { get; set; }

        [JsonProperty("g")]
        public List<AuthoredBundledGoody> BundledGoodies { get; set; }
    }
}
