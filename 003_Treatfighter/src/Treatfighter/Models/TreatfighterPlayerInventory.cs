/*
 * Per-player inventory row in the "Player Inventories" table, keyed by a string Id. Its collection
 * properties run a fresh StorageService query on every access, filtered by InventoryId. Ranking,
 * percentages and prestige-style scores are derived from those queries. Initialize seeds a new
 * player from configuration and stamps the block height that marks the inventory initialized.
 * Candy and crystal helpers change fields and save at once, while FTUE changes mostly go out as
 * submitted commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using SQLite;
using TreatFighterCalculator.Models;
using Treatfighter.Commands;
using Treatfighter.Internal;

namespace Treatfighter.Models
{
    [TableAttribute("Player Inventories")]
    public class TreatfighterPlayerInventory : BaseTable<string>
    {
        public const int BASE_PRESTIGE = 0;
        /// <summary>
        /// Weights for the score properties below. Each per-quality score multiplies a log-scaled
        /// share by its weight, and the fighter count score multiplies by TOTAL_TREATS_MOD.
        /// </summary>
        public const int EPIC_MOD = 1300;
        public const int RARE_MOD = 1200;
        public const int UNCOMMON_MOD = 1100;
        public const int COMMON_MOD = 1000;
        public const int TOTAL_TREATS_MOD = 100;
        public const int AVG_RATING_MOD = 1;
        public const float TOURNAMENT_PERFORMANCE_MOD = 0.5f;

        public int Crystals { get; set; }
        public int RecipeSlots { get; set; }
        public int RosterSlots { get; set; }
        public int Prestige { get; set; }



        public int InitializedBlock { get; set; }
		/// <summary>
		/// Becomes true only once Initialize stores a positive block height. [Ignore] keeps it out
		/// of the table.
		/// </summary>
		[Ignore] public bool IsInitialized {get => InitializedBlock > 0; }
		public FTUEState FTUEState { get; set; }
		public int TournamentsCompleted { get; set; }
		public int TournamentsWon { get; set; }

		/// <summary>
		/// Each access runs a new query, so a getter that reads Fighters several times queries
		/// several times.
		/// </summary>
		public IEnumerable<Fighter> Fighters { get => StorageService.Load<Fighter>(f => f.InventoryId == Id); }
		public IEnumerable<RecipeInstance> Recipes { get => StorageService.Load<RecipeInstance>(c => c.InventoryId == Id); }
		public IEnumerable<RecipeInstance> CookedRecipes { get => StorageService.Load<RecipeInstance>(c => c.InventoryId == Id && c.State == ActivityState.Cooked); }
		public IEnumerable<CandyInstance> Candy { get => StorageService.Load<CandyInstance>(c => c.InventoryId == Id); }
		public IEnumerable<OwnedGoody> Goodies { get => StorageService.Load<OwnedGoody>(g => g.InventoryId == Id); }

		/// <summary>
		/// Counts the inventories with strictly higher Prestige, plus one, so ties share a rank.
		/// For prestiges 50, 30 and 30, both 30s rank 2.
		/// </summary>
		public int Rank { get => StorageService.Load<TreatfighterPlayerInventory>(i => i.Prestige > Prestige).Count() + 1; }
		public int TotalTreats
		{
			get 
			{
				return this.Fighters.Count();
			}
        }

		public int AvailableTreatSlots
		{
			get 
			{
				int slots = RosterSlots; //get the max allowed treat slots
				slots -= this.Fighters.Count(); //remove current count
				// Any recipe whose state is past None takes a slot. With RosterSlots 10, 6
				// fighters and 2 such recipes, 2 slots remain. Nothing clamps the result at zero.
				slots -= StorageService.Load<RecipeInstance>(r => r.InventoryId == Id && r.State > ActivityState.None).Count(); //subtract recipes that are in progress
                return slots;
			}
		}
		public int TotalRecipes
		{
			get 
			{ 
				return this.Recipes.Count();
			}
		}
		public int AverageTreatRating
		{
			get 
			{
				// A player with no fighters has an average rating of zero.
				var fighters = this.Fighters.ToList();
				// The average is truncated toward zero, so ratings 3 and 4 give 3.
				return fighters.Count > 0 ? (int)fighters.Average(i => i.Rating) : 0;
			}
		}
		public double TournamentPerformance
		{
			get
			{

				//give the player a small bump if they have completed multiple tournaments
				return this.TournamentsCompleted > 0 ? (this.TournamentsWon / ((float)this.TournamentsCompleted)) * Math.Log10(this.TournamentsCompleted + 1) * TOURNAMENT_PERFORMANCE_MOD * 100 : 0; 
				
			}
		}

		public int PercentCommon
		{
			get
			{
				// The share is truncated, so 3 common fighters out of 7 give 42.86, which becomes
				// 42.
				return TotalTreats > 0 ? (int)(100 * ((float)this.Fighters.Count(i => i.Quality == Quality.Common)/ (float)TotalTreats)) : 0;
			}
		}

		public int PercentUncommon
		{
			get
			{
				return TotalTreats > 0 ? (int)(100 * ((float)this.Fighters.Count(i => i.Quality == Quality.Uncommon)/ (float)TotalTreats)) : 0; 
			}
		}

		public int PercentRare
		{
			get
			{
				return TotalTreats > 0 ? (int)(100 * ((float)this.Fighters.Count(i => i.Quality == Quality.Rare)/ (float)TotalTreats)) : 0;
			}
		}

		public int PercentEpic
		{
			get
			{
				return TotalTreats > 0 ? (int)(100 * ((float)this.Fighters.Count(i => i.Quality == Quality.Epic)/ (float)TotalTreats)): 0; 
			}
		}

		private float GetFighterPercentage(Quality quality)
		{

			var fighters = this.Fighters;
			if (fighters.Count() == 0) return 0;

			// The quality share is multiplied by log10(total + 1), so larger rosters weigh more.
			// For 1 epic among 9 fighters: 1/9 × log10(10) ≈ 0.111. EpicScore then gives about
			// 144.4.
			return (float) ((float)fighters.Count(f => f.Quality == quality) / (float)fighters.Count() * Math.Log10(fighters.Count() + 1));    
		}
		
        public float EpicScore
		{
			get
			{
				return this.GetFighterPercentage(Quality.Epic) * EPIC_MOD;
			}
		}

        public float RareScore
		{
			get
			{
				return this.GetFighterPercentage(Quality.Rare) * RARE_MOD;
			}
		}

		public float UncommonScore
		{
			get
			{
				return this.GetFighterPercentage(Quality.Uncommon) * UNCOMMON_MOD;
			}
		}

		public float CommonScore
		{
			get
			{
				return this.GetFighterPercentage(Quality.Common) * COMMON_MOD;
			}
		}

		public double AverageRatingScore
		{
			get
			{
				// The mean rating is scaled by log10(count + 1). Ratings 10 and 20 give 15 ×
				// log10(3) ≈ 7.16.
				return this.Fighters.Count() > 0 ? (this.Fighters.Average(f => f.Rating) * AVG_RATING_MOD * Math.Log10(this.Fighters.Count() + 1)) : 0;
			}
		}

		public float FighterCountScore
		{
			get
			{
				return this.Fighters.Count() * TOTAL_TREATS_MOD;
			}
		}

		public int PressureCookerGoodyCount {
			get => this.GetGoodyCount(GoodyType.PressureCooker);
		}

		public int EspressoGoodyCount {
			get => this.GetGoodyCount(GoodyType.Espresso);
		}

		/// <summary>
		/// Counts every recipe the inventory owns, in any state, against RecipeSlots.
		/// </summary>
		public bool IsRecipeLimit => this.Recipes.Count() >= RecipeSlots;
		public IEnumerable<SweetenerInstance> Sweeteners => StorageService.Load<SweetenerInstance>(s => s.InventoryId == Id);
		public IEnumerable<SweetenerInstance> CookedSweeteners => StorageService.Load<SweetenerInstance>(s => s.InventoryId == Id && s.State == ActivityState.Cooked);

		/// <summary>
		/// Sets the slot limits from configuration, then creates the starting fighters, recipes
		/// with their candy, goodies and crystals. It then stores the block height, saves, and
		/// updates the player's prestige after that save.
		/// </summary>
		internal void Initialize()
        {   
			IEnumerable<Guid> fighterIds;
			IEnumerable<Guid> recipeIds;

			// For this fixed Id, when a matching player exists, it grants the administrator role,
			// marks the inventory initialized and returns early. In that case no starting items,
			// slots or crystals are set.
			if (this.Id == "g/tftr") 
			{
				var currentPlayer = StorageService.Single<ChimaeraPlayer>(this.Id);
				if (currentPlayer is not null)
				{
					currentPlayer.GrantRole(PlayerRoles.GameAdministrator);
					currentPlayer.Save();          

					this.InitializedBlock = Chimaera.CurrentBlockHeight;
					this.Save(); 		  

					Logger.Log("[Treatfighter] Initialized game administrator! " + this.Id);
					return;
				}
			}


			//setting hard stats
			this.RecipeSlots = TreatfighterGame.StateInternal.GetConfigurationValue<int>("MaxRecipeInventoryAmount");
			this.RosterSlots = TreatfighterGame.StateInternal.GetConfigurationValue<int>("MaxFighterInventoryAmount");

			fighterIds = TreatfighterGame.StateInternal.GetConfigurationValues<Guid>("StartingFighters");
			// Starting fighters are created only when no command is pending. The later recipe,
			// goody and crystal steps run either way.
			if(!Command.IsPending)
			{
				foreach(var recipeId in fighterIds)
				{
					// Each configured id is looked up as a Recipe authored id. Missing ones are
					// logged and skipped.
					var recipe = StorageService.Single<Recipe>(r => r.AuthoredId == recipeId);
					if(recipe is null)
					{
						Logger.LogError($"Bad game configuration! Starting RecipeID {recipeId} is invalid!");
						continue;
					}

					Fighter.CreateFromRecipe(recipe, Id);
				}
			}

			//create starting recipes
			recipeIds = TreatfighterGame.StateInternal.GetConfigurationValues<Guid>("StartingRecipes");
			foreach(var recipeId in recipeIds)
			{
				var recipe = StorageService.Single<Recipe>(r => r.AuthoredId == recipeId);
				if(recipe is null)
				{
					Logger.LogError("Bad game configuration! Starting RecipeID is invalid!");
					continue;
				}

				//create instance
				var instance = recipe.CreateInstance(this.Id);
				Logger.Log($"[InitializePlayer] Created recipe {instance.Id} for {this.Id}");
				
				// Grants the candy amounts the recipe lists as required, adding to any existing
				// candy of that type.
				foreach(var candy in recipe.RequiredCandy)
				{
					this.GrantCandy(candy.Key, candy.Value);
				}
			}

			//create starting goodies
			var goodyIds = TreatfighterGame.StateInternal.GetConfigurationValues<Guid>("StartingGoodies");
			foreach (var goodyId in goodyIds)
			{
				// Each configured goody becomes one new OwnedGoody row for this inventory.
				var goody = StorageService.Single<Goody>(g => g.AuthoredId == goodyId);
				var ownedGoody = new OwnedGoody()
				{
					InventoryId = Id,
					GoodyId = goody.Id
					
				};
				ownedGoody.Insert();
			}

			// Adds to the current balance rather than replacing it.
			this.Crystals += TreatfighterGame.StateInternal.GetConfigurationValue<int>("StartingCrystals");
			this.InitializedBlock = Chimaera.CurrentBlockHeight;
			this.Save();
			StorageService.Single<ChimaeraPlayer>(this.Id).UpdatePrestige();
			Logger.Log("[Treatfighter] Initialized new local player " + this.Id);
        }

		/// <summary>
		/// Adds up RemainingUses across owned goodies of the given type. An inventory with none
		/// gives 0.
		/// </summary>
		public int GetGoodyCount(GoodyType type) => this.Goodies.Sum(g => g.Goody.GoodyType == type ? g.RemainingUses : 0);

		#region Candy Management
		/// <summary>
		/// Checks every requested type before any write. A missing type or a shortfall returns
		/// false with nothing saved or deleted, because both the saves and the deletes come after
		/// the loop. Stacks that reach exactly zero are deleted, and the others are saved.
		/// </summary>
		public bool DeductCandy(Dictionary<int, int> amounts) 
		{
			var deductions = new List<CandyInstance>();
			var deletions = new List<CandyInstance>();

			foreach(var keyval in amounts)
			{
				var instance = this.Candy.FirstOrDefault(c => c.CandyType == keyval.Key);
				if(instance is null) return false;
				instance.Amount -= keyval.Value;
				if(instance.Amount < 0) return false;
				if(instance.Amount == 0) deletions.Add(instance);
				else deductions.Add(instance);
			}

			deductions.SaveAll();
			deletions.DeleteAll();
			return true;
		}
		
		/// <summary>
		/// Adds to the existing stack of that type, or inserts a new row holding the amount when
		/// none exists.
		/// </summary>
		public void GrantCandy(int candyType, int amount) 
		{
			var instance = this.Candy.FirstOrDefault(c => c.CandyType == candyType);
			if(instance is null) 
			{
				instance = new CandyInstance();
				instance.CandyType = candyType;
				instance.Amount = amount;
				instance.InventoryId = Id;
				instance.Insert();
				return;
			}
			else 
			{
				instance.Amount += amount;
				instance.Save();
			}
		}
		#endregion

		#region FTUE

		public void IncrementFTUEState(int amount)
        {
			// The change is sent as a delta command, and the local FTUEState is not changed here.
			Command.Submit(TreatfighterCommand.IncrementFTUEState, amount, CommandPriority.Lowest);
        }

        /// <summary>
        /// Picks a target state from the fighter count, candy and tournament progress. It submits
        /// (target − current) as a delta only when they differ. It returns the state currently held
        /// on this object, which this method does not update.
        /// </summary>
        public FTUEState ResetFTUEState()
		{
			//player hasn't done tutorial
			var fightersCount = this.Fighters.Count();
			if(fightersCount == 0)
			{
				// Submitting minus the current value moves the state back to Intro.
				if(this.FTUEState != FTUEState.Intro) Command.Submit(TreatfighterCommand.IncrementFTUEState, -(int)this.FTUEState, CommandPriority.Lowest);
				return this.FTUEState;
			}
			//player cooked fighter but havent entered expedition
			else if(fightersCount == 1)
			{
				// One fighter and no candy targets JoinFirstExpedition; one fighter with candy
				// targets CookSecondRecipe.
				if(this.Candy.Count() == 0)
				{
					if(this.FTUEState != FTUEState.JoinFirstExpedition)
						Command.Submit(TreatfighterCommand.IncrementFTUEState, (int)FTUEState.JoinFirstExpedition - (int)this.FTUEState, CommandPriority.Lowest);
					return this.FTUEState;	
				}

				if(this.FTUEState != FTUEState.CookSecondRecipe)
						Command.Submit(TreatfighterCommand.IncrementFTUEState, (int)FTUEState.CookSecondRecipe - (int)this.FTUEState, CommandPriority.Lowest);
					return this.FTUEState;
			}

			//player cooked a second treat but not entered tournament
			if(fightersCount == 2 && this.TournamentsCompleted == 0 )
			{
				// Two fighters, no completed tournaments and no current entry targets
				// JoinFirstTournament. Any other case targets Completed.
				if(!TreatfighterGame.StateInternal.CurrentPlayerTournaments.Any())
				{
					if(this.FTUEState != FTUEState.JoinFirstTournament)
						Command.Submit(TreatfighterCommand.IncrementFTUEState, (int)FTUEState.JoinFirstTournament - (int)this.FTUEState, CommandPriority.Lowest);
						return this.FTUEState;
				}
			}

			// Three or more fighters, or two fighters with a completed or current tournament, end
			// up here.
			if(this.FTUEState != FTUEState.Completed)
				Command.Submit(TreatfighterCommand.IncrementFTUEState, (int)FTUEState.Completed - (int)this.FTUEState, CommandPriority.Lowest);
			return this.FTUEState;

		}

        public override string ToString()
        {
			return $"{base.ToString()} Fighters: {this.Fighters.Count()}, Recipes: {this.Recipes.Count()}";
        }

        /// <summary>
        /// Writes and saves the state directly, unlike the command-based increments above.
        /// </summary>
        public void SetFTUEState(FTUEState state)
        {
            this.FTUEState = state;
			this.Save();
        }
		#endregion

		#region Currency
		public bool CheckBalance(int amount) 
		{ 
			// A balance equal to the amount passes.
			if(Crystals < amount) 
			{
				Logger.LogWarning($"[Check Balance] {Id} doesn't have enough crystals!");
				return false;
			}
			return true;
		}

		public void SpendCrystals(int amount) 
		{
			// Does nothing beyond CheckBalance's warning when the balance is too low.
			if(this.CheckBalance(amount)) 
			{
				this.Crystals -= amount;
				this.Save();
			}
		}

        public void AwardCrystals(int amount)
        {
            // Adds and saves with no check on the amount.
            this.Crystals += amount;
            this.Save();
        }
        #endregion
    }

    /// <summary>
    /// Null-safe accessors: a null inventory yields an empty sequence instead of throwing.
    /// </summary>
    public static class TreatfighterPlayerInventoryExtensions
    {
        public static IEnumerable<Fighter> GetFighters(this TreatfighterPlayerInventory inventory) => inventory?.Fighters ?? Enumerable.Empty<Fighter>();
        public static IEnumerable<RecipeInstance> GetRecipies(this TreatfighterPlayerInventory inventory) => inventory?.Recipes ?? Enumerable.Empty<RecipeInstance>();
        public static IEnumerable<SweetenerInstance> GetSweeteners(this TreatfighterPlayerInventory inventory) => inventory?.Sweeteners ?? Enumerable.Empty<SweetenerInstance>();
		public static IEnumerable<CandyInstance> GetCandy(this TreatfighterPlayerInventory inventory) => inventory?.Candy ?? Enumerable.Empty<CandyInstance>();
		public static IEnumerable<OwnedGoody> GetGoodies(this TreatfighterPlayerInventory inventory) => inventory?.Goodies ?? Enumerable.Empty<OwnedGoody>();
    }
}
