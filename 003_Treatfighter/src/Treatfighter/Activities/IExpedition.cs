/*
 * A runtime expedition seen as a named activity, exposing its reward roll count, its recipe and
 * candy rewards as ActivityRewardInstance sequences, and its Sweetness bounds.
 */
using System.Collections.Generic;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using Treatfighter.Models;
using TreatFighterCalculator.Models;

namespace Treatfighter.Activities
{
    public interface IExpedition : INamed, IActivity
    {
        int RewardRollCount { get; }
        IEnumerable<ActivityRewardInstance> RecipeRewards { get; }
        IEnumerable<ActivityRewardInstance> CandyRewards { get; }
        Sweetness MinSweetness { get; }
        Sweetness MaxSweetness { get; }
    } 
}
