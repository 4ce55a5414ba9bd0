/*
 * Holds one required int that JSON must supply under the key "uid", or Newtonsoft deserialization
 * throws.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace Treatfighter.Internal
{
    public struct ClaimTournamentRewardsData
    {
        [JsonProperty("uid"), JsonRequired]
        public int UnclaimedTournamentRewardsId { get; set; }
    }
}
