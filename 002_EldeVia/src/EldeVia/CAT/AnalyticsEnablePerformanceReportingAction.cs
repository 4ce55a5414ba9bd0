/*
 * Sets Unity Analytics performance reporting on or off when the action runs. The flag comes from a
 * bool value resolved against the current context.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;

namespace EldeVia.CAT {
	[CATegory("Action/Analytics")]
	[CATDescription("Enable or disable performance reporting through Unity Analytics.",
		"enable: Whether to enable or disable.")]
	public class AnalyticsEnablePerformanceReportingAction : CATInstantAction {
		[Tooltip("Whether to enable or disable.")]
		public EldeVia.CAT.Values.BoolValue enable;

		protected override void DoAction(CATContext context) {
			PerformanceReporting.enabled = enable.GetValue(context);
		}

		/// <summary>
		/// Returns the base checks plus the field check for enable.
		/// </summary>
		public override List<ValidationResult> Validate() {
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("enable"));
			return results;
		}
	}
}
