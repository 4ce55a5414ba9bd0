/*
 * Categories of authored resource, backed by int and numbered from 0 in declaration order, so
 * reordering members changes every later number.
 */
namespace Treatfighter.Utilities
{
    public enum ResourceCategory : int
    {
        ActivityRewardsTable,
        Animation,
        Candy,
        CrystalBundle,
        ExpeditionBlueprint,
        FighterMoveBlueprint,
        FighterName,
        FighterType,
        Goody,
        GoodyBundle,
        Recipe,
        SweetenerBlueprint,
        TournamentBlueprint,
    }
}
