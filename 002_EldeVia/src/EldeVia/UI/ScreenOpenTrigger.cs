/*
 * Trigger that fires true when a named screen opens and false when it closes. It listens for the
 * global "<name>Open" and "<name>Close" events that the UI service raises. With checkOnStart it
 * also fires at start if the screen is already open. Open fires only while untriggered and close
 * only while triggered, so the two alternate.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT;

namespace EldeVia.UI {
	public class ScreenOpenTrigger : EldeVia.CAT.CATrigger {
		[Tooltip("The name of the Screen to open.")]
		public EldeVia.CAT.Values.StringValue screenName;

		IUIService _uiService;
		EldeVia.CAT.CATContext _context;
		/// <summary>
		/// Subscriptions made in StartListening and dropped in StopListening.
		/// </summary>
		List<EldeVia.CAT.EventSubscription> subs;

		public override Deferred StartListening(EldeVia.CAT.CATContext context, TriggerCallback callback) {
			_uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			_context = context;
			subs = new List<EldeVia.CAT.EventSubscription>();
			// The base is started first, so a fire from the start check reaches the callback.
			var result = base.StartListening(context, callback);

			if (checkOnStart && _uiService.IsUIElementOpen(screenName.GetValue(context))) {
				List<GameObject> lobj = new List<GameObject>();
				// The opened window's GameObject is passed as the target of the fire.
				lobj.Add(_uiService.GetOpenUIElement(screenName.GetValue(context)).gameObject);
				Fire(true, lobj);
				// If firing stopped the trigger, it returns before subscribing, so no handlers are
				// left attached.
				if (!IsListening) {
					return result;
				}
			}

			// The name is read once here, so a later change to the value does not move the
			// subscriptions.
			subs.Add(CATEventManager.SubscribeGlobal(screenName.GetValue(context) + "Open", OnOpen));
			subs.Add(CATEventManager.SubscribeGlobal(screenName.GetValue(context) + "Close", OnClose));

			return result;
		}

		void OnOpen(CATEvent evt) {
			if (!triggered) {
				List<GameObject> lobj = new List<GameObject>();
				lobj.Add(_uiService.GetOpenUIElement(screenName.GetValue(_context)).gameObject);
				Fire(true, lobj);
			}
		}

		void OnClose(CATEvent evt) {
			if (triggered) {
				List<GameObject> lobj = new List<GameObject>();
				// A close fires with an empty target list.
				Fire(false, lobj);
			}
		}

		public override void StopListening() {
			// The guard keeps a second stop from unsubscribing again. The subscriptions are
			// dropped before the base stops.
			if (!IsListening) {
				return;
			}
			foreach (EldeVia.CAT.EventSubscription sub in subs) {
				sub.Unsubscribe();
			}
			base.StopListening();
		}

		public override List<EldeVia.CAT.ValidationResult> Validate() {
			List<EldeVia.CAT.ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("screenName"));

			if (screenName.referenceTarget.type == EldeVia.CAT.CATargetType.None && string.IsNullOrEmpty(screenName.value)) {
				results.Add(EldeVia.CAT.ValidationResult.Error(this, "screenName", "Screen Name must not be empty."));
			}

			return results;
		}
	}
}
