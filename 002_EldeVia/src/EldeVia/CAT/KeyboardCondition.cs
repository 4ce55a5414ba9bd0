/*
 * Reads the current held state of one key, or of any key, and succeeds when that state matches the
 * chosen direction: Down for held, Up for not held. The state is read on every check rather than
 * at the moment of a press or a release. No targets are used.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// This condition determines if keyboard input occurred.
    /// </summary>
    [CATegory("Condition/Input")]
    [CATDescription("Checks to see if the specified key is being pressed in the specified direction.",
        new string[]
        {
            "anyInput: Overrides 'key' and accepts any keyboard or mouse input instead.",
            "key: The Key to check.",
            "direction: The direction the button is being pressed in to check."
        })]
    public class KeyboardCondition : CATCondition
    {
        [Tooltip("Overrides 'key' and accepts any input instead.")]
        public bool anyInput;

        [Tooltip("The Key to check.")]
        public KeyCodeValue key;

        [Tooltip("The direction the button is being pressed in to check.")]
        public PressTypeValue direction;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // Both values are resolved even when anyInput is set, and in that case the key is
            // ignored.
            var k = key.GetValue(context);
            var d = direction.GetValue(context);

            // Check for any input
            if (anyInput)
            {
                // anyKey also reports mouse buttons, so anyInput with Down succeeds while a mouse
                // button is held.
                if (Input.anyKey)
                {
                    if (d == PressType.Down)
                        return Deferred.Succeed(true);
                }
                else
                {
                    if (d == PressType.Up)
                        return Deferred.Succeed(true);
                }
            }
            else
            {
                // GetKey is true on every frame the key is held, so with Down the condition keeps
                // succeeding for as long as the key stays down, and with Up it succeeds on every
                // frame the key is not held.
                if (Input.GetKey(k))
                {
                    if (d == PressType.Down)
                        return Deferred.Succeed(true);
                }
                else
                {
                    if (d == PressType.Up)
                        return Deferred.Succeed(true);
                }
            }

            // Reached when the held state and the direction disagree.
            return Deferred.Succeed(false);
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("key"));
            results.AddRange(ValidateField("direction"));

            return results;
        }
    }
}
