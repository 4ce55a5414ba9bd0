/*
 * Switches the localization service to a locale ID read from the context, and does nothing when no
 * localization service is registered. Validation adds the check for that field to the base
 * results.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using EldeVia.Localization;

namespace EldeVia.Localization
{

	[CATegory("Action/Localization")]
	public class SetLocaleAction : CATInstantAction
	{
		public StringValue localeID;

		protected override void DoAction(CATContext context)
		{
			ILocalizationService ils = Conductor.GetConductor().GetLocalServiceByInterface<ILocalizationService>();
			string id = localeID.GetValue(context);

			if(ils == null){
				return;
			}

			ils.SetLocale(id);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();
			result.AddRange(ValidateField("localeID", localeID));
			return result;
		}
	}
}
