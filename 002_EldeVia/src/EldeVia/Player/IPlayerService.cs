using UnityEngine;

namespace EldeVia.Player
{
	/// <summary>
	/// LogIn, GetCharacters, CreateCharacter, DeleteCharacter and SelectCharacter complete through
	/// a Deferred, so their results arrive later. GetAccountID, GetCharacterID, GetAccount and
	/// GetCharacter return directly, with no Deferred.
	/// </summary>
	public interface IPlayerService : IService
	{

		/// <summary>
		/// Gets the account identifier.
		/// </summary>
		/// <returns>The account identifier.</returns>
		string GetAccountID();

		/// <summary>
		/// Gets the character identifier.
		/// </summary>
		/// <returns>The character identifier.</returns>
		string GetCharacterID();

        /// <summary>
        /// Gets the player account.
        /// </summary>
        /// <returns>The account.</returns>
        Account GetAccount();

		/// <summary>
		/// Gets the player character.
		/// </summary>
		/// <returns>The character.</returns>
		Character GetCharacter();

		/// <summary>
		/// Log the player in
		/// </summary>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		Deferred LogIn(string username, string password);

		/// <summary>
		/// Gets a player's characters for selection
		/// </summary>
		Deferred GetCharacters();

		/// <summary>
		/// Creates a character
		/// </summary>
		/// <param name="name">Name.</param>
		Deferred CreateCharacter(string name);

		/// <summary>
		/// Deletes a character
		/// </summary>
		/// <param name="character">Character.</param>
		Deferred DeleteCharacter(Character character);

		/// <summary>
		/// Selects a character
		/// </summary>
		/// <param name="character">Character.</param>
		Deferred SelectCharacter(Character character);
	}
}
