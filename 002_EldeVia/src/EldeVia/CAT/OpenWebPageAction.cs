/*
 * Opens the URL taken from the context through Application.OpenURL as an instant action.
 * Validation warns only for a literal string that Uri.IsWellFormedUriString rejects as both
 * relative and absolute.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Events;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATDescription("Opens a URL in a browser.",
		"url: The URL to go to.")]
	public class OpenWebPageAction : CATInstantAction {
		[Tooltip("The URL to go to.")]
		public StringValue url;

		protected override void DoAction(CATContext context) {
			Application.OpenURL(this.url.GetValue(context));
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();

			results.AddRange(this.ValidateField("url"));
			
			if (url.IsReference == false && Uri.IsWellFormedUriString(url.value, UriKind.RelativeOrAbsolute) == false) {
				results.Add(ValidationResult.Warning(this, "url", "URL may be invalid."));
			}

			return results;
		}
	}
}
