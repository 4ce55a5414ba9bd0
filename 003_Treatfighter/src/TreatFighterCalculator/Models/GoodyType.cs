/*
 * Kinds of goody, with None first as the zero default.
 */
namespace TreatFighterCalculator.Models
{
    public enum GoodyType
    {
        None,
        PressureCooker,
        Espresso,
    }
}
