/*
 * Pushes each targeted object's Rigidbody, or its Rigidbody2D if it has no Rigidbody, with a
 * configured force, either once or on every physics step. Run starts one coroutine per matched
 * object and records each enumerator in appliedForces. Stop hands those same enumerators to
 * StopCoroutine. When continuous is false, Run calls Stop right after starting them, which is what
 * lets the action report itself as instant. The force vector is resolved from the context
 * separately for each object when its coroutine is created.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Applies an amount of force to the target, potentially every fixed update.",
        "target: The object(s) to apply force to.",
        "forceAmount: The amount of force to apply along each axis.",
        "forceMode: The force mode to use for 3d operations.",
        "forceMode2D: The force mode to use for 2d operations.",
        "continuous: If true, this will apply force every fixed update until stopped."
    )]
    [CATegory("Action/Physics")]
    public class ApplyForceAction : CATAction
    {
        [Tooltip("The object(s) to apply force to.")]
        public CATarget target;
        [Tooltip("The amount of force to apply along each axis.")]
        public Vector3Value forceAmount;
        [Tooltip("The force mode to use for 3d operations.")]
        public ForceMode forceMode;
        [Tooltip("The force mode to use for 2d operations.")]
        public ForceMode2D forceMode2D;
        [Tooltip("If true, this will apply force every fixed update until stopped.")]
        public bool continuous;

        // ACTION STATE
        private List<IEnumerator> appliedForces;


        /// <summary>
        /// IsContinuous returns the continuous flag and IsInstant returns its inverse, so exactly
        /// one of them is true for any setting.
        /// </summary>
        public override bool IsContinuous
        {
            get
            {
                return continuous;
            }
        }

        public override bool IsInstant
        {
            get
            {
                return !continuous;
            }
        }

        public override Deferred Run(CATContext context)
        {
            // A Run while already running only forwards to the base. No new coroutines are
            // started, and appliedForces keeps the ones already in flight.
            if (IsRunning)
            {
                return base.Run(context);
            }

            Deferred result = base.Run(context);
            appliedForces = new List<IEnumerator>();

            // Objects with neither rigidbody type are skipped. An object with both gets only the
            // 3D force, because the Rigidbody check comes first.
            target.WithTargets(context, (GameObject obj) => {
                Rigidbody body = obj.GetComponent<Rigidbody>();
                Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();

                IEnumerator enumerator = null;
                if (body != null)
                {
                    enumerator = ApplyForce(body, forceAmount.GetValue(context));
                }
                else if (body2D != null)
                {
                    // The 2D body gets only x and y, since converting a Vector3 to a Vector2 drops
                    // z.
                    enumerator = ApplyForce2D(body2D, forceAmount.GetValue(context));
                }

                if (enumerator != null)
                {
                    appliedForces.Add(enumerator);
                    StartCoroutine(enumerator);
                }
            });

            // In one-shot mode the action is stopped as soon as the coroutines have been started.
            if (!continuous)
            {
                Stop();
            }

            return result;
        }

        public override bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }

            // Every recorded coroutine is stopped before the base Stop runs, so no further
            // AddForce calls come from this run.
            for (int i = 0; i < appliedForces.Count; i++)
            {
                StopCoroutine(appliedForces[i]);
            }

            return base.Stop();
        }

        /// <summary>
        /// Adds the force, waits for the next fixed update, and repeats while continuous is true.
        /// The field is read on each pass, so clearing it lets the loop end on its own. The
        /// do-while form guarantees at least one push.
        /// </summary>
        private IEnumerator ApplyForce(Rigidbody body, Vector3 forceAmount)
        {
            do
            {
                body.AddForce(forceAmount, forceMode);
                yield return new WaitForFixedUpdate();
            }
            while (continuous);

            yield return null;
        }

        private IEnumerator ApplyForce2D(Rigidbody2D body2D, Vector2 forceAmount)
        {
            do
            {
                body2D.AddForce(forceAmount, forceMode2D);
                yield return new WaitForFixedUpdate();
            }
            while (continuous);

            yield return null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target", target));
            results.AddRange(ValidateField("forceAmount", forceAmount));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
            }

            // A referenced force is skipped because its value is only known at run time. A literal
            // vector such as (0,0,0) has magnitude 0 and earns the warning.
            if (!forceAmount.IsReference && forceAmount.value.magnitude == 0)
            {
                results.Add(ValidationResult.Warning(this, "forceAmount", "No force is specified, so nothing will happen."));
            }

            return results;
        }
    }
}
