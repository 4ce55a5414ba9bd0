/*
 * Writes a target's first position into a Vector3 value and can restore the previous value when
 * stopped. Run records the old value and sets the new one. Without revertOnStop it then stops at
 * once and counts as instant. With revertOnStop it keeps running and remembers the context, so
 * Stop can write the old value back through it.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
    [CATDescription("Sets a Vector3 Value to a target.",
		"value: The Vector3 to set.",
		"target: The object to set the value on.",
		"revertOnStop: When the action stops, do you want to set the previous Vector3 value back onto the target?"
		)]
    public class SetVector3ValueFromTargetAction : CATAction
    {
		[Tooltip("The GameObject to set.")]
		public Vector3Value value;
		
		[Tooltip("The object to set the value on.")]
		public CATargetPosition target;

		[Tooltip("When the action stops, do you want to set the previous GameObjct value back onto the target?")]
		public bool revertOnStop = false;

		/// <summary>
		/// The pre-Run value and the context it was read through; these are used only while the
		/// action runs with revertOnStop.
		/// </summary>
		private Vector3 originalValue;
		private CATContext originalContext;
		
		public override bool IsContinuous
		{
			get { return revertOnStop; }
		}
		
		public override bool IsInstant
		{
			get { return !revertOnStop; }
		}
		
		public override Deferred Run(CATContext context)
		{
			// A repeated Run while running returns the current Deferred without reading or setting
			// the value again.
			if(IsRunning)
			{
				return base.Run (context);
			}

			var retVal = base.Run(context);
			originalValue = value.GetValue(context);
			value.SetValue(context, target.FirstPosition(context));
			
			if(!revertOnStop)
			{
				Stop();
			}
			else
			{
				originalContext = context;
			}
			
			return retVal;
		}

		public override bool Stop ()
		{
			if(!IsRunning)
			{
				return false;
			}
			
			// Restoring uses the stored context because Stop receives none. Clearing it afterwards
			// drops the reference until the next run.
			if(revertOnStop)
			{
				value.SetValue(originalContext, originalValue);
				originalContext = null;
			}
			
			return base.Stop();
		}

		public override System.Collections.Generic.List<ValidationResult> Validate ()
		{
			List<ValidationResult> results = base.Validate();
			
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("value"));
			
			// A target of type None still passes field validation, so it gets its own
			// warning.
			if(target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			
			return results;
		}
	}
}
