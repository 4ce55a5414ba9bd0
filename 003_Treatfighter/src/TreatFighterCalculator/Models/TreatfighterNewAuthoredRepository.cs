/*
 * Defines the stored tables and JSON shapes for authored game data: armor pieces, fighter names,
 * fighter types with per-move odds, candies and candy instances. FighterName, FighterType and
 * Candy follow one flow. Create... copies an interface object into a concrete one and writes it as
 * indented JSON through DataImporter.SaveResource. Update... submits such a copy as a
 * TreatfighterCommand, and Delete... submits only the Guid. The Update(…, index) methods apply a
 * received object to storage by matching on AuthoredId, not the row Id. With no match they insert
 * and log UndoLog.Added; otherwise they change fields through UndoLog.Do and then save.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Treatfighter.Commands;
using Treatfighter.Interfaces;
using Treatfighter.Models;
using Treatfighter.Utilities;

namespace TreatFighterCalculator.Models
{
    [Table(@"ArmorPieces")]
    public class ArmorPiece : AutoIncrementedTable
    {
        [ForeignKey(typeof(Fighter))]
        [JsonRequired]
        public int FighterId { get; set; }

        /// <summary>
        /// Named Candy but holds the Candy row's integer key, not a Candy object or its Guid
        /// AuthoredId.
        /// </summary>
        [ForeignKey(typeof(Candy))]
        [JsonRequired]
        public int Candy { get; set; }
        public ArmorType ArmorType { get; set; }
        public RewardSource RewardSource { get; set; }
        public int RewardSourceId { get; set; }

        /// <summary>
        /// Kept out of JSON, so serializing a piece writes only FighterId and runs no storage
        /// lookup.
        /// </summary>
        [JsonIgnore]
        public Fighter Fighter => StorageService.Single<Fighter>(FighterId);
    }

    [Table(@"FighterNames")]
    public class FighterName : AutoIncrementedTable, INamed, IProbabilityRollable, IAuthored
    {
        /// <summary>
        /// These short JSON keys define the resource file format, so renaming one means existing
        /// files no longer fill that property on read.
        /// </summary>
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }
        [JsonProperty("n")]
        public string Name { get; set; }
        [JsonProperty("po")]
        public int Position { get; set; }
        [JsonProperty("q")]
        public Quality Quality { get; set; }
        [JsonProperty("p")]
        public float Probability { get; set; }

        /// <summary>
        /// Copies the interface fields into a concrete FighterName so the output uses this class's
        /// JSON keys, whatever type the caller passes. Any failure in serializing or saving is
        /// logged and not rethrown, so the caller gets no signal.
        /// </summary>
        public static void CreateAuthoredFighterName(IAuthoredFighterName authoredFighterName, string filePath)
        {
            try
            {
                var fn = new FighterName
                {
                    AuthoredId = authoredFighterName.AuthoredId,
                    Name = authoredFighterName.Name,
                    Position = authoredFighterName.Position,
                    Quality = authoredFighterName.Quality,
                    Probability = authoredFighterName.Probability
                };
                var json = JsonConvert.SerializeObject(fn, Formatting.Indented);
                DataImporter.SaveResource(json, filePath);
            }
            catch (Exception ex)
            {
                Logger.LogError((object)string.Format("CreateAuthoredFighterName: {0}", (object)ex));
            }
        }

        /// <summary>
        /// Only builds a copy and submits it as a command. Storage is not touched here, and with no
        /// try block any exception reaches the caller.
        /// </summary>
        public static void UpdateAuthoredFighterName(IAuthoredFighterName authoredFighterName)
        {
            Logger.Log("[UpdateAuthoredFighterName] Updating fighter name! " + authoredFighterName.Name);
            var fn = new FighterName
            {
                AuthoredId = authoredFighterName.AuthoredId,
                Name = authoredFighterName.Name,
                Position = authoredFighterName.Position,
                Quality = authoredFighterName.Quality,
                Probability = authoredFighterName.Probability
            };
            Command.Submit(TreatfighterCommand.UpdateFighterName, fn);
        }

        public static void DeleteAuthoredFighterName(Guid fighterNameId)
        {
            Logger.Log(string.Format(@"[DeleteAuthoredFighterName] Deleting fighter name! {0}", fighterNameId));

            Command.Submit(TreatfighterCommand.DeleteFighterName, fighterNameId);
        }

        /// <summary>
        /// With no stored match, a copy is inserted and the addition is logged; UndoLog.Added reads
        /// only AuthoredId, which the argument and the copy share. With a match, each field goes
        /// through UndoLog.Do, which logs only changed values. For example, if only Name moves from
        /// "A" to "B", a single UndoLog row holding "A" is inserted.
        /// </summary>
        internal static void Update(FighterName authoredFighterName, int index)
        {
            var fn = StorageService.Single<FighterName>(t => t.AuthoredId == authoredFighterName.AuthoredId);
            if (fn == null)
            {
                var nfn = new FighterName
                {
                    AuthoredId = authoredFighterName.AuthoredId,
                    Name = authoredFighterName.Name,
                    Position = authoredFighterName.Position,
                    Quality = authoredFighterName.Quality,
                    Probability = authoredFighterName.Probability
                };
                StorageService.Insert(nfn);
                UndoLog.Added(authoredFighterName, index);
            }
            else
            {
                fn.AuthoredId = authoredFighterName.AuthoredId;
                UndoLog.Do(fn, "Name", authoredFighterName.Name, index);
                UndoLog.Do(fn, "Position", authoredFighterName.Position, index);
                // Cast to int because UndoLog.Do has no enum overload; UndoLog.Undo restores enum
                // properties from the Integer column that this call fills.
                UndoLog.Do(fn, "Quality", (int)authoredFighterName.Quality, index);
                UndoLog.Do(fn, "Probability", authoredFighterName.Probability, index);
                // Must follow the Do calls, which change the object only in memory.
                fn.Save();
            }
        }
    }

    /// <summary>
    /// The values live in public fields. MoveType and Probability are exposed read-only, while
    /// AuthoredId can also be set.
    /// </summary>
    [Serializable]
    public class AuthoredFighterTypeMoveProbability : IAuthoredFighterTypeMoveProbability, IProbabilityRollable
    {
        public MoveType moveType;
        public MoveType MoveType => this.moveType;
        public float probability;
        public float Probability => this.probability;
        public Guid authoredId;
        public Guid AuthoredId { get => this.authoredId; set => this.authoredId = value; }
    }

    [Table(@"FighterTypeMoveProbabilities")]
    public class FighterTypeMoveProbability : AutoIncrementedTable, IProbabilityRollable
    {
        /// <summary>
        /// Left out of JSON because move odds are nested under their fighter type; the link is set
        /// when the type is applied to storage.
        /// </summary>
        [JsonIgnore]
        [ForeignKey(typeof(FighterType))]
        public int FighterTypeId { get; set; }

        [JsonProperty("m")]
        public MoveType MoveType { get; set; }

        [JsonProperty("p")]
        public float Probability { get; set; }
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }
    }

    /// <summary>
    /// Not a table. It is the JSON shape of a fighter type with its move odds nested under "m",
    /// used both for resource files and as the update command payload.
    /// </summary>
    class AuthoredFighterType : IProbabilityRollable
    {
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }
        [JsonProperty("n")]
        public string Name { get; set; }
        [JsonProperty("p")]
        public float Probability { get; set; }
        [JsonProperty("m")]
        public List<FighterTypeMoveProbability> MoveProbabilities { get; set; }
    }

    [Table(@"FighterTypes")]
    public class FighterType : AutoIncrementedTable, INamed, IProbabilityRollable, IAuthored
    {
        public Guid AuthoredId { get; set; }
        public string Name { get; set; }
        public float Probability { get; set; }

        /// <summary>
        /// Converts each move entry to a FighterTypeMoveProbability so it serializes with the short
        /// keys and without FighterTypeId. A null move list throws inside the try and is only
        /// logged, so no file is written.
        /// </summary>
        public static void CreateAuthoredFighterType(IAuthoredFighterType authoredFighterType, string filePath)
        {
            try
            {
                var mps = authoredFighterType.MoveProbabilities;
                var afts = new List<FighterTypeMoveProbability>(); ;
                var json = string.Empty;
                foreach (var amp in mps)
                {
                    afts.Add(new FighterTypeMoveProbability
                    {
                        AuthoredId = amp.AuthoredId,
                        MoveType = amp.MoveType,
                        Probability = amp.Probability
                    });
                }
                var aft = new AuthoredFighterType
                {
                    AuthoredId = authoredFighterType.AuthoredId,
                    Name = authoredFighterType.Name,
                    Probability = authoredFighterType.Probability,
                    MoveProbabilities = afts
                };
                var fjson = JsonConvert.SerializeObject(aft, Formatting.Indented);
                DataImporter.SaveResource(fjson, filePath);
            }
            catch (Exception ex)
            {
                Logger.LogError((object)string.Format("CreateAuthoredFighterType: {0}", (object)ex));
            }
        }

        public static void UpdateAuthoredFighterType(IAuthoredFighterType authoredFighterType)
        {
            Logger.Log("[UpdateAuthoredFighterType] Updating fighter type! " + authoredFighterType.Name);
            // The move odds sent here carry their AuthoredId, so they keep their ids.
            var aft = new AuthoredFighterType
            {
                AuthoredId = authoredFighterType.AuthoredId,
                Name = authoredFighterType.Name,
                Probability = authoredFighterType.Probability,
                MoveProbabilities = authoredFighterType.MoveProbabilities
                    .Select(amp => new FighterTypeMoveProbability
                    {
                        AuthoredId = amp.AuthoredId,
                        MoveType = amp.MoveType,
                        Probability = amp.Probability
                    }).ToList()
            };
            Command.Submit(TreatfighterCommand.UpdateFighterType, aft);
        }

        public static void DeleteAuthoredFighterType(Guid fighterTypeId)
        {
            Logger.Log(string.Format(@"[DeleteAuthoredFighterType] Deleting fighter type! {0}", fighterTypeId));

            Command.Submit(TreatfighterCommand.DeleteFighterType, fighterTypeId);
        }

        /// <summary>
        /// A new type is logged with UndoLog.Added and then inserted. An existing type first loses
        /// all its move odds rows, then has its fields changed through UndoLog.Do and saved. The
        /// move rows themselves get no UndoLog entries.
        /// </summary>
        internal static void Update(AuthoredFighterType authoredFighterType, int index)
        {
            var ft = StorageService.Single<FighterType>(t => t.AuthoredId == authoredFighterType.AuthoredId);
            if (ft == null)
            {
                ft = new FighterType
                {
                    AuthoredId = authoredFighterType.AuthoredId,
                    Name = authoredFighterType.Name,
                    Probability = authoredFighterType.Probability
                };
                UndoLog.Added(ft, index);
                StorageService.Insert(ft);
            }
            else
            {
                StorageService.Load<FighterTypeMoveProbability>(m => m.FighterTypeId == ft.Id).DeleteAll();
                UndoLog.Do(ft, "Probability", authoredFighterType.Probability, index);
                // Never logs anything: the row was matched on this same AuthoredId, so Do sees
                // equal values and returns early.
                UndoLog.Do(ft, "AuthoredId", authoredFighterType.AuthoredId, index);
                UndoLog.Do(ft, "Name", authoredFighterType.Name, index);
                ft.Save();
            }

            // Runs in both branches. Each incoming move row is pointed at ft.Id and inserted, so
            // on an update the deleted set is replaced by exactly the incoming list. For a new
            // type this depends on the Insert above having given ft its Id.
            authoredFighterType.MoveProbabilities
                .Do(p => p.FighterTypeId = ft.Id)
                .InsertAll();
        }
    }

    [Table(@"Candies")]
    public class Candy : AutoIncrementedTable, INamed, IAuthored
    {
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }
        [JsonProperty("n")]
        public string Name { get; set; }

        /// <summary>
        /// Writes only AuthoredId and Name, under the keys "Id" and "n"; any failure is logged and
        /// not rethrown.
        /// </summary>
        public static void CreateAuthoredCandyType(IAuthoredCandyType authoredCandy, string filePath)
        {
            try
            {
                var c = new Candy
                {
                    AuthoredId = authoredCandy.AuthoredId,
                    Name = authoredCandy.Name
                };
                var json = JsonConvert.SerializeObject(c, Formatting.Indented);
                DataImporter.SaveResource(json, filePath);
            }
            catch (Exception ex)
            {
                Logger.LogError((object)string.Format("CreateAuthoredCandyType: {0}", (object)ex));
            }
        }

        public static void UpdateAuthoredCandyType(IAuthoredCandyType authoredCandy)
        {
            Logger.Log("[UpdateAuthoredCandy] Updating candy! " + authoredCandy.Name);
            var c = new Candy
            {
                AuthoredId = authoredCandy.AuthoredId,
                Name = authoredCandy.Name
            };
            Command.Submit(TreatfighterCommand.UpdateCandy, c);
        }

        /// <summary>
        /// Unlike the fighter name path, a new candy inserts the passed object itself rather than a
        /// copy, so the caller's instance becomes the stored row. For an existing candy, only Name
        /// is logged and changed before saving.
        /// </summary>
        public static void Update(Candy authoredCandy, int index)
        {
            var c = StorageService.Single<Candy>(t => t.AuthoredId == authoredCandy.AuthoredId);
            if (c == null)
            {
                UndoLog.Added(authoredCandy, index);
                authoredCandy.Insert();
            }
            else
            {
                c.AuthoredId = authoredCandy.AuthoredId;
                UndoLog.Do(c, "Name", authoredCandy.Name, index);
                c.Save();
            }
        }
    }

    [Table(@"CandyInstances")]
    public class CandyInstance : AutoIncrementedTable, IInventoryItem
    {
        /// <summary>
        /// String key into the player inventory, written as "iid" in JSON.
        /// </summary>
        [JsonProperty("iid")]
        [ForeignKey(typeof(TreatfighterPlayerInventory))]
        public string InventoryId { get; set; }
        /// <summary>
        /// Holds the Candy row's integer Id, not its AuthoredId; the Candy property resolves it
        /// with a storage query on each read.
        /// </summary>
        [ForeignKey(typeof(Candy))]
        public int CandyType { get; set; }
        public Candy Candy => StorageService.Single<Candy>(CandyType, true);
        public int Amount { get; set; }
    }
}
