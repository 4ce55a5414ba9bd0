/*
 * A stored crystal bundle with an authored id, a crystal quantity and a CHI cost. Its JSON names
 * are shortened to "q" and "c". Authoring tools use the static methods to write a bundle
 * definition to a resource file as indented JSON, or to submit update and delete commands. The
 * Update method applies a submitted bundle to storage through the undo log, inserting a new row or
 * changing an existing one. Purchase submits a purchase command for this row.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Linq;
using Treatfighter.Commands;
using Treatfighter.Interfaces;
using Treatfighter.Utilities;
using static ChimaeraPlatform.Chimaera;

namespace TreatFighterCalculator.Models
{
    [Table("CrystalBundles")]
    public class CrystalBundle : AutoIncrementedTable, IAuthored
    {
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }
        [JsonProperty("q")]
        public int Quantity { get; set; }
        [JsonProperty("c")]
        public decimal CHICost { get; set; }


        public void Purchase()
        {
            // Passes the row Id, not AuthoredId, and sends CHICost along with the command.
            Command.Submit(TreatfighterCommand.PurchaseCrystals, Id, 0, CHICost);
        }

        public static void CreateAuthoredCrystalBundle(IAuthoredCrystalBundle authoredBundle, string filePath)
        {
            // Any exception during serialization or saving is logged and swallowed, so the caller
            // is not told that the file was not written.
            try
            {
                CrystalBundle bundle = new CrystalBundle
                {
                    AuthoredId = authoredBundle.AuthoredId,
                    Quantity = authoredBundle.Quantity,
                    CHICost = authoredBundle.CHICost
                };
                var json = JsonConvert.SerializeObject(bundle, Formatting.Indented);
                DataImporter.SaveResource(json, filePath);
            }
            catch (Exception e)
            {
                Logger.LogError($"CreateAuthoredCrystalBundle: {e}");
            }
        }
        public static void UpdateAuthoredCrystalBundle(IAuthoredCrystalBundle authoredBundle)
        {
            Logger.Log($"[UpdateAuthoredCrystalBundle] Updating crystal bundle! {authoredBundle.AuthoredId}");
            CrystalBundle bundle = new CrystalBundle
            {
                AuthoredId = authoredBundle.AuthoredId,
                Quantity = authoredBundle.Quantity,
                CHICost = authoredBundle.CHICost
            };
            // Builds a plain bundle from the authored interface and submits it instead of writing
            // storage directly.
            Command.Submit(TreatfighterCommand.UpdateCrystalBundle, bundle);
        }

        public static void DeleteAuthoredCrystalBundle(Guid bundleId)
        {
            Logger.Log($"[DeleteAuthoredCrystalBundle] Deleting crystal bundle  {bundleId}");
            Command.Submit(TreatfighterCommand.DeleteCrystalBundle, bundleId);
        }
        /// <summary>
        /// Matches on AuthoredId. If no row matches, the bundle is registered as added under this
        /// index and then inserted. If one matches, each field change goes through UndoLog.Do with
        /// the index, and the row is then saved.
        /// </summary>
        public static void Update(CrystalBundle authoredBundle, int index)
        {
            var bundle = StorageService.Single<CrystalBundle>(g => g.AuthoredId == authoredBundle.AuthoredId);
            if (bundle == null)
            {
                UndoLog.Added(authoredBundle, index);
                authoredBundle.Insert();
            }
            else
            {
                bundle.AuthoredId = authoredBundle.AuthoredId;
                UndoLog.Do(bundle, nameof(CrystalBundle.Quantity), authoredBundle.Quantity, index);
                UndoLog.Do(bundle, nameof(CrystalBundle.CHICost), authoredBundle.CHICost, index);
                bundle.Save();
            }
        }
    }
}
