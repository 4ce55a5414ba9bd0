/*
 * Counts how many Animators under the configured targets are currently playing a clip whose name
 * equals the resolved stateName. It then turns that count into a pass or fail according to the
 * requirement setting. The result is always returned as an already-succeeded Deferred carrying
 * true or false. Validate reports a missing target or a blank literal name before runtime.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT {
	[CATegory("Condition/Animation")]
	[CATDescription("Finds the first Animator attached to the target(s) and compares the animation state(s) to the specified comparison value.", 
	                "target: The object(s) where the Animator components can be found.", 
	                "requirement: How many of the animators must be in the specified state for the condition to succeed.",
	                "stateName: The name of the animation state to look for.")]
	public class AnimationStateCondition : CATCondition {
		
		[Tooltip("The object(s) where the Animator components can be found.")]
		public CATarget target;
		[Tooltip("The name of the animation state to look for.")]
		public Values.StringValue stateName;
		[Tooltip("How many of the animators must be in the specified state for the condition to succeed.")]
		public EvaluationRequirement requirement = EvaluationRequirement.Any;
		
		public AnimationStateCondition() {
		}
		
		/// <summary>
		/// The result rests on two counters. total counts every Animator found, and total_animState
		/// counts matching clip entries on layer 0. Matches are counted per clip entry, not per
		/// Animator.
		/// </summary>
		protected override Deferred DoCheck (CATContext context, List<GameObject> newTargets) {
			int total = 0;
			int total_animState = 0;
			foreach (GameObject go in target.GetTargets(context)) {
				// The true argument includes inactive children, so disabled Animators are counted
				// too. An object with none is skipped and adds nothing to total.
				Animator[] animators = go.GetComponentsInChildren<Animator>(true);
				if (animators == null || animators.Length == 0) {
					continue;
				}
				total += animators.Length;
				for (int i = 0; i < animators.Length; i++) {
					Animator anim = animators[i];
					AnimatorClipInfo[] animatorinfo = anim.GetCurrentAnimatorClipInfo(0);
					for (int j = 0; j < animatorinfo.Length; j++) {
						// Only the base layer's clip names are compared, and stateName is resolved
						// again for each clip entry.
						if (animatorinfo[j].clip.name == stateName.GetValue(context)) {
							total_animState++;
						}
					}
				}
			}
			// Example: with three Animators and one match, All fails, Any passes, None fails and
			// One passes. With no Animators at all, All and None both pass because both counters
			// are zero.
			switch (requirement) {
				case EvaluationRequirement.All:
					if (total_animState == total) {
						return Deferred.Succeed(true);
					}
					break;
				case EvaluationRequirement.Any:
					if (total_animState > 0) {
						return Deferred.Succeed(true);
					}
					break;
				case EvaluationRequirement.None:
					if (total_animState == 0) {
						return Deferred.Succeed(true);
					}
					break;
				case EvaluationRequirement.One:
					if (total_animState == 1) {
						return Deferred.Succeed(true);
					}
					break;
			}
			return Deferred.Succeed(false);
		}
		
		public override List<ValidationResult> Validate () {
			List<ValidationResult> results = base.Validate ();
			
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("stateName"));
			
			if (target.type == CATargetType.None) {
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happpen."));
			}
			// A referenced value is not checked here, since its text is only known at runtime.
			if (!stateName.IsReference && string.IsNullOrEmpty(stateName.value)) {
				results.Add(ValidationResult.Warning(this, "stateName", "State name is blank, the condition will not work."));
			}
			
			return results;
		}
	}
}
