/*
 * Five move styles used by move blueprints and fighter-type move probabilities.
 */
namespace Treatfighter.Models
{
    public enum MoveType
    {
        Heavy,
        Speedy,
        Tricky,
        Distance,
        Blocking,
    }
}
