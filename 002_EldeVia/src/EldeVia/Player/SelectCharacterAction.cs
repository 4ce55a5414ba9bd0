/*
 * Resolves the character value in the current context and hands it to the local player service's
 * SelectCharacter, waiting on the returned deferred. Validation rejects a null literal character,
 * while a referenced character is only resolved at run time.
 */
namespace EldeVia.Player
{
    using CAT;
    using CAT.Values;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Action for selecting character to play as
    /// </summary>
    [CATegory("Action/Player")]
	[CATDescription("Selects a character to play as.",
                    new string[] {"character: The character to select."})]
    public class SelectCharacterAction : CATYieldAction
    {
        /// <summary>
        /// The character to select.
        /// </summary>
        public CharacterValue character;

        /// <inheritdoc/>
        protected override IEnumerator DoAction(CATContext context)
        {
            Conductor conductor = Conductor.GetConductor();
            // Without a conductor or player service the action ends and the current selection is
            // left unchanged.
            if (conductor == null) { yield break; }

            IPlayerService psvc = conductor.GetLocalServiceByInterface<IPlayerService>();
            if (psvc == null) { yield break; }

            // PlayerService answers with an already succeeded deferred carrying the chosen
            // character, so this yield resumes without waiting on storage.
            yield return psvc.SelectCharacter(character.GetValue(context));
        }

        /// <inheritdoc/>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("character"));

            if (!character.IsReference && character.value == null)
            {
                results.Add(ValidationResult.Error(this, "character", "character must not be null."));
            }

            return results;
        }
    }
}
