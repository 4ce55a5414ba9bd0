/*
 * Stored record of a fighter's applied sweetness before a sweetener raised it, so
 * SweetenerInstance.Reverse can restore the earlier value.
 */
namespace TreatFighterCalculator.Models
{
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Storage;
    using Newtonsoft.Json;
    using SQLite;
    using SQLiteNetExtensions.Attributes;
    using Treatfighter.Interfaces;
    using Treatfighter.Models;

    [Table("PreviousSweetnessBreadcrumbs")]
    public class PreviousSweetnessBreadcrumb : AutoIncrementedTable
    {
        [ForeignKey(typeof(Fighter))]
        public int FighterId { get; set; }

        public Sweetness Sweetness { get; set; }
    }
}
