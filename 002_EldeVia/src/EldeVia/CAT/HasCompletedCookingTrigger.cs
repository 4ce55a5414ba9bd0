/*
 * Fires when the current player inventory holds any cooked recipes or cooked sweeteners. The check
 * runs on every global OnBlock event and, if checkOnStart is set, once at start. It fires only on
 * transitions: true when items appear while not triggered, false when they are gone while
 * triggered.
 */
using System.Collections.Generic;
using System.Linq;
using TreatFighterCalculator.Models;
using Treatfighter.Models;
using UnityEngine;
namespace EldeVia.CAT
{
    [CATegory("Trigger/TreatFighter")]
    public class HasCompletedCookingTrigger : CATrigger
    {
        private EventSubscription _subscription;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            
            Deferred result = base.StartListening(context, callback);

            this._subscription = CATEventManager.SubscribeGlobal("OnBlock",
                evt => HandleOnBlock());

            if(checkOnStart == true)
            {
                HandleOnBlock();
            }

            return result;
        }

        private void HandleOnBlock()
        {
            // This guard drops OnBlock events that arrive while the trigger is not listening.
            if (!IsListening)
            {
                return;
            }

            // ToList copies each collection into a new list before it is tested, and AsEnumerable
            // only changes the static type.
            var cookedRecipes = TreatfighterGameService.Instance.State.CurrentPlayerInventory.CookedRecipes.ToList().AsEnumerable();

            var cookedSweeteners = TreatfighterGameService.Instance.State.CurrentPlayerInventory.CookedSweeteners.ToList().AsEnumerable();

            // Either collection being non-empty is enough. For example, zero recipes and one
            // sweetener counts as having items.
            bool hasItems = cookedRecipes.Any() || cookedSweeteners.Any();

            if (hasItems && !triggered)
            {
                Fire(true, new List<GameObject>());
            }
            else if (!hasItems && triggered)
            {
                Fire(false, new List<GameObject>());
            }
        }

        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }
            
            if (this._subscription != null)
            {
                this._subscription.Unsubscribe();
            }

            base.StopListening();
        }
    }
}
