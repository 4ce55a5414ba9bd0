/*
 * Coroutine action that resolves character and asks the player service to delete it, yielding the
 * returned Deferred. If the conductor or the service is missing, it ends without a message.
 * Validate rejects a null literal character.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Player
{
    [CATegory("Action/Player"),
        CATDescription("Deletes a new character from the logged in account.", "character: The character to delete.")]
    public class DeleteCharacterAction : CATYieldAction
    {
        public CharacterValue character;

        protected override IEnumerator DoAction(CATContext context)
        {
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                yield break;
            }
            IPlayerService psvc = conductor.GetLocalServiceByInterface<IPlayerService>();
            if (psvc == null)
            {
                yield break;
            }
            // The Deferred's result is not inspected, so a failed deletion is not reported here.
            yield return psvc.DeleteCharacter(character.GetValue(context));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> problems = base.Validate();
            problems.AddRange(ValidateField("character"));
            if (!character.IsReference && character.value == null)
            {
                problems.Add(ValidationResult.Error(this, "character", "character must not be null."));
            }
            return problems;
        }
    }
}
