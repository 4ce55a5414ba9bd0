/*
 * Instantly clears the current path of the NavMeshAgent on each targeted object, skipping objects
 * that have no agent.
 */
using EldeVia.CAT.Values;
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;

namespace EldeVia.CAT
{
    [CATegory("Action/Movement")]
    [CATDescription("Clears the destination of the targeted NavMeshAgent(s).", "target: The object(s) to set the destination of.")]
    public class ClearNavigationDestinationAction : CATInstantAction
    {
        [Tooltip("The object(s) to clear the destination of.")]
        public CATarget target;

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, delegate (GameObject obj)
            {
                var nma = obj.GetComponent<NavMeshAgent>();

                // Objects without a NavMeshAgent are skipped without logging anything.
                if (nma == null)
                    return;

                nma.ResetPath();
            });
        }

        #region Validation
        public override List<ValidationResult> Validate()
        {
            var toReturn = base.Validate();

            toReturn.AddRange(ValidateField("target"));

            // A None target type adds a warning on top of the field check, because the action
            // would have no objects to act on.
            if (target.type == CATargetType.None)
                toReturn.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));

            return toReturn;
        }
        #endregion
    }
}
