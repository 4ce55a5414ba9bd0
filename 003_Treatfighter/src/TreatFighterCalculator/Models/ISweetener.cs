/*
 * A named sweetener view that exposes the Sweetness it requires and its SweetenerRewardChoice
 * options as an enumerable.
 */
using System.Collections.Generic;
using ChimaeraPlatform.Models;
using Treatfighter.Models;

namespace TreatFighterCalculator.Models
{
    public interface ISweetener : INamed
    {
        Sweetness RequiredSweetness { get; }
        IEnumerable<SweetenerRewardChoice> RewardChoices { get; }
    }
}
