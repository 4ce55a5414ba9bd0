/*
 * Coroutine action that asks the player service to create a character with the given name. It
 * waits on the returned Deferred and stores its result in saveTo. If the conductor or the service
 * is missing, it ends without a message and saveTo is left unchanged. Validate rejects an empty
 * literal name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Player
{
    [CATegory("Action/Player"),
        CATDescription("Creates a new character for the logged in account.", "characterName: Name of the new character.", "saveTo: An optional value to save the newly created character to.")]
    public class CreateCharacterAction : CATYieldAction
    {
        public StringValue characterName;
        public CharacterValue saveTo;

        protected override IEnumerator DoAction(CATContext context)
        {
            Conductor conductor = Conductor.GetConductor();
            if(conductor == null)
            {
                yield break;
            }
            IPlayerService psvc = conductor.GetLocalServiceByInterface<IPlayerService>();
            if(psvc == null)
            {
                yield break;
            }
            Deferred dfrd = psvc.CreateCharacter(characterName.GetValue(context));
            yield return dfrd;
            // The as-cast stores null when the result is not a Character.
            saveTo.SetValue(context, dfrd.result as Character);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> problems = base.Validate();
            problems.AddRange(ValidateField("characterName"));
            problems.AddRange(ValidateField("saveTo"));
            // A referenced name is resolved only at run time, so emptiness can be checked only for
            // a literal.
            if (!characterName.IsReference && string.IsNullOrEmpty(characterName.value))
            {
                problems.Add(ValidationResult.Error(this, "characterName", "characterName must not be empty."));
            }
            return problems;
        }
    }
}
