/*
 * Base for triggers that report an on or off state to a single listener. StartListening hands out
 * a Deferred and stores the callback. Subclasses call Fire to report state and targets, and
 * StopListening resolves that Deferred with the last state. Negation changes what the callback and
 * Triggered see, while the stored state stays raw.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT {
	[CATegory("Trigger")]
	[CATAllowSubObjects()]
	public abstract class CATrigger : CATComponent {
		
		[Tooltip("Negate the output of this trigger")]
		public bool negate;
		[Tooltip("Only fire the trigger once and then stop listening.")]
		public bool fireOnce;
		
		[Tooltip("Check the state when the trigger starts and immediately fire if the state is true.")]
		public bool checkOnStart = true;
		
		/// <summary>
		/// Listening means exactly that a pending Deferred exists.
		/// </summary>
		public virtual bool IsListening {
			get {
				return listenDeferred != null;
			}
		}

		public delegate void TriggerCallback(CATrigger trigger, bool state, List<GameObject> targets);
		protected TriggerCallback callback;
		protected Deferred listenDeferred;

		public virtual CATriggerType TriggerType {
			get {
				return CATriggerType.FiresOnAndOff;
			}
		}
	
		protected bool triggered = false;
		public bool Triggered {
			get {
				if (negate) {
					return !triggered;
				}
				return triggered;
			}
		}
		
		protected List<GameObject> newTargets;

		protected CATrigger() {
		}
		
		/// <summary>
		/// Repeat calls while listening return the existing Deferred and keep the first callback.
		/// </summary>
		public virtual Deferred StartListening (CATContext context, TriggerCallback callback) {
			if (IsListening) {
				return listenDeferred;
			}
			
			triggered = false;
			
			listenDeferred = new Deferred();
			this.callback = callback;
			return listenDeferred;
		}
		
		/// <summary>
		/// Fire does nothing before StartListening or after stopping.
		/// </summary>
		protected void Fire(bool state, List<GameObject> targets) {
			if (!IsListening) {
				return;
			}
			
			triggered = state;
			newTargets = targets;
			if (callback != null) {
				if (negate) {
					callback(this, !state, targets);
				} else {
					callback(this, state, targets);
				}
			}
			
			// With fireOnce, the first Fire ends listening whether its state is true or false.
			if (fireOnce) {
				StopListening();
			}
		}
		
		public virtual void StopListening() {
			if (!IsListening) {
				return;
			}
			
			Deferred def = listenDeferred;
			// The field is cleared before the callback runs, so code reacting to the result sees
			// the trigger as stopped and can start it again. The result carries the raw,
			// un-negated state and the last targets.
			listenDeferred = null;
			def.Callback(new TriggerResults(triggered, newTargets));
		}
		
		static CATAction[] _emptyCatActions = new CATAction[0];
		public override List<ValidationResult> Validate() {
			List<ValidationResult> results = base.Validate();
			
			if (transform.parent == null) {
				results.Add(ValidationResult.Warning(this, string.Empty, "Please move this Trigger to be a child of a Game Object that will run it (such as a State Machine, State, or Quest)"));
			}
			
			// Actions are gathered from the whole parent subtree, not only those wired to this
			// trigger.
			CATAction[] actions = transform.parent == null ? _emptyCatActions : transform.parent.GetComponentsInChildren<CATAction>();
			
			switch (TriggerType) {
			case CATriggerType.FiresOnAndOff:
				break;
			case CATriggerType.FiresOnOnly:
				// Make sure no actions targeting this node are continuous
				for (int i = 0; i < actions.Length; i++) {
					if (actions[i].IsContinuous) {
						results.Add(ValidationResult.Warning(this, string.Empty, string.Format("CATAction [{0}] is continuous and will never be turned off when this trigger is fired as it only fires ON", actions[i].name)));
					}
				}
				break;
			case CATriggerType.TargetedTrigger:
				break;
			}

			return results;
		}
		
		/// <summary>
		/// Disabling resolves any pending Deferred, so its listener still receives a result.
		/// </summary>
		protected virtual void OnDisable() {
			if (IsListening) {
				StopListening();
			}
		}
		
	}
}
