using UnityEngine;

namespace EldeVia.Localization {
	/// <summary>
	/// Responsible for Localizing strings
	/// </summary>
	public interface ILocalizationService : IService
	{
		/// <summary>
		/// Sets the locale.
		/// </summary>
		/// <param name="loc">Locale to be set.</param>
		void SetLocale(string loc);

		/// <summary>
		/// Gets the locale.
		/// </summary>
		/// <returns>The locale id.</returns>
		string GetLocale();

		/// <summary>
		/// Gets the localized string.
		/// </summary>
		/// <returns>The localized string.</returns>
		/// <param name="id">Unique Identifier.</param>
		string GetLocalizedString(string id);
	}
}
