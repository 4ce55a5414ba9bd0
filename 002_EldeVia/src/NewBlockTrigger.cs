/*
 * Fires true on every global OnBlock event while listening, with an empty target list each time.
 * The trigger type is FiresOnOnly. StopListening removes the OnBlock subscription before stopping
 * the base trigger.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using ChimaeraPlatform;
using ChimaeraPlatform.Activities;

[CATegory("Trigger/TreatFighter")]
public class NewBlockTrigger : CATrigger
{
    private EventSubscription sub = null;

    public override CATriggerType TriggerType
    {
        get
        {
            return CATriggerType.FiresOnOnly;
        }
    }

    public override Deferred StartListening(CATContext context, TriggerCallback callback)
    {
        if (IsListening == true)
        {
            return base.StartListening(context, callback);
        }

        Deferred result = base.StartListening(context, callback);

        // The handler ignores the event's contents and its triggered state, so every block
        // produces a fire.
        this.sub = CATEventManager.SubscribeGlobal("OnBlock", (CATEvent evt) => {

            Fire(true, new List<GameObject>());

        });

        return result;
    }

    public override void StopListening()
    {
        // The subscription made at start is removed before the base trigger stops.
        sub.Unsubscribe();

        base.StopListening();
    }
}
