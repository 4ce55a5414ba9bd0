/*
 * Counts how many target objects have an Animator whose named bool parameter is currently true,
 * and turns that count into a pass or fail by the requirement setting. Each target is counted
 * whether or not it has an Animator or the parameter; such objects only log a warning. The result
 * is always an already-succeeded Deferred carrying true or false.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Extensions;

namespace EldeVia.CAT {
	[CATegory("Condition/Animation")]
	[CATDescription("Finds the first Animator attached to the target(s) and compares the specified bool parameter to the specified comparison value.", 
	                "target: The object(s) where the Animator components can be found.", 
	                "parameterName: The name of the bool animation parameter to look for.",
	                "passRequirement: The number of bools that must be true for this condition to succeed.")]
	public class BoolAnimationParamCondition : CATCondition {
		[Tooltip("The object(s) where the Animator components can be found.")]
		public CATarget target;
		[Tooltip("The name of the bool animation parameter to look for.")]
		public Values.StringValue parameterName;
		[Tooltip("The number of bools that must be true for this condition to succeed.")]
		public EvaluationRequirement requirement = EvaluationRequirement.Any;
		
		public BoolAnimationParamCondition() {
		}
		
		/// <summary>
		/// count includes every target, so an object lacking an Animator or the parameter raises
		/// count but never trueCount. That makes All fail whenever any target is missing either.
		/// </summary>
		protected override Deferred DoCheck (CATContext context, List<GameObject> newTargets) {
            string boolParamName = parameterName.GetValue(context);

            int trueCount = 0;
            int count = 0;
            // WithTargets resolves the target list once and then visits each object in order.
            target.WithTargets(context, obj => {
                // Only the Animator on the object itself is read, not one on its children.
                Animator anim = obj.GetComponent<Animator>();
                ++count;
                if (anim == null) {
                    Debug.LogWarning("No Animator was found on the object.", this);
                } else {
                    // The parameter is checked before GetBool, so a missing name is logged and
                    // treated as not true.
                    if (!anim.HasParameter(parameterName.GetValue(context))) {
                        Debug.LogWarning("The Animator has no parameter that matches parameter name.", obj);
                    } else if (anim.GetBool(boolParamName)) {
                        ++trueCount;
                    }
                }
            });

			// Example: with four targets, one lacking an Animator and two with the bool set, All
			// fails (2 of 4), Any passes, None fails and One fails.
			switch (requirement) {
				case EvaluationRequirement.All:
					if (trueCount == count) {
						return Deferred.Succeed(true);
					}
					break;
				case EvaluationRequirement.Any:
					if (trueCount > 0) {
						return Deferred.Succeed(true);
					}
					break;
				case EvaluationRequirement.None:
					if (trueCount == 0) {
						return Deferred.Succeed(true);
					}
					break;
				case EvaluationRequirement.One:
					if (trueCount == 1) {
						return Deferred.Succeed(true);
					}
					break;
			}
			return Deferred.Succeed(false);
		}
		
		public override List<ValidationResult> Validate () {
			List<ValidationResult> results = base.Validate ();
			
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("parameterName"));
			
			if (target.type == CATargetType.None) {
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happpen."));
			}
			// A referenced name is not checked, because its text is only known at runtime.
			if (!parameterName.IsReference && string.IsNullOrEmpty(parameterName.value)) {
				results.Add(ValidationResult.Warning(this, "parameterName", "Parameter name is blank, this is probably not what you want."));
			}
			
			return results;
		}
	}
}
