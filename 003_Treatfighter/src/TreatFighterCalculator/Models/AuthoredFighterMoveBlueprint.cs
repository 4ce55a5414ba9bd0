/*
 * Holds an authored fighter move in two shapes and moves data between them: a JSON class keyed by
 * GUIDs, and a storage row in which the candy is an integer row Id.
 * CreateAuthoredFighterMoveBlueprint writes the JSON shape to a file.
 * UpdateAuthoredFighterMoveBlueprint and DeleteAuthoredFighterMoveBlueprint build a snapshot or
 * take a GUID and submit it as a command instead. The static Update applies an authored move to
 * storage: it finds the row by AuthoredId and either inserts a new one or changes each field
 * through UndoLog. Along the way it turns the candy GUID into the Candy row Id.
 */
using System;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using Treatfighter.Models;
using Treatfighter.Utilities;
using Newtonsoft.Json;

namespace TreatFighterCalculator.Models
{
    public class AuthoredFighterMoveBlueprint
    {
        /// <summary>
        /// The JSON keys are the short strings, not the property names, so renaming a key changes
        /// the file format and existing files will no longer fill that property.
        /// </summary>
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }
        [JsonProperty("n")]
        public string Name { get; set; }

        /// <summary>
        /// This is the candy's authored GUID; Update turns it into the Candy row Id by matching
        /// Candy.AuthoredId.
        /// </summary>
        [JsonProperty("c")]
        public Guid CandyType { get; set; }

        [JsonProperty("q")]
        public Quality Quality { get; set; }

        [JsonProperty("m")]
        public MoveType MoveType { get; set; }
    }



    [Table("FighterMoveBlueprints")]
    public class FighterMoveBlueprint : AutoIncrementedTable, INamed, Treatfighter.Interfaces.IAuthored
    {
        public Guid AuthoredId { get; set; }
        public string Name { get; set; }


        /// <summary>
        /// Holds the integer Id of the Candy row, not its GUID, because Update resolves it before
        /// storing.
        /// </summary>
        [ForeignKey(typeof(Candy))]
        public int CandyId { get; set; }

        public Quality Quality { get; set; }
        public MoveType MoveType { get; set; }


        /// <summary>
        /// Copies the interface values into the serializable class so that only these five fields
        /// are written, as indented JSON. Any exception from copying, serializing or saving is
        /// logged and not rethrown, so the caller gets no signal that the file was not written.
        /// </summary>
        public static void CreateAuthoredFighterMoveBlueprint(IAuthoredFighterMoveBlueprint authoredBlueprint, string filePath)
        {
            try
            {
                AuthoredFighterMoveBlueprint authored = new AuthoredFighterMoveBlueprint
                {
                    AuthoredId = authoredBlueprint.AuthoredId,
                    Name = authoredBlueprint.Name,
                    CandyType = authoredBlueprint.CandyType,
                    Quality = authoredBlueprint.Quality,
                    MoveType = authoredBlueprint.MoveType
                };
                string toSerialize = JsonConvert.SerializeObject(authored, Formatting.Indented);

                DataImporter.SaveResource(toSerialize, filePath);
            }
            catch (Exception e)
            {
                Logger.LogError($"CreateAuthoredFighterMoveBlueprint: {e}");
            }
        }

        /// <summary>
        /// Builds the same snapshot as the create path but submits it as an
        /// UpdateFighterMoveBlueprint command instead of writing a file. It has no try/catch, so
        /// exceptions reach the caller.
        /// </summary>
        public static void UpdateAuthoredFighterMoveBlueprint(IAuthoredFighterMoveBlueprint authoredBlueprint)
        {
            Logger.Log("[UpdateAuthoredFighterMoveBlueprint] Updating fighter move blueprint! " + authoredBlueprint.Name);
            var authored = new AuthoredFighterMoveBlueprint
            {
                AuthoredId = authoredBlueprint.AuthoredId,
                Name = authoredBlueprint.Name,
                CandyType = authoredBlueprint.CandyType,
                Quality = authoredBlueprint.Quality,
                MoveType = authoredBlueprint.MoveType
            };
            Command.Submit(TreatfighterCommand.UpdateFighterMoveBlueprint, authored);
        }

        public static void DeleteAuthoredFighterMoveBlueprint(Guid moveId)
        {
            Logger.Log($"[DeleteAuthoredFighterMoveBlueprint] Deleting fighter move blueprint! {moveId}");
            // Only the authored GUID is sent, not the storage row Id.
            Command.Submit(TreatfighterCommand.DeleteFighterMoveBlueprint, moveId);
        }

        /// <summary>
        /// Matches on AuthoredId, so the same authored move always maps to one row. index is passed
        /// unchanged to every UndoLog call.
        /// </summary>
        public static void Update(AuthoredFighterMoveBlueprint authoredMove, int index)
        {
            FighterMoveBlueprint fmb = StorageService.Single<FighterMoveBlueprint>(t => t.AuthoredId == authoredMove.AuthoredId);
            // c.Id is read in both branches, so a Candy with the authored CandyType GUID must
            // already be in storage.
            Candy c = StorageService.Single<Candy>(ca => ca.AuthoredId == authoredMove.CandyType);
            if (fmb == null)
            {
                FighterMoveBlueprint newBlueprint = new FighterMoveBlueprint
                {
                    AuthoredId = authoredMove.AuthoredId,
                    Name = authoredMove.Name,
                    CandyId = c.Id,
                    Quality = authoredMove.Quality,
                    MoveType = authoredMove.MoveType
                };
                StorageService.Insert(newBlueprint);
                UndoLog.Added(newBlueprint, index);
            }
            else
            {
                // Each field is changed through UndoLog.Do by property name, and the two enums are
                // passed as ints. fmb.Save() then writes the row.
                UndoLog.Do(fmb, "Name", authoredMove.Name, index);
                UndoLog.Do(fmb, "CandyId", c.Id, index);
                UndoLog.Do(fmb, "Quality", (int) authoredMove.Quality, index);
                UndoLog.Do(fmb, "MoveType", (int) authoredMove.MoveType, index);

                fmb.Save();
            }
        }

    }
}
