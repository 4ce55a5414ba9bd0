/*
 * Player-level helpers over the player's TreatfighterPlayerInventory: fighters, match results,
 * crystal balance, ownership checks and prestige. Every inventory access goes through
 * GetInventory, which delegates to TreatfighterGame.GuaranteeInventoryExists. Changes to crystals
 * or prestige are saved on the inventory at once.
 */
namespace Treatfighter.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ChimaeraPlatform;
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Storage;
    using TreatFighterCalculator.Models;

    public static class ChimaeraPlayerExtensions
    {
        public static IEnumerable<Fighter> GetFighters(this ChimaeraPlayer player) =>
            player.GetInventory().GetFighters();

        internal static TreatfighterPlayerInventory GetInventory(
            this ChimaeraPlayer player) => TreatfighterGame.GuaranteeInventoryExists(player);

        public static IEnumerable<MatchResult> GetMatchResults(
            this ChimaeraPlayer player) => StorageService.Load<MatchResult>(r => r.PlayerId == player.Id);

        public static int GetTournamentWinCount(this ChimaeraPlayer player) =>
            player.GetInventory().TournamentsWon;

        public static void UpdatePrestige(this ChimaeraPlayer player) =>
            player.CalculatePrestige();

        public static bool CheckBalance(this ChimaeraPlayer player, int amount)
        {
            int balance = player.GetInventory().Crystals;
            // A balance exactly equal to the amount passes; only a strictly smaller balance fails.
            if (balance < amount)
            {
                Logger.LogWarning($"[Check Balance] {player} doesn't have enough crystals! {balance} < {amount}");
                return false;
            }
            return true;
        }

        public static void SpendCrystals(this ChimaeraPlayer player, int amount)
        {
            // When the balance is too low, only CheckBalance's warning is logged and the inventory
            // is left unchanged; the caller gets no result to tell the cases apart.
            if (player.CheckBalance(amount))
            {
                TreatfighterPlayerInventory inventory = player.GetInventory();
                inventory.Crystals -= amount;
                inventory.Save();
            }
        }

        public static void AwardCrystals(this ChimaeraPlayer player, int amount)
        {
            TreatfighterPlayerInventory inventory = player.GetInventory();
            inventory.Crystals += amount;
            inventory.Save();
        }

        /// <summary>
        /// Returns false for a null player, a null item or an item with no InventoryId; otherwise
        /// ownership is equality of the item's InventoryId with the player's Id.
        /// </summary>
        public static bool Owns<T>(this ChimaeraPlayer player, T item)
            where T : class, IInventoryItem
        {
            if (player == null)
            {
                return false;
            }

            if (item == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(item.InventoryId))
            {
                return false;
            }

            return item.InventoryId == player.Id;
        }

        public static int CalculatePrestige(this ChimaeraPlayer player)
        {
            TreatfighterPlayerInventory inventory = player.GetInventory();

            var fighters = player.GetFighters().ToList();
            var fighterCount = fighters.Count;
            // With no fighters, prestige is saved as 0 before the per-quality division by the
            // fighter count and before Average, which throws on an empty sequence.
            if (fighterCount == 0)
            {
                inventory.Prestige = 0;
                inventory.Save();
                return 0;
            }

            // The share of fighters at a quality, from 0 to 1; fighters of any quality other than
            // these four add no score.
            Func<Quality, float> fPerc = (Quality q) => (float)fighters.Count(f => f.Quality == q) / (float)fighterCount;
            var epicPerc = fPerc(Quality.Epic);
            var rarePerc = fPerc(Quality.Rare);
            var uncoPerc = fPerc(Quality.Uncommon);
            var commPerc = fPerc(Quality.Common);
            // Each share is scaled by its modifier and by log10(count + 1). Example: 4 fighters
            // with 1 Epic give 0.25 * EPIC_MOD * log10(5), about 0.175 * EPIC_MOD.
            var epicScore = epicPerc * TreatfighterPlayerInventory.EPIC_MOD * Math.Log10(fighterCount + 1);
            var rareScore = rarePerc * TreatfighterPlayerInventory.RARE_MOD * Math.Log10(fighterCount + 1);
            var uncoScore = uncoPerc * TreatfighterPlayerInventory.UNCOMMON_MOD * Math.Log10(fighterCount + 1);
            var commScore = commPerc * TreatfighterPlayerInventory.COMMON_MOD * Math.Log10(fighterCount + 1);
            var avgRating = fighters.Average(f => f.Rating) * TreatfighterPlayerInventory.AVG_RATING_MOD * Math.Log10(fighterCount + 1);

            var tournamentsWon = inventory.TournamentsWon;
            var tournamentsCompleted = inventory.TournamentsCompleted;

            double winModifier = 0;
            // With no completed tournaments the modifier stays 0, so the final multiplier is 1.
            // Example: 2 wins in 4 completed give 0.5 * log10(5), about 0.35, times
            // TOURNAMENT_PERFORMANCE_MOD.
            if (tournamentsCompleted > 0)
            {
                winModifier = ((float)tournamentsWon / (float)tournamentsCompleted) * Math.Log10(tournamentsCompleted + 1);
                winModifier *= TreatfighterPlayerInventory.TOURNAMENT_PERFORMANCE_MOD;
            }

            // The summed score is multiplied by (1 + winModifier), and the cast truncates the
            // fraction toward zero.
            inventory.Prestige = (int)((epicScore + rareScore + uncoScore + commScore + avgRating) * (1 + winModifier));
            inventory.Save();

            return inventory.Prestige;
        }
    }
}
