/*
 * Resolves a quest name and asks the local quest service to remove that quest, passing the current
 * context along. Per its description, the active steps, stage and quest become inactive without
 * being completed. Validation requires a reference or a non-empty literal name.
 */
namespace EldeVia.Quests
{
    using CAT;
    using CAT.Values;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Removes a quest.
    /// </summary>
    [CATegory("Action/Quest")]
    [CATDescription("Remove an Active Quest without completing it. The active Steps, Stage, and Quest will be set to Inactive.",
                    new string[] {"questName: the name of the quest to remove."})]
    public class RemoveQuestAction : CATInstantAction
    {
        /// <summary>
        /// The quest to remove.
        /// </summary>
        [Tooltip("The name of the quest to remove.")]
        public StringValue questName;

        /// <inheritdoc/>
        protected override void DoAction(CATContext context)
        {
            IQuestService qsvc = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            // If the quest service is missing, the action ends without effect.
            if (qsvc == null) { return; }

            // RemoveQuest receives the context along with the name, whereas ResetQuest and
            // UnloadQuest are given only the name.
            qsvc.RemoveQuest(context, questName.GetValue(context));
        }

        /// <inheritdoc/>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("questName"));

            if (questName.referenceTarget.type == CATargetType.None
                && string.IsNullOrEmpty(questName.value))
            {
                results.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
            }

            return results;
        }
    }
}
