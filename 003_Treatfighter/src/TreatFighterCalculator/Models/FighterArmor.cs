/*
 * Links a fighter to an armor piece by row Ids. Obsolete with error set to true makes any code
 * that references the type fail to compile, while the table mapping stays declared.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Models;
using Treatfighter.Utilities;

namespace TreatFighterCalculator.Models
{
    [Table("FighterArmor")]
    [Obsolete("No longer used. You should use ArmorPiece instead", true)]
    public class FighterArmor : AutoIncrementedTable
    {
        [ForeignKey(typeof(ArmorPiece)), JsonRequired] public int ArmorPieceId { get; set; }
        [ForeignKey(typeof(Fighter)), JsonRequired] public int FighterId { get; set; }

        /// <summary>
        /// Both navigation properties are skipped by JSON, and each one queries storage by its Id
        /// every time it is read.
        /// </summary>
        [JsonIgnore]
        public ArmorPiece ArmorPiece => StorageService.Single<ArmorPiece>(ArmorPieceId);

        [JsonIgnore]
        public Fighter Fighter => StorageService.Single<Fighter>(FighterId);
    }

    
}
