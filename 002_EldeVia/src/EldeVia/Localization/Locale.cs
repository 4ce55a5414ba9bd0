/*
 * Stores ID-to-text pairs as an asset and builds a lookup dictionary from them on initialize; when
 * an ID repeats, the first pair wins. A lookup made before initialize, or for an unknown ID, logs
 * a message and returns the ID itself.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.Localization
{
	[CreateAssetMenu(fileName = "Localization", menuName = "CAT/Locale", order = 1)]
	public class Locale: ScriptableObject
	{
		public List<LocalizationPair> localizationPair;
		private Dictionary<string,string> locDict;
		
		public void initialize()
		{
			locDict = new Dictionary<string,string>();
			foreach(LocalizationPair lp in localizationPair)
			{
				if(!locDict.ContainsKey(lp.locID))
					locDict.Add(lp.locID,lp.locString);
			}
		}
		
		public string GetLocalizedString(string locID)
		{
			if(locDict == null)
			{
				Debug.LogError ("Locale has not been initialized.");
				return locID;
			}

			if(locDict.ContainsKey(locID))
			{
				return locDict[locID];
			}
			
			Debug.LogWarning("Locale does not contain a definition for "+locID);
			return locID;
		}
	}
}
