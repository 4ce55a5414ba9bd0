/*
 * Swaps the material on every Renderer among the action's targets, and can restore the previous
 * materials when the action stops. Run records each renderer and its prior material at matching
 * positions in two lists, then assigns the new one; Stop walks those lists to put the old
 * materials back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Sets a Material to the target(s).
	/// </summary>
	[CATegory("Action/Rendering")]
	[CATDescription("Sets a Material to the target(s).",
					"target: The object(s) to set the Material to.",
					"material: The Material to set.",
					"revertOnStop: When this Action stops, should the previous Material be reset to " +
					"the target(s)."
					)]
	public class SetMaterialAction : CATAction
	{
		/// <value>Sets a Material to the target(s).</value>
		[Tooltip("Sets a Material to the target(s).")]
		public CATarget target;
		/// <value>The Material to set.</value>
		[Tooltip("The Material to set.")]
		public Values.MaterialValue material;
		/// <value>When this Action stops, should the previous Material be reset to the target(s).</value>
		[Tooltip("When this Action stops, should the previous Material be reset to the target(s).")]
		public bool revertOnStop;

		private List<Material> originalValues;
		private List<Renderer> originalTargets;

		/// <summary>
		/// With revertOnStop the action stays running so Stop can restore materials; without it Run
		/// ends the action straight away.
		/// </summary>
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

		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);
			originalValues = new List<Material>();
			originalTargets = new List<Renderer>();
			this.target.WithTargets(context, obj =>
			{
				Renderer rend = obj.GetComponent<Renderer>();
				if (rend == null || material == null)
				{
					return;
				}

				// Both lists grow together, so index i in one always pairs with index i in the
				// other.
				originalTargets.Add(rend);
				originalValues.Add(rend.material);
				rend.material = material.GetValue(context);
			});
			// The material is assigned before this early Stop, so a non-reverting run leaves the
			// new material in place.
			if(!revertOnStop)
			{
				Stop();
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
				for (int i = 0; i < originalTargets.Count; i++)
				{
					// Each renderer gets back the material it held before this run.
					originalTargets[i].material = originalValues[i];
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var result = base.Validate();
			result.AddRange(ValidateField("target"));

			if(target.type == CATargetType.None)
			{
				result.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}

			if(material.IsReference && material.value == null)
			{
				result.Add(ValidationResult.Warning(this, "material", "No material is specified, nothing will happen."));
			}

			return result;
		}
	}
}
