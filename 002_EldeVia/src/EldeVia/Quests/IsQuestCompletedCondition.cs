/*
 * Decides whether a named quest is complete. If the quest service returns the quest, its status
 * decides. If not, the service's CompletedQuests list is searched by name. Every outcome is a
 * succeeded deferred, and a missing service gives false.
 */
namespace EldeVia.Quests
{
    using CAT;
    using CAT.Values;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Check if a specified Quest has been completed.
    /// </summary>
    [CATegory("Condition/Quest")]
    [CATDescription("Checks if a specified Quest has been Completed",
                    new string[] {"questName: The name of the Quest to check."})]
    public class IsQuestCompletedCondition : CATCondition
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

            Quest quest = qsvc.GetQuest(questName.GetValue(context));
            // A quest GetQuest no longer returns can still count as complete. For example, if
            // GetQuest returns null for "Intro" but CompletedQuests holds an entry named "Intro",
            // the result is true.
            if (quest == null)
            {
                string qname = questName.GetValue(context);

                for (int i = 0; i < qsvc.CompletedQuests.Count; i++)
                {
                    // Each entry's name is matched with C# string equality, which is exact and
                    // case-sensitive, and the first match ends the search.
                    if (qsvc.CompletedQuests[i].name == qname)
                    {
                        return Deferred.Succeed(true);
                    }
                }
                return Deferred.Succeed(false);
            }

            // When GetQuest returns the quest, its status alone decides and CompletedQuests is not
            // consulted.
            return Deferred.Succeed(quest.Status == QuestStatus.Complete);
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
