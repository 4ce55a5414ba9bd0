/*
 * Stores one match outcome for a fighter: its player, tournament instance and team, a rating
 * change, an OriginalSweetness value and the result type. Fighter, Player and Tournament each
 * query storage by their Id on every read, and Fighter.GetMatchResults returns these rows by
 * FighterId.
 */
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Treatfighter.Models
{
    [Table("MatchResults")]
    public class MatchResult : AutoIncrementedTable
    {
        [ForeignKey(typeof(Fighter))]
        public int FighterId { get; set; }

        [ForeignKey(typeof(ChimaeraPlayer))]
        public string PlayerId { get; set; }

        [ForeignKey(typeof(TournamentInstance))]
        public int TournamentInstanceId { get; set; }

        public int TournamentTeamId { get; set; }

        public int RatingDelta { get; set; }

        public Sweetness OriginalSweetness { get; set; }

        public MatchResultType Result { get; set; }

        public Fighter Fighter => StorageService.Single<Fighter>(FighterId);

        public ChimaeraPlayer Player => StorageService.Single<ChimaeraPlayer>(PlayerId);

        public TournamentInstance Tournament => StorageService.Single<TournamentInstance>(TournamentInstanceId);
    }
}
