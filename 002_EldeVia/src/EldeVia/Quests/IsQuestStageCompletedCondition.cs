/*
 * Answers whether a named stage of a named quest has Complete status, as a CAT condition. DoCheck
 * gets the quest from the quest service and scans its stages by name. Validate requires any name
 * given as a literal to be non-empty.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
	[CATegory("Condition/Quest")]
	[CATDescription("Checks if a specified stage on an Active Quest has been Completed.", new string[] { "questName: The name of the Quest.", "stageName: The name of the Stage." })]
	public class IsQuestStageCompletedCondition : CATCondition
	{
		[Tooltip("The name of the Quest.")]
		public StringValue questName;
		[Tooltip("The name of the Stage.")]
		public StringValue stageName;

		public IsQuestStageCompletedCondition()
			: base()
		{
		}

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// A missing service or quest resolves to false rather than an error.
			IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
			if (service == null)
				return Deferred.Succeed(false);

			Quest quest = service.GetQuest(questName.GetValue(context));
			if (quest == null)
				return Deferred.Succeed(false);

			string requestedName = stageName.GetValue(context);
			List<Stage> stages = quest.Stages;
			// The first stage whose name matches decides the answer from its own Status alone, and
			// the quest's status is not read. A name that matches no stage falls through to false.
			for (int i = 0; i < stages.Count; ++i)
			{
				if (stages[i].name == requestedName)
					return Deferred.Succeed(stages[i].Status == QuestStatus.Complete);
			}

			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("questName"));
			result.AddRange(ValidateField("stageName"));

			// Only literal names, where the referenceTarget type is None, are checked for
			// emptiness here.
			if (questName.referenceTarget.type == CATargetType.None)
			{
				if (string.IsNullOrEmpty(questName.value))
					result.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
			}

			if (stageName.referenceTarget.type == CATargetType.None)
			{
				if (string.IsNullOrEmpty(stageName.value))
					result.Add(ValidationResult.Error(this, "stageName", "Stage Name must not be empty."));
			}

			return result;
		}
	}
}
