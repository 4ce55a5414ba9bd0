/*
 * Validates and applies an AuthoredGoodyBundle update from a PrizeAuthor player through
 * GoodyBundle.Update. Besides checking AuthoredId, Name and a non-zero Price, Validate walks every
 * bundled goody and rejects a zero Quantity or a GoodyId with no matching Goody. ExecuteUndo
 * destroys the bundle's current goodies and restores those deleted at this block height and
 * command Index. Only after that does it roll back the bundle itself through UndoLog.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.UpdateGoodyBundle)]
    class UpdateGoodyBundleCommand : BaseCommandHandler<AuthoredGoodyBundle>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[UpdateGoodyBundle] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            if (Message.AuthoredId == Guid.Empty)
            {
                Logger.LogWarning($"[AdminCommands] Goody bundle needs an authored id");
                return false;
            }

            if (String.IsNullOrEmpty(Message.Name))
            {
                Logger.LogWarning($"[AdminCommands] Goody bundle needs a name");
                return false;
            }

            if (Message.Price == 0)
            {
                Logger.LogWarning($"[AdminCommands] Goody bundle needs a Price");
                return false;
            }


            // An empty BundledGoodies list skips the loop entirely, so a bundle with no goodies is
            // accepted.
            foreach (var bg in Message.BundledGoodies)
            {
                if (bg.Quantity == 0)
                {
                    Logger.LogWarning($"[AdminCommands] Bundled goody with quantity 0");
                    return false;
                }

                // Each bundled goody costs one storage lookup, and its GoodyId is matched against
                // the goody's AuthoredId.
                var goody = StorageService.Single<Goody>(gd => gd.AuthoredId == bg.GoodyId);

                if (goody == null)
                {
                    Logger.LogWarning($"[AdminCommands] Bundled goody with invalid goody");
                    return false;
                }
            }


            return true;
        }

        public override void ExecutePending()
        {
        }

        public override void ExecuteUpdate()
        {
            GoodyBundle.Update(Message, Index);
            Logger.Log($"[AdminCommands] Updated goody bundle {Message.Name}");
        }

        public override void ExecuteUndo()
        {
            // The bundle is found by AuthoredId so that its storage Id can be used to select the
            // child rows below.
            var bundle = StorageService.Single<GoodyBundle>(g => g.AuthoredId == Message.AuthoredId);
            // DestroyAll runs before the restore below, which selects the rows to bring back by
            // BundleId, DeletedHeight and DeletedIndex.
            bundle.BundledGoodies.DestroyAll();
            // Matching on both DeletedHeight and DeletedIndex selects only the goodies removed by
            // this command, since one block can hold several commands with different Index values.
            StorageService.Load<BundledGoody>(b => b.BundleId == bundle.Id
            && b.DeletedHeight == Chimaera.CurrentBlockHeight
            && b.DeletedIndex == Index, true).RestoreAll();

            // The bundle row is rolled back last, after its child rows have been handled.
            UndoLog.UndoAll<GoodyBundle>(Message.AuthoredId, Index);
        }
    }
}
