/*
 * Resolves a quest name in the current context and passes it, with the context, to the local quest
 * service's GrantQuest. Per the description, that call checks the quest's grant conditions before
 * granting it. Validation requires either a reference or a non-empty literal name.
 */
namespace EldeVia.Quests
{
    using CAT;
    using CAT.Values;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Checks conditions and grants a quest if successful.
    /// </summary>
    [CATegory("Action/Quest")]
    [CATDescription("Check the Grant Conditions of the specified Quest, and if successful, it will grant the Quest to the player.",
                    new string[] {"questName: the name of the quest to grant."})]
    public class GrantQuestAction : CATInstantAction
    {
        /// <summary>
        /// The quest to grant.
        /// </summary>
        [Tooltip("The name of the quest to grant.")]
        public StringValue questName;

        /// <inheritdoc/>
        protected override void DoAction(CATContext context)
        {
            Conductor conductor = Conductor.GetConductor();
            // A missing conductor or quest service turns the action into a no-op.
            if (conductor == null) { return; }

            IQuestService qsvc = conductor.GetLocalServiceByInterface<IQuestService>();
            if (qsvc == null) { return; }

            // The resolved name is not checked here, so a reference that resolves to an empty
            // string still reaches GrantQuest.
            qsvc.GrantQuest(context, questName.GetValue(context));
        }

        /// <inheritdoc/>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("questName"));

            // The name counts as set when it has a reference target of any type other than None,
            // or a non-empty literal value.
            if (questName.referenceTarget.type == CATargetType.None
                && string.IsNullOrEmpty(questName.value))
            {
                results.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
            }

            return results;
        }
    }
}
