/*
 * Stores one required candy for a sweetener reward choice: the choice's row Id, the Candy row Id
 * kept in CandyType, and the Amount that HasIngredients compares against a single inventory stack.
 */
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
    [Table("SweetenerCandy")]
    public class SweetenerCandy : AutoIncrementedTable     
    {
        [ForeignKey(typeof(SweetenerRewardChoice)), JsonRequired] public int SweetenerRewardChoiceId { get; set; }

        [ForeignKey(typeof(Candy))]
        public int CandyType { get; set; }
        public int Amount { get; set; }
    }
}
