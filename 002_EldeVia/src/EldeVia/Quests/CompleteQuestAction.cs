/*
 * Marks the Quest component on the context owner as complete by setting its Status to Complete.
 * Validation separately requires a Quest somewhere in the action's own parent chain.
 */
namespace EldeVia.Quests
{
    using CAT;
    using CAT.Values;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Action for completing a quest.
    /// </summary>
    [CATegory("Action/Quest")]
    [CATDescription("Immediately mark this Quest as Complete. The Complete Actions from the active Steps, Stage, and Quest will be executed as well.")]
    public class CompleteQuestAction : CATInstantAction
    {
        /// <inheritdoc/>
        protected override void DoAction(CATContext context)
        {
            // The quest is taken from context.owner itself, not its parents; an owner without a
            // Quest component makes the action do nothing.
            Quest quest = context.owner.GetComponent<Quest>();
            if (quest == null) { return; }

            quest.Status = QuestStatus.Complete;
        }

        /// <inheritdoc/>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            Quest comp = GetComponentInParent<Quest>();
            if (comp == null)
            {
                results.Add(ValidationResult.Error(this, string.Empty, "Change Quest Stage Action is only valid inside a quest!"));
            }

            return results;
        }
    }
}
