/*
 * Steps of the first-time user experience, from Intro through recipes, an expedition and a
 * tournament to Completed.
 */
namespace Treatfighter.Models
{
    public enum FTUEState
    {
        Intro,
        FirstRecipe,
        /// <summary>
        /// The explicit 3 leaves 2 unused. Later members continue as 4, 5 and so on, which makes
        /// Completed 17.
        /// </summary>
        CookFirstRecipe = 3,
        CookingFirstRecipe,
        FirstExpedition,
        JoinFirstExpedition,
        FirstExpeditionPending,
        ResolveFirstExpedition,
        SecondRecipe,
        CookSecondRecipe,
        CookingSecondRecipe,
        FirstTournament,
        GoToFirstTournament,
        JoinFirstTournament,
        FirstTournamentPending,
        ResolveFirstTournament,
        Completed
    }
}
