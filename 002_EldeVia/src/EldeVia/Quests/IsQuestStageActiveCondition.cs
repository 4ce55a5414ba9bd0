/*
 * Answers whether a named quest's current stage has a given name, as a CAT condition. DoCheck
 * resolves both names through the context, gets the quest from the quest service and compares
 * names. Validate requires any name given as a literal to be non-empty.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
	[CATegory("Condition/Quest")]
	[CATDescription("Checks if a specified Stage on a Quest is currently Active.", new string[] { "questName: The name of the Quest.", "stageName: The name of the Stage." })]
	public class IsQuestStageActiveCondition : CATCondition
	{
		[Tooltip("The name of the Quest.")]
		public StringValue questName;
		[Tooltip("The name of the Stage.")]
		public StringValue stageName;

		public IsQuestStageActiveCondition()
			: base()
		{
		}

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// A missing service, quest or current stage each resolves to false instead of failing,
			// so the condition is simply unmet.
			IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
			if (service == null)
				return Deferred.Succeed(false);

			Quest quest = service.GetQuest(questName.GetValue(context));
			if (quest == null)
				return Deferred.Succeed(false);

			if (quest.CurrentStage == null)
				return Deferred.Succeed(false);

			// Only the current stage is compared, and string == is ordinal and case-sensitive, so
			// "Intro" does not match "intro".
			return Deferred.Succeed(quest.CurrentStage.name == stageName.GetValue(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("questName"));
			result.AddRange(ValidateField("stageName"));

			// A name is checked for emptiness only when it is a literal, meaning its
			// referenceTarget type is None; otherwise the name comes from GetValue at check time.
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
