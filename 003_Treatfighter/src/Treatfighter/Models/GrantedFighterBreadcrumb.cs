/*
 * Records a fighter granted to a player inventory, together with its recipe and an Index value;
 * Fighter looks the fighter up by FighterId on every read.
 */
using System;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Treatfighter.Models;

namespace Treatfighter.Models
{
	[Table("GrantedFighterBreadcrumbs")]
	public class GrantedFighterBreadcrumb : AutoIncrementedTable
	{
		[ForeignKey(typeof(TreatfighterPlayerInventory))]
		public string InventoryId { get; set; }

		[ForeignKey(typeof(Recipe))]
		public int RecipeId { get; set; }

		[ForeignKey(typeof(Fighter))]
		public int FighterId { get; set; }

		public int Index { get; set; }
		
		public Fighter Fighter => StorageService.Single<Fighter>(FighterId);
	}
}
