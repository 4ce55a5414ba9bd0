/*
 * Reports whether the game state's SoldFighters list holds any entries. The check runs on each
 * global OnBlock event and, when checkOnStart is set, once at start. It fires only when the result
 * differs from the triggered state, so both the true and false transitions are covered by one
 * comparison.
 */
using System.Collections.Generic;
using System.Linq; 
using TreatFighterCalculator.Models;
using Treatfighter.Models;
using UnityEngine;
namespace EldeVia.CAT
{
    [CATegory("Trigger/TreatFighter")]
    public class HasSoldFighter : CATrigger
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
                e => HandleOnBlock());

            if(checkOnStart == true)
            {
                HandleOnBlock();
            }

            return result;
        }

        private void HandleOnBlock()
        {
            // This guard ignores OnBlock events that arrive while the trigger is not listening.
            if (!IsListening)
            {
                return;
            }
           
            bool hasItems = false;

            // ToList copies the sold-fighter collection into a new list before it is tested.
            List<SoldFighter> soldItems = TreatfighterGameService.Instance.State.SoldFighters
                .ToList();

            if (soldItems.Any())
            {
                hasItems = true;
            }

            // A single inequality covers both directions. Items found while untriggered fires
            // true, none found while triggered fires false, and matching states fire nothing.
            if (triggered != hasItems)
            {
                Fire(hasItems, new List<GameObject>());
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
