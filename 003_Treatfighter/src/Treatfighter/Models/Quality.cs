/*
 * Quality tiers numbered from None = 0 and Common = 1 up to Epic = 4.
 */
namespace Treatfighter.Models
{
    public enum Quality
    {
        None,
        Common,
        Uncommon,
        Rare,
        Epic,
    }
}
