/*
 * Database row that links one goody to one bundle with a quantity; the Goody property is not
 * stored and looks the goody up by GoodyId on each read.
 */
namespace TreatFighterCalculator.Models
{
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Storage;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    [Table("BundledGoodies")]
    public class BundledGoody : AutoIncrementedTable
    {
        [ForeignKey(typeof(Goody))]
        public int GoodyId { get; set; }

        [ForeignKey(typeof(GoodyBundle))]
        public int BundleId { get; set; }

        public int Quantity { get; set; }

        public int DeletedIndex { get; set; }

        [Ignore]
        public Goody Goody => StorageService.Single<Goody>(this.GoodyId, true);
    }
}
