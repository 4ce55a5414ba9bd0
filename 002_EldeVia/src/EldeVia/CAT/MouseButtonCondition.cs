/*
 * Tests whether a mouse button is currently held and succeeds when that matches the direction,
 * Down for held and Up for not held. The Any choice also accepts the left, right or middle button.
 * No targets are used.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// This condition determines if mouse input occurred.
    /// </summary>
    [CATegory("Condition/Input")]
    [CATDescription("Checks to see if the specified Mouse Button is being pressed in a specified direction.",
        new string[]
        {
            "mouseButton: The Mouse Button to check.",
            "direction: The direction the button is being pressed in to check."
        })]
    public class MouseButtonCondition : CATCondition
    {
        [Tooltip("The Mouse Button to check.")]
        public MouseButtonValue mouseButton;

        [Tooltip("The direction the button is being pressed in to check.")]
        public PressTypeValue direction;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            var button = (int)mouseButton.GetValue(context);
            // The enum value is cast to an int and used as Unity's button index; for Any, buttons
            // 0, 1 and 2 are also tried, so holding the right button satisfies Any.
            if (Input.GetMouseButton(button) || (mouseButton.GetValue(context) == MouseButton.Any && (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))))
            {
                if (direction.GetValue(context) == PressType.Down)
                    return Deferred.Succeed(true);
            }
            else
            {
                // With Up, the condition succeeds on every check where no matching button is held.
                if (direction.GetValue(context) == PressType.Up)
                    return Deferred.Succeed(true);
            }

            return Deferred.Succeed(false);
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("mouseButton"));
            results.AddRange(ValidateField("direction"));

            return results;
        }
    }
}
