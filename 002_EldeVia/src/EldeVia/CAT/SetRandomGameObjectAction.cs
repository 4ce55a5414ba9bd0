using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
	/// <summary>
	/// Picks a random GameObject from a list and sets it to the targeted value.
	/// </summary>
	[CATegory("Action/Random")]
	[CATDescription("Picks a random GameObject from a list and sets it to the targeted value.",
					"target: The value to set the random GameObject to.",
					"gameObjects: The List of GameObjects to randomly pick from.",
					"revertOnStop: Saves the target value and resets it to the target if the Action " +
					"stops."
					)]
	public class SetRandomGameObjectAction : CATAction
	{
		/// <value>The value to set the random GameObject to.</value>
		[Tooltip("The value to set the random GameObject to.")]
		[FormerlySerializedAs("target")]
		public Values.GameObjectValue targetValue = new Values.GameObjectValue(CATargetType.Owner);
		/// <value>The List of GameObjects to randomly pick from.</value>
		[Tooltip("The List of GameObjects to randomly pick from.")]
		public Values.GameObjectListValue gameObjects;
		/// <value>Saves the target value and resets it to the target if the Action stops.</value>
		[Tooltip("Saves the target value and resets it to the target if the Action stops.")]
		public bool revertOnStop;

		private CATContext originalContext;
		private GameObject originalValue;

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
		/// Same run and revert flow as the float action, except that an empty list ends early.
		/// </summary>
		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);

			List<GameObject> objects = gameObjects.GetValue(context);
			// With a null or empty list the action saves nothing and ends without a revert.
			if(objects == null || objects.Count == 0)
			{
				Debug.LogError("Cannot pull a random GameObject from a null or empty List.", this);
				base.Stop();
				return deferred;
			}

			this.originalValue = targetValue.GetValue(context);
			// The int overload of Random.Range excludes the maximum, so passing Count picks
			// indices 0 to Count-1.
			GameObject randObject = objects[Random.Range(0, objects.Count)];
			targetValue.SetValue(context, randObject);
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
			result.AddRange(ValidateField("gameObjects"));
			
			if(!targetValue.IsReference)
			{
				result.Add(ValidationResult.Error(this, "target", "Target must be a reference or nothing will happen."));
			}

			// A referenced list can only be checked at run time, in Run.
			if(!gameObjects.IsReference)
			{
				if(gameObjects.value == null || gameObjects.value.Count == 0)
				{
					result.Add(ValidationResult.Error(this, "gameObjects", "GameObjects List cannot be null or empty."));
				}
			}

			return result;
		}
	}
}
