/*
 * A named, authored rewards table that holds its list of IActivityReward entries.
 */
using System;
using System.Collections.Generic;

namespace Treatfighter.Models
{
    public interface IActivityRewardsTable
    {
        Guid AuthoredId { get; }

        string Name { get; }

        List<IActivityReward> Rewards { get; }
    }
}
