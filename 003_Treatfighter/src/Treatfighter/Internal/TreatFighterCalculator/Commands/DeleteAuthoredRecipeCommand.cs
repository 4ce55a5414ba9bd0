/*
 * Deletes an authored recipe. The command's message is a Guid that is matched against a recipe's
 * AuthoredId. Validate checks that the target player has the PrizeAuthor role, then looks up the
 * recipe and stores it in a field, which ExecuteUpdate later deletes. ExecuteUndo looks the recipe
 * up again with an extra true flag and restores it. ExecutePending does nothing.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.DeleteAuthoredRecipe)]
    class DeleteAuthoredRecipeCommand : BaseCommandHandler<Guid>
    {
        /// <summary>
        /// Validate sets this field and ExecuteUpdate reads it, so Validate must succeed first;
        /// ExecuteUndo overwrites it with its own lookup.
        /// </summary>
        Recipe recipe;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[DeleteAuthoredRecipe] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            recipe = StorageService.Single<Recipe>(r => r.AuthoredId == Message);
            if(recipe == null) {
                Logger.LogWarning($"[AdminCommands] Cannot find recipe with id: {Message}");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {
            return;
        }

        public override void ExecuteUpdate()
        {
            recipe.Delete();
            Logger.Log($"[AdminCommands] Deleted recipe {recipe.Id}");
        }

        public override void ExecuteUndo()
        {
            // The lookup is done again here rather than reusing the field, and it passes a true
            // argument that the lookup in Validate does not.
            recipe = StorageService.Single<Recipe>(r => r.AuthoredId == Message, true);
            recipe.Restore();
        }
    }
}
