/*
 * The activity a fighter is tied up in, with Available as the zero default.
 */
namespace Treatfighter.Models
{
    public enum FighterStatus
    {
        Available,
        Expedition,
        Tournament,
        Exchange,
        Cooking,
        Deconstructing
    }
}
