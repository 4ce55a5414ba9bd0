using System;
using Newtonsoft.Json;
using Treatfighter.Models;


namespace Treatfighter.Activities
{
    /// <summary>
    /// For the sake of simplicity - this is the only class that we should serialize in the "generator".
    /// Manually open the JSON in the mobile/resources folder and replace the contents with this guy's.
    /// </summary>
    public class AuthoredExpedition
    {
        #region Properties

        /// <summary>
        /// The Id for the expedition
        /// </summary>
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }

        /// <summary>
        /// The Name of the expedition
        /// </summary>
        [JsonProperty("n")]
        public string Name { get; set; }

        /// <summary>
        /// The base duration of the expedition in Blocks
        /// </summary>
        [JsonProperty("d")]
        public int Duration { get; set; }

        /// <summary>
        /// Minimum Sweetness of the Treats allowed for this Expedition
        /// </summary>
        [JsonProperty("mis")]
        public Sweetness MinSweetness { get; set; }

        /// <summary>
        /// Maximum Sweetness of the Treats allowed for this Expedition
        /// </summary>
        [JsonProperty("mas")]
        public Sweetness MaxSweetness { get; set; }

        /// <summary>
        /// The Maximum Quality of Item Reward we can Generate
        /// </summary>
        [JsonProperty("mr")]
        public Quality MaxRewardQuality { get; set; }

        /// <summary>
        /// The ID when you generate a json ActivityRewardsTable.string
        /// </summary>
        [JsonProperty("rt")]
        public Guid BaseRewardsTableId { get; set; }

        /// <summary>
        /// The number of rolls for the BaseRewardTable
        /// </summary>
        [JsonProperty("rc")]
        public int BaseRollCount { get; set; }

        #endregion Properties
    }
}
