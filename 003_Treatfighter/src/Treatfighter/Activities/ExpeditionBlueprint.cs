/*
 * Moves authored expedition data between three forms: an IAuthoredExpedition source, the
 * JSON-serializable AuthoredExpedition, and the stored ExpeditionBlueprint row in the
 * "Expeditions" table. CreateAuthoredExpedition writes the JSON into a resx resource through
 * DataImporter.SaveResource, while UpdateAuthoredExpedition and DeleteAuthoredExpedition submit
 * commands instead. Update is the import path: it finds a blueprint by AuthoredId, then either
 * inserts a new one or changes its fields through UndoLog. In both cases it resolves the rewards
 * table from its authored Guid to the stored integer Id. A blueprint's State getter returns
 * Offered and its StartBlock getter returns -1.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using Treatfighter.Interfaces;
using Treatfighter.Utilities;
using Treatfighter.Models;


namespace Treatfighter.Activities
{
    /// <summary>
    /// This is how an Expedition Authored by the backend should look.
    /// </summary>
    [Table("Expeditions")]
    public class ExpeditionBlueprint : BaseExpedition, IAuthored
    {
        #region Properties

        /// <summary>
        /// The Id for an  Expedition on a per Recipe basis
        /// </summary>
        public Guid AuthoredId { get; set; }

        /// <summary>
        /// The activity state (always EXPEDITION_STATUS_OFFERED)
        /// </summary>
        public override ActivityState State { get { return ActivityState.Offered; } }

        /// <summary>
        /// Note this weirdness is just for .. what should be obvious reasons
        /// </summary> 
        public int StartBlock { get { return -1; } }

        /// <summary>
        /// The ID of the base rewards table to be used
        /// </summary>
		[ForeignKey(typeof(ActivityRewardsTable))]
        public int BaseRewardsTableId { get; set; }

        /// <summary>
        /// The base rewards to be used
        /// </summary>
        public override ActivityRewardsTable BaseRewardsTable
        {
            get
            {
                // Looks the table up by its integer primary key on each read and keeps no copy, so
                // a changed BaseRewardsTableId shows up on the next access.
                return ChimaeraPlatform.Storage.StorageService.Single<ActivityRewardsTable>(BaseRewardsTableId, false, false);
            }
        }

        #endregion Properties

        #region Methods: Public

        /// <summary>
        /// Copies the eight authored fields into an AuthoredExpedition and stores it as indented
        /// JSON. In SaveResource, filePath's directory name picks the resx file and its file name
        /// picks the entry key. Any exception is logged and swallowed, so the caller gets no
        /// failure signal.
        /// </summary>
        public static void CreateAuthoredExpedition(IAuthoredExpedition authoredExpedition, String filePath)
        {
			try
			{
				var expedition = new AuthoredExpedition
				{
					AuthoredId = authoredExpedition.AuthoredId,
					Name = authoredExpedition.Name,
					Duration = authoredExpedition.Duration,
					MinSweetness = authoredExpedition.MinSweetness,
					MaxSweetness = authoredExpedition.MaxSweetness,
                    BaseRewardsTableId = authoredExpedition.BaseRewardsTableId,
					BaseRollCount = authoredExpedition.BaseRollCount,
                    MaxRewardQuality = authoredExpedition.MaxRewardQuality
				};

				var json = JsonConvert.SerializeObject(expedition, Formatting.Indented);
				DataImporter.SaveResource(json, filePath);
			}
			catch (Exception ex){ ChimaeraPlatform.Logger.LogError(String.Format("CreateAuthoredExpedition: {0}", ex)); }
		}

		/// <summary>
		/// Builds the same AuthoredExpedition as CreateAuthoredExpedition, but hands it to
		/// Command.Submit as UpdateExpedition instead of writing a file. Exceptions are not caught
		/// here.
		/// </summary>
		public static void UpdateAuthoredExpedition(IAuthoredExpedition authoredExpedition)
        {
			ChimaeraPlatform.Logger.Log("[UpdateAuthoredExpedition] Updating expedition! " + authoredExpedition.Name );
            var expedition = new AuthoredExpedition
            {
				AuthoredId = authoredExpedition.AuthoredId,
				Name = authoredExpedition.Name,
				Duration = authoredExpedition.Duration,
				MinSweetness = authoredExpedition.MinSweetness,
				MaxSweetness = authoredExpedition.MaxSweetness,
                BaseRewardsTableId = authoredExpedition.BaseRewardsTableId,
				BaseRollCount = authoredExpedition.BaseRollCount,
                MaxRewardQuality = authoredExpedition.MaxRewardQuality
            };

			Command.Submit(TreatfighterCommand.UpdateExpedition, expedition);
        }

        /// <summary>
        /// Submits only the Guid; nothing is read from or removed from local storage in this
        /// method.
        /// </summary>
        public static void DeleteAuthoredExpedition( Guid expeditionId )
        {
			ChimaeraPlatform.Logger.Log(String.Format("[DeleteAuthoredExpedition] Deleting Expedition {0}", expeditionId ));
            Command.Submit(TreatfighterCommand.DeleteExpedition, expeditionId);
        }
        #endregion Methods

        #region Methods: Import

        /// <summary>
        /// Updates the blueprint with a new change.
        /// </summary>
        /// <param name="authoredExpedition">Authored.</param>
        public static ExpeditionBlueprint Update(AuthoredExpedition authoredExpedition, Int32 index)
        {
			// Matches on the authored Guid, not the database Id, so importing the same JSON again
			// updates the existing row instead of adding a second one.
			var existing = ChimaeraPlatform.Storage.StorageService.Single<ExpeditionBlueprint>(t => t.AuthoredId.Equals(authoredExpedition.AuthoredId), false, false);
			if (existing == null)
			{
				// BaseRewardsTableId is left out of the initializer because the JSON holds the
				// table's authored Guid, while the blueprint stores the table's integer Id; the
				// lookup below converts one to the other.
				var newExpedition = new ExpeditionBlueprint
				{
					AuthoredId = authoredExpedition.AuthoredId,
					Name = authoredExpedition.Name,
					Duration = authoredExpedition.Duration,
					MinSweetness = authoredExpedition.MinSweetness,
					MaxSweetness = authoredExpedition.MaxSweetness,
					BaseRollCount = authoredExpedition.BaseRollCount,
                    MaxRewardQuality = authoredExpedition.MaxRewardQuality
				};

				var table = ChimaeraPlatform.Storage.StorageService.Single<ActivityRewardsTable>(t => t.AuthoredId.Equals(authoredExpedition.BaseRewardsTableId), false, false);
				// If no table with that authored Guid is stored yet, the Id keeps its default of
				// 0. The link is therefore only made when the rewards table was imported before
				// the expedition.
				if (table != null)
				{
					newExpedition.BaseRewardsTableId = table.Id;
				}

				// Insert the new Blueprint
                UndoLog.Added(newExpedition, index);
                newExpedition.Insert();
				return newExpedition;
			}

			existing.AuthoredId = authoredExpedition.AuthoredId;
			// Each field goes through UndoLog.Do with the property name, the new value and the
			// caller's index; the enum values are cast to Int32 for these calls.
			UndoLog.Do(existing, "Name", authoredExpedition.Name, index);
			UndoLog.Do(existing, "Duration", authoredExpedition.Duration, index);
			UndoLog.Do(existing, "MinSweetness", (Int32) authoredExpedition.MinSweetness, index);
			UndoLog.Do(existing, "MaxSweetness", (Int32) authoredExpedition.MaxSweetness, index);
			UndoLog.Do(existing, "BaseRollCount", authoredExpedition.BaseRollCount, index);
            UndoLog.Do(existing, "MaxRewardQuality", (Int32)authoredExpedition.MaxRewardQuality, index);


			var expeditionTable = ChimaeraPlatform.Storage.StorageService.Single<ActivityRewardsTable>(t => t.AuthoredId.Equals(authoredExpedition.BaseRewardsTableId), false, false);
			// When the lookup fails, the existing BaseRewardsTableId is left as it was rather than
			// reset.
			if (expeditionTable != null)
			{
				UndoLog.Do(existing, "BaseRewardsTableId", expeditionTable.Id, index);
			}

			// Persists the existing row and returns that same instance, so callers get one result
			// type from both branches.
			existing.Save();
            return existing;
		}
        #endregion Methods
    }
}
