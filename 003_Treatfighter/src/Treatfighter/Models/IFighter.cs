/*
 * A read-only fighter view with its recipe Id, Sweetness, Quality, name, FighterStatus and rating.
 */
namespace Treatfighter.Models
{
    public interface IFighter
    {
        int RecipeId { get; }
        Sweetness Sweetness { get; }
        Quality Quality { get; }
        string Name { get; }
        FighterStatus Status { get; }
        int Rating { get; }
    }
}
