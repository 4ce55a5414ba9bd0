/*
 * Reports whether the player has any expedition in the Completed activity state. It re-checks on
 * every global OnBlock event, and once at start when checkOnStart is set. Unlike the cooking
 * trigger, it fires on each check with the current result, so listeners receive a true or false
 * signal for every block.
 */
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform.Activities;
using ChimaeraPlatform.Interfaces;
using Treatfighter.Activities;
using UnityEngine;
namespace EldeVia.CAT
{
    [CATegory("Trigger/TreatFighter")]
    public class HasCompletedExpeditionTrigger : CATrigger
    {
        private EventSubscription _subscription;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            
            Deferred result = base.StartListening(context, callback);

            _subscription = CATEventManager.SubscribeGlobal("OnBlock",
                e => HandleOnBlock());

            if(checkOnStart == true)
            {
                HandleOnBlock();
            }

            return result;
        }

        private void HandleOnBlock()
        {
            // This guard ignores OnBlock events delivered while the trigger is not listening.
            if (!IsListening)
            {
                return;
            }
            bool hasItems = false;
            // Where is lazily evaluated, so Any below scans only until the first completed
            // expedition.
            var expeditions  = TreatfighterGameService.Instance.State.CurrentPlayerExpeditions.Where(r => r.State == ActivityState.Completed);
                                   
            if (expeditions.Any())
            {
                hasItems = true;
            }

            // This fires regardless of the current triggered state, so unchanged results are
            // signalled again on each block.
            Fire(hasItems, new List<GameObject>());
        }

        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }

            if (_subscription != null)
            {
                _subscription.Unsubscribe();
            }

            base.StopListening();
        }
    }
}
