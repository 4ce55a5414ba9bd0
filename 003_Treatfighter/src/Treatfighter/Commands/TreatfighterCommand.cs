
/*
 * Names every command the game processes, from player actions such as buying, cooking, expeditions
 * and tournaments to admin updates and deletes of authored content. Handlers bind to a value
 * through the CommandHandler attribute.
 */
namespace Treatfighter.Commands
{
    /// <summary>
    /// Members take implicit int values counting up from 0 in declaration order. Inserting or
    /// reordering a member changes the number of every member after it, so new members belong at
    /// the end wherever these numbers are stored or sent.
    /// </summary>
    public enum TreatfighterCommand
    {
        PurchaseCrystals,
        CreateTournamentTeam,
        EnterTournament,
        InitializePlayer,
        AdminMessage,
        ClaimTournamentRewards,
        StartExpedition,
        ClaimExpeditionRewards,
        CookRecipe,
        PurchaseGoodyBundle,
        PurchaseGoody,
        ListFighterForSale,
        PurchaseFighterForSale,
        CancelFighterSale,

        UpdateAuthoredRecipe,
        CookSweetener,
        PurchaseSweetener,
        DeleteAuthoredRecipe,
        UpdateTournament,
        DeleteTournament,
        UpdateExpedition,
        DeleteExpedition,
        UpdateRewardsTable,
        DeleteRewardsTable,
        UpdateAnimation,
        DeleteAnimation,
        UpdateConfigurationValue,
        DeleteConfigurationValue,
        UpdateGoody,
        DeleteGoody,
        UpdateSweetener,
        DeleteSweetener,
        UpdateGoodyBundle,
        DeleteGoodyBundle,
        UpdateCrystalBundle,
        DeleteCrystalBundle,
        UpdateConfigurationListValue,
        UpdateCandy,
        UpdateFighterMoveBlueprint,
        DeleteFighterMoveBlueprint,
        UpdateFighterType,
        DeleteFighterType,
        UpdateFighterName,
        DeleteFighterName,
        LeaveTournament,
        ClaimCookedRecipe,
        ClaimCookedSweetener,
        DeconstructFighter,
        ClaimDeconstructedFighter,
        IncrementFTUEState,

        GrantFighter,
    }
}
