/*
 * Keeps the current account and character in public fields and hands them out through the player
 * service interface. Listing, creating and deleting characters go through the local storage
 * service with account-level generic keys. Once stored, a create or delete also updates the stored
 * character list and fires the global CharactersChanged event. Selecting only swaps the character
 * field between the BeforeSelectCharacter and OnSelectCharacter events, the second of which
 * SelectCharacterTrigger listens for.
 */
namespace EldeVia.Player
{
    using CAT;
    using CAT.Values;
    using System;
    using System.Collections.Generic;
    using EldeVia.Storage;
    using UnityEngine;

    /// <summary>
    /// Generic player service that uses simple storage methods.
    /// </summary>
    public class PlayerService : ServiceBehaviour, IPlayerService
    {
        /// <summary>
        /// The current account.
        /// </summary>
        public Account account;

        /// <summary>
        /// The current character.
        /// </summary>
        public Character character;

        /// <inheritdoc/>
        public void Initialize(Conductor conductor)
        {
        }

        /// <inheritdoc/>
        public Deferred Stop()
        {
            return null;
        }

        /// <inheritdoc/>
        public string GetAccountID()
        {
            // The username serves as the account ID, so the logged-in condition and trigger treat
            // a non-empty username as logged in.
            return account.username;
        }

        /// <inheritdoc/>
        public string GetCharacterID()
        {
            // The character name serves as the character ID that the selected-character condition
            // and trigger test for emptiness.
            return character.name;
        }

        /// <inheritdoc/>
        public Account GetAccount()
        {
            return account;
        }

        /// <inheritdoc/>
        public Character GetCharacter()
        {
            return character;
        }

        /// <inheritdoc/>
        public Deferred LogIn(string username, string password)
        {
            throw new NotImplementedException("Log In is not supported in this IPlayerService implementation.");
        }

        /// <inheritdoc/>
        public Deferred GetCharacters()
        {
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                // Without storage the list holds only the current character field, which can be
                // null.
                return Deferred.Succeed(new List<Character>() { character });
            }

            IStorageService ss = conductor.GetLocalServiceByInterface<IStorageService>();
            if (ss == null)
            {
                return Deferred.Succeed(new List<Character>() { character });
            }

            // Only account-level generic keys are passed, so LoadList gathers every character
            // stored under the current account. Character.Load appends a name to these same keys
            // to fetch a single character.
            List<string> keys = StorageUtilities.GenerateGenericStorageKeys(StorageLevel.Account);

            return ss.LoadList<Character>(keys, null, null);
        }

        /// <inheritdoc/>
        public Deferred CreateCharacter(string name)
        {
            // Character.Save stores the new character under the current account, and its GetState
            // fills in a generated GUID name when name is null or empty.
            Character charac = new Character { name = name };

            // After the save completes, the character joins the account's list, CharactersChanged
            // fires, and the new character is passed on as the result.
            return charac.Save().AddCallback((res, args) =>
            {
                Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>().UpdateListItem(charac);
                CATEventManager.FireGlobalEvent(this.gameObject, "CharactersChanged", null);

                return charac;
            });
        }

        /// <inheritdoc/>
        public Deferred DeleteCharacter(Character character)
        {
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return Deferred.Succeed(new List<Character>() { character });
            }

            IStorageService ss = conductor.GetLocalServiceByInterface<IStorageService>();
            if (ss == null)
            {
                return Deferred.Succeed(new List<Character>() { character });
            }

            // The selection is cleared only when the deleted character is the current one,
            // compared by reference.
            if (this.character == character)
            {
                this.character = null;
            }

            return ss.Delete(character).AddCallback((res, args) =>
            {
                // After storage deletes the record, the character is also removed from the stored
                // list and CharactersChanged fires; the delete's own result is passed through.
                ss.DeleteListItem(character);
                CATEventManager.FireGlobalEvent(this.gameObject, "CharactersChanged", null);

                return res;
            });
        }

        /// <inheritdoc/>
        public Deferred SelectCharacter(Character character)
        {
            // BeforeSelectCharacter is fired before the field changes and OnSelectCharacter after
            // it, and both carry the newly chosen character.
            CATEventManager.FireGlobalEvent(this.gameObject, "BeforeSelectCharacter", character);

            this.character = character;

            CATEventManager.FireGlobalEvent(this.gameObject, "OnSelectCharacter", character);

            return Deferred.Succeed(character);
        }
    }
}
