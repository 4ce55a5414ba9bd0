/*
 * A purchasable goody bundle: a stored row with an authored id, a name and a crystal price, linked
 * to BundledGoody rows that give each goody and its quantity. A purchase is sent as a command
 * after a balance check. GiveToPlayer, RemoveFromPlayer and PlayerHas expand the bundle into
 * OwnedGoody rows for a player, one row for each unit, then remove those rows or count them. The
 * authored methods write bundle definitions to JSON resources or submit commands, and Update
 * applies a definition to storage through the undo log, replacing its bundled goodies each time.
 * GoodyExtensions finds a usable owned goody of the type that a consumer needs.
 */
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using SQLite;
using Treatfighter.Commands;
using Treatfighter.Interfaces;
using Treatfighter.Models;
using Newtonsoft.Json;
using Treatfighter.Utilities;

namespace TreatFighterCalculator.Models
{
    [Table("GoodyBundles")]
    public class GoodyBundle : AutoIncrementedTable, IPurchasable, IAuthored
    {
        #region Indexed
        public System.Guid AuthoredId { get; set; }
        #endregion

        #region Properties


        public string Name { get; set; }
        public int Price { get; set; }

        /// <summary>
        /// Not a stored column; every access runs a new query for rows whose BundleId equals this
        /// row's Id.
        /// </summary>
        [Ignore]
        public IEnumerable<BundledGoody> BundledGoodies => StorageService.Load<BundledGoody>(b => b.BundleId == Id);

        #endregion

        #region Public Methods
        public void Purchase()
        {
            // The balance is checked against Price for the current player only, and the method
            // returns after logging if it falls short.
            if (!ChimaeraPlayer.Current.CheckBalance(Price))
            {
                Logger.Log("[PurchaseGoodyBundle] Player doesn't have enough crystals.");
                return;
            }
            Logger.Log("[PurchaseGoodyBundle] Purchasing goody bundle " + Name + ".");
            // Submits only the bundle's Id; the price is not sent with the command.
            Command.Submit(TreatfighterCommand.PurchaseGoodyBundle, this.Id, 0, 0);
        } 
        #endregion
        #region Public static methods
        public void GiveToPlayer(ChimaeraPlayer player)
        {
            foreach (var b in BundledGoodies)
            {
                // A bundled goody with Quantity 3 inserts three separate OwnedGoody rows, each
                // stamped with the current block height.
                for (int i = 0; i < b.Quantity; i++)
                {
                    new OwnedGoody
                    {
                        InventoryId = player.Id,
                        GoodyId = b.Goody.Id,
                        PurchaseBlock = Chimaera.CurrentBlockHeight
                    }.Insert();
                }
            }
        }
        public void RemoveFromPlayer(ChimaeraPlayer player)
        {
            foreach (var bgoody in BundledGoodies.Reverse())
            {
                // Example: if the player owns ids 4, 9 and 12 of a goody and the bundle holds 2 of
                // it, rows 12 and 9 are destroyed.
                var goodies = StorageService.Load<OwnedGoody>(g => g.InventoryId == player.Id && g.GoodyId == bgoody.Goody.Id)
                    .OrderByDescending(g => g.Id) // Destroy the ones with the highest id first so that offsets are not off
                    .ToList();
                for (int i = 0; i < bgoody.Quantity; i++)
                {
                    goodies[i].Destroy();
                }
            }
        }
        public bool PlayerHas(ChimaeraPlayer player)
        {
            foreach (var bgoody in BundledGoodies.Reverse())
            {
                // Only goodies whose PurchaseBlock equals the current block height are counted, so
                // older copies of the same goody do not count.
                var goodies = StorageService.Load<OwnedGoody>
                    (g => g.InventoryId == player.Id && g.GoodyId == bgoody.Goody.Id &&
                        g.PurchaseBlock == Chimaera.CurrentBlockHeight)
                    .OrderByDescending(g => g.Id)
                    .ToList();
                // Returns false as soon as one bundled goody has fewer matching rows than its
                // quantity; it returns true only when every entry has enough.
                if (goodies.Count < bgoody.Quantity)
                    return false;
            }
            return true;
        }
        #endregion

