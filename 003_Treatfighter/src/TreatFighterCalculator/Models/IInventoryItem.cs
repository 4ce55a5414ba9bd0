/*
 * Gives an inventory item a string InventoryId.
 */
namespace TreatFighterCalculator.Models
{
    public interface IInventoryItem
    {
        string InventoryId { get; }
    }
}
