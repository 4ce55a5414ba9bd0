/*
 * Abstract condition whose subclasses implement DoCheck. Check appends a callback that casts
 * DoCheck's result to bool and inverts it when negate evaluates true in the given context.
 * Validation warns when the condition has no parent.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{	
	[CATegory("Condition")]
	[CATAllowSubObjects]
	public abstract class CATCondition : CATComponent
	{
		[Tooltip("If true, the value will be negated before checking.")]
		public BoolValue negate;
		
		protected CATCondition()
		{
			
		}

		#region Checking
		protected abstract Deferred DoCheck(CATContext context, List<GameObject> newTargets);
		
		public Deferred Check(CATContext context, List<GameObject> newTargets)
		{
			return DoCheck(context, newTargets).AddCallback(delegate(object result, object[] args) {
				// The callback assumes DoCheck delivers a bool. Negate is read when the result
				// arrives, not when Check is called.
				bool retVal = (bool)result;
				if(negate.GetValue(context))
				{
					retVal = !retVal;
				}
				return retVal;
			});
		}
		#endregion

		#region Validation
		public override System.Collections.Generic.List<ValidationResult> Validate ()
		{			
			var result = base.Validate ();
			if(this.transform.parent == null)
			{
				result.Add(ValidationResult.Warning(this, string.Empty, "Please move this Condition to be a child of a Game Object that will run it (such as a State Machine, State, or Quest)"));
			}
			return result;
		}
		#endregion
	}
}
