/*
 * Clones a prefab, places the clone under this object and runs the CATAction on it. When that
 * action finishes, this one stops, which stops and destroys the clone. IsContinuous and IsInstant
 * are read from the prefab's action.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATDescription("Spawns a prefab with an Action attached to it and runs that Action.",
		"prefab: The prefab with the Action attached.")]
	public class InstancedAction : CATAction {
		[Tooltip("The prefab with the Action attached.")]
		public CATAction prefab;

		private CATAction instance;

		public override bool IsContinuous {
			get { return this.prefab.GetComponent<CATAction>().IsContinuous; }
		}

		public override bool IsInstant {
			get { return this.prefab.GetComponent<CATAction>().IsInstant; }
		}

		public override Deferred Run(CATContext context) {
			if (this.IsRunning)
				return base.Run(context);
			var results = base.Run(context);

			this.instance = GameObject.Instantiate(this.prefab).GetComponent<CATAction>();
			// Parenting keeps the clone in this object's hierarchy, under the same transform.
			this.instance.transform.parent = this.transform;
			this.instance.Run(context).AddBoth(
				delegate(object result, object[] args) {
					this.Stop();
					return null;
				});

			return results;
		}

		public override bool Stop() {
			// Stopping an action that is not running returns false without calling the base Stop.
			if (!this.IsRunning)
				return false;
			if (this.instance != null) {
				this.instance.Stop();
				GameObject.Destroy(this.instance.gameObject);
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();

			if (this.prefab == null) {
				results.Add(ValidationResult.Warning(this, "prefab", "No prefab is set to spawn, nothing will happen."));
			}

			return results;
		}
	}
}
