/*
 * Sums up one fighter's results in one tournament. Moves, Armor and Animation query storage on
 * each read for rows of this fighter whose RewardSource is Tournament and whose RewardSourceId is
 * this TournamentId.
 */
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Treatfighter.Commands;
using Treatfighter.Internal;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    public class TournamentFighterResult
    {
        public int TournamentId;
        public Fighter Fighter;
        public int Wins;
        public int Draws;
        public int Losses;
        public double RatingDelta;
        public IEnumerable<MoveInstance> Moves => StorageService.Load<MoveInstance>(mi => mi.FighterId == Fighter.Id && mi.RewardSource == RewardSource.Tournament && mi.RewardSourceId == TournamentId);
        public IEnumerable<ArmorPiece> Armor => StorageService.Load<ArmorPiece>(mi => mi.FighterId == Fighter.Id && mi.RewardSource == RewardSource.Tournament && mi.RewardSourceId == TournamentId);
        /// <summary>
        /// The first matching animation, or null when none was granted in this tournament.
        /// </summary>
        public FighterAnimation Animation => StorageService.Load<FighterAnimation>(mi => mi.FighterId == Fighter.Id && mi.RewardSource == RewardSource.Tournament && mi.RewardSourceId == TournamentId).FirstOrDefault();

        public List<string> MoveNames => Moves.Select(m => m.Move.Name).ToList();
        /// <summary>
        /// Wins, Draws, Losses and RatingDelta start at zero; Fighter must be non-null before the
        /// reward properties are read.
        /// </summary>
        public TournamentFighterResult(Fighter fgt, int tid)
        {
            Fighter = fgt;
            TournamentId = tid;
        }
    }
}
