/*
 * Credits a player with a crystal bundle paid for in CHI. The message is the bundle id; Validate
 * loads the bundle and ExecuteUpdate awards its quantity. ExecuteUndo looks the bundle up again
 * and takes the same quantity back.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using Treatfighter.Models;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal
{
	[CommandHandler(TreatfighterCommand.PurchaseCrystals)]
	class PurchaseCrystals : BaseCommandHandler<int>
	{
		CrystalBundle bundle;

		public override bool Validate()
		{
			string commandName = "Purchase Crystals";
			string error = "";

			bundle = StorageService.Single<CrystalBundle>(Message);

			if (bundle == null)
			{
				error = $"No bundle could be found with id {Message}!";
				SendCommandError(commandName, error);
				Logger.LogWarning($"[{commandName}] {error}");
				return false;
			}

			// The CHI payment is checked only for commands that are not pending, so a pending
			// command is credited without that check.
			if (!Command.IsPending && !Command.ValidateCHISpend(bundle.CHICost))
			{
				error = $"CHI was not spent by {TargetPlayer.Name} on bundle {Message}!";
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
			TargetPlayer.AwardCrystals(bundle.Quantity);
			Logger.Log($"[PurchaseCrystals] {TargetPlayer} purchased {bundle.Quantity} for {bundle.CHICost}");
		}

		public override void ExecuteUndo()
		{
			bundle = StorageService.Single<CrystalBundle>(this.Message);
			if (bundle == null)
			{
				Logger.LogWarning($"[PurchaseCrystals] Undo failed. Bundle {Message} doesn't exist");
				return;
			}

			// A negative award reverses the purchase; it relies on the bundle's Quantity being the
			// same as when it was bought.
			TargetPlayer.AwardCrystals(-bundle.Quantity);
			Logger.Log($"[PurchaseCrystals] Undid crystal purchase of bundle {Message} for {TargetPlayer}");
		}
	}
}
