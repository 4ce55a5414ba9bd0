/*
 * Sells a goody for crystals. The message is the goody id; Validate checks that it exists and that
 * the player can afford its price. ExecuteUpdate spends the price and gives the goody to the
 * player. ExecuteUndo refunds the price and destroys the player's newest owned copy of that goody,
 * if it was bought this block.
 */
using System;
using System.Linq;

using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using Treatfighter.Models;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal
{
	[CommandHandler(TreatfighterCommand.PurchaseGoody)]
	class PurchaseGoodyCommand : BaseCommandHandler<int>
	{
		Goody goody;

		public override bool Validate()
		{
			string commandName = "Purchase Goody";
			string error = "Could not validate command.";
			goody = StorageService.Single<Goody>(Message);


			if (goody == null)
			{
				error = $"Goody {Message} doesn't exist.";
				SendCommandError(commandName, error);
				Logger.LogWarning($"[{commandName}] {error}");
				return false;
			}

			if (!TargetPlayer.CheckBalance(goody.Price))
			{
				error = $"Player doesn't have enough Crystals.";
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
			TargetPlayer.SpendCrystals(goody.Price);
			goody.GiveToPlayer(TargetPlayer);
			Logger.Log($"[PurchaseGoodyCommand] {TargetPlayer.Name} purchased bundle {goody.Name}.");
		}

		public override void ExecuteUndo()
		{
			goody = StorageService.Single<Goody>(this.Message);
			if (goody == null)
			{
				Logger.LogWarning($"[PurchaseGoodyCommand] Undo failed. Goody {Message} not found");
				return;
			}

			// Every owned copy of this goody in the player's inventory; the newest one is picked
			// by Id below.
			var goodies = StorageService.Load<OwnedGoody>(g => g.InventoryId == this.TargetPlayer.Id && g.GoodyId == goody.Id).Reverse().ToList();
			if (goodies.Count() == 0)
			{
				Logger.LogWarning($"[PurchaseGoodyCommand] Undo failed. Owned Goody {Message} not found");
				return;
			}

			// The copy with the highest Id is taken as the one this command created.
			var maxid = goodies.Max(g => g.Id);
			var og = goodies.First(g => g.Id == maxid);

			// Any owned goody with a higher Id, whatever player or goody it belongs to, blocks the
			// undo.
			var ng = StorageService.Single<OwnedGoody>(g => g.Id > og.Id);
			if (ng != null)
			{
				Logger.LogWarning($"[PurchaseGoodyCommand] Undo failed. Owned Goody {Message} not bought this block.");
				return;
			}

			if (og.PurchaseBlock != Chimaera.CurrentBlockHeight)
			{
				Logger.LogWarning($"[PurchaseGoodyCommand] Undo failed. Owned Goody {Message} not bought this block.");
				return;
			}

			// Refunds the goody's current price, which is assumed to match the price that was
			// paid.
			TargetPlayer.AwardCrystals(goody.Price);
			og.Destroy();
			Logger.Log($"[PurchaseGoodyCommand] Undid purchase of {Message} for {TargetPlayer} {maxid}");
		}
	}
}
