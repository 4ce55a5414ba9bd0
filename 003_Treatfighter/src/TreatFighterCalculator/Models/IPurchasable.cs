/*
 * Something with an integer Price that can be read and set.
 */
namespace TreatFighterCalculator.Models
{
    public interface IPurchasable
    {
        int Price { get; set; }
    }
}
