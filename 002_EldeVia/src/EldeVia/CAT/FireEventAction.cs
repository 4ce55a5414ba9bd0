/*
 * Fires a named event as an instant action, either globally or on the CATEventManager components
 * of the resolved targets. The event name is read from the context at firing time.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Events;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATDescription("Fires an event defined in the Event Manager.",
		"target: The EventManager you want to fire the event from. If none, it will fire the event globally.",
		"eventName: The name of the event you wish to fire.")]
	public class FireEventAction : CATInstantAction {
		[Tooltip("The EventManager you want to fire the event from. If none, it will fire the event globally.")]
		public CATarget target;
		[Tooltip("The name of the event you wish to fire.")]
		public StringValue eventName;

		protected override void DoAction(CATContext context) {
			// The None target type means fire the event globally, using the context owner as the
			// source.
			if (this.target.type == CATargetType.None) {
				// fire the event globally
                CATEventManager.FireGlobalEvent(context.owner, eventName.GetValue(context), context);
			} else {
				// Targets without a CATEventManager are skipped, and the name is read again for
				// each target.
				this.target.WithTargets(context, delegate(GameObject obj) {
					CATEventManager comp = obj.GetComponent<CATEventManager>();
					if (comp == null)
						return;
					comp.FireEvent(this.eventName.GetValue(context), context);
				});
			}
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();

			results.AddRange(this.ValidateField("target"));
			results.AddRange(this.ValidateField("eventName"));

			// The empty-name warning applies only to a literal name, since a referenced one is
			// known only at run time.
			if (!eventName.IsReference && string.IsNullOrEmpty(this.eventName.value)) {
				results.Add(ValidationResult.Warning(this, "eventName", "The event name is empty, so nothing will happen."));
			}

			return results;
		}
	}
}
