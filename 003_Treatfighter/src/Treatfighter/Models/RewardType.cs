/*
 * The kind of a reward. None is declared last, so the zero value is Candy.
 */
namespace Treatfighter.Models
{
    public enum RewardType
    {
        Candy,
        GeneratedRecipe,
        CraftedRecipe,
        Move,
        Armor,
        Animation,
        List,
        None,
    }
}
