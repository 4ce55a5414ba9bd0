/*
 * Match outcome, numbered Lose = 0, Draw = 1, Win = 2.
 */
namespace Treatfighter.Models
{
    public enum MatchResultType
    {
        Lose,
        Draw,
        Win,
    }
}
