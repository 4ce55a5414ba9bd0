/*
 * Maps locale IDs to Locale assets and initializes each referenced Locale while building the
 * dictionary. Entries with no Locale assigned are skipped with a warning. A repeated ID keeps the
 * first Locale, although the later ones are still initialized. GetLocale logs an error and returns
 * null when called before initialize or for an unknown ID.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.Localization
{
	[CreateAssetMenu(fileName = "Localization", menuName = "CAT/Locale Collection", order = 1)]
	public class LocaleCollection : ScriptableObject {
		public List<LocalePair> localizationPair;
        private Dictionary<string, Locale> locPair;

		public void initialize(){
            locPair = new Dictionary<string, Locale>();
            foreach(LocalePair lp in localizationPair){
                if(lp.locale){
                    lp.locale.initialize();
                    if(locPair.ContainsKey(lp.localeID) == false){
                        locPair.Add(lp.localeID, lp.locale);
                    }
                }else{
					Debug.LogWarning("Locale for " + lp.localeID + " is not set. Ignoring.");
				}
			}
		}

        public Locale GetLocale(string localeID){
            if(locPair == null){
                Debug.LogError ("LocaleCollection has not been initialized.");
                return null;
            }

            if(locPair.ContainsKey(localeID)){
                return locPair[localeID];
            }

            Debug.LogError ("LocaleCollection does not contains Locale for "+localeID);
            return null;
        }
	}
}
