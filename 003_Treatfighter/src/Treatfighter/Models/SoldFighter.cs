/*
 * Records that a fighter for sale was sold to an inventory. View sets the Viewed flag and saves it
 * immediately.
 */
using System;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;
using TreatFighterCalculator.Models;
using System.Linq;

namespace Treatfighter.Models
{
	[Table("SoldFighter")]
	public class SoldFighter : AutoIncrementedTable
	{
		[ForeignKey(typeof(FighterForSale))] public int FighterForSaleId { get; set; }
		[ForeignKey(typeof(TreatfighterPlayerInventory))] public string InventoryId { get; set; }
		public bool Viewed { get; set; }
		[Ignore] public FighterForSale FighterForSale => StorageService.Single<FighterForSale>(FighterForSaleId);
		public void View()
		{
			Viewed = true;
			this.Save();
		}
	}
}
