using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
	/// <summary>
	/// Picks a random string from a list and sets it to the targeted value.
	/// </summary>
	[CATegory("Action/Random")]
	[CATDescription("Picks a random string from a list and sets it to the targeted value.",
					"target: The value to set the random string to.",
					"gameObjects: The List of GameObjects to randomly pick from.",
					"revertOnStop: Saves the target value and resets it to the target if the Action " +
					"stops."
					)]
	public class SetRandomStringAction : CATAction
	{
		/// <value>The value to set the random GameObject to.</value>
		[Tooltip("The value to set the random GameObject to.")]
		[FormerlySerializedAs("target")]
		public Values.StringValue targetValue = new Values.StringValue(CATargetType.Owner);
		/// <value>The List of GameObjects to randomly pick from.</value>
		[Tooltip("The List of GameObjects to randomly pick from.")]
		public Values.StringListValue strings;
		/// <value>Saves the target value and resets it to the target if the Action stops.</value>
		[Tooltip("Saves the target value and resets it to the target if the Action stops.")]
		public bool revertOnStop;

		private CATContext originalContext;
		private string originalValue;

		public override bool IsContinuous
		{
			get
			{
				return revertOnStop;
			}
		}

		public override bool IsInstant
		{
			get
			{
				return !revertOnStop;
			}
		}

		/// <summary>
		/// Same run and revert flow as the float action, plus checks for an empty list and a null
		/// target.
		/// </summary>
		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);
			List<string> strings = this.strings.GetValue(context);
			var curValue = targetValue.GetValue(context);
			// Both checks run before anything is saved, so a failed run leaves the target
			// unchanged and ends without a revert.
			if(strings == null || strings.Count == 0)
			{
				Debug.LogError("Cannot pull a random string from a null or empty List.", this);
				base.Stop();
				return deferred;
			}
			// A null current value is rejected, so this action never sets a target that holds
			// null.
			if(curValue == null)
			{
				Debug.LogError("Cannot set a random string to a null target", this);
				base.Stop();
				return deferred;
			}

			this.originalValue = curValue;
			// The max is excluded, so indices run from 0 to Count-1.
			string newString = strings[Random.Range(0, strings.Count)];
			targetValue.SetValue(context, newString);
            if (!revertOnStop)
            {
                Stop();
            }
            else
            {
                this.originalContext = context;
            }
            return deferred;
		}
		
		public override bool Stop()
		{
			if (!IsRunning)
			{
				return false;
			}

			if (revertOnStop)
			{
				targetValue.SetValue(this.originalContext, this.originalValue);
				this.originalContext = null;
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var result = base.Validate();
			result.AddRange(ValidateField("target"));
			result.AddRange(ValidateField("strings"));

			if(!targetValue.IsReference)
			{
				result.Add(ValidationResult.Error(this, "target", "Target must be a reference or nothing will happen."));
			}

			if(!strings.IsReference)
			{
				if(strings.value == null || strings.value.Count == 0)
				{
					result.Add(ValidationResult.Error(this, "strings", "Strings List cannot be null or empty."));
				}
			}

			return result;
		}
	}
}
