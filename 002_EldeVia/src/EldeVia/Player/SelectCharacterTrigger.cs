/*
 * Fires the trigger whenever a character is selected. It subscribes to the global
 * OnSelectCharacter event, which PlayerService.SelectCharacter raises after updating its current
 * character. It can also fire at start when a character ID already exists. StopListening removes
 * the subscription before the base class stops.
 */
namespace EldeVia.Player
{
    using CAT;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Trigger for checking when the user selected a character.
    /// </summary>
    [CATegory("Trigger/Player")]
    [CATDescription("Fires when the player selects a character.")]
    public class SelectCharacterTrigger : CATrigger
    {
        private EventSubscription subscription;

        /// <inheritdoc/>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // Repeated StartListening calls go straight to the base class, so the
            // OnSelectCharacter handler is not registered a second time.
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

            // checkOnStart fires on start when a character is already selected.
            if (checkOnStart && !string.IsNullOrEmpty(psvc.GetCharacterID()))
            {
                Fire(true, new List<GameObject>());
            }

            // The event's payload is ignored; each OnSelectCharacter fires the trigger with an
            // empty target list.
            subscription = CATEventManager.SubscribeGlobal("OnSelectCharacter", (evt) =>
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
