namespace EldeVia.Quests
{
    using CAT;
    using CAT.Values;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Adds the quests from a quest prefab to the list of loaded quests.
    /// </summary>
    [CATegory("Action/Quest")]
    [CATDescription("Add a quest (or quests) to the list of loaded quests based on a prefab.",
                    new string[] {"questPrefab: the prefahb of the quest(s) to load."})]
    public class LoadQuestAction : CATInstantAction
    {
        /// <summary>
        /// The prefab (or prefabs) containing the quests to load.
        /// </summary>
        [Tooltip("The prefab of the quest(s) to load.")]
        public GameObjectValue questPrefab;

        /// <inheritdoc/>
        protected override void DoAction(CATContext context)
        {
            // There is no conductor null check, so a missing conductor throws
            // NullReferenceException.
            IQuestService qsvc = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if (qsvc == null) { return; }

            // One prefab can hold several quests, and all of them are loaded.
            qsvc.LoadQuests(questPrefab.GetValue(context));
        }

        /// <inheritdoc/>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("questPrefab"));

            // A reference is resolved only at run time, so only a literal null prefab can be
            // flagged here.
            if (!questPrefab.IsReference && questPrefab.value == null)
            {
                results.Add(ValidationResult.Error(this, "questPrefab", "Quest Prefab must not be empty."));
            }

            return results;
        }
    }
}
