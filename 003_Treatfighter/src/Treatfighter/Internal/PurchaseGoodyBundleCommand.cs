/*
 * Handles buying a goody bundle with crystals; the message is the bundle id. Validate loads the
 * bundle into a field and checks the player's balance against its price. ExecuteUpdate (which
 * ExecutePending also uses) spends the price and gives the bundle. ExecuteUndo reloads the bundle,
 * then refunds and removes it if the player has it.
 */
using System;
using ChimaeraPlatform.Models;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Models;
using Treatfighter.Activities;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal
{
    [CommandHandler(TreatfighterCommand.PurchaseGoodyBundle)]
    class PurchaseGoodyBundleCommand : BaseCommandHandler<int>
    {
        /// <summary>
        /// Set by Validate and used by ExecuteUpdate, so ExecuteUpdate needs a successful Validate
        /// first; ExecuteUndo loads the bundle again itself.
        /// </summary>
        GoodyBundle bundle;

        public override bool Validate()
        {
            var name = "Purchase Goody Bundle";

            var reason = "Could not validate command.";

            bundle = StorageService.Single<GoodyBundle>(Message);

            if(bundle == null)
            {
                reason = String.Format("Bundle {0} doesn't exist.", Message);
                SendCommandError(name, reason);
                Logger.LogWarning("[" + name + "] " + reason);
                return false;
            }

            if(!TargetPlayer.CheckBalance(bundle.Price))
            {
                reason = "Player doesn't have enough Crystals.";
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
			// Crystals are spent before the bundle is handed over; ExecuteUndo reverses both in
			// the same order, refund first.
			TargetPlayer.SpendCrystals(bundle.Price);
            bundle.GiveToPlayer(TargetPlayer);

            Logger.Log("[PurchaseGoodyBundleCommand] " + TargetPlayer.Name + " purchased bundle " + bundle.Name + ".");
        }

        public override void ExecuteUndo()
        {
			bundle = StorageService.Single<GoodyBundle>(Message);
			if (bundle == null)
			{
				Logger.LogWarning(String.Format("[PurchaseGoodyBundleCommand] Undo failed. Bundle {0} doesn't exist", Message));
				return;
			}

			// Undo proceeds only when the player still has the bundle, so nothing is refunded for
			// a bundle the player no longer holds.
			if (!bundle.PlayerHas(TargetPlayer))
			{
				Logger.LogWarning(String.Format("[PurchaseGoodyBundleCommand] Undo failed. Bundle {0} not owned by {1}", Message, TargetPlayer));
				return;
			}

			TargetPlayer.AwardCrystals(bundle.Price);
			bundle.RemoveFromPlayer(TargetPlayer);

			Logger.Log(string.Format("[PuchaseGoodyBundleCommand] Undid purchase of {0} for {1}", Message, TargetPlayer));
        }
    }
}
