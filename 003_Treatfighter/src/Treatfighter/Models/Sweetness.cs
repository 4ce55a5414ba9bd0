/*
 * Sweetness levels numbered from Any = 0 to Super_Sweet = 10. Expeditions and tournaments take
 * their MinSweetness and MaxSweetness from this enum.
 */
namespace Treatfighter.Models
{
    public enum Sweetness
    {
        Any,
        Not_Too_Sweet,
        Bittersweet,
        Semi_Sweet,
        Sweet_and_Sour,
        Salty_Sweet,
        Artificially_Sweet,
        Sticky_Sweet,
        Sugary_Sweet,
        Pretty_Sweet,
        Super_Sweet
    }
}
