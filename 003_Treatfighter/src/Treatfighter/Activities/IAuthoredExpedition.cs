/*
 * A read-only authored expedition with its duration, a Sweetness range from MinSweetness to
 * MaxSweetness, a Quality cap for rewards, and a base rewards table Guid with its roll count.
 */
using System;
using Treatfighter.Models;

namespace Treatfighter.Activities
{
    public interface IAuthoredExpedition
    {
        System.Guid AuthoredId { get; }
        string Name { get; }
        int Duration { get; }
        Sweetness MinSweetness { get; }
        Sweetness MaxSweetness { get; }
        Quality MaxRewardQuality { get; }
        System.Guid BaseRewardsTableId { get; }
        int BaseRollCount { get; }
    }
}
