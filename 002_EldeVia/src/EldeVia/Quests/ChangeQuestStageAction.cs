namespace EldeVia.Quests
{
    using CAT;
    using CAT.Values;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Action for changing stages on a quest.
    /// </summary>
    [CATegory("Action/Quest")]
    [CATDescription("Changes the current stage of this quest. The previously active stage will be set to inactive. Must be used in a quest.",
                    new string[] {"stageName: the name of the stage to set active."})]
    public class ChangeQuestStageAction : CATInstantAction
    {
        /// <summary>
        /// The name of the quest.
        /// </summary>
        [Tooltip("The name of the Quest.")]
        public StringValue questName;

        /// <summary>
        /// The name of the stage to set active.
        /// </summary>
        [Tooltip("The name of the stage to set active.")]
        public StringValue stageName = new StringValue();

        /// <inheritdoc/>
        protected override void DoAction(CATContext context)
        {
            // There is no conductor null check here, so a missing conductor throws
            // NullReferenceException.
            IQuestService qsvc = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if (qsvc == null) { return; }

            // The quest is looked up by questName through the service, or taken from the
            // enclosing quest object when questName is empty.
            string qname = questName.GetValue(context);
            Quest quest = string.IsNullOrEmpty(qname) ? GetComponentInParent<Quest>() : qsvc.GetQuest(qname);
            if (quest == null) { return; }

            // The quest is responsible for deactivating the previous stage.
            quest.ChangeStage(stageName.GetValue(context));
        }

        /// <inheritdoc/>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("stageName"));

            // An empty literal is accepted when the stage name comes from a reference target.
            if (stageName.referenceTarget.type == CATargetType.None
                && string.IsNullOrEmpty(stageName.value))
            {
                results.Add(ValidationResult.Error(this, "stageName", "Stage Name must not be empty."));
            }
            
            // The action is checked to sit under a Quest in the hierarchy, which is used at run time
            // when questName is empty.
            Quest comp = GetComponentInParent<Quest>();
            if (comp == null)
            {
                results.Add(ValidationResult.Error(this, string.Empty, "Change Quest Stage Action is only valid inside a quest!"));
            }

            return results;
        }
    }
}
