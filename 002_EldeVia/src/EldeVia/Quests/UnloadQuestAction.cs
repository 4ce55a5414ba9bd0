/*
 * Unloads a named quest through the local quest service. When inactiveOnly is set, a quest whose
 * status is Active stays loaded. The guard looks the quest up first, and the name is resolved
 * again for the unload call. Validation requires a reference or a non-empty literal name.
 */
namespace EldeVia.Quests
{
    using CAT;
    using CAT.Values;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Unloads a quest.
    /// </summary>
    [CATegory("Action/Quest")]
    [CATDescription("Unload a loaded Quest.",
                    new string[] {"questName: the name of the quest to unload.",
                                  "inactiveOnly: If set, the quest will only be removed if it is inactive."})]
    public class UnloadQuestAction : CATInstantAction
    {
        /// <summary>
        /// The quest to unload.
        /// </summary>
        [Tooltip("The name of the quest to remove.")]
        public StringValue questName;

        /// <summary>
        /// If true, the quest will only be removed if it is inactive.
        /// </summary>
        [Tooltip("If set, the quest will only be removed if it is inactive.")]
        public BoolValue inactiveOnly;

        /// <inheritdoc/>
        protected override void DoAction(CATContext context)
        {
            IQuestService qsvc = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if (qsvc == null) { return; }

            // With inactiveOnly set, only a quest with status Active is kept. A Complete quest, or
            // a name GetQuest does not return, still goes to UnloadQuest; for example, a quest
            // "Intro" with status Complete is unloaded even when inactiveOnly is true.
            if (inactiveOnly.GetValue(context))
            {
                Quest quest = qsvc.GetQuest(questName.GetValue(context));
                if (quest != null && quest.Status == QuestStatus.Active)
                {
                    return;
                }
            }

            // Without inactiveOnly the quest is unloaded whatever its status.
            qsvc.UnloadQuest(questName.GetValue(context));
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
