using System;
using System.Collections.Generic;
using System.Linq;
using SQLiteNetExtensions.Attributes;
using TreatFighterCalculator.Models;
using Treatfighter.Models;
using Treatfighter.Interfaces;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;


namespace Treatfighter.Activities
{
    /// <summary>
    /// Base for expeditions. Remaining and resolution blocks come from State, StartBlock and
    /// EffectiveDuration.
    /// </summary>
    public abstract class BaseExpedition : TreatfighterActivity, IExpedition, INamed, IActivity, IGoodyConsumer
    {
        #region Properties

		/// <summary>
        /// The ID of the Goody to be applied to the expedition
        /// </summary>
        [ForeignKey(typeof(OwnedGoody))]
        public int AppliedGoodyId { get; set; }

        /// <summary>
        /// The Goody that was applied to the expedition
        /// </summary>
        public OwnedGoody AppliedGoody
        {
            get
            {
                // Looked up from storage on every read; the result is not cached.
                return ChimaeraPlatform.Storage.StorageService.Single<OwnedGoody>(AppliedGoodyId, true, false);
            }
        }

        /// <summary>
        /// The base rewards of the  Expedition
        /// </summary>
        [SQLite.Ignore]
        public override ActivityRewardsTable BaseRewardsTable { get; set; }

        /// <summary>
		/// DEPRECATED: Use BaseRollCount instead
		/// BaseRollCount is the number of base roll instances we will roll on the BaseRewardsTable Rewards list
        /// </summary>
        public int RewardRollCount
        {
            get { return this.BaseRollCount; }
        }

        /// <summary>
        /// Minimum Sweetness of the Treats allowed for this Expedition
        /// </summary>
        public virtual Sweetness MinSweetness { get; set; }

        /// <summary>
        /// Maximum Sweetness of the Treats allowed for this Expedition
        /// </summary>
        public virtual Sweetness MaxSweetness { get; set; }

        /// <summary>
        /// DEPRECATED Base rewards for any Recipes rolled on the BaseRewardsTable
        /// All that data comes from the recipe itself now
        /// </summary>
        public virtual IEnumerable<ActivityRewardInstance> RecipeRewards { get; }

        /// <summary>
        /// DEPRECATED Base rewards for any Candies rolled on the BaseRewardsTable
        /// All that data comes from the candy recipe itself now
        /// </summary>
        public virtual IEnumerable<ActivityRewardInstance> CandyRewards { get; }

        /// <summary>
        /// The maximum Quality of reward we're allowed to roll. This is ultimately enforced in Rewards.Generator.Generate()
        /// </summary>
        public virtual Quality MaxRewardQuality { get; set; }

        /// <summary>
        /// The type of Goody that should be consumed
        /// </summary>
        public GoodyType ApplicableGoody
        {
            get
            {
                // Expeditions only ever consume Espresso goodies.
                return GoodyType.Espresso;
            }

        }

        /// <summary>
        /// Gets the expedition duration modified by applied goody effects
        /// </summary>
        public int EffectiveDuration
        {
            get
            {
                return this.GetEffectiveDuration(Duration);
            }
        }

        #endregion Properties

        #region Methods: Public

        /// <summary>
        /// Gets the amount of blocks remaining (to chimaera) until the Expedition is "resolved"
        /// </summary>
        /// <returns>Blocks until Resolution</returns>
        public override int GetRemainingBlocks()
        {
            switch (this.State)
            {
                case ActivityState.Running:
                    {
                        // do the math
                        int currentBlocks = ChimaeraPlatform.Chimaera.CurrentBlockHeight - this.StartBlock;
                        // For example, with StartBlock 100, current height 130 and
                        // EffectiveDuration 50, the result is 20. At height 160 it would be -10.
                        int remainingBlocks = this.EffectiveDuration - currentBlocks;
                        // Clamped so that a finished expedition reports 0, never a negative count.
                        return Math.Max(remainingBlocks, 0);
                    }
                // Not started yet, so this returns the unmodified Duration, not EffectiveDuration.
                case ActivityState.Offered:
                case ActivityState.Accepted:
                    {
                        // If we're offered, we would've finished "Duration" blocks after started.
                        return Duration;
                    }
                // Any other state counts as having no blocks left.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Get the block on which the Expedition will get resolved
        /// </summary>
        public override int GetResolvedOnBlock()
        {
            // -1 means no resolution block yet: Offered and Accepted expeditions keep it.
            int resolveOn = -1;
            switch (this.State)
            {
                case ActivityState.Offered:
                case ActivityState.Accepted:
                    break;
                default:
                    {
                        // At least 1, so resolution always falls after StartBlock. For example,
                        // StartBlock 100 with EffectiveDuration 0 resolves on 101.
                        int dur = Math.Max(1, this.EffectiveDuration);

                        // true blocks until resolution needs to be 1-based
                        resolveOn = this.StartBlock + dur;
                        break;
                    }
            }

            return resolveOn;
        }

        #endregion Methods

    }
}
