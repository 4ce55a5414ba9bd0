/*
 * Tracks a fighter's deconstruction as a block-timed activity and the candy it yields. Once its
 * configured number of blocks has passed, Resolve marks it resolved and turns a configured share
 * of the fighter's recipe candy into DeconstructedCandy rows keyed by this activity's Id. Reverse
 * undoes that only within the block it resolved in, restoring the Active state and deleting those
 * rows. The Candy and Fighter properties query storage on each access rather than holding the
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    [SQLite.Table("DeconstructedCandies")]
    public class DeconstructedCandy : AutoIncrementedTable
    {
        [ForeignKey(typeof(Deconstruction))]
        public int DeconstructionId { get; set; }

        [ForeignKey(typeof(Candy))]
        public int CandyType { get; set; }

        [Ignore]
        public Candy Candy
        {
            get
            {
                return StorageService.Single<Candy>(CandyType);
            }
        }

        public int Quantity { get; set; }
    }

    [SQLite.Table("Deconstructions")]
    public class Deconstruction : ChimaeraPlatform.Activities.Activity, Treatfighter.Interfaces.IResolvable
    {
        [ForeignKey(typeof(TreatfighterPlayerInventory))]
        public string InventoryId { get; set; }

        [ForeignKey(typeof(Fighter))]
        public int FighterId { get; set; }

        public int ClaimedIndex { get; set; }

        [JsonIgnore]
        private bool? hasIngredients;

        [Ignore]
        public IEnumerable<DeconstructedCandy> Candy
        {
            get
            {
                return StorageService.Load<DeconstructedCandy>(c => c.DeconstructionId == Id, false);
            }
        }

        [Ignore]
        public Fighter Fighter
        {
            get { return StorageService.Single<Fighter>(FighterId, true); }
        }

        [Ignore]
        public override int Duration
        {
            get { return TreatfighterGame.StateInternal.GetConfigurationValue<int>("DeconstructionBlocks"); }
        }

        [Ignore]
        public bool IsReadyToResolve
        {
            get { return State == ActivityState.Active && GetRemainingBlocks() <= 0; }
        }

        [Ignore]
        public bool IsReadyToReverse
        {
            get { return State == ActivityState.Resolved && GetResolvedOnBlock() == Chimaera.CurrentBlockHeight; }
        }

        public void Resolve(TreatfighterGameState state)
        {
            // The inserted candy rows use this Id as their foreign key, so an unsaved activity is
            // left untouched.
            if (!StorageService.IsPersistent(this))
            {
                Logger.LogError($"[Deconstruction] Can't resolve before it is persisted {Id}");
                return;
            }

            // The state is saved before any candy rows are written.
            State = ActivityState.Resolved;
            this.Save();

            var FighterWithdrawalPercent = TreatfighterGame.StateInternal.GetConfigurationValue<float>("DeconstructionReturnPercent");
            var RecipeCandyCounts = this.Fighter.Recipe.RequiredCandy;
            var CandyCount = RecipeCandyCounts.Sum(kv => kv.Value);
            // For example, a recipe needing 3 and 2 candies with a return percent of 0.5 gives 5 ×
            // 0.5 = 2.5, truncated to 2 draws.
            var DeconstructionCount = (int)(CandyCount * FighterWithdrawalPercent);

            var deconstructedCandy = new Dictionary<int, int>();
            var candyIds = RecipeCandyCounts.Keys.ToList();

            for (int i = 0; i < DeconstructionCount; i++)
            {
                // Each draw picks among recipe candy types by index, ignoring how many of each the
                // recipe needs, so one type may be drawn repeatedly and another not at all.
                var candy = candyIds[Entropy.Next(RecipeCandyCounts.Count)];

                if (!deconstructedCandy.ContainsKey(candy)) deconstructedCandy[candy] = 0;

                deconstructedCandy[candy]++;
            }

            // Only types drawn at least once get a row, so zero draws insert nothing.
            deconstructedCandy
                .Select(kv => new DeconstructedCandy { DeconstructionId = this.Id, CandyType = kv.Key, Quantity = kv.Value})
                .InsertAll();


            Logger.Log("[Deconstruction.Resolve] Deconstruction Complete");
        }

        public void Reverse(TreatfighterGameState state)
        {
            // Going back to Active while StartBlock is unchanged makes IsReadyToResolve true
            // again, and deleting the rows prevents a later Resolve from duplicating them.
            State = ActivityState.Active;
            this.Save();

            StorageService.Load<DeconstructedCandy>(d => d.DeconstructionId == Id, false).DestroyAll(false);
        }

        public void Claim()
        {
            // Any other state submits nothing.
            if (State == ActivityState.Resolved)
                Command.Submit(TreatfighterCommand.ClaimDeconstructedFighter, Id);
        }

        public override int GetRemainingBlocks()
        {
            // An activity that has not started reports its full Duration.
            if (State < ActivityState.Active)
                return Duration;

            switch (State)
            {
                case ActivityState.Active:
                    {
                        var activeTime = Chimaera.CurrentBlockHeight - StartBlock;
                        // With Duration 10, StartBlock 100 and current height 107, this returns 3.
                        // Past the deadline it goes negative, which IsReadyToResolve accepts
                        // through its <= 0 test.
                        return Duration - activeTime;
                    }
                // Resolved and later states have no blocks left.
                default:
                    return 0;
            }
        }
    }
}
