/*
 * Claims one player's tournament rewards, identified by the claim record id in the message.
 * Validate loads the claim, that player's reward instances for the tournament and the fighters
 * from their match results, and keeps them in fields for ExecuteUpdate. ExecuteUpdate grants the
 * rewards, deletes them and the claim, and removes the tournament and its match results once no
 * unclaimed reward is left for it. ExecuteUndo loads its own state again and reverses all of this,
 * but only for a claim that this command deleted in the current block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace Treatfighter.Internal
{
	[CommandHandler(TreatfighterCommand.ClaimTournamentRewards)]
	class ClaimTournamentRewards : BaseCommandHandler<ClaimTournamentRewardsData>
	{
		/// <summary>
		/// Set by Validate and read by ExecuteUpdate; ExecuteUndo reloads its own copies.
		/// </summary>
		List<ActivityRewardInstance> rewards;
		UnclaimedTournamentReward claim;
		List<Fighter> fighters;

		public override bool Validate()
		{
			claim = StorageService.Single<UnclaimedTournamentReward>(Message.UnclaimedTournamentRewardsId);

			string commandName = "Claim Tournament Rewards";
			string error = "Could not validate command.";

			if (claim == null)
			{
				error = "The rewards do not exist!";
				SendCommandError(commandName, error);
				Logger.LogWarning($"[{commandName}] {error}");
				return false;
			}

			// Rewards are matched on the claim's tournament and player, not on the player sending
			// the command; the owner check comes next.
			rewards = StorageService.Load<ActivityRewardInstance>(r => r.TournamentId == claim.TournamentId && r.PlayerId == claim.PlayerId).ToList();
			if (rewards.Count == 0)
			{
				error = $"There were no rewards found for tournament {claim.TournamentId} and player {claim.PlayerId}";
				SendCommandError(commandName, error);
				Logger.LogWarning($"[{commandName}] {error}");
				return false;
			}

			// A single reward whose PlayerId differs from the target player's name rejects the
			// whole claim.
			if (rewards.Any(r => r.PlayerId != TargetPlayer.Name))
			{
				error = $"The rewards don't belong to {TargetPlayer.Name}";
				SendCommandError(commandName, error);
				Logger.LogWarning($"[{commandName}] {error}");
				return false;
			}

			// One fighter per match result the player has in this tournament; the whole list is
			// passed to every reward's Grant.
			fighters = StorageService.Load<MatchResult>(r => r.TournamentInstanceId == claim.TournamentId && r.PlayerId == claim.PlayerId).Select(r => r.Fighter).ToList();
			if (fighters.Count == 0)
			{
				error = $"There were no fighters found for tournament {claim.TournamentId} and player {claim.PlayerId}";
				SendCommandError(commandName, error);
				Logger.LogWarning($"[{commandName}] {error}");
				return false;
			}

			return true;
		}

		public override void ExecutePending()
		{
			ExecuteUpdate();
		}

		public override void ExecuteUpdate()
		{
			TreatfighterPlayerInventory playerData = TargetPlayer.GetInventory();
			foreach (ActivityRewardInstance reward in rewards)
			{
				// A recipe reward is skipped while the player is at the recipe limit, but the
				// DeleteAll below still removes it along with the granted rewards.
				if ((reward.Type == RewardType.CraftedRecipe || reward.Type == RewardType.GeneratedRecipe) && TargetPlayer.GetInventory().IsRecipeLimit)
				{
					Logger.LogWarning($"[ClaimTournamentRewards] Player {TargetPlayer.Name} has reached maximum amount of inventory slots, {TargetPlayer.GetInventory().RecipeSlots}, for recipes. Current owned recipes:{TargetPlayer.GetInventory().Recipes.Count()}.");
				}
				else
				{
					reward.Grant(playerData, fighters, RewardSource.Tournament, claim.TournamentId);
				}
			}

			rewards.DeleteAll();
			Logger.Log($"Claim rewards: {claim}");

			// Prestige is recomputed only after all grants, so it reflects every reward at once.
			TargetPlayer.UpdatePrestige();

			// Stamped before Delete so that ExecuteUndo can compare ClaimedIndex with its own
			// Index, along with the claim's DeletedHeight.
			claim.ClaimedIndex = Index;
			claim.Delete();

			// The claim is already deleted here, so a null result means no claim from any player
			// remains for this tournament.
			if (StorageService.Single<UnclaimedTournamentReward>(r => r.TournamentId == claim.TournamentId) == null)
			{
				Logger.Log($"[ClaimTournamentRewards] Deleted Tournament {claim.TournamentId} due to no more rewards!");

				claim.TournamentInstance.Delete();
				StorageService.Load<MatchResult>(m => m.TournamentInstanceId == claim.TournamentId).DeleteAll();
			}
		}

		public override void ExecuteUndo()
		{
			// The true argument appears on each lookup in this method whose records ExecuteUpdate
			// may have deleted.
			claim = StorageService.Single<UnclaimedTournamentReward>(Message.UnclaimedTournamentRewardsId, true);
			if (claim == null)
			{
				Logger.LogWarning($"[ClaimTournamentRewards] Undo failed. Claim {Message.UnclaimedTournamentRewardsId} not found.");
				return;
			}

			if (claim.PlayerId != TargetPlayer.Id)
			{
				Logger.LogWarning($"[ClaimTournamentRewards] Undo failed. Claim {claim} doesn't belong to {TargetPlayer} ({claim.PlayerId}");
				return;
			}

			// Both checks must pass: the claim was deleted in the current block, and by the
			// command with this Index.
			if (claim.DeletedHeight != Chimaera.CurrentBlockHeight || claim.ClaimedIndex != Index)
			{
				Logger.LogWarning($"[ClaimTournamentRewards] Undo failed. Claim {claim} wasn't claimed this block.");
				return;
			}

			rewards = StorageService.Load<ActivityRewardInstance>(r => r.TournamentId == claim.TournamentId && r.PlayerId == claim.PlayerId, true).ToList();
			var matchResults = StorageService.Load<MatchResult>(r => r.TournamentInstanceId == claim.TournamentId && r.PlayerId == claim.PlayerId, true).ToList();
			fighters = matchResults.Select(r => r.Fighter).ToList();

			if (fighters.Count == 0)
			{
				Logger.LogWarning($"[ClaimTournamentRewards] Undo failed. No fighters found {matchResults.Count}");
				return;
			}

			// Rewards are undone in the reverse of the order they were granted.
			rewards.Reverse();
			rewards.ForEach(r => r.Undo(fighters, RewardSource.Tournament, claim.TournamentId));

			rewards.RestoreAll();
			claim.Restore();

			// The tournament is restored only if it is flagged deleted, which ExecuteUpdate does
			// when the last claim for it is removed.
			TournamentInstance tournament = StorageService.Single<TournamentInstance>(claim.TournamentId, true);
			if (tournament.IsDeleted)
			{
				tournament.Restore();
				StorageService.Load<MatchResult>(r => r.TournamentInstanceId == tournament.Id, true).RestoreAll();
				Logger.Log($"[ClaimTournamentRewards] Restored tournament and match results! {tournament.Id} {StorageService.Load<MatchResult>(r => r.TournamentInstanceId == tournament.Id).Count()}");
			}

			Logger.Log($"[ClaimTournamentRewards] Undo claim {claim.Id} for {tournament.Id} player {TargetPlayer}");
		}
	}
}
