/*
 * Serves translated strings from the current Locale, which is chosen by ID from a
 * LocaleCollection. Initialize runs when the Conductor registers the service; it builds the
 * collection and selects "en". SetLocale stores the ID even when no Locale is found, which leaves
 * currentLocale null. Without a current Locale, a lookup logs a warning and returns an empty
 * string, whereas Locale returns the ID.
 */
using UnityEngine;

namespace EldeVia.Localization
{
	public class LocalizationService : ServiceBehaviour, ILocalizationService {
        public LocaleCollection localesCollection;

        private string localeID;
        private Locale currentLocale;

        public void SetLocale(string loc)
		{
			localeID = loc;
            if(localesCollection){
                currentLocale = localesCollection.GetLocale(localeID);
            }else{
                Debug.LogError("LocaleCollection is not configured.");
            }
		}
		
		public string GetLocale()
		{
			return localeID;
		}
		
		public string GetLocalizedString(string id)
		{
            if(currentLocale){
                return currentLocale.GetLocalizedString(id);
            }else{
                Debug.LogWarning("Locale for " + localeID + " is not set");
                return string.Empty;
            }
		}

        public void Initialize(Conductor conductor){
            if(localesCollection){
                localesCollection.initialize();
            }
            SetLocale("en");
        }

		public Deferred Stop(){
			return Deferred.Succeed(true);
		}

	}
}
