/*
 * Answers whether a step, found first by stage name and then by step name within a named quest,
 * has Active status, as a CAT condition. DoCheck walks from the quest service's quest to its
 * stages, then into the steps of each matching stage. Validate requires each of the three names to
 * be non-empty when it is given as a literal.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
	[CATegory("Condition/Quest")]
	[CATDescription("Checks if a specified Step on an Active Quest is Active.", new string[] { "questName: The name of the Quest.", "stageName: The name of the Stage.", "stepName: The name of the Step." })]
	public class IsQuestStepActiveCondition : CATCondition
	{
		[Tooltip("The name of the Quest.")]
		public StringValue questName;
		[Tooltip("The name of the Stage.")]
		public StringValue stageName;
		[Tooltip("The name of the Step.")]
		public StringValue stepName;

		public IsQuestStepActiveCondition()
			: base()
		{
		}

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// A missing service or quest yields false.
			IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
			if (service == null)
				return Deferred.Succeed(false);

			Quest quest = service.GetQuest(questName.GetValue(context));
			if (quest == null)
				return Deferred.Succeed(false);

			string requestedName = stageName.GetValue(context);
			List<Stage> stages = quest.Stages;
			for (int i = 0; i < stages.Count; ++i)
			{
				// The step name is resolved only once a stage matches. If a matching stage lacks
				// the step, the outer loop keeps searching, so a later stage with the same name
				// can still supply it. For example, stages A(steps x) and A(steps y) with stepName
				// y return y's status.
				if (stages[i].name == requestedName)
				{
					string stepRequestedName = stepName.GetValue(context);
					List<Step> steps = stages[i].Steps;
					for (int j = 0; j < steps.Count; ++j)
					{
						// The first matching step answers from its Status, so Complete and
						// Inactive both give false.
						if (steps[j].name == stepRequestedName)
							return Deferred.Succeed(steps[j].Status == QuestStatus.Active);
					}
				}
			}

			// Reached when no stage matched or no matching stage held the step.
			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("questName"));
			result.AddRange(ValidateField("stageName"));
			result.AddRange(ValidateField("stepName"));

			// Each name is checked for emptiness only when it is a literal, meaning its
			// referenceTarget type is None.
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

			if (stepName.referenceTarget.type == CATargetType.None)
			{
				if (string.IsNullOrEmpty(stepName.value))
					result.Add(ValidationResult.Error(this, "stepName", "Step Name must not be empty."));
			}

			return result;
		}
	}
}
