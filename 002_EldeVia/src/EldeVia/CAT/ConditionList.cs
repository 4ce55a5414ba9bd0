using System.Collections.Generic;
using UnityEngine;
using CAT = EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Evaluates one or more child conditions using the evaluation requirement to determine if the condition passes.
    /// </summary>
    [CATegory("Condition/Utility")]
    [CATDescription("Evaluates one or more child conditions using the evaluation requirement to determine if the condition passes.",
        "evaluationRequirement: Determines how many child conditions must succeed in order to be true."
    )]
    [CATAllowSubObjects(typeof(CATCondition))]
    public class ConditionList : CATCondition
    {
        public ConditionList()
        {
        }

        /// <summary>
        /// Determines how many child conditions must succeed in order to be true.
        /// </summary>
        [Tooltip("Determines how many child conditions must succeed in order to be true.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        /// <summary>
        /// Starts every active child condition, waits for all of them, then applies the evaluation
        /// requirement to the count of true results. Children that fail or return false both count
        /// as not passing.
        /// </summary>
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            List<Deferred> childConditionCheckResults = new List<Deferred>();

            for (int i = 0; i < transform.childCount; i++)
            {
                CATCondition cond = transform.GetChild(i).GetComponent<CATCondition>();
                if (cond == null)
                {
                    continue;
                }

                // Uses activeSelf, so a child switched off on its own is skipped even if its
                // parent state differs.
                if (!cond.gameObject.activeSelf)
                {
                    continue;
                }

                childConditionCheckResults.Add(cond.Check(context, newTargets));
            }

            // With no active children the list passes regardless of the evaluation requirement.
            if (childConditionCheckResults.Count == 0)
            {
                return Deferred.Succeed(true);
            }

            DeferredList waitForAllConditions = new DeferredList(childConditionCheckResults);
            return waitForAllConditions.AddBoth(delegate (object res, object[] args) {
                // filter the results by the comparison type
                List<DeferredListEntry> allResults = res as List<DeferredListEntry>;

                int successesFound = 0;
                for (int i = 0; i < allResults.Count; i++)
                {
                    // count the number of successful results to check against evaluation requirement
                    if (allResults[i].isSuccess && (bool)allResults[i].result)
                    {
                        successesFound++;
                    }
                }

                // use the success count to evaluate whether or not the evaluation requirements passed
                if (successesFound == 0 && evaluationRequirement == EvaluationRequirement.None)
                {
                    // evaluation requirement 'None', and nothing passed
                    return true;
                }
                else if (successesFound > 0 && evaluationRequirement == EvaluationRequirement.Any)
                {
                    // evaluation requirement 'Any', and at least one passed
                    return true;
                }
                else if (successesFound == 1 && evaluationRequirement == EvaluationRequirement.One)
                {
                    // evaluation requirement 'One', and exactly one passed
                    return true;
                }
                else if (successesFound == allResults.Count && evaluationRequirement == EvaluationRequirement.All)
                {
                    // evaluation requirement 'All', and exactly all passed
                    return true;
                }

                // the number of successes did not meet the required
                return false;
            }, new object[0]);
        }

        /// <summary>
        /// Counts the same children DoCheck would check, to warn when none would run.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            int numValid = 0;

            for (int i = 0; i < transform.childCount; i++)
            {
                CATCondition cond = transform.GetChild(i).GetComponent<CATCondition>();
                if (cond == null)
                {
                    continue;
                }

                if (!cond.gameObject.activeSelf)
                {
                    continue;
                }

                numValid++;
            }

            if (numValid == 0)
            {
                results.Add(ValidationResult.Warning(this, string.Empty, "No child conditions have been added. This is probably not what you want."));
            }

            return results;
        }
    }
}
