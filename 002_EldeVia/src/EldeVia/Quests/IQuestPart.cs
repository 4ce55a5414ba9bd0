namespace EldeVia.Quests {
	/// <summary>
	/// Activate runs after instantiation, per its summary. Status holds a QuestStatus.
	/// </summary>
	public interface IQuestPart {
		QuestStatus Status { get; set; }

		/// <summary>
		/// Called once the IQuestObject has been instantiated.
		/// </summary>
		void Activate();
	}
}
