/*
 * Resolves a quest name in the current context and asks the local quest service to reset that
 * quest's progress. Only the name reaches the service. Validation rejects a field that has no
 * reference target and an empty literal name.
 */
namespace EldeVia.Quests
{
    using CAT;
    using CAT.Values;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Resets a quest.
    /// </summary>
    [CATegory("Action/Quest")]
    [CATDescription("Reset all progress on an Active or completed Quest.",
                    new string[] {"questName: the name of the quest to reset."})]
    public class ResetQuestAction : CATInstantAction
    {
        /// <summary>
        /// The quest to reset.
        /// </summary>
        [Tooltip("The name of the quest to remove.")]
        public StringValue questName;

        /// <inheritdoc/>
        protected override void DoAction(CATContext context)
        {
            IQuestService qsvc = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            // With no quest service nothing is reset, and the action simply returns.
            if (qsvc == null) { return; }

            qsvc.ResetQuest(questName.GetValue(context));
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
