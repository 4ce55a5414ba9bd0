/*
 * Asks the local player service for the account's characters and waits on the returned deferred.
 * It then writes the result into the target list value. Validation requires target to be a
 * reference, so the list lands in a value other actions can read.
 */
namespace EldeVia.Player
{
    using CAT;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Action for getting the list of characters for an account.
    /// </summary>
    [CATegory("Action/Player")]
	[CATDescription("Retrieves the list of characters for the logged in account.",
                    new string[] {"target: The character list to save the results to."})]
    public class GetCharactersAction : CATYieldAction
    {
        /// <summary>
        /// The character list to save the results to.
        /// </summary>
        public CharacterListValue target;

        /// <inheritdoc/>
        protected override IEnumerator DoAction(CATContext context)
        {
            Conductor conductor = Conductor.GetConductor();
            // With no conductor or player service the coroutine ends at once and target keeps its
            // old value.
            if (conductor == null) { yield break; }

            IPlayerService psvc = conductor.GetLocalServiceByInterface<IPlayerService>();
            if (psvc == null) { yield break; }

            Deferred dfrd = psvc.GetCharacters();
            // Yielding the deferred suspends the action until the lookup finishes, so result is
            // read only after it has been set.
            yield return dfrd;

            // The as cast turns a result that is not a List<Character> into null instead of
            // throwing.
            target.SetValue(context, dfrd.result as List<Character>);
        }

        /// <inheritdoc/>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            if (!target.IsReference)
            {
                results.Add(ValidationResult.Error(this, "target", "target must be a reference."));
            }

            return results;
        }
    }
}
