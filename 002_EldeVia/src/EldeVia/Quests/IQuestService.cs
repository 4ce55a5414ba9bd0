using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Localization;

namespace EldeVia.Quests {
	/// <summary>
	/// GrantQuest takes either a Quest or a name, and per its summary the name overload builds a
	/// new quest from a template. LoadQuests takes a GameObject of templates. ResetQuest, unlike
	/// the other quest calls, takes no context. LoadedQuests, ActiveQuests and CompletedQuests are
	/// separate lists, and CompletedQuests holds CompletedQuest entries rather than Quest.
	/// HasLoaded reports load state.
	/// </summary>
	public interface IQuestService : IService {

		/// <summary>
		/// Grant a quest.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="quest">Quest.</param>
		Deferred GrantQuest (CATContext context, Quest quest);

		/// <summary>
		/// Grants a quest by name, instantiate a new quest from its template
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="questName">Quest name.</param>
		Deferred GrantQuest (CATContext context, string questName);

		/// <summary>
		/// Remove the quest.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="questName">Quest name.</param>
		Deferred RemoveQuest (CATContext context, string questName);

		/// <summary>
		/// Completes the quest.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="questName">Quest name.</param>
		Deferred CompleteQuest (CATContext context, string questName);

		/// <summary>
		/// Resets the quest.
		/// </summary>
		/// <param name="questName">Quest name.</param>
		Deferred ResetQuest (string questName);

		/// <summary>
		/// Loads a set of quest from template.
		/// </summary>
		/// <param name="quests">Quests.</param>
		void LoadQuests (GameObject quests);       //May be used to load a list of quest

		/// <summary>
		/// Unloads a quest that has completed and is no longer needed.
		/// </summary>
		/// <param name="questName">Quest name.</param>
		void UnloadQuest (string questName);

		/// <summary>
		/// Gets a live (instantiated) quest)
		/// </summary>
		/// <param name="questName">Quest name.</param>
		Quest GetQuest(string questName);

		/// <summary>
		/// Returns a list of quests currently available in scene.
		/// </summary>
		List<Quest> LoadedQuests { get; }

		/// <summary>
		/// Returns the list of quest that are active
		/// </summary>
		List<Quest> ActiveQuests { get; }

		/// <summary>
		/// Returns the list of quest that have been completed.
		/// </summary>
		List<CompletedQuest> CompletedQuests { get; } 

		/// <summary>
		/// Returns the quest at the top of the stack.
		/// </summary>
		Quest TopQuest { get; }

		////	PROPERTIES
		LocalizationService LocService { get; }
		bool HasLoaded { get; }
	}

	/// <summary>
	/// Quest status.
	/// </summary>
	public enum QuestStatus {
		/// <summary>
		/// Inactive is zero, so a new status starts inactive.
		/// </summary>
		Inactive,
		Active,
		Complete
	}

}
