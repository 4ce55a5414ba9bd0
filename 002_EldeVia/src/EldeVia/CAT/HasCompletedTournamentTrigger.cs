/*
 * Reports whether the player has any completed tournaments that are still unclaimed. The check
 * runs on each global OnBlock event and, when checkOnStart is set, once at start. Like the
 * expedition trigger, it fires on every check with the current result rather than only on changes.
 */
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform.Activities;
using Treatfighter.Activities;
using UnityEngine;
using Treatfighter.Models;

namespace EldeVia.CAT
{
    [CATegory("Trigger/TreatFighter")]
    public class HasCompletedTournamentTrigger : CATrigger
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
            // This guard ignores OnBlock events that arrive after listening has stopped.
            if (!IsListening)
            {
                return;
            }

            bool hasItems = false;

            // The collection is copied with ToList before it is tested, and AsEnumerable only
            // changes the static type.
            var tournaments = TreatfighterGameService.Instance.State.CurrentPlayerUnclaimedCompletedTournaments.ToList().AsEnumerable();

            if (tournaments.Any())
            {
                hasItems = true;
            }

            // This fires true or false on every block, even when the result matches the previous
            // one.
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
