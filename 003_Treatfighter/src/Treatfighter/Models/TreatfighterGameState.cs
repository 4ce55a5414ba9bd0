/*
 * Exposes the game's queryable state on top of ChimaeraGameState; most properties run a new
 * StorageService query each time they are read, so nothing is cached here. Tournament and
 * expedition views mix stored blueprints with running instances through the ITournament and
 * IExpedition interfaces. Player-specific views are keyed off CurrentPlayer, its fighters and its
 * inventory. GetResolvableActivities and GetReversibleActivities give callers a fixed, Id-ordered
 * sequence over five activity kinds. ComputeDatabaseHash and LastDatabaseHash let that state be
 * compared with a stored hash looked up at the last multiple of ten blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Activities;
using Treatfighter.Commands;
using Treatfighter.Interfaces;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    public class TreatfighterGameState : ChimaeraGameState
    {
        public override int GameVersion => 1;

        /// <summary>
        /// Blueprints come first, followed by every stored instance, including finished ones.
        /// </summary>
        public IEnumerable<ITournament> Tournaments
        {
            get 
            {
                var TournamentInstances = StorageService.Load<TournamentInstance>().Cast<ITournament>();
                var TournamentBlueprints = StorageService.Load<TournamentBlueprint>().Cast<ITournament>();
                return TournamentBlueprints.Concat(TournamentInstances);
            }
        }

        /// <summary>
        /// Lists tournaments a player could join: instances still open for joining that have free
        /// slots, plus blueprints with no such instance.
        /// </summary>
        public IEnumerable<ITournament> OpenTournaments
        {
            get
            {
                var openTournaments = StorageService.Load<TournamentInstance>(t => t.State == ActivityState.OpenForJoining).ToList();

                openTournaments = openTournaments.Where(t => t.OpenSlots > 0).ToList();
                // Blueprint ids are collected after the OpenSlots filter. A blueprint whose only
                // open instance is full therefore shows up again as an unused blueprint.
                var blueprintIds = openTournaments.Select(t => t.TournamentBlueprintId).ToList();
                var unusedBlueprints = StorageService.Load<TournamentBlueprint>(b => !blueprintIds.Contains(b.Id)).Cast<ITournament>();
                
                // Union drops items that compare equal, so a tournament can only appear once
                // across the two sets.
                return openTournaments.Cast<ITournament>().Union(unusedBlueprints);
            }
        }

        public IEnumerable<ITournament> CurrentPlayerTournaments
        {
            get
            {
                // This query is deferred, so the Contains call below enumerates the current
                // player's fighters again for each stored tournament.
                var tournamentIds = CurrentPlayerFighters.Select(f => f.TournamentInstanceId);
                return StorageService.Load<TournamentInstance>().Where(t => tournamentIds.Contains(t.Id)).OfType<ITournament>();
            }
        }

        /// <summary>
        /// Only listings whose expiration is still later than the current UTC time are returned.
        /// </summary>
        public IEnumerable<FighterForSale> FightersForSale => StorageService.Load<FighterForSale>(l => l.Expiration > DateTime.UtcNow);

        /// <summary>
        /// Sales are matched by comparing the listing's InventoryId with CurrentPlayerName, and
        /// only sales not yet marked Viewed are kept.
        /// </summary>
        public IEnumerable<SoldFighter> SoldFighters =>StorageService.Load<SoldFighter>(l => l.InventoryId == CurrentPlayerName && l.Viewed == false, true);

        public IEnumerable<FighterForSale> CurrentPlayerFightersForSale => StorageService.Load<FighterForSale>(l => l.Expiration > DateTime.UtcNow && l.InventoryId == CurrentPlayerName);

        public IEnumerable<SweetenerBlueprint> Sweeteners => StorageService.Load<SweetenerBlueprint>();

        /// <summary>
        /// Sorts by Prestige from high to low and then pages. For example, offset 20 and limit 10
        /// return ranks 21 to 30, or fewer if the list is shorter.
        /// </summary>
        public List<TreatfighterPlayerInventory> GetRankedPlayers(int offset, int limit)
        {
            return StorageService.Load<TreatfighterPlayerInventory>()
                .OrderByDescending(i => i.Prestige)
                .Skip(offset)
                .Take(limit).ToList();
        }

        public int CountPlayers()
        {
            return Players.Count();
        }

        public int TournamentWinPercent {
            get
            {
                try
                {
                    // Finished tournaments no longer hold the player's fighters, so the inventory's
                    // counts are used.
                    var inventory = CurrentPlayerInventory;
                    // A player with no completed tournaments would otherwise divide by zero, so 0%
                    // is returned for them.
                    var total = inventory.TournamentsCompleted;
                    if (total == 0)
                    {
                        return 0;
                    }
                    // The float ratio is truncated, not rounded. For example, 3 wins out of 7
                    // gives 42.857, which becomes 42.
                    return (int)(100.0f * ((float)inventory.TournamentsWon / (float)total));
                }
                catch (DivideByZeroException)
                {
                    return 0;
                }
                
            }
        }
    
        /// <summary>
        /// Active or joinable tournaments of the current player, followed by tournaments that still
        /// hold an unclaimed reward for them.
        /// </summary>
        public IEnumerable<ITournament> CurrentPlayerInterestingTournaments
        {
            get
            {
                var unclaimedIds = StorageService.Load<UnclaimedTournamentReward>(c => c.PlayerId == CurrentPlayer.Id).Select(c => c.TournamentId).ToList();
                var unresolved = StorageService.Load<TournamentInstance>(t => unclaimedIds.Contains(t.Id)).Cast<ITournament>();

                // Concat keeps duplicates, so a tournament that is both active and has an
                // unclaimed reward would be listed twice.
                return CurrentPlayerTournaments.Where(t => t.State == ActivityState.Active || t.State == ActivityState.OpenForJoining).Concat(unresolved);
            }
        }

        /// <summary>
        /// Only tournaments with an UnclaimedTournamentReward row for the current player are
        /// returned, whatever their State.
        /// </summary>
        public IEnumerable<ITournament> CurrentPlayerUnclaimedCompletedTournaments
        {
            get
            {
                var unclaimedIds = StorageService.Load<UnclaimedTournamentReward>(c => c.PlayerId == CurrentPlayer.Id).Select(c => c.TournamentId).ToList();
                return StorageService.Load<TournamentInstance>(t => unclaimedIds.Contains(t.Id)).Cast<ITournament>();
            }
        }

        /// <summary>
        /// Instances come before blueprints here, which is the reverse of the order used by
        /// Tournaments.
        /// </summary>
        public IEnumerable<IExpedition> AllExpeditions {
            get {
                var Blueprints = StorageService.Load<ExpeditionBlueprint>().Cast<IExpedition>();
                var Instances = ExpeditionInstances.Cast<IExpedition>();
                return Instances.Concat(Blueprints);
            }
        }

        /// <summary>
        /// Every expedition blueprint is returned with no state or player filter.
        /// </summary>
        public IEnumerable<IExpedition> OpenExpeditions
        {
            get
            {
                return StorageService.Load<ExpeditionBlueprint>().Cast<IExpedition>();
            }
        }

        public IEnumerable<ExpeditionInstance> CurrentPlayerExpeditions => StorageService.Load<ExpeditionInstance>(e => e.PlayerId == CurrentPlayer.Id);

        public IEnumerable<ExpeditionInstance> ExpeditionInstances => StorageService.Load<ExpeditionInstance>();
        public IEnumerable<Fighter> CurrentPlayerFighters => GetFighters(CurrentPlayer);
        /// <summary>
        /// The inventory is obtained through TreatfighterGame.GuaranteeInventoryExists on every
        /// read.
        /// </summary>
        public TreatfighterPlayerInventory CurrentPlayerInventory => GetInventory(CurrentPlayer);
        public IEnumerable<Fighter> GetFighters(ChimaeraPlayer player)
        {
            return player.GetFighters();
        }
        public TreatfighterPlayerInventory GetInventory(ChimaeraPlayer player)
        {
            return TreatfighterGame.GuaranteeInventoryExists(player);
        }

        public IEnumerable<CrystalBundle> CrystalBundles => StorageService.Load<CrystalBundle>();

        public IEnumerable<GoodyBundle> GoodyBundles => StorageService.Load<GoodyBundle>();

        public IEnumerable<Goody> Goodies => StorageService.Load<Goody>();

        public string WalletAddress => GetConfigurationValue<string>("WalletAddress");

        public IEnumerable<Animation> Animations => StorageService.Load<Animation>();

        public IEnumerable<Candy> Candy => StorageService.Load<Candy>();

        public IEnumerable<FighterType> FighterTypes => StorageService.Load<FighterType>();

        public int ExchangeListingFee => GetConfigurationValue<int>("ExchangeListingFee");

        /// <summary>
        /// The "p/" prefix is added only when missing. For example, "x" becomes "p/x" and "p/x"
        /// stays unchanged. TournamentTeam.PlayerName strips this same prefix.
        /// </summary>
        public void RegisterNewPlayer(string name) {
            if (!name.StartsWith("p/", StringComparison.Ordinal))
            {
                name = "p/" + name;
            }

            // The name is registered with an InitializePlayer command whose argument is 1.
            Chimaera.RegisterName(name, new Command(TreatfighterCommand.InitializePlayer, 1));
        }

        /// <summary>
        /// Uses the "g/" prefix but sends the same InitializePlayer command as RegisterNewPlayer.
        /// </summary>
        public void RegisterGameAdmin(string name) {
            if (!name.StartsWith("g/", StringComparison.Ordinal))
            {
                name = "g/" + name;
            }

            Chimaera.RegisterName(name, new Command(TreatfighterCommand.InitializePlayer, 1));
        }

        /// <summary>
        /// Active tournaments, expeditions, recipes, sweeteners and deconstructions, each sorted by
        /// Id, are chained in that fixed order. Items still filtered by IsReadyToResolve are
        /// removed, so the resolution order stays the same for identical stored data.
        /// </summary>
        internal IEnumerable<IResolvable> GetResolvableActivities()
        {
            var tournaments = StorageService.Load<TournamentInstance>("runningTournaments",
                    r => r.State == ActivityState.Active).OrderBy(r => r.Id).Cast<IResolvable>();
            var expeditions = StorageService.Load<ExpeditionInstance>("runningExpeditions",
                    r => r.State == ActivityState.Active).OrderBy(r => r.Id).Cast<IResolvable>();
            var recipes = StorageService.Load<RecipeInstance>("cookingRecipes",
                    r => r.State == ActivityState.Active).OrderBy(r => r.Id).Cast<IResolvable>();
            var sweeteners = StorageService.Load<SweetenerInstance>("cookingSweeteners",
                    r => r.State == ActivityState.Active).OrderBy(r => r.Id).Cast<IResolvable>();
            var deconstructions = StorageService.Load<Deconstruction>("deconstructions",
                    d => d.State == ActivityState.Active).OrderBy(r => r.Id).Cast<IResolvable>();
            return tournaments.Concat(expeditions).Concat(recipes).Concat(sweeteners).Concat(deconstructions).Where(r => r.IsReadyToResolve);
        }
        /// <summary>
        /// Mirrors GetResolvableActivities over Resolved activities that report IsReadyToReverse.
        /// </summary>
        internal IEnumerable<IResolvable> GetReversibleActivities()
        {
            var tournaments = StorageService.Load<TournamentInstance>("completedTournaments",
                    r => r.State == ActivityState.Resolved, true).OrderBy(r => r.Id).Cast<IResolvable>();
            var expeditions = StorageService.Load<ExpeditionInstance>("completedExpeditions",
                    r => r.State == ActivityState.Resolved, true).OrderBy(r => r.Id).Cast<IResolvable>();
            var recipes = StorageService.Load<RecipeInstance>("cookedRecipes",
                    r => r.State == ActivityState.Resolved, true).OrderBy(r => r.Id).Cast<IResolvable>();
            var sweeteners = StorageService.Load<SweetenerInstance>("cookedSweeteners",
                    r => r.State == ActivityState.Resolved, true).OrderBy(r => r.Id).Cast<IResolvable>();
            var deconstructions = StorageService.Load<Deconstruction>("doneDeconstructions",
                    d => d.State == ActivityState.Resolved, true).OrderBy(r => r.Id).Cast<IResolvable>();
            // Reverse turns the whole chain around. Deconstructions come first in descending Id
            // and tournaments come last, which undoes the resolve order step by step.
            return tournaments.Concat(expeditions).Concat(recipes).Concat(sweeteners).Concat(deconstructions).Where(r => r.IsReadyToReverse).Reverse();
        }
        /// <summary>
        /// Returns an uppercase hex MD5 digest built over sweetener instances and initialized
        /// player inventories.
        /// </summary>
        public string ComputeDatabaseHash()
        {
            var md5 = MD5.Create();
            // Each string is fed into the running hash as UTF-8. Fields are joined with no
            // separators, so only the concatenated text counts.
            Action<string> add = x =>
            {
                var bytes = Encoding.UTF8.GetBytes(x);
                md5.TransformBlock(bytes, 0, bytes.Length, bytes, 0);
            };

            // The digest depends on the order Load returns rows in, because MD5 is
            // order-sensitive.
            foreach (var r in StorageService.Load<SweetenerInstance>())
            {
                var commandString = $"{r.Id}{r.SweetenerId}{r.InventoryId}{r.State}{r.StartBlock}";
                add(commandString);
            }

            // Inventories with an InitializedBlock of 0 or less are left out of the hash.
            foreach (var i in StorageService.Load<TreatfighterPlayerInventory>(p => p.InitializedBlock > 0))
            {
                var commandString = $"{i.Id}{i.Crystals}{i.Prestige}{i.TournamentsCompleted}{i.TournamentsWon}";
                add(commandString);
            }

            // The hash must be finished with an empty final block before md5.Hash can be read.
            md5.TransformFinalBlock(new byte[0], 0, 0);
            var hash = md5.Hash;
            
            var strBuilder = new StringBuilder();

            // Each of the 16 bytes becomes two uppercase hex digits, giving a 32-character string.
            foreach (var t in hash)
            {
                strBuilder.Append(t.ToString("X2"));
            }

            string result = strBuilder.ToString();
            return result;
        }

        public DatabaseHash LastDatabaseHash {

            get {
                // Rounds the current block height down to a multiple of 10. For example, 1237
                // becomes 1230, and that block number is used as the DatabaseHash key.
                int targetBlock = (int)(Math.Floor(Chimaera.CurrentBlockHeight / 10d) * 10);
                return StorageService.Single<DatabaseHash>(targetBlock, true);
            }
        }

        /// <summary>
        /// These internal views load every stored row of their type with no filter.
        /// </summary>
        internal IEnumerable<TournamentBlueprint> TournamentBlueprints => StorageService.Load<TournamentBlueprint>();
        internal IEnumerable<TournamentInstance> TournamentInstances => StorageService.Load<TournamentInstance>();
        internal IEnumerable<RecipeInstance> RecipeInstances => StorageService.Load<RecipeInstance>();
        internal IEnumerable<SweetenerInstance> SweetenerInstances => StorageService.Load<SweetenerInstance>();
        internal IEnumerable<Fighter> AllFighters => StorageService.Load<Fighter>();
    }
}
