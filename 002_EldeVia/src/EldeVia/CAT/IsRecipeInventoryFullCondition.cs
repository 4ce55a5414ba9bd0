/*
 * Reports whether the player's recipe inventory blocks the chosen activity, which is an expedition
 * or a tournament depending on the flag. When the chosen activity does not resolve, a warning is
 * logged and the check gives false. The result is true only when the inventory is at its recipe
 * limit and the chosen activity offers recipe rewards; every other case gives false.
 */
using Treatfighter.Activities;
using Treatfighter.Models;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using System.Linq;
using ChimaeraPlatform;

namespace EldeVia.CAT
{
    [CATegory("Condition/TreatFighter")]
    public class IsRecipeInventoryFullCondition : CATCondition
    {
        public ExpeditionValue expedition;
        public TournamentValue tournament;
        public CAT.Values.BoolValue isTournamentValue;


        protected override Deferred DoCheck(CATContext context, List<UnityEngine.GameObject> newTargets)
        {
            IExpedition exp = expedition.GetValue(context);
            ITournament tournament = this.tournament.GetValue(context);
            // Only the activity selected by this flag has to resolve; the other one may be null
            // without affecting the result.
            bool isTour = isTournamentValue.GetValue(context);

            if (!isTour && exp == null)
            {
                Debug.LogWarning("That expedition is null!");
                return Deferred.Succeed(false);
            }

            if (isTour && tournament == null)
            {
                Debug.LogWarning("That tournament is null!");
                return Deferred.Succeed(false);
            }

            if (!isTour)
            {
                bool isLimit = TreatfighterGameService.Instance.State.CurrentPlayerInventory.IsRecipeLimit;
                // At the limit with no recipe rewards this gives false; at the limit with rewards,
                // control falls through to the final return, which gives true.
                if (!exp.RecipeRewards.Any() && isLimit)
                {
                    return Deferred.Succeed(false);
                }
            }
            else
            {
                bool isLimit = TreatfighterGameService.Instance.State.CurrentPlayerInventory.IsRecipeLimit;

                if (!tournament.HasRecipeRewards() && isLimit)
                {
                    return Deferred.Succeed(false);
                }
            }

            return Deferred.Succeed(TreatfighterGameService.Instance.State.CurrentPlayerInventory.IsRecipeLimit);
        }
    }
}
