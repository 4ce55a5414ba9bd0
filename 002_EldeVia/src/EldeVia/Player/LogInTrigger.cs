/*
 * Fires the trigger when the player logs in. Once listening starts it subscribes to the global
 * OnLoggedIn event, and it can also fire at start if an account ID already exists. StopListening
 * drops the subscription before the base class stops listening.
 */
namespace EldeVia.Player
{
    using CAT;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Trigger for checking if there is a log in.
    /// </summary>
    [CATegory("Trigger/Player")]
    [CATDescription("Fires when the player is logged in.")]
    public class LogInTrigger : CATrigger
    {
        private EventSubscription subscription;

        /// <inheritdoc/>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A repeated StartListening goes straight to the base class without subscribing again,
            // so the OnLoggedIn handler is not registered twice.
            if (IsListening) { return base.StartListening(context, callback); }

            Deferred dfrd = base.StartListening(context, callback);

            Conductor conductor = Conductor.GetConductor();

            if (conductor == null)
            {
                return dfrd;
            }

            IPlayerService psvc = conductor.GetLocalServiceByInterface<IPlayerService>();

            if (psvc == null)
            {
                return dfrd;
            }

            // A non-empty account ID counts as already logged in, so with checkOnStart the trigger
            // fires now instead of waiting for the next OnLoggedIn event.
            if (checkOnStart && !string.IsNullOrEmpty(psvc.GetAccountID()))
            {
                Fire(true, new List<GameObject>());
            }

            subscription = CATEventManager.SubscribeGlobal("OnLoggedIn", (evt) =>
            {
                Fire(true, new List<GameObject>());
            });

            return dfrd;
        }

        /// <inheritdoc/>
        public override void StopListening()
        {
            if (subscription != null)
            {
                subscription.Unsubscribe();
            }

            base.StopListening();
        }
    }
}
