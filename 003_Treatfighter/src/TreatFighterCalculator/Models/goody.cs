/*
 * Defines a goody both as a stored table row and as the JSON shape that authored content uses.
 * Purchase and the authored create, update and delete methods check or build data, then hand the
 * work on as a file write or a submitted command. GiveToPlayer and Update write straight to
 * storage. Update applies an authored change to storage: it matches rows on AuthoredId, then
 * either inserts a new row or sets the existing one field by field through UndoLog, passing the
 * caller's index along.
 */
namespace TreatFighterCalculator.Models
{
    using System;
    using ChimaeraPlatform;
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Storage;
    using Newtonsoft.Json;
    using SQLite;
    using Treatfighter.Commands;
    using Treatfighter.Interfaces;
    using Treatfighter.Models;
    using Treatfighter.Utilities;

    [Table("Goodies")]
    public class Goody : AutoIncrementedTable, INamed, IPurchasable, IGoody, IAuthored
    {
        /// <summary>
        /// Identifier from authored data, separate from the auto-incremented row Id; Update uses it
        /// to match an incoming goody to its stored row.
        /// </summary>
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }

        [JsonProperty("n")]
        public string Name { get; set; }

        [JsonProperty("d")]
        public string Description { get; set; }

        [JsonProperty("p")]
        public int Price { get; set; }

        [JsonProperty("t")]
        public GoodyType GoodyType { get; set; }

        [JsonProperty("u")]
        public int Uses { get; set; }

        [JsonProperty("r")]
        public float ReductionPercent { get; set; }
        
        /// <summary>
        /// Checks the current player's balance against Price first; if the balance is short it logs
        /// and returns without submitting, otherwise it submits the purchase with this row's Id,
        /// not AuthoredId.
        /// </summary>
        public void Purchase() 
        {
            if (!ChimaeraPlayer.Current.CheckBalance(this.Price))
            {
                Logger.Log("[PurchaseGoody] Player doesn't have enough crystals.");
                return;
            }

            Logger.Log($"[PurchaseGoody] Purchasing goody {this.Name}.");
            Command.Submit(TreatfighterCommand.PurchaseGoody, this.Id);
        }

        /// <summary>
        /// Inserts a new ownership row on every call, so two calls give the player two separate
        /// entries; PurchaseBlock records the block height at the time of the call.
        /// </summary>
        public void GiveToPlayer(ChimaeraPlayer player)
        {
            var ownedGoody = new OwnedGoody
            {
                InventoryId = player.Id,
                GoodyId = this.Id,
                PurchaseBlock = Chimaera.CurrentBlockHeight
            };

            ownedGoody.Insert();
        }

        /// <summary>
        /// Copies only the authored fields into a fresh Goody and writes it to filePath as indented
        /// JSON; any exception is logged and swallowed, so callers get no failure signal.
        /// </summary>
        public static void CreateAuthoredGoody(IGoody authoredGoody, string filePath)
        {
            try
            {
                var serializableGoody = new Goody
                {
                    AuthoredId = authoredGoody.AuthoredId,

                    Name = authoredGoody.Name,
                    Description = authoredGoody.Description,
                    Price = authoredGoody.Price,
                    GoodyType = authoredGoody.GoodyType,
                    Uses = authoredGoody.Uses,
                    ReductionPercent = authoredGoody.ReductionPercent
                };

                var jsonOutput = JsonConvert.SerializeObject(serializableGoody, Formatting.Indented);
                DataImporter.SaveResource(jsonOutput, filePath);
            }
            catch (Exception e)
            {
                Logger.LogError($"CreateAuthoredGoody: {e}");
            }
        }

        /// <summary>
        /// Builds the same field copy as CreateAuthoredGoody but submits it as a command instead of
        /// writing a file.
        /// </summary>
        public static void UpdateAuthoredGoody(IGoody authoredGoody)
        {
            Logger.Log("[UpdateAuthoredGoody] Updating goody! " + authoredGoody.Name);

            var serializableGoody = new Goody
            {
                AuthoredId = authoredGoody.AuthoredId,

                Name = authoredGoody.Name,
                Description = authoredGoody.Description,
                Price = authoredGoody.Price,
                GoodyType = authoredGoody.GoodyType,
                Uses = authoredGoody.Uses,
                ReductionPercent = authoredGoody.ReductionPercent
            };

            Command.Submit(TreatfighterCommand.UpdateGoody, serializableGoody);
        }

        public static void DeleteAuthoredGoody(Guid goodyId)
        {
            Logger.Log($"[DeleteAuthoredGoody] Deleting Goody  {goodyId}");
            Command.Submit(TreatfighterCommand.DeleteGoody, goodyId);
        }

        public static void Update(Goody authoredGoody, int index)
        {
            // Matching is by AuthoredId, so the incoming goody's own row Id plays no part.
            var goody = StorageService.Single<Goody>(g => g.AuthoredId == authoredGoody.AuthoredId);

            if (goody == null)
            {
                goody = new Goody()
                {
                    AuthoredId = authoredGoody.AuthoredId,
    
                    Name = authoredGoody.Name,
                    Description = authoredGoody.Description,
                    Price = authoredGoody.Price,
                    GoodyType = authoredGoody.GoodyType,
                    Uses = authoredGoody.Uses,
                    ReductionPercent = authoredGoody.ReductionPercent
                };
    
                UndoLog.Added(goody, index);
                goody.Insert();
            }
            else
            {
                goody.AuthoredId = authoredGoody.AuthoredId;
                
                UndoLog.Do(goody, nameof(goody.Name), authoredGoody.Name, index);
                UndoLog.Do(goody, nameof(goody.Description), authoredGoody.Description, index);
                UndoLog.Do(goody, nameof(goody.Price), authoredGoody.Price, index);
                // GoodyType is passed as its integer value rather than as the enum.
                UndoLog.Do(goody, nameof(goody.GoodyType), (int)authoredGoody.GoodyType, index);
                UndoLog.Do(goody, nameof(goody.Uses), authoredGoody.Uses, index);
                UndoLog.Do(goody, nameof(goody.ReductionPercent), authoredGoody.ReductionPercent, index);

                // The row is saved once, after all six field changes have gone through UndoLog.
                goody.Save();
            }
        }
    }
}
