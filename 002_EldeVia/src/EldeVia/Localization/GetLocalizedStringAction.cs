/*
 * Translates a localization ID resolved from the context through the Conductor's localization
 * service and writes the result into the target string value. If no localization service is
 * registered, the target is left unchanged.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using EldeVia.Localization;

namespace EldeVia.Localization
{

	[CATegory("Action/Localization")]
	public class GetLocalizedStringAction : CATInstantAction
	{
		public StringValue localizationID;
		public StringValue target;

		protected override void DoAction(CATContext context)
		{
			ILocalizationService ils = Conductor.GetConductor().GetLocalServiceByInterface<ILocalizationService>();
			string id = localizationID.GetValue(context);

			if(ils == null){
				return;
			}

			target.SetValue(context, (ils.GetLocalizedString(id)));
		}

		/// <summary>
		/// Adds the checks for both fields to the base validation results.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();
			result.AddRange(ValidateField("localizationID", localizationID));
			result.AddRange(ValidateField("target", target));
			return result;
		}
	}
}
