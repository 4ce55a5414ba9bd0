/*
 * Two instant actions that drive a TimerValue resolved through a ValueReference. One starts timing
 * and can optionally set a starting time; the other stops timing. When the reference does not
 * resolve to a TimerValue, both return without doing anything.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
	[CATDescription("Starts a Timer Value.",
		"timer: The timer to start.",
		"reset: Should the timer be reset to the startingTime?",
		"startingTime: The time the timer starts at."
		)]
	public class StartTimerAction : CATInstantAction
	{
		[Tooltip("The timer to start.")]
		public ValueReference timer;
		
		[Tooltip("Should the timer be reset to the startingTime?")]
		public BoolValue reset;
		
		[Tooltip("The time the timer starts at in seconds.")]
		public FloatValue startingTime;
		
		protected override void DoAction (CATContext context)
		{
			TimerValue timerValue = timer.GetValue(context) as TimerValue;
			
			if(timerValue == null)
			{
				return;
			}

			// Timing starts before the reset, so with reset true and startingTime 5 the timer is
			// running and then holds 5 seconds.
			timerValue.StartTiming(context);
			
			if(reset.GetValue(context))
			{
				timerValue.SetValue(context, startingTime.GetValue(context));
			}
		}

		public override System.Collections.Generic.List<ValidationResult> Validate ()
		{
			List<ValidationResult> results = base.Validate();
			
			results.AddRange(ValidateField("timer"));
			results.AddRange(ValidateField("reset"));
			results.AddRange(ValidateField("startingTime"));
			
			// Only a literal startingTime is checked, since a referenced one is resolved at run
			// time. The warning appears even when reset is off and the value would go unused.
			if(!startingTime.IsReference && startingTime.value <= 0)
			{
				results.Add(ValidationResult.Warning(this, "startingTime", "Time values should be greater than 0."));
			}
			
			return results;
		}
	}
	
    [CATegory("Action/Values")]
	[CATDescription("Stops a Timer Value.",
		"timer: The timer to stop."
		)]
	public class StopTimerAction : CATInstantAction
	{
		[Tooltip("The timer to stop.")]
		public ValueReference timer;
		
		protected override void DoAction (CATContext context)
		{
			TimerValue timerValue = timer.GetValue(context) as TimerValue;
			
			if(timerValue == null)
			{
				return;
			}

			timerValue.StopTiming(context);
		}

		public override System.Collections.Generic.List<ValidationResult> Validate ()
		{
			List<ValidationResult> results = base.Validate();
			
			results.AddRange(ValidateField("timer"));
			
			return results;
		}
	}
}
