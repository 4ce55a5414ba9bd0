/*
 * Defines the JSON payload of a sweetener cooking command: sweetener id "sid" and reward choice
 * "c" are required keys, while fighter and blueprint ids are optional and stay 0 when absent.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Interfaces;
using Newtonsoft.Json;
using Treatfighter.Activities;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace Treatfighter.Internal
{
    public struct CookSweetenerMessage
    {
        [JsonProperty("sid"), JsonRequired]
        public int SweetenerId { get; set; }

        [JsonProperty("fid")]
        public int FighterId { get; set; }

        [JsonProperty("c"), JsonRequired]
        public int RewardChoiceId { get; set; }

        [JsonProperty("bid")]
        public int BlueprintId { get; set; }
    }
}
