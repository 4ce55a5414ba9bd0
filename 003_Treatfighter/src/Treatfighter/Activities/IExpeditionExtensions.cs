/*
 * Turns a player's expedition actions into submitted commands instead of changing state directly.
 * SendFighter checks that the fighter is available and within the sweetness range, then submits a
 * start command only when the expedition is a blueprint. SendFighters repeats that for each
 * fighter, and ClaimRewards submits a claim only for resolved expeditions.
 */
using System.Collections.Generic;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using Treatfighter.Commands;
using Treatfighter.Internal;
using Treatfighter.Interfaces;
using Treatfighter.Models;

namespace Treatfighter.Activities {
public static class IExpeditionExtensions {
	public static void SendFighter(this IExpedition expedition, Fighter fighter)
	{
		if (fighter.Status != FighterStatus.Available)
		{
			Logger.LogWarning ("[Expedition.Join] " + "Fighter " + fighter.Id + " is unavailable to send on expedition.");
			return;
		}
		// Both limits are inclusive: a fighter whose sweetness equals MinSweetness or MaxSweetness
		// passes.
		if (fighter.Sweetness < expedition.MinSweetness)
		{
			Logger.LogError ("[Expedition.Join] Trying to join tournament but fighter doesn't meet sweetness requirements.");
			return;
		}
		if (fighter.Sweetness > expedition.MaxSweetness) 
		{
			Logger.LogError ("[Expedition.Join] Trying to join tournament but fighter doesn't meet sweetness requirements.");
			return;
		}
		// Only blueprints start a run; any other IExpedition passes the checks but submits
		// nothing.
		var bpExpedition	= expedition as ExpeditionBlueprint;
		if (bpExpedition != null) 
		{
			var data		= new StartExpeditionMessage
			{
				ExpeditionId	= bpExpedition.Id,
				FighterId		= fighter.Id
			};

			Command.Submit (TreatfighterCommand.StartExpedition, data, 0);
		}

		return;
	}

	public static void SendFighters(this IExpedition expedition, IEnumerable<Fighter> fighters)
	{
		// Each fighter is checked and submitted on its own, so one rejected fighter does not stop
		// the rest.
		fighters.ForEach(f => SendFighter(expedition, f));
	}

	public static void ClaimRewards(this IExpedition expedition)
	{
		// Any other state is ignored without logging.
		if (expedition.State != ActivityState.Resolved) {
			return;
		}

		var data		= new ClaimExpeditionRewardsData
		{
			ExpeditionId	= expedition.Id
		};
		// Submitted at the lowest priority, unlike the start command, which uses priority 0.
		Command.Submit (TreatfighterCommand.ClaimExpeditionRewards, data, CommandPriority.Lowest);
	}
}
}
