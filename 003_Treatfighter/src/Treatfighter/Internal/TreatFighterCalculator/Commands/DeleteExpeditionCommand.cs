/*
 * Deletes an expedition blueprint chosen by a Guid that is compared with its AuthoredId. Validate
 * requires the PrizeAuthor role and a matching blueprint, which it caches in a field. Both
 * ExecutePending and ExecuteUpdate call Delete on that cached blueprint. ExecuteUndo fetches it
 * again with a true flag and restores it.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Activities;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.DeleteExpedition)]
    class DeleteExpeditionCommand : BaseCommandHandler<Guid>
    {
        /// <summary>
        /// Validate fills this field; ExecutePending and ExecuteUpdate both need it to be non-null.
        /// </summary>
        ExpeditionBlueprint blueprint;

        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[DeleteExpedition] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            blueprint = StorageService.Single<ExpeditionBlueprint>(b => b.AuthoredId == Message);

            if(blueprint == null)
            {
                Logger.LogWarning($"[DeleteExpedition] No Expedition Blueprint foudn with id: {Message}");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {
            blueprint.Delete();
        }

        public override void ExecuteUpdate()
        {
            blueprint.Delete();
            Logger.Log($"[AdminCommands] Deleted expedition {blueprint.Id}");
        }

        public override void ExecuteUndo()
        {
            // This lookup uses the same AuthoredId key as Validate, plus the extra true argument,
            // and then reverses the Delete calls made above.
            blueprint = StorageService.Single<ExpeditionBlueprint>(b => b.AuthoredId == Message, true);
            blueprint.Restore();
            
        }
    }
}
