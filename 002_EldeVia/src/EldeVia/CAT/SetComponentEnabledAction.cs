/*
 * Enables or disables one component, found by type name, on each targeted GameObject, and can
 * restore the earlier states when stopped. Run records the first state of each component it
 * touches, in a dictionary for each kind, before applying the new value. Stop replays those
 * dictionaries when revertOnStop is set. Without revertOnStop the action is instant and stops
 * itself inside Run, so nothing is restored.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Objects")]
	[CATDescription(
		"Sets a Component's enabled state.",
		"target: The Component to set the enabled state of.",
		"enable: Should the component be enabled or disabled?",
		"componentType: Which Component type to look for.",
		"revertOnStop: Should the previous value be restored when this Action stops?")]
	public class SetComponentEnabledAction : CATAction
	{
		[Tooltip("The Component to set the enabled state of.")]
		public CATarget target;
		[Tooltip("Should the component be enabled or disabled?")]
		public BoolValue enable;
		[Tooltip("Which Component type to look for.")]
		public StringValue componentType;
		[Tooltip("Should the previous value be restored when this Action stops?")]
		public bool revertOnStop;

		/// <summary>
		/// Original enabled states, keyed by component, filled in Run and read back by Stop. They
		/// are kept apart by kind because Behaviour, Renderer and Collider each declare their own
		/// enabled property.
		/// </summary>
		Dictionary<Behaviour, bool> behaviourStates;
		Dictionary<Renderer, bool> rendererStates;
		Dictionary<Collider, bool> colliderStates;

		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }
		public override Deferred Run(CATContext context)
		{
			// A call while already running goes straight to the base class and leaves the recorded
			// states untouched.
			if (IsRunning) return base.Run(context);

			behaviourStates = new Dictionary<Behaviour, bool>();
			rendererStates = new Dictionary<Renderer, bool>();
			colliderStates = new Dictionary<Collider, bool>();

			target.WithTargets(context,
				obj =>
				{
					// The lookup uses the component's type name, and an object with no such
					// component is skipped.
					var component = obj.GetComponent(componentType.value);
					if (component == null) return;
					// Collider and Renderer do not derive from Behaviour, so each needs its own
					// branch; any other component type is left as it is.
					if (component is Behaviour)
					{
						var ins = component as Behaviour;
						// The same component may come up twice in one run, for example when the
						// same object is targeted twice; only its first state is kept.
						if (!behaviourStates.ContainsKey(ins)) behaviourStates.Add(ins, ins.enabled);
						ins.enabled = enable.GetValue(context);
					}
					else if (component is Collider)
					{
						var ins = component as Collider;
						if (!colliderStates.ContainsKey(ins)) colliderStates.Add(ins, ins.enabled);
						ins.enabled = enable.GetValue(context);
					}
					else if (component is Renderer)
					{
						var ins = component as Renderer;
						if (!rendererStates.ContainsKey(ins)) rendererStates.Add(ins, ins.enabled);
						ins.enabled = enable.GetValue(context);
					}
				});


			// Without revert, Stop runs after base.Run, so the action is marked running first
			// and then stopped at once.
			var result = base.Run(context);
			if (!revertOnStop) Stop();

			return result;
		}

		public override bool Stop()
		{
			if (!IsRunning) return false;

			if (revertOnStop)
			{
				// Each component gets back the state it had before the first change in this run.
				foreach (var ins in behaviourStates.Keys) ins.enabled = behaviourStates[ins];
				foreach (var ins in rendererStates.Keys) ins.enabled = rendererStates[ins];
				foreach (var ins in colliderStates.Keys) ins.enabled = colliderStates[ins];
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("enabled"));
			list.AddRange(ValidateField("componentType"));

			if (target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No Target is specificed, so nothing will happen."));
			}

			if (string.IsNullOrEmpty(componentType.value))
			{
				list.Add(ValidationResult.Warning(this, "componentType", "No Component type is specified, so nothing will happen."));
			}

			return list;
		}
	}
}
