/*
 * Fires this trigger each time the platform reports an admin message, storing the text in the
 * global AdminMessage value first so listeners can read it. Firing is queued on the conductor
 * instead of running on the thread that raised the event.
 */
using System.Collections.Generic;
using ChimaeraPlatform;
using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

[CATegory("Trigger/TreatFighter")]
public class AdminMessageTrigger : CATrigger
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
		// A repeat call returns the base result without attaching the handler again, so one
		// message does not fire the trigger twice.
		if (IsListening)
		{
			return base.StartListening(context, callback);
		}

		Deferred ret = base.StartListening(context, callback);

		Chimaera.OnAdminMessageReceived += OnAdminMessageReceived;

		return ret;
	}


	public void OnAdminMessageReceived(string message)
	{
		ValueHolder.Globals["AdminMessage"] = new StringValue(message);

		Conductor.GetConductor().QueueCallFromThread((object[] o) => 
		{
			Fire(true, new List<GameObject>());
		});
	}

	public override void StopListening()
	{
		Chimaera.OnAdminMessageReceived -= OnAdminMessageReceived;
		base.StopListening();
	}
}
