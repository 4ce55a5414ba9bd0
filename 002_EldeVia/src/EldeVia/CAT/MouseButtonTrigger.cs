using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Fires true on the chosen button's down or up edge and false when the held state no longer
	/// matches. Button numbers follow Unity's mouse buttons, where only 0 to 2 pass validation
	/// without a warning.
	/// </summary>
	[CATegory("Trigger/Input")]
	[CATDescription("Triggers if the chosen Mouse Button is pressed.", new string[] { "button: Which Mouse Button you want to Fire the Trigger.", "direction: The direction to press the chosen Button." })]
	public class MouseButtonTrigger : CATrigger
	{
		[Tooltip("Triggers if the chosen Mouse Button is pressed.")]
		public IntegerValue button;

		[Tooltip("The direction to press the chosen Button.")]
		public PressTypeValue direction;

		private CATContext cachedContext;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// Check and Update read values through this context, so it must be set before the
			// first Check runs.
			cachedContext = context;

			// The base is started first, so a fire from the start check reaches the callback.
			var result = base.StartListening(context, callback);
			if (checkOnStart)
			{
				Check();
			}

			return result;
		}

		private void Update()
		{
			if (IsListening)
			{
				Check();
			}
		}

		private void Check()
		{
			int btn = button.GetValue(cachedContext);
			PressType direction = this.direction.GetValue(cachedContext);

			// If a Mouse Button is pressed.
			if (Input.GetMouseButtonDown(btn))
			{
				// and the Trigger is not fired and the Mouse Button is set to PressType.Down.
				if (!triggered && direction == PressType.Down)
				{
					// then we fire the Trigger to true.
					Fire(true, new List<GameObject>());
				}
			}
			// Otherwise if the Mouse Button isn't pressed and is not held down
			else if (triggered && direction == PressType.Down && !Input.GetMouseButton(btn))
			{
				// Covers a release missed on the same frame as the press, so a Down trigger always
				// falls back to false once the button is no longer held.
				Fire(false, new List<GameObject>());
			}

			if (Input.GetMouseButtonUp(btn))
			{
				if (!triggered && direction == PressType.Up)
				{
					Fire(true, new List<GameObject>());
				}
			}
			else if (triggered && direction == PressType.Up && Input.GetMouseButton(btn))
			{
				// For Up, pressing the button again ends the fired state, so the trigger stays
				// true only between a release and the next press.
				Fire(false, new List<GameObject>());
			}
		}

		public override void StopListening()
		{
			base.StopListening();
			// Update skips Check once listening stops, so the cleared context is not read
			// afterwards.
			cachedContext = null;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("button"));
			results.AddRange(ValidateField("direction"));

			// If button hasn't been set yet (or is a reference) then validation will determine if the input is appropriate.
			if (!button.IsReference)
			{
				// Only a literal value can be checked here; a referenced value is resolved at
				// runtime and may still be out of range.
				if (button.value < 0 || button.value > 2)
				{
					results.Add(ValidationResult.Warning(this, "button", "Not a valid mouse button value, nothing will happen."));
				}
			}

			return results;
		}
	}
}
