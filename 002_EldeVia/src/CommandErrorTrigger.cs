/*
 * Turns platform command errors into a CAT trigger. It subscribes to Chimaera.OnCommandError once
 * per listening period and records the failed command and its message as global string values. It
 * then queues a Fire(true) through the conductor, so any actions reacting to the trigger can read
 * both globals.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using ChimaeraPlatform;
using ChimaeraPlatform.Activities;

[CATegory("Trigger/TreatFighter")]
public class CommandErrorTrigger : CATrigger
{

    public override CATriggerType TriggerType
    {
        get
        {
            return CATriggerType.FiresOnOnly;
        }
    }

    public override Deferred StartListening(CATContext context, TriggerCallback callback)
    {
        // A repeated StartListening call only defers to the base class, so the handler is not
        // attached twice.
        if (IsListening == true)
        {
            return base.StartListening(context, callback);
        }

        Deferred result = base.StartListening(context, callback);

        Chimaera.OnCommandError += this.OnCommandErrorReceived;

        return result;
    }

    public void OnCommandErrorReceived(string command, string message)
    {
        // The globals are written before the fire is queued, so they already hold this error when
        // the queued call runs.
        ValueHolder.Globals["LastErrorCommand"] = new StringValue(command);

        ValueHolder.Globals["LastErrorMessage"] = new StringValue(message);

        Conductor.GetConductor().QueueCallFromThread((x) => {
            Fire(true, new List<GameObject>());
        });
    }

    public override void StopListening()
    {
        // The handler is detached before base.StopListening, so no later error can queue another
        // fire.
        Chimaera.OnCommandError -= this.OnCommandErrorReceived;

        base.StopListening();
    }
}
