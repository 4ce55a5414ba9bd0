/*
 * Admin handler that applies a CraftedRecipe message to a stored Recipe and can undo it. Validate
 * stops at the first failed check and logs a warning. ExecuteUpdate calls Recipe.Update with the
 * command Index. ExecuteUndo clears the recipe's current move, candy and armor rows, restores the
 * ones deleted at the current block height, and then reverts the Recipe through UndoLog.
 * ExecutePending does nothing.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.UpdateAuthoredRecipe)]
    class UpdateAuthoredRecipeCommand : BaseCommandHandler<CraftedRecipe>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(PlayerRoles.Admin))
            {
                Logger.LogWarning("[UpdateAuthoredRecipe] " + TargetPlayer.Name + " does not have permission to do this.");
                return false;
            }

            if (Message.AuthoredId == Guid.Empty)
            {
                Logger.LogWarning("[AdminCommands] Recipe needs an authored id");
                return false;
            }

            if (string.IsNullOrEmpty(Message.Name))
            {
                Logger.LogWarning("[AdminCommands] Recipe needs a name");
                return false;
            }

            if (string.IsNullOrEmpty(Message.FighterName))
            {
                Logger.LogWarning("[AdminCommands] Recipe needs a fighter name");
                return false;
            }

            // Message.FighterType is a Guid matched against a stored FighterType's AuthoredId, and
            // a null result rejects the message.
            FighterType ft = StorageService.Single<FighterType>(f => f.AuthoredId == Message.FighterType);
            if (ft == null)
            {
                Logger.LogWarning("[AdminCommands] Recipe needs a fighter type");
                return false;
            }

            // Only zero is rejected here, so a negative Duration passes.
            if (Message.Duration == 0)
            {
                Logger.LogWarning("[AdminCommands] Recipe needs a duration");
                return false;
            }

            // The animation reference is checked the same way, by matching AnimationId against
            // Animation.AuthoredId.
            Animation anim = StorageService.Single<Animation>(a => a.AuthoredId == Message.AnimationId);
            if (anim == null)
            {
                Logger.LogWarning("[AdminCommands] Recipe needs an animation");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {
            
        }

        public override void ExecuteUpdate()
        {
            Recipe.Update(Message, Index);

            Logger.Log(string.Format("[AdminCommands] Updated recipe {0}", Message.AuthoredId));
        }

        public override void ExecuteUndo()
        {
            // The recipe must be in storage, because recipe.Id is read directly below.
            Recipe recipe = StorageService.Single<Recipe>(r => r.AuthoredId == Message.AuthoredId);

            // The height is read once so that all three restore queries compare DeletedHeight
            // against the same value.
            int height = Chimaera.CurrentBlockHeight;

            // This destroys the child rows that are currently live before restoring. If the
            // restore ran first, the restored rows would match these unfiltered queries and be
            // destroyed again.
            StorageService.Load<RecipeMove>(rm => rm.RecipeId == recipe.Id, false).DestroyAll(false);
            StorageService.Load<AuthoredRecipeCandy>(arc => arc.RecipeId == recipe.Id, false).DestroyAll(false);
            StorageService.Load<AuthoredRecipeArmor>(ar => ar.RecipeId == recipe.Id, false).DestroyAll(false);

            StorageService.Load<RecipeMove>(rm => rm.RecipeId == recipe.Id && rm.DeletedHeight == height, true).RestoreAll();
            StorageService.Load<AuthoredRecipeCandy>(arc => arc.RecipeId == recipe.Id && arc.DeletedHeight == height, true).RestoreAll();
            StorageService.Load<AuthoredRecipeArmor>(ar => ar.RecipeId == recipe.Id && ar.DeletedHeight == height, true).RestoreAll();

            // The Recipe record is reverted last, using the AuthoredId and Index that
            // ExecuteUpdate used.
            UndoLog.UndoAll<Treatfighter.Models.Recipe>(Message.AuthoredId, Index);
        }
    }
}
