/*
 * Stores one earned reward as a database row that links a player and a reward definition to the
 * expedition, tournament, sweetener and recipe instance involved. Most reward details are read
 * through from the definition. Grant applies the reward. Candy goes to the inventory passed in,
 * and existing recipe instances are assigned to the player. Moves, animations and armor are
 * inserted for each fighter, tagged with a source and source id. Undo uses that same source pair
 * to find and reverse exactly those rows, so callers must pass the values they gave Grant. Unroll
 * destroys the recipe instance for recipe rewards.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Treatfighter.Activities;
using Treatfighter.Models;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{	
	[Table("ActivityRewardInstances")]
	public class ActivityRewardInstance : AutoIncrementedTable
	{		
		[ForeignKey(typeof(ExpeditionInstance))] public int ExpeditionId { get; set; }
		[ForeignKey(typeof(ChimaeraPlayer))] public string PlayerId { get; set; }
		[ForeignKey(typeof(ActivityReward))] public int RewardId { get; set; }
		[ForeignKey(typeof(TournamentInstance))] public int TournamentId { get; set; }
		[ForeignKey(typeof(SweetenerInstance))] public int SweetenerId { get; set; }
		[ForeignKey(typeof(RecipeInstance))] public int GeneratedRecipeId { get; set; }
		
		/// <summary>
		/// These resolve the stored foreign keys through StorageService on each read.
		/// </summary>
		public ExpeditionInstance Expedition => StorageService.Single<ExpeditionInstance>(ExpeditionId);
		public ChimaeraPlayer Player => StorageService.Single<ChimaeraPlayer>(PlayerId);
		public ActivityReward Reward => StorageService.Single<ActivityReward>(RewardId);
		public TournamentInstance Tournament => StorageService.Single<TournamentInstance>(TournamentId);

		// Recipe instance created for recipe rewards
		[Ignore] public RecipeInstance RecipeInstance => StorageService.Single<RecipeInstance>(GeneratedRecipeId);
		
		/// <summary>
		/// Each of these reads through Reward, so any of them throws a NullReferenceException when
		/// Reward is null.
		/// </summary>
		[Ignore] public RewardType Type => Reward.Type;
        [Ignore] public Quality GeneratedRecipeQuality => Reward.GeneratedRecipeQuality;
        [Ignore] public int CraftedRecipeId => Reward.CraftedRecipeId;
        [Ignore] public Recipe CraftedRecipe => Reward.CraftedRecipe;
        [Ignore] public int MoveId => Reward.MoveId;
        [Ignore] public FighterMoveBlueprint Move => Reward.Move;
        [Ignore] public ArmorType ArmorType => Reward.ArmorType;
        [Ignore] public int AnimationId => Reward.AnimationId;
        [Ignore] public Animation Animation => Reward.Animation;
        [Ignore] public int CandyType => Reward.CandyType;
        [Ignore] public Candy Candy => Reward.Candy;
        [Ignore] public int Quantity => Reward.Quantity;
		
		
		// Anyone who provides rewards (expedition host, tournament host...)
		// should call this on their own member to grant the reward
		public void Grant(TreatfighterPlayerInventory inventory, IEnumerable<Fighter> fighters, RewardSource source, int rewardSourceId)
		{
			// Reward types with no case here grant nothing.
			switch (this.Type)
			{
				case RewardType.Candy:
					inventory.GrantCandy(CandyType, Quantity);
					break;
				case RewardType.CraftedRecipe:
					// The recipe instance already exists, referenced by GeneratedRecipeId.
					// Granting only sets its InventoryId to this row's PlayerId. If no instance is
					// found, nothing happens.
					var craftedInstance = StorageService.Single<RecipeInstance>(GeneratedRecipeId);
					if (craftedInstance != null)
					{
						craftedInstance.InventoryId = this.PlayerId;
						craftedInstance.Save();
						Logger.Log($"[Rewards] Granting Crafted Recipe {craftedInstance.Id} to {this.Player.Id}");
					}
					break;
				case RewardType.GeneratedRecipe:
					var generatedInstance = StorageService.Single<RecipeInstance>(GeneratedRecipeId);
					if (generatedInstance != null)
					{
						generatedInstance.InventoryId = this.PlayerId;
						generatedInstance.Save();
						Logger.Log($"[Rewards] Granting Generated Recipe {generatedInstance.Id} to {this.Player.Id}");
					}
					break;
				case RewardType.Move:
					// A null fighter list ends Grant with nothing granted. An empty list inserts
					// no rows.
					if (fighters == null) return;
					// Each row records source and source id so Undo can find exactly these rows
					// later.
					IStorableExtensions.InsertAll(fighters.Select(f => new MoveInstance
					{
						FighterId = f.Id,
						MoveId = this.MoveId,
						RewardSource = source,
						RewardSourceId = rewardSourceId
					}));
					Logger.Log($"[Rewards] Granting Move reward {MoveId} to {fighters.Count()}.");
					break;
				case RewardType.Animation:
					if (fighters == null) return;
					IStorableExtensions.InsertAll(fighters.Select(f => new FighterAnimation
					{
						FighterId = f.Id,
						AnimationId = this.AnimationId,
						RewardSource = source,
						RewardSourceId = rewardSourceId
					}));
					break;
				case RewardType.Armor:
					if (fighters == null) return;
					// A fighter holds one piece per ArmorType slot. The old piece is soft-deleted
					// rather than destroyed, so Undo can restore it later.
					foreach (var fighter in fighters)
					{
						// Remove whatever armor exists in that slot
						// this doesn't technically remove it
						// It sets it to DELETED
						var oldPiece = StorageService.Single<ArmorPiece>(a => a.ArmorType == this.ArmorType && a.FighterId == fighter.Id);
						if (oldPiece != null)
						{
							oldPiece.Delete();
						}
						// Put new one in
						StorageService.Insert(new ArmorPiece
						{
							ArmorType = this.ArmorType,
							Candy = CandyType,
							FighterId = fighter.Id,
							RewardSource = source,
							RewardSourceId = rewardSourceId
						});
						Logger.Log($"[Rewards] Granting Armor reward {ArmorType} {CandyType} to {fighter.Id}.");
					}
					break;
			}
		}

		public void Undo(IEnumerable<Fighter> fighters, RewardSource source, int rewardSourceId)
		{
			// This only logs and does not stop. The Type read below throws if Reward is null.
			if (Reward == null)
			{
				Logger.LogError($"[ActivityRewardInstance.Unroll] Reward is null {Id} {RewardId}");
			}
			switch (this.Type)
			{
				case RewardType.Candy:
					// The deduction is built as a one-entry map. For example, 5 candy of type 3
					// gives {3: 5}. It is taken from the player's own inventory rather than from
					// an inventory passed in, as Grant uses.
					var candy = new Dictionary<int, int>();
					candy[CandyType] = Quantity;
					Player.GetInventory().DeductCandy(candy);
					break;
				case RewardType.CraftedRecipe:
					var craftedInstance = StorageService.Single<RecipeInstance>(GeneratedRecipeId);
					if (craftedInstance != null)
					{
						// Undo keeps the instance stored and only clears its owner. Unroll, by
						// contrast, destroys it.
						craftedInstance.InventoryId = "";
						craftedInstance.Save();
						Logger.Log($"[Rewards] Undo Crafted Recipe {craftedInstance.Id} to {this.Player.Id}");
					}
					break;
				case RewardType.GeneratedRecipe:
					var generatedInstance = StorageService.Single<RecipeInstance>(GeneratedRecipeId);
					if (generatedInstance != null)
					{
						generatedInstance.InventoryId = "";
						generatedInstance.Save();
						Logger.Log($"[Rewards] Undo Generated Recipe {generatedInstance.Id} to {this.Player.Id}");
					}
					break;
				case RewardType.Move:
					// The ids are captured once into a list, so the storage predicate checks
					// membership against a fixed set.
					var fighterIds = fighters?.Select(f => f.Id).ToList();
					if (fighterIds == null)
					{
						return;
					}
					// Matching on MoveId together with the source pair removes only the rows this
					// grant inserted. The same move obtained from another source stays.
					IEnumerable<MoveInstance> removedMoves = StorageService.Load<MoveInstance>(m =>
						fighterIds.Contains(m.FighterId) && m.MoveId == MoveId && m.RewardSource == source && m.RewardSourceId == rewardSourceId);
					IStorableExtensions.DestroyAll(removedMoves, forcePersistent: false);
					break;
				case RewardType.Animation:
					var fighIds = fighters?.Select(f => f.Id).ToList();
					if (fighIds == null)
					{
						return;
					}
					IEnumerable<FighterAnimation> removedAnims = StorageService.Load<FighterAnimation>(a =>
						fighIds.Contains(a.FighterId) && a.AnimationId == AnimationId && a.RewardSource == source && a.RewardSourceId == rewardSourceId);
					IStorableExtensions.DestroyAll(removedAnims, forcePersistent: false);
					
					break;
				case RewardType.Armor:
					if (fighters == null) return;
					foreach (var fighter in fighters)
					{
						// Remove the armor granted by this source
						var armor = StorageService.Single<ArmorPiece>(a => a.ArmorType == this.ArmorType && a.FighterId == fighter.Id
							&& a.RewardSource == source && a.RewardSourceId == rewardSourceId);
						if (armor != null)
						{
							armor.Destroy(forcePersistent: false);
						}
						// Restore the most recently deleted armor in that slot
						IEnumerable<ArmorPiece> del = StorageService.Load<ArmorPiece>(a => a.ArmorType == this.ArmorType && a.FighterId == fighter.Id, includeDeleted: true);
						// This picks the piece with the highest DeletedHeight. For example,
						// heights 0, 4 and 9 select the piece at 9, the one most recently
						// replaced. If the slot is empty, the lambda never runs and armor stays
						// null.
						armor = del.Where(aa => aa.DeletedHeight == del.Max(a => a.DeletedHeight)).FirstOrDefault();
						if (armor != null) armor.Restore();
					}
					break;
			}
		}

		public void Unroll()
		{
			if (Reward == null)
			{
				Logger.LogError($"[ActivityRewardInstance.Unroll] Reward is null {this.Id}  {RewardId}");
			}
			// Remove item from inventory;
			if (Type == RewardType.GeneratedRecipe)
			{
				// A generated recipe exists only for this reward, so its moves and the recipe
				// itself are destroyed along with the instance. The recipe is read before the
				// instance is destroyed.
				var instance = StorageService.Single<RecipeInstance>(GeneratedRecipeId);
				var recipe = instance.Recipe;
				instance.Destroy(forcePersistent: false);
				recipe.Moves.DestroyAll(forcePersistent: false);
				recipe.Destroy(forcePersistent: false);
			}
			else if (Type == RewardType.CraftedRecipe)
			{
				// For crafted recipes, only the instance is removed and the recipe definition
				// stays.
				var instance = StorageService.Single<RecipeInstance>(GeneratedRecipeId);
				instance.Destroy(forcePersistent: false);
			}
		}
	}
}
