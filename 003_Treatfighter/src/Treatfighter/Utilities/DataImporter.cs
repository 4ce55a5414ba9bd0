/*
 * Moves authored JSON between the calculator's .resx resource files and local storage.
 * SaveResource merges one JSON entry into the resx named after the file's directory, and
 * PurgeResourceFiles deletes a fixed list of category files. InsertIntoDatabase reads a category's
 * embedded resource set and routes each entry to an importer for that type. Most importers
 * deserialize an Authored type, call that type's Update with index 0, and log their own errors as
 * warnings. Rewards tables first import any referenced tables that are not stored yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using TreatFighterCalculator.Models;
using Treatfighter.Activities;
using Newtonsoft.Json;
using Treatfighter.Models;


namespace Treatfighter.Utilities
{
	public static class DataImporter
	{
		#region Methods: Public

		/// <summary>
		/// Starts from the running assembly's directory and climbs five levels to the calculator's
		/// Resources folder. The result keeps its trailing separator, so callers append a file name
		/// directly.
		/// </summary>
		public static String ResourcesPath
		{
            get 
			{
                String assyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.GetFullPath(Path.Combine(assyDir, "../../../../../calculator/TreatFighterCalculator/TreatFighterCalculator/Resources/"));
			}
		}

		/// <summary>
		/// For example, filePath ".../ExpeditionBlueprint/Desert.json" writes the entry "Desert"
		/// into ResourcesPath + "ExpeditionBlueprint.resx".
		/// </summary>
		public static void SaveResource(String json, String filePath)
		{
            var file = new FileInfo(filePath);
			String dir = (String.Format("{0}{1}.resx", ResourcesPath, file.Directory.Name));

            try
            {
                // For an existing file, every entry is read into resourceMap and the whole set is
                // written back with the new entry merged in.
                if (File.Exists(dir))
                {
                    var writer = new ResXResourceWriter(dir);
                    var reader = new ResXResourceReader(dir);
                    Dictionary<String, String> resourceMap = new Dictionary<String, String>();

                    try
                    {
                        foreach (DictionaryEntry entry in reader)
                        {
                            // When a key repeats, the first value read is kept.
                            if (!resourceMap.ContainsKey(entry.Key.ToString()))
                                resourceMap.Add(entry.Key.ToString(), entry.Value.ToString());
                        }

                        // Assigns by key, so saving the same file name again replaces that entry
                        // instead of adding a duplicate.
                        resourceMap[System.IO.Path.GetFileNameWithoutExtension(file.Name)] = json;

                        foreach (KeyValuePair<String, String> resource in resourceMap)
                        {
                            writer.AddResource(resource.Key, resource.Value);
                        }

                        writer.Generate();
                        writer.Close();
                    }
                    catch (Exception ex) { ChimaeraPlatform.Logger.LogError(String.Format("SaveResource: {0}", ex)); }
                }
                else
                {
                    // A new file holds just this one entry; it is written when the using block
                    // disposes the writer.
                    using (ResXResourceWriter writer = new ResXResourceWriter(dir))
                    {
                        writer.AddResource(System.IO.Path.GetFileNameWithoutExtension(file.Name), json);
                    }
                }
            }
            catch (Exception ex) { ChimaeraPlatform.Logger.LogError(String.Format("SaveResource: {0}", ex)); }
		}
		
		/// <summary>
		/// Deletes the resx file for each listed category. A file that does not exist is skipped,
		/// and a failed delete is logged so the other categories still run.
		/// </summary>
		public static void PurgeResourceFiles()
		{
			Purge(ResourceCategory.ActivityRewardsTable);
			Purge(ResourceCategory.Animation);
			Purge(ResourceCategory.Candy);
			Purge(ResourceCategory.CrystalBundle);
			Purge(ResourceCategory.ExpeditionBlueprint);
			Purge(ResourceCategory.FighterMoveBlueprint);
			Purge(ResourceCategory.FighterName);
			Purge(ResourceCategory.FighterType);
			Purge(ResourceCategory.Goody);
			Purge(ResourceCategory.GoodyBundle);
            Purge(ResourceCategory.Recipe);
            Purge(ResourceCategory.SweetenerBlueprint);
			Purge(ResourceCategory.TournamentBlueprint);
		}

		private static void Purge(ResourceCategory cat)
		{
            try
            {
                // Uses the same naming as SaveResource, so a category's enum name must match the
                // directory name used when saving.
                String filePath = (String.Format("{0}{1}.resx", ResourcesPath, cat));

                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (Exception ex) { ChimaeraPlatform.Logger.LogError(String.Format("Purge: {0}", ex)); }
		}

		/// <summary>
		/// The embedded resource base name comes from the category's enum name. A missing resource
		/// set, or any other error outside the per-type importers, ends in the outer catch, which
		/// logs it and imports nothing more for that category.
		/// </summary>
		public static void InsertIntoDatabase<T>(ResourceCategory cat) where T : IStorable
		{
            try
            {
                ResourceManager rm = new ResourceManager((String.Format("TreatFighterCalculator.Resources.{0}", cat)), Assembly.GetExecutingAssembly());

                ResourceSet records = rm.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true);

                foreach (DictionaryEntry res in records)
                {
                    String json = res.Value.ToString();
                    // The category picks the importer. T is used only by the default branch, which
                    // deserializes straight into T and inserts it without checking for an existing
                    // record.
                    switch (cat)
                    {
                        case ResourceCategory.FighterMoveBlueprint:
                            InsertFighterMove(json);
                            break;
                        case ResourceCategory.ExpeditionBlueprint:
                            InsertExpeditions(json);
                            break;
                        case ResourceCategory.TournamentBlueprint:
                            InsertTournaments(json);
                            break;
                        case ResourceCategory.GoodyBundle:
                            InsertGoodieBundle(json);
                            break;
                        case ResourceCategory.SweetenerBlueprint:
                            InsertSweetener(json);
                            break;
                        case ResourceCategory.FighterType:
                            InsertFighterType(json);
                            break;
                        case ResourceCategory.ActivityRewardsTable:
                            // Rewards tables also receive the whole record set so that they can
                            // find the tables they reference.
                            InsertRewardsTable(json, records);
                            break;
                        case ResourceCategory.Recipe:
                            InsertRecipe(json);
                            break;
                        default:
                            InsertSeedRecord<T>(json);
                            break;
                    }
                }
            }
            catch (Exception ex) { ChimaeraPlatform.Logger.LogError(String.Format("InsertIntoDatabase: {0}", ex)); }
		}

		private static void InsertSeedRecord<T>(string json) where T : IStorable
		{
			try
			{
				var record = JsonConvert.DeserializeObject<T>(json);
				StorageService.Insert(record, false);
			}
			catch (Exception ex){ ChimaeraPlatform.Logger.LogWarning(String.Format("InsertSeedRecord {0}", ex)); }
		}

		private static void InsertFighterMove(string json)
		{
			try
			{
				var move = JsonConvert.DeserializeObject<AuthoredFighterMoveBlueprint>(json);
				FighterMoveBlueprint.Update(move, 0);
			}
			catch (Exception ex){ ChimaeraPlatform.Logger.LogWarning(String.Format("InsertFighterMove {0}", ex)); }
		}

		private static void InsertExpeditions(string json)
		{
			try
			{
				AuthoredExpedition expedition = JsonConvert.DeserializeObject<AuthoredExpedition>(json);
				ExpeditionBlueprint.Update(expedition, 0);
			}
			catch (Exception ex){ ChimaeraPlatform.Logger.LogWarning(String.Format("InsertExpeditions {0}", ex)); }
		}

		private static void InsertTournaments(string json)
		{
			try
			{
                AuthoredTournament tourny = JsonConvert.DeserializeObject<AuthoredTournament>(json);
                TournamentBlueprint.Update(tourny, 0);
			}
			catch (Exception ex){ ChimaeraPlatform.Logger.LogWarning(String.Format("InsertTournaments {0}", ex)); }
		}

		private static void InsertGoodieBundle(string json)
		{
			try
			{
                AuthoredGoodyBundle bundle = JsonConvert.DeserializeObject<AuthoredGoodyBundle>(json);
                GoodyBundle.Update(bundle, 0);
			}
			catch (Exception ex){ ChimaeraPlatform.Logger.LogWarning(String.Format("InsertGoodieBundle {0}", ex)); }
		}

		private static void InsertRewardsTable(string json, ResourceSet recordSet)
		{
			try
			{
				var table = JsonConvert.DeserializeObject<AuthoredActivityRewardsTable>(json);
                // For each List reward whose referenced table is not stored yet, the same resource
                // set is searched for it and that table is imported first, recursively. This
                // happens before ActivityRewardsTable.Update runs for the current table.
                foreach (AuthoredActivityReward ar in table.Rewards)
                {
                    if (ar.Type == RewardType.List)
                    {
                        ActivityRewardsTable listTable = StorageService.Single<ActivityRewardsTable>(arr => arr.AuthoredId == ar.ListTableId, false, false);
                        if (listTable == null)
                        {
                            ChimaeraPlatform.Logger.Log("[ActivityRewardTable] Found dependency in " + table.Name);
                            // Every entry is deserialized just to compare its AuthoredId, so each
                            // unresolved reference costs a full pass over the set.
                            foreach (DictionaryEntry res in recordSet)
                            {
                                String json2 = res.Value.ToString();
                                AuthoredActivityRewardsTable table2 = JsonConvert.DeserializeObject<AuthoredActivityRewardsTable>(json2);
                                if (table2.AuthoredId == ar.ListTableId)
                                {
                                    ChimaeraPlatform.Logger.Log("[ActivityRewardTable] Found dependency target " + table2.Name);
                                    InsertRewardsTable(json2, recordSet);
                                }
                            }
                        }
                    }
                }

                ActivityRewardsTable.Update(table, 0);
			}
			catch (Exception ex){ ChimaeraPlatform.Logger.LogWarning(String.Format("InsertRewardsTable {0}", ex)); }
		}

		private static void InsertSweetener(string json)
		{
			try
			{
				var record = JsonConvert.DeserializeObject<AuthoredSweetener>(json);
				SweetenerBlueprint.Update(record, 0);
			}
			catch (Exception ex){ ChimaeraPlatform.Logger.LogWarning(String.Format("InsertSweetener {0}", ex)); }
		}

        /// <summary>
        /// Unlike the other importers, this one deserializes before its try. A malformed recipe
        /// therefore reaches InsertIntoDatabase's catch and ends the loop over the remaining
        /// entries. The inner try covers only Update, so its warning can include the recipe's name.
        /// </summary>
        private static void InsertRecipe(string json)
        {
            var record = JsonConvert.DeserializeObject<CraftedRecipe>(json);
            try
            {
                Recipe.Update(record, 0);
            }
            catch (Exception ex) { ChimaeraPlatform.Logger.LogWarning(String.Format("InsertRecipe - Recipe Name: {0} {1}", record.Name, ex)); }
        }

        private static void InsertFighterType(string json)
        {
            try
            {
                var record = JsonConvert.DeserializeObject<AuthoredFighterType>(json);
                FighterType.Update(record, 0);
            }
            catch (Exception ex) { ChimaeraPlatform.Logger.LogWarning(String.Format("InsertFighterType {0}", ex)); }
        }
		#endregion Methods

	}
}