        #region Authored resource methods
        public static void
            CreateAuthoredGoodyBundle (IAuthoredGoodyBundle authoredBundle, string filePath)
        {
            // Exceptions are logged and not rethrown, as in the crystal bundle version.
            try
            {
                var bundle = new AuthoredGoodyBundle
                {
                    AuthoredId = authoredBundle.AuthoredId,
                    Name = authoredBundle.Name,
                    Price = authoredBundle.Price,
                    BundledGoodies = authoredBundle.BundledGoodies.Select(bg => new AuthoredBundledGoody
                    {
                        GoodyId = bg.GoodyId,
                        Quantity = bg.Quantity
                    }).ToList()
                };
                var json = JsonConvert.SerializeObject(bundle, Formatting.Indented);
                DataImporter.SaveResource(json, filePath);
            }
            catch (System.Exception e)
            {
                Logger.LogError($"CreateAuthoredGoodyBundle: {e}");
            }
        }
        public static void
            UpdateAuthoredGoodyBundle (IAuthoredGoodyBundle authoredBundle)
        {
            Logger.Log("[UpdateAuthoredGoodyBundle] Updating goody bundle! " + authoredBundle.Name);
            var bundle = new AuthoredGoodyBundle
            {
                AuthoredId = authoredBundle.AuthoredId,
                Name = authoredBundle.Name,
                Price = authoredBundle.Price,
                BundledGoodies = authoredBundle.BundledGoodies.Select(bg => new AuthoredBundledGoody
                {
                    GoodyId = bg.GoodyId,
                    Quantity = bg.Quantity
                }).ToList()
            };
            Command.Submit(TreatfighterCommand.UpdateGoodyBundle, bundle);
        }
        public static void DeleteAuthoredGoodyBundle(System.Guid bundleId)
        {
            Logger.Log($"[DeleteAuthoredGoodyBundle] Deleting GoodyBundle {bundleId}");
            Command.Submit(TreatfighterCommand.DeleteGoodyBundle, bundleId);
        }
        /// <summary>
        /// Matches on AuthoredId. A missing bundle is created and inserted, with UndoLog.Added
        /// under this index. An existing one has Name and Price changed through UndoLog.Do. In both
        /// cases new BundledGoody rows are then inserted from the authored list, and each authored
        /// goody id is resolved to the Id of the Goody row with that AuthoredId.
        /// </summary>
        public static void Update(AuthoredGoodyBundle authoredBundle, int index)
        {
            var bundle = StorageService.Single<GoodyBundle>(b => b.AuthoredId == authoredBundle.AuthoredId);
            if (bundle == null)
            {
                bundle = new GoodyBundle
                {
                    AuthoredId = authoredBundle.AuthoredId,
                    Name = authoredBundle.Name,
                    Price = authoredBundle.Price
                };
                UndoLog.Added(bundle, index);
                bundle.Insert();
            }
            else
            {
                bundle.AuthoredId = authoredBundle.AuthoredId;
                UndoLog.Do(bundle, nameof(GoodyBundle.Name), authoredBundle.Name, index);
                UndoLog.Do(bundle, nameof(GoodyBundle.Price), authoredBundle.Price, index);
                bundle.Save();
                // Old bundled goodies are stamped with DeletedIndex and saved before they are
                // deleted, so the deleted rows carry the index of the update that replaced them.
                bundle.BundledGoodies.Do(b => b.DeletedIndex = index).SaveAll();
                bundle.BundledGoodies.DeleteAll();
            }
            // Add bundled goodies
            authoredBundle.BundledGoodies.Select(b => new BundledGoody
            {
                BundleId = bundle.Id,
                GoodyId = StorageService.Single<Goody>(g => g.AuthoredId == b.GoodyId).Id,
                Quantity = b.Quantity
            }).InsertAll();
        } 
        #endregion
    }

    public static class GoodyExtensions
    {
        /// <summary>
        /// Same lookup, using the current player.
        /// </summary>
        internal static OwnedGoody GetApplicableGoody(this IGoodyConsumer consumer)
        {
            return GetApplicableGoody(consumer, ChimaeraPlayer.Current);
        }
        internal static OwnedGoody GetApplicableGoody(this IGoodyConsumer consumer, ChimaeraPlayer player)
        {
            // Returns null when the consumer or player is null, or when the consumer needs no
            // goody type.
            if (consumer == null) return null;
            if (player == null) return null;
            if (consumer.ApplicableGoody == GoodyType.None) return null;
            // Loads all of the player's owned goodies, then takes the first in load order that is
            // persistent, has the matching type and still has uses left.
            return StorageService.Load<OwnedGoody>(g => g.InventoryId == player.Id)
                .FirstOrDefault(g => StorageService.IsPersistent(g) && g.Goody.GoodyType == consumer.ApplicableGoody && g.RemainingUses > 0);
        }
        internal static OwnedGoody GetApplicableGoody(this IGoodyConsumer consumer, TreatfighterPlayerInventory inventory)
        {
            if (consumer == null) return null;
            if (inventory == null) return null;
            if (consumer.ApplicableGoody == GoodyType.None) return null;
            // Same rule as the player overload, matched on the inventory id.
            return StorageService.Load<OwnedGoody>(g => g.InventoryId == inventory.Id)
                .FirstOrDefault(g => StorageService.IsPersistent(g) && g.Goody.GoodyType == consumer.ApplicableGoody && g.RemainingUses > 0);
        }
    }
}
