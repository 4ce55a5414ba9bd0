/*
 * Treats the stored string as a localization ID and returns its translation from the Conductor's
 * localization service. A null or empty ID comes back unchanged, without reaching the service.
 */
using EldeVia.Localization;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    public class LocalizedStringValueComponent: StringValueComponent
    {

        public override string GetValue(CATContext context)
        {
            return GetLocalizedString(value);
        }

        private string GetLocalizedString(string id)
        {
            if(!string.IsNullOrEmpty(id)){
                ILocalizationService ils = Conductor.instance.GetLocalServiceByInterface<ILocalizationService>();
				return ils.GetLocalizedString(id);
			}
            return id;
        }
    }
}
