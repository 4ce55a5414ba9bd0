using System;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using SQLite;

namespace ChimaeraPlatform.Activities
{
    /// <summary>
    /// A stored activity that starts at a block and runs for a number of blocks.
    /// </summary>
    public abstract class Activity : AutoIncrementedTable, IActivity
    {
        public virtual string Name { get; set; }

        public virtual ActivityState State { get; set; }

        public int StartBlock { get; set; }

        public virtual int Duration { get; set; }

        [Ignore]
        public int RemainingBlocks => GetRemainingBlocks();

        public virtual int GetRemainingBlocks() => Math.Max(0, GetResolvedOnBlock() - Chimaera.CurrentBlockHeight);

        /// <summary>
        /// The height at which the activity has run its full duration.
        /// </summary>
        public virtual int GetResolvedOnBlock() => StartBlock + Duration;
    }
}
