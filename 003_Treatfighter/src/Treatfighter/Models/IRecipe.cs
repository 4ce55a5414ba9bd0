/*
 * A minimal recipe view: the required fighter Quality and the fighter name.
 */
namespace Treatfighter.Models
{
    public interface IRecipe
    {
        Quality RequiredFighterQuality { get; }
        string FighterName { get; }
    }
}
