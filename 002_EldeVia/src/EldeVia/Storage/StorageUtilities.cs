/*
 * Builds storage keys for a StorageLevel by walking account, character, realm and area in that
 * order, stopping at the requested level. Global yields nothing. Each step adds its entry only
 * when the matching local service is found through the Conductor. The three methods share this
 * walk: one returns key names, one returns the current ID values, and one writes the values into a
 * state dictionary under those names. So names and values line up whenever the same services are
 * present.
 */
using System.Collections.Generic;

using EldeVia.Player;
using EldeVia.Realms;
using EldeVia.Areas;

namespace EldeVia.Storage
{
	public static class StorageUtilities
	{

		/// <summary>
		/// Returns names, not values. For example, Realm with player and realm services present
		/// gives accountID, characterID, realmID, while Global gives an empty list.
		/// </summary>
		public static List<string> GetGenericStorageKeys(StorageLevel storageLevel)
		{
			List<string> keys = new List<string>();

			if (storageLevel == StorageLevel.Global)
				return keys;

			var playerService = Conductor.GetConductor().GetLocalServiceByInterface<IPlayerService>();
			if (playerService != null)
				keys.Add("accountID");

			if (storageLevel == StorageLevel.Account)
				return keys;

			// Without a player service, both account and character names are skipped, yet the
			// level checks still end the walk at Account or Character.
			if (playerService != null)
				keys.Add("characterID");

			if (storageLevel == StorageLevel.Character)
				return keys;

			var realmService = Conductor.GetConductor().GetLocalServiceByInterface<IRealmService>();
			if (realmService != null)
				keys.Add("realmID");

			if (storageLevel == StorageLevel.Realm)
				return keys;

			var areaService = Conductor.GetConductor().GetLocalServiceByInterface<IAreaService>();
			if (areaService != null)
				keys.Add("areaID");

			return keys;
		}

		//NOTE: for future, may not work because realm and area services! currently assume sp architecture, which is fine
		public static List<string> GenerateGenericStorageKeys(StorageLevel storageLevel)
		{
			List<string> keys = new List<string>();

			if (storageLevel == StorageLevel.Global)
				return keys;

			var playerService = Conductor.GetConductor().GetLocalServiceByInterface<IPlayerService>();
			if (playerService != null)
				keys.Add(playerService.GetAccountID());

			if (storageLevel == StorageLevel.Account)
				return keys;

			if (playerService != null)
				keys.Add(playerService.GetCharacterID());

			if (storageLevel == StorageLevel.Character)
				return keys;

			var realmService = Conductor.GetConductor().GetLocalServiceByInterface<IRealmService>();
			if (realmService != null)
				keys.Add(realmService.GetRealmID());

			if (storageLevel == StorageLevel.Realm)
				return keys;

			var areaService = Conductor.GetConductor().GetLocalServiceByInterface<IAreaService>();
			if (areaService != null)
				keys.Add(areaService.GetAreaID());

			return keys;
		}

		//NOTE: for future, may not work because realm and area services! currently assume sp architecture, which is fine
		public static void AddGenericStorageKeys(StorageLevel storageLevel, Dictionary<string, object> state)
		{
			// Writes the same names as GetGenericStorageKeys, each holding the ID the service
			// reports, so the state can later be read by those key names.
			if (storageLevel == StorageLevel.Global)
				return;

			var playerService = Conductor.GetConductor().GetLocalServiceByInterface<IPlayerService>();
			if (playerService != null)
				state["accountID"] = playerService.GetAccountID();

			if (storageLevel == StorageLevel.Account)
				return;

			if (playerService != null)
				state["characterID"] = playerService.GetCharacterID();

			if (storageLevel == StorageLevel.Character)
				return;

			var realmService = Conductor.GetConductor().GetLocalServiceByInterface<IRealmService>();
			if (realmService != null)
				state["realmID"] = realmService.GetRealmID();

			if (storageLevel == StorageLevel.Realm)
				return;

			var areaService = Conductor.GetConductor().GetLocalServiceByInterface<IAreaService>();
			if (areaService != null)
				state["areaID"] = areaService.GetAreaID();
		}

	}
}
