/*
 * Extension methods on ITournament that read tournament records from StorageService and submit
 * join, leave and reward-claim commands. Most helpers act only when the tournament is a
 * TournamentInstance and otherwise return false or an empty sequence. The reward helpers act only
 * once State is Inactive, and they look up the current player's unclaimed record. Join, Leave and
 * ClaimRewards only queue commands and change no local storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using Treatfighter.Internal;

namespace Treatfighter.Models
{
    public static class ITournamentExtensions
    {
        //Tournament extensions

        internal static bool GetIsReadyToStart(this ITournament tournament)
        {

            var tinstance = tournament as TournamentInstance;
            return tinstance is not null && (tinstance.GetIsTeamCountFilled());

        }

        public static IEnumerable<MatchResult> GetFighterResults(this ITournament tournament)
		{
			if (tournament is TournamentInstance instance)
            {
                // Loads only the results whose TournamentInstanceId matches this instance.
                var result = StorageService.Load<MatchResult>(r => r.TournamentInstanceId == instance.Id);
                return result;
            }
				
			else return Enumerable.Empty<MatchResult>();
		}

		/// <summary>
		/// Groups the fighters by InventoryId into one team per owning inventory, each linked back
		/// to the instance. For example, fighters A1 and A2 from inventory X and B1 from Y give two
		/// teams, [A1, A2] and [B1]. Select is lazy, so every enumeration builds new team objects.
		/// </summary>
		public static IEnumerable<TournamentTeam> GetTeams(this ITournament tournament)
		{
			if(tournament is TournamentInstance instance)
			{
				var fighters = tournament.Fighters.ToList();
				if(fighters.Count > 0)
					return fighters.GroupBy(f => f.InventoryId)
						.Select(g => {
							var team = new TournamentTeam();
							team.AddRange(g);
							team.tournament = instance;
							return team;
						});
			}
			return Enumerable.Empty<TournamentTeam>();
		}

		public static bool GetIsParticipating(this ITournament tournament, ChimaeraPlayer player)
		{
			if(tournament is TournamentInstance instance)
				return StorageService.Single<Fighter>(f => f.InventoryId == player.Id && f.TournamentInstanceId == instance.Id) != null;
			else return false;
		}
		
		/// <summary>
		/// Is true only if the tournament is inactive, the current player has an unclaimed record
		/// for it, and at least one reward under that record is a crafted or generated recipe.
		/// </summary>
		public static bool HasRecipeRewards(this ITournament tournament)
		{
			if (tournament.State != ActivityState.Inactive) return false;
			var claim = StorageService.Single<UnclaimedTournamentReward>(r => r.PlayerId == ChimaeraPlayer.Current.Id && r.TournamentId == tournament.Id);
			if (claim == null) return false;
			var rewards = StorageService.Load<ActivityRewardInstance>(r => r.TournamentId == claim.TournamentId && r.PlayerId == claim.PlayerId).ToList();
			foreach (var instance in rewards)
			{
				if (instance.Type == RewardType.CraftedRecipe || instance.Type == RewardType.GeneratedRecipe)
					return true;
			}
			return false;
		}

		public static void ClaimRewards(this ITournament tournament)
		{
			if (tournament.State != ActivityState.Inactive) return;
			var claim = StorageService.Single<UnclaimedTournamentReward>(r => r.PlayerId == ChimaeraPlayer.Current.Id && r.TournamentId == tournament.Id);
			if (claim != null)
			{

				//Call claim remote method
				Command.Submit(TreatfighterCommand.ClaimTournamentRewards, new ClaimTournamentRewardsData
				            {
				                UnclaimedTournamentRewardsId = claim.Id
				            }, CommandPriority.Lowest);
			}
		}


		public static bool Join(this ITournament tournament, List<Fighter> fighters)
		{
			//request server to enter the tournament
			Command.Submit(TreatfighterCommand.EnterTournament, new TournamentData
			{
				InstanceId = tournament is TournamentInstance ? tournament.Id : 0,
				BlueprintId = tournament.Blueprint.Id,
				FighterIds = fighters.Select(f => f.Id).ToList()
			}, 0);

			// Returns true whatever the server later does with the request.
			return true;
		}

		public static void Leave(this ITournament tournament)
		{
			// Only instances can be left. Any other tournament returns without submitting.
			if(tournament is not TournamentInstance instance) return;
			Command.Submit(TreatfighterCommand.LeaveTournament, instance.Id, 0);
		}	
    }
}
