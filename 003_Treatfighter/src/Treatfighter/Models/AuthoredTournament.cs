/*
 * Plain data record for a tournament definition as it is written to and read from JSON, with short
 * keys set by JsonProperty. TournamentBlueprint fills it from an IAuthoredTournament to save a
 * file or submit an update command, and Update reads it back to create or change a stored
 * blueprint.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Treatfighter.Commands;
using Treatfighter.Interfaces;
using Treatfighter.Utilities;

namespace Treatfighter.Models
{
    public class AuthoredTournament
    {
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }
        [JsonProperty("n")]
        public string Name { get; set; }
        [JsonProperty("d")]
        public int Duration { get; set; }
        [JsonProperty("tc")]
        public int TeamCount { get; set; }
        [JsonProperty("ts")]
        public int TeamSize { get; set; }
        [JsonProperty("mis")]
        public Sweetness MinSweetness { get; set; }
        [JsonProperty("mas")]
        public Sweetness MaxSweetness { get; set; }
        [JsonProperty("mrq")]
        public Quality MaxRewardQuality { get; set; }
        /// <summary>
        /// Reward tables are referenced here by their authored Guid, not by the integer database id
        /// a blueprint stores, and Update converts one to the other.
        /// </summary>
        [JsonProperty("brt")]
        public Guid BaseRewardsTableId { get; set; }
        [JsonProperty("brc")]
        public int BaseRollCount { get; set; }
        [JsonProperty("wrt")]
        public Guid WinnerRewardsTableId { get; set; }
        [JsonProperty("wrc")]
        public int WinnerRollCount { get; set; }
        [JsonProperty("jc")]
        public int JoinCost { get; set; }
    }
}
