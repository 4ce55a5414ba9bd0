/*
 * Repeats the child actions of an action list in a coroutine, with an optional delay between
 * passes and a fixed or unlimited number of passes. Each pass creates currentActionRun and calls
 * StartActions; the overridden FinishedActions completes that Deferred instead of stopping, which
 * lets the loop continue. An optional Condition child, checked before or after each pass, ends the
 * loop when false, and an optional Trigger child stops it when it reports true. Run does not go
 * through ActionList.Run; it creates runDeferred itself.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATDescription("Will loop any number of Actions a number of times depending on the parameters.", 
		"delay: The delay between loops in seconds.",
		"loops: The number of loops to perform. A value of 0 will loop an infinite number of times.",
		"checkAtBeginning: Should the loop check the optional condition at the start or end of the loop.")]
	public class LoopingAction : ActionList {
		[Tooltip("The delay between loops in seconds.")]
		public FloatValue delay;

		/// <summary>
		/// 0 means the loop repeats until stopped some other way; a negative value stops the loop
		/// before any pass.
		/// </summary>
		[Tooltip("Should be a value greater than or equal to 0.")]
		public IntegerValue loops;

		[Tooltip("Should the loop check the optional condition at the start or end of the loop.")]
		public BoolValue checkAtBeginning;

		private Deferred currentActionRun;
		private int loopCount;

		/// <summary>
		/// The first active child with a CATrigger, or null when there is none.
		/// </summary>
		public CATrigger Trigger {
			get {
				for (int i = 0; i < this.transform.childCount; ++i) {
					CATrigger condition = this.transform.GetChild(i).GetComponent<CATrigger>();
					if (condition == null)
						continue;
					if (!condition.gameObject.activeSelf)
						continue;
					return condition;
				}
				return null;
			}
		}

		/// <summary>
		/// The first active child with a CATCondition, or null when there is none.
		/// </summary>
		public CATCondition Condition {
			get {
				for (int i = 0; i < this.transform.childCount; ++i) {
					CATCondition condition = this.transform.GetChild(i).GetComponent<CATCondition>();
					if (condition == null)
						continue;
					if (!condition.gameObject.activeSelf)
						continue;
					return condition;
				}
				return null;
			}
		}

		public override Deferred Run(CATContext context) {
			this.context = context;

			// A second Run while running returns the same Deferred and starts no second loop.
			if (this.IsRunning)
				return this.runDeferred;

			this.runDeferred = new Deferred();
			Deferred results = this.runDeferred;

			// check for a Trigger that will cause this action to stop if it is activated
			if (this.Trigger != null) {
				// Only a true state stops the loop; false reports are ignored.
				this.Trigger.StartListening(context, delegate(CATrigger trigger, bool state, List<GameObject> ttargets) {
					if (state == true) {
						this.Stop();
					}
				});
			}

			loopCount = 0;

			// A negative delay logs an error, pauses the editor through Debug.Break and stops this
			// action.
			if (this.delay.GetValue(context) < 0) {
				Debug.LogError("Delay Value must be greater than or equal to 0.", this);
				Debug.Break();
				this.Stop();
			}

			this.StartCoroutine(this.RunLoop());

			return results;
		}

		private IEnumerator RunLoop() {
			CATCondition cond = Condition;

			// cache these values in case things change during the run.
			float delayTime = delay.GetValue(context);
			bool checkAtBegin = checkAtBeginning.GetValue(context);
			int totalLoops = loops.GetValue(context);
			if (totalLoops < 0) {
				Stop();
				yield break;
			}

			while (this.IsRunning) {
				if (cond != null && checkAtBegin) {
					// Each check gets its own copy of the context and a throwaway target list, so
					// conditions do not change the shared context.
					Deferred dfrd = cond.Check(new CATContext(context), new List<GameObject>());
					yield return dfrd;

					if (!(bool)dfrd.result) {
						Stop();
						break;
					}
				}

				this.currentActionRun = new Deferred();

				// StartActions resets the list counters, so each pass starts again with the first
				// child.
				this.StartActions();

				// The coroutine waits here until FinishedActions completes this Deferred.
				yield return this.currentActionRun;

				if (delayTime > 0)
					yield return new WaitForSeconds(delayTime);

				if (cond != null && !checkAtBegin) {
					Deferred dfrd = cond.Check(new CATContext(context), new List<GameObject>());
					yield return dfrd;

					if (!(bool)dfrd.result) {
						Stop();
						break;
					}
				}

				loopCount++;
				// Example: with loops set to 3, passes end with loopCount 1, 2 and 3, and the
				// third reaches 3 >= 3 and stops. With loops set to 0, the count never ends the
				// loop.
				if (totalLoops != 0 && loopCount >= totalLoops) {
					Stop();
					break;
				}
			}
		}
		
		protected override void FinishedActions() {
			// The field is cleared before Callback so that a later finish does not complete the
			// same Deferred twice; Callback(true) resumes RunLoop.
			Deferred currentActionRun_ = this.currentActionRun;
			this.currentActionRun = null;
			if (currentActionRun_ != null)
				currentActionRun_.Callback(true);
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();

			results.AddRange(this.ValidateField("loops"));
			results.AddRange(this.ValidateField("delay"));
			results.AddRange(this.ValidateField("checkAtBeginning"));

			if (this.delay.IsReference == false && this.delay.value < 0) {
				results.Add(ValidationResult.Error(this, "delay", "You cannot have a negative number of time."));
			}

			List<CATAction> actions_ = this.Actions;

			// Each continuous child adds its own error, naming that child in the message.
			for (int i = 0; i < actions_.Count; i++) {
				if (actions_[i].IsContinuous) {
					results.Add(ValidationResult.Error(this, "actions", "Looping Action's children can not be continuous. Please remove or check settings of " + actions_[i].name + "."));
				}
			}

			return results;
		}
	}
}
