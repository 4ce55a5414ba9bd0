using UnityEngine;
using System;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	/// <summary>
	/// Fires if the player is jumping.
	/// </summary>
	[CATegory("Trigger/Player")]
	[CATDescription("Fires if the player is jumping.")]
	public class PlayerJumpTrigger : CATrigger
	{
		private List<EventSubscription> subs;

		/// <summary>
		/// Start listening for the trigger.
		/// </summary>
		/// <param name="context">CATContext in which action is running.</param>
		/// <param name="callback">Action to call when the trigger event occurs.</param>
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// Repeat calls pass straight through without subscribing again.
			if (IsListening) return base.StartListening(context, callback);

			Deferred r = base.StartListening(context, callback);

			subs = new List<EventSubscription>();
			// Same lookup as the base controller: the Player tag first, then the name Player.
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			if (player == null)
			{
				player = GameObject.Find("Player");
			}

			// With no player or no StateMachine, the trigger listens but never fires, and subs
			// stays an empty list so StopListening still works.
			if (player == null) return r;

			StateMachine sm = player.GetComponent<StateMachine>();

			if (sm == null) return r;

			// Jump start fires true and landing fires false, each with the player as the only
			// target.
			subs.Add(sm.Subscribe("JumpStarted", (evt) => { Fire(true, new List<GameObject>() { player }); }));
			subs.Add(sm.Subscribe("Landed", (evt) => { Fire(false, new List<GameObject>() { player }); }));

			return r;
		}

		/// <summary>
		/// Stop listening for the trigger.
		/// </summary>
		public override void StopListening()
		{
			// Assumes StartListening ran first; subs is null before that or after a previous stop.
			for (int i = 0; i < subs.Count; i++ )
			{
				subs[i].Unsubscribe();
			}
			subs = null;

			base.StopListening();
		}

		///----------------------------------------------------------------------------------
		/// VALIDATION
		///----------------------------------------------------------------------------------

		/// <summary>
		/// Validates all required fields are populated with relevant settings.
		/// </summary>
		/// <returns>List of all validation failures.</returns>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			return results;
		}
	}
}
