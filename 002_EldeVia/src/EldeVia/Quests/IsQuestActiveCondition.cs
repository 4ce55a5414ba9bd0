/*
 * Looks up a quest by name through the local quest service and succeeds with true only when its
 * status is Active. A missing service or a name GetQuest does not return both give false.
 */
namespace EldeVia.Quests
{
    using CAT;
    using CAT.Values;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Check if a specified Quest is currently active.
    /// </summary>
    [CATegory("Condition/Quest")]
    [CATDescription("Checks if a specified Quest is currently Active.",
                    new string[] {"questName: The name of the quest to check."})]
    public class IsQuestActiveCondition : CATCondition
    {
        /// <summary>
        /// The quest to check.
        /// </summary>
        [Tooltip("The name of the quest to check.")]
        public StringValue questName;

        /// <inheritdoc/>
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            Conductor conductor = Conductor.GetConductor();
            IQuestService qsvc = conductor.GetLocalServiceByInterface<IQuestService>();
            if (qsvc == null)
            {
                return Deferred.Succeed(false);
            }

            // Any status other than Active, Complete included, gives false, so this condition
            // cannot tell a finished quest from one never granted.
            Quest quest = qsvc.GetQuest(questName.GetValue(context));
            if (quest == null)
            {
                return Deferred.Succeed(false);
            }

            return Deferred.Succeed(quest.Status == QuestStatus.Active);
        }

        /// <inheritdoc/>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("questName"));

            // The field is flagged only when it has no reference target and an empty literal
            // value; a reference that resolves to an empty name at run time is not caught.
            if (questName.referenceTarget.type == CATargetType.None
                && string.IsNullOrEmpty(questName.value))
            {
                results.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
            }

            return results;
        }
    }
}
