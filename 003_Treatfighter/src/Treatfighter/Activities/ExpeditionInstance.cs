/*
 * Stores one fighter's run on an expedition, linked by foreign keys to its blueprint, fighter and
 * player, and takes its duration, name, rewards table, roll count and quality and sweetness limits
 * from the blueprint. Resolve marks the run Resolved, returns the fighter to Available, rolls the
 * blueprint's rewards table and stores the rolled rewards. Reverse undoes that: it sets the run
 * back to Resolving, puts the fighter back on expedition, and unrolls and deletes the rewards in
 * reverse order. IsReadyToResolve and IsReadyToReverse tell when each step applies, based on the
 * state and the block height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Treatfighter.Interfaces;
using Treatfighter.Models;
using System.Linq.Expressions;

namespace Treatfighter.Activities {
public class ExpeditionInstance : BaseExpedition, IResolvable {
	/// <summary>
	/// Filled on first access from the BlueprintId set at that moment; later changes to BlueprintId
	/// are not seen by the cached value.
	/// </summary>
	private Lazy<ExpeditionBlueprint> blueprint;
	[ForeignKey (typeof(ExpeditionBlueprint))]
	public int BlueprintId { get; set; }


	[ForeignKey (typeof (Fighter))]
	public int FighterId { get; set; }


	[ForeignKey (typeof (ChimaeraPlayer))]
	public string PlayerId { get; set; }

	public int ClaimedIndex { get; set; }

	[Ignore]
	public ExpeditionBlueprint Blueprint { get { return blueprint.Value; } }

	[Ignore]
	public Fighter Fighter { get { return fighter.Value; } }

	[Ignore]
	public ChimaeraPlayer Player { get { return player.Value; } }

	/// <summary>
	/// These overrides read through Blueprint, so they need the blueprint record to load.
	/// </summary>
	[Ignore]
	public override int Duration { get { return Blueprint.Duration; } }

	[Ignore]
	public override string Name { get { return Blueprint.Name; } }

	[Ignore]
	public override ActivityRewardsTable BaseRewardsTable { get { return Blueprint.BaseRewardsTable; } }

	[Ignore]
	public override int BaseRollCount { get { return Blueprint.BaseRollCount; } }

	[Ignore]
	public override Quality MaxRewardQuality { get { return Blueprint.MaxRewardQuality; } }

	[Ignore]
	public override Sweetness MinSweetness { get { return Blueprint.MinSweetness; } }

	[Ignore]
	public override Sweetness MaxSweetness { get { return Blueprint.MaxSweetness; } }

	[Ignore]
	public bool IsReadyToResolve {
		get {
			// Zero or negative remaining blocks both count as finished.
			return State == ActivityState.Resolving && 
				GetRemainingBlocks () <= 0;
		}
	}

	[Ignore]
	public bool IsReadyToReverse {
		get {
			// A run resolved on block 100 can be reversed at height 100 but not at 101.
			return State == ActivityState.Resolved &&
				GetResolvedOnBlock () >= Chimaera.CurrentBlockHeight;
		}
	}

	private Lazy<Fighter> fighter;
	private Lazy<ChimaeraPlayer> player;

	[Ignore]
	public override IEnumerable<ActivityRewardInstance> RecipeRewards 
	{
		get {
			return Rewards.Where (r => r.Reward.Type == RewardType.CraftedRecipe || r.Reward.Type == RewardType.GeneratedRecipe);
		}
	}

	[Ignore]
	public override IEnumerable<ActivityRewardInstance> CandyRewards
	{
		get 
		{
			return Rewards.Where (r => r.Reward.Type == RewardType.Candy);
		}
	}

	[Ignore]
	public IEnumerable<ActivityRewardInstance> Rewards
	{
		get 
		{
			// Filters by the current player rather than this record's PlayerId, and runs the query
			// again on every access.
			return StorageService.Load<ActivityRewardInstance> (r => r.ExpeditionId == this.Id && 
				r.PlayerId == ChimaeraPlayer.Current.Id);
		}
	}

	/// <summary>
	/// The loaders read the id properties only when first used, so the ids must be set before
	/// Blueprint, Player or Fighter is read.
	/// </summary>
	public ExpeditionInstance () : base()
	{
		blueprint = new Lazy<ExpeditionBlueprint> (() => {
			return StorageService.Single<ExpeditionBlueprint> (BlueprintId, true, false);
		});
		player = new Lazy<ChimaeraPlayer> (() => {
			return StorageService.Single<ChimaeraPlayer> (PlayerId, false, false);
		});
		fighter = new Lazy<Fighter>(() => {
			return StorageService.Single<Fighter>(FighterId, false, false);
		});
	}
		
	public void Resolve (TreatfighterGameState state)
	{
		if (Blueprint == null) 
		{
			Logger.LogError ("[Expedition] Resolving but have no blueprint! " + Id + " " + BlueprintId);
			State	= ActivityState.Resolved;
			this.Save ();
			return;
		}
		// Checked after Blueprint because BaseRewardsTable reads through it.
		if (BaseRewardsTable == null) 
		{
			Logger.LogError ("[Expedition] Missing Base Rewards Table on resolve! " + Id + " " + Blueprint.Id + " " + Blueprint.BaseRewardsTableId);
			State	= ActivityState.Resolved;
			this.Save ();
			// The fighter comes back even when there is nothing to roll.
			if (Fighter != null)
			{
				Fighter.Status = FighterStatus.Available;
				Fighter.Save ();
			}
			return;
		}

		// Returns without changing State, whereas the other failure paths mark the run Resolved.
		if (!StorageService.IsPersistent (this)) {
			Logger.LogError ("[Expedition] Can't resolve before it is persisted " + Id + " " + Blueprint.Id);
			return;
		}
			
		if (Fighter == null) 
		{
			Logger.LogError ("[Expedition] Can't resolve because there's no fighter " + FighterId + " My ID: " + 
				Id + " BP: " + Blueprint.Id
				); 
			State	= ActivityState.Resolved;
			this.Save ();
			return;
		}
			

		// The state is saved as Resolved before any reward is rolled.
		State	= ActivityState.Resolved;
		this.Save ();

		Logger.Log ("[Expedition] Attempting to resolve expedition " + Id + " for " + Fighter.Name + " " +
			Fighter.Id + " " + BaseRewardsTable.Name + " " + BaseRewardsTable.AuthoredId
		);

		Fighter.Status = FighterStatus.Available;
		Fighter.Save ();

		if (BaseRewardsTable != null)
		{
			var rewards = new List<ActivityRewardInstance> ();

			// One roll per BaseRollCount: three rolls of a table that yields two rewards each give
			// six rows, and a count of zero or less gives none.
			for (int i = 0; i < BaseRollCount; i++) {
				rewards.AddRange (BaseRewardsTable.Roll (this, Player));
			}

			// All rolls are collected first and then inserted in one batch.
			rewards.InsertAll ();
		}
			
		Logger.Log ("[Expedition] Resolved expedition " + Id + " for " + Fighter.Name + " " +
			Fighter.Id
		);
	}

	public void Reverse (TreatfighterGameState state)
	{
		// Back to Resolving, so IsReadyToResolve can turn true again and allow another Resolve.
		State 	= ActivityState.Resolving;

		// Resolve also marks an expedition whose fighter could not be loaded, so there may be none.
		var fighter	= Fighter;
		if (fighter != null) fighter.Status	= FighterStatus.Expedition;

		// Loads every reward of this expedition, for any player, unlike the Rewards property.
		var rewards	= StorageService.Load<ActivityRewardInstance> (r => r.ExpeditionId == this.Id);
		// Unrolled last-first, mirroring the order in which they were rolled.
		rewards.Reverse ().ForEach (r => r.Unroll ());
		rewards.DestroyAll ();

		// The fighter and the run are saved only after the rewards are destroyed.
		fighter?.Save ();
		this.Save ();

		Logger.Log ("[Expedition] Reversing expedition " + Id +
			". Destroyed " + rewards.Count () + " rewards. " +
			FighterId + " " + fighter?.InventoryId
		);
	}

}
}
