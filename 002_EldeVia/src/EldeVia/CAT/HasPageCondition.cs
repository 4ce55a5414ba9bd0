using System.Collections.Generic;
using UnityEngine;
using CAT = EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Check if a UI Layout Group Data Bind in Paged mode has more pages.
    /// </summary>
    [CATegory("Condition/UI")]
    [CATDescription("Check if a UI Layout Group Data Bind in Paged mode has more pages.",
        "target: The UI Layout Group Data Bind to check.",
        "direction: Whether to check the next, previous, or a custom page.",
        "customPage: The page to check if direction is set to custom.",
        "evaluationRequirement: The number of targets that must pass the check to succeed."
    )]
    public class HasPageCondition : CATCondition
    {
        public HasPageCondition()
        {
        }

        /// <summary>
        /// The UI Layout Group Data Bind to check.
        /// </summary>
        [Tooltip("The UI Layout Group Data Bind to check.")]
        public CATarget target;

        /// <summary>
        /// Whether to check the next, previous, or a custom page.
        /// </summary>
        [Tooltip("Whether to check the next, previous, or a custom page.")]
        public PageDirection direction;

        /// <summary>
        /// The page to check if direction is set to custom.
        /// </summary>
        [Tooltip("The page to check if direction is set to custom.")]
        public CATValues.IntegerValue customPage;

        /// <summary>
        /// The number of targets that must pass the check to succeed.
        /// </summary>
        [Tooltip("The number of targets that must pass the check to succeed.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        /// <summary>
        /// Counts targets with a UILayoutGroupDataBind as the total and those whose checked page
        /// exists as successes, then applies the evaluation requirement. Targets without the
        /// component are left out of both counts.
        /// </summary>
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            int total = 0;
            int succeed = 0;

            target.WithTargets(context, delegate (GameObject obj) {
                UILayoutGroupDataBind dataBind = obj.GetComponent<UILayoutGroupDataBind>();
                if (dataBind == null)
                {
                    return;
                }

                total++;
                int checkPage = 0;
                switch (direction)
                {
                    case PageDirection.Previous:
                        // On page 0 this gives -1, which fails the range check below, so there is
                        // no previous page.
                        checkPage = dataBind.CurrentPage - 1;
                        break;
                    case PageDirection.Next:
                        checkPage = dataBind.CurrentPage + 1;
                        break;
                    case PageDirection.Custom:
                        checkPage = customPage.GetValue(context);
                        break;
                }

                if (checkPage < 0)
                {
                    return;
                }

                // Pages are zero-based; with PageCount 3 only pages 0 to 2 pass, so Next from page
                // 2 fails.
                if (checkPage >= dataBind.PageCount)
                {
                    return;
                }

                succeed++;
            });

            return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, succeed, total));
        }
    }
}
