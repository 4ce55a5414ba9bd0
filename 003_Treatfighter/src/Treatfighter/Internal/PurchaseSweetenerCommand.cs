/*
 * Sells a sweetener for crystals. The message is the blueprint id; Validate checks that it exists
 * and that the player can afford its price. ExecuteUpdate spends the price and inserts a new
 * SweetenerInstance into the player's inventory. ExecuteUndo refunds the price and destroys the
 * newest such instance.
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
	[CommandHandler(TreatfighterCommand.PurchaseSweetener)]
	class PurchaseSweetenerCommand : BaseCommandHandler<int>
	{
		SweetenerBlueprint sweetener;

		public override bool Validate()
		{
			string commandName = "Purchase Sweetener";
			string error = "Could not validate command.";
			sweetener = StorageService.Single<SweetenerBlueprint>(Message);


			if (sweetener == null)
			{
				error = $"Sweetener {Message} doesn't exist.";
				SendCommandError(commandName, error);
				Logger.LogWarning($"[{commandName}] {error}");
				return false;
			}

			if (!TargetPlayer.CheckBalance(sweetener.Price))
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
			TargetPlayer.SpendCrystals(sweetener.Price);
			// Each purchase inserts a separate instance, so buying twice leaves two instances with
			// the same SweetenerId.
			StorageService.Insert(new SweetenerInstance { SweetenerId = sweetener.Id, InventoryId = TargetPlayer.Id });
			Logger.Log($"[PurchaseSweetenerCommand] {TargetPlayer.Name} purchased sweetener {sweetener.Name}.");
		}

		public override void ExecuteUndo()
		{
			sweetener = StorageService.Single<SweetenerBlueprint>(this.Message);
			if (sweetener == null)
			{
				Logger.LogWarning($"[PurchaseSweetenerCommand] Undo failed. sweetener {Message} not found");
				return;
			}

			// Every instance of this blueprint the player owns; the newest one is picked by Id
			// below.
			var instances = StorageService.Load<SweetenerInstance>(s => s.InventoryId == this.TargetPlayer.Id && s.SweetenerId == sweetener.Id).Reverse().ToList();
			if (instances.Count() == 0)
			{
				Logger.LogWarning($"[PurchaseSweetenerCommand] Undo failed. Sweetener instance for {Message} not found");
				return;
			}

			// The instance with the highest Id is taken as the one this purchase inserted. Unlike
			// the goody undo, no block height is checked.
			var maxid = instances.Max(s => s.Id);
			var instance = instances.First(s => s.Id == maxid);

			TargetPlayer.AwardCrystals(sweetener.Price);
			instance.Destroy();
			Logger.Log($"[PurchaseSweetenerCommand] Undid purchase of {Message} for {TargetPlayer}");
		}
	}
}
