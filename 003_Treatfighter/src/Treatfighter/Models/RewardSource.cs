/*
 * Where a reward came from, with None as the zero default.
 */
namespace Treatfighter.Models
{
    public enum RewardSource
    {
        None,
        Tournament,
        Expedition,
        Sweetener,
    }
}
