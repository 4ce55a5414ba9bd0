/*
 * How something was created: Randomized, Authored or Sweetener, numbered from 0 in that order.
 */
namespace Treatfighter.Models
{
    public enum CreationType
    {
        Randomized,
        Authored,
        Sweetener,
    }
}
