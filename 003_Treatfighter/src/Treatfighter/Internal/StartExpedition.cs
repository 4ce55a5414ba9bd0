/*
 * Starts an expedition for one of the player's fighters. Validate loads the fighter and the
 * expedition blueprint into fields and requires ownership, the FTUE restriction, a sweetness
 * within the blueprint's bounds and an Available fighter. ExecuteUpdate (which ExecutePending also
 * runs) inserts a Running expedition instance stamped with the current block height, applies any
 * goody and marks the fighter as on expedition. ExecuteUndo reverses this only for a running
 * expedition of that fighter that started in the current block.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Activities;
using Treatfighter.Models;
using Treatfighter.Interfaces;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;
using System;

namespace Treatfighter.Internal
{
	using ActivityState = ChimaeraPlatform.Interfaces.ActivityState;

    [CommandHandler(TreatfighterCommand.StartExpedition)]
    internal class StartExpedition : BaseCommandHandler<StartExpeditionMessage>
	{
		/// <summary>
		/// Both fields are filled by Validate and read by ExecuteUpdate; ExecuteUndo reloads the
		/// fighter itself.
		/// </summary>
		ExpeditionBlueprint blueprint;
		Fighter fighter;

		public override bool Validate()
		{
			var name = "Start Expedition";

			var reason = "";
			fighter = StorageService.Single<Fighter>(Message.FighterId);
			if (fighter == null)
			{
				reason = String.Format("Cannot find a fighter with an id of {0}", Message.FighterId);
				SendCommandError(name, reason);
				Logger.LogWarning("[" + name + "] " + reason);
				return false;
			}

			if (!TargetPlayer.Owns(fighter))
			{
				reason = String.Format("Player {0} does not own fighter {1}", TargetPlayer.Name, fighter.Id);
				SendCommandError(name, reason);
				Logger.LogWarning("[" + name + "] " + reason);
				return false;
			}

			blueprint = StorageService.Single<ExpeditionBlueprint>(Message.ExpeditionId);
			if (blueprint == null)
			{
				reason = String.Format("Cannot find an expedition blueprint with and id of {0}", Message.ExpeditionId);
				SendCommandError(name, reason);
				Logger.LogWarning("[" + name + "] " + reason);
				return false;
			}

			// This blueprint is the FTUE expedition; it is refused once the player's FTUE state is
			// past FirstExpeditionPending.
			if (blueprint.AuthoredId == new Guid("c064e7f7-acbf-4f74-fab8-cccd7b2d4004") && (int)TargetPlayer.GetInventory().FTUEState > (int)FTUEState.FirstExpeditionPending)
			{
				reason = "Can't go on FTUE expedition again!";
				SendCommandError(name, reason);
				Logger.LogWarning("[" + name + "] " + reason);
				return false;
			}

			// The bounds are inclusive: with MinSweetness 10 and MaxSweetness 20, sweetness 10 and
			// 20 pass, while 9 and 21 are refused.
			if (fighter.Sweetness < blueprint.MinSweetness)
			{
				reason = "Trying to join expedition but fighter doesn't meet sweetness requirements.";
				SendCommandError(name, reason);
				Logger.LogWarning("[" + name + "] " + reason);
				return false;
			}

			if (fighter.Sweetness > blueprint.MaxSweetness)
			{
				reason = "Trying to join expedition but fighter exceeds sweetness requirements.";
				SendCommandError(name, reason);
				Logger.LogWarning("[" + name + "] " + reason);
				return false;
			}

			// A fighter that isn't available also logs its status and current activity id; the
			// null-conditional covers a fighter with no activity.
			if (fighter.Status != FighterStatus.Available)
			{
				reason = "Trying to join expedition but fighter isn't available.";
				Logger.LogWarning(String.Format("Status of {0} is {1} {2}", fighter.Id, fighter.Status, fighter.Activity?.Id));
				SendCommandError(name, reason);
				Logger.LogWarning("[" + name + "] " + reason);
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
			// PlayerId comes from the fighter's InventoryId rather than from TargetPlayer.
			var instance = new ExpeditionInstance()
			{
				StartBlock = Chimaera.CurrentBlockHeight,
				State = ActivityState.Running,
				FighterId = fighter.Id,
				PlayerId = fighter.InventoryId,
				BlueprintId = blueprint.Id
			};

			// The instance is inserted before a goody is applied, so Use receives an instance that
			// is already stored.
			instance.Insert();

			var goody = instance.GetApplicableGoody(TargetPlayer);
			if (goody != null)
			{
				goody.Use(instance);
			}

			// Once the status is Expedition, Validate refuses this fighter for another expedition
			// for as long as it keeps that status.
			fighter.Status = FighterStatus.Expedition;
			fighter.Save();

			Logger.Log(String.Format("[Treatfighter] Fighter {0}({1}) started Expedition {2} {3}", fighter.Name, fighter.Id, instance.Name, instance.Id));
		}

		public override void ExecuteUndo()
		{
			fighter = StorageService.Single<Fighter>(Message.FighterId);
			if (fighter == null)
			{
				Logger.LogWarning(String.Format("[StartExpedition] Undo failed. Unknown fighter {0}", Message.FighterId));
				return;
			}

			if (!TargetPlayer.Owns(fighter))
			{
				Logger.LogWarning(string.Format("[StartExpedition] Undo failed. {0} doesn't own fighter {1} {2}", TargetPlayer.Name, Message.FighterId, fighter.InventoryId));
				return;
			}

			// Only a Running expedition of this fighter that started at the current block height
			// matches, so undo works only within the block in which the expedition began.
			var expedition = StorageService.Single<ExpeditionInstance>(e => e.FighterId == fighter.Id && e.State == ActivityState.Running && e.StartBlock == Chimaera.CurrentBlockHeight);
			if (expedition == null)
			{
				Logger.LogWarning("[StartExpedition] Undo failed. Can't find expedition.");
				return;
			}

			if (expedition.StartBlock != Chimaera.CurrentBlockHeight)
			{
				Logger.LogWarning("[StartExpedition] Undo failed. Expedition didn't start this block.");
				return;
			}

			fighter.Status = FighterStatus.Available;
			fighter.Save();

			// The goody is loaded including deleted records, restored if it was deleted, and its
			// use count lowered by one, which reverses the use in ExecuteUpdate.
			if (expedition.AppliedGoodyId != 0)
			{
				var goody = StorageService.Single<global::TreatFighterCalculator.Models.OwnedGoody>(expedition.AppliedGoodyId, true);//get something deleted
				if (goody.IsDeleted)
					goody.Restore();
				goody.UseCount--;
				goody.Save();
			}

			// The expedition instance is destroyed only after the fighter and the goody have been
			// put back.
			expedition.Destroy(false);

			Logger.Log(string.Format("[StartExpedition] Undid expedition {0} for {1}", expedition.Id, fighter.Id));
		}
	}
}
