/*
 * Sets isOn on the Toggle component of each resolved target. With revertOnStop off, the action
 * stops itself right after setting, so it counts as instant. With revertOnStop on, the old values
 * are recorded and the action keeps running until Stop puts them back, so it counts as continuous.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EldeVia.CAT {
	[CATegory("Action/UI")]
	[CATDescription("Sets the isOn value of UI Toggle component.",
		"target: The object where the Toggle component can be found.",
		"boolValue: The new isOn value for the Toggle component.",
		"revertOnStop: If true, the original isOn value will be restored when the action is stopped.")]
	public class SetUIToggleAction : CATAction {
		[Tooltip("The object where the Toggle component can be found.")]
		public CATarget target;
		[Tooltip("The new isOn value for the Toggle component.")]
		public BoolValue boolValue;
		[Tooltip("If true, the original isOn value will be restored when the action is stopped.")]
		public bool revertOnStop = false;

		/// <summary>
		/// Old isOn values keyed by Toggle. The map is filled only when revertOnStop is on and is
		/// rebuilt at each Run.
		/// </summary>
		private Dictionary<Toggle, bool> originalValues;

		public override bool IsContinuous {
			get { return this.revertOnStop; }
		}

		public override bool IsInstant {
			get { return !this.revertOnStop; }
		}

		public override Deferred Run(CATContext context) {
			if (this.IsRunning)
				return base.Run(context);
			var results = base.Run(context);

			this.originalValues = new Dictionary<Toggle, bool>();
			this.target.WithTargets(context, delegate(GameObject obj) {
				Toggle comp = obj.GetComponent<Toggle>();
				if (comp == null)
					return;
				if (this.revertOnStop) {
					// store the original isOn value
					this.originalValues[comp] = comp.isOn;
				}
				// The value is read from the context again for each target.
				comp.isOn = boolValue.GetValue(context);
			});

			// Without revertOnStop there is nothing to undo, so the action ends at once.
			if (!this.IsContinuous) {
				this.Stop();
			}

			return results;
		}

		public override bool Stop() {
			if (!this.IsRunning)
				return false;

			// Restores every recorded Toggle, including those whose value did not change.
			if (this.revertOnStop) {
				// restore the original isOn values
				foreach (Toggle key in this.originalValues.Keys) {
					key.isOn = this.originalValues[key];
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();

			results.AddRange(this.ValidateField("target", this.target));
			results.AddRange(this.ValidateField("boolValue", this.boolValue));

			// A None target resolves to nothing, hence the warning.
			if (this.target.type == CATargetType.None) {
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			}

			return results;
		}
	}
}
