/*
 * Sets up a player's inventory the first time. Validate rejects a player whose stored inventory is
 * already initialized. ExecuteUpdate creates and inserts the inventory if none exists, then calls
 * Initialize on it. ExecuteUndo works only within the block recorded in InitializedBlock.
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
	[CommandHandler(TreatfighterCommand.InitializePlayer)]
	class InitializePlayer : BaseCommandHandler<int>
	{
		TreatfighterPlayerInventory inventory;
		public override bool Validate()
		{
			inventory = StorageService.Single<TreatfighterPlayerInventory>(TargetPlayer.Name);
			string commandName = "Initalize Player";
			string error = "";

			// An inventory that exists but is not initialized is accepted and reused by
			// ExecuteUpdate rather than replaced.
			if (inventory != null && inventory.IsInitialized)
			{
				error = $"Player {TargetPlayer} has already been initialized.";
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
			if (inventory == null)
			{
				inventory = new TreatfighterPlayerInventory
				{
					Id = TargetPlayer.Name
				};

				inventory.Insert();
			}

			inventory.Initialize();
		}

		public override void ExecuteUndo()
		{
			TreatfighterPlayerInventory inventory = TargetPlayer.GetInventory();
			// InitializedBlock must equal the current block height, so the undo works only in the
			// block where initialization happened.
			if (inventory.InitializedBlock != Chimaera.CurrentBlockHeight)
			{
				Logger.LogWarning($"[InitializePlayer] Undo failed. {TargetPlayer} not initialized this block. {Chimaera.CurrentBlockHeight} {inventory.InitializedBlock}");
				return;
			}

			inventory.Crystals = 0;
			inventory.InitializedBlock = 0;

			// Candies, recipes, fighters and owned goodies tied to the inventory are destroyed
			// before the inventory itself.
			StorageService.Load<CandyInstance>(c => c.InventoryId == inventory.Id).DestroyAll();
			StorageService.Load<RecipeInstance>(r => r.InventoryId == inventory.Id).DestroyAll();
			StorageService.Load<Fighter>(f => f.InventoryId == inventory.Id).DestroyAll();
			StorageService.Load<OwnedGoody>(g => g.InventoryId == inventory.Id).DestroyAll();
			inventory.Destroy();
		}
	}
}
