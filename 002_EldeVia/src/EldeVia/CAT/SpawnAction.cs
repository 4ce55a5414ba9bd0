/*
 * Instantiates a prefab at each position the target resolves to, optionally under a parent, and
 * can hand each new object to a stored value. Run collects every instance in the spawn list. With
 * revertOnStop, Stop destroys them; otherwise Run stops the action itself at its end. A spawned
 * object that has a StateMachine can be given the name of its initial state.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Objects")]
	[CATDescription(
		"Spawns an object.",
		"target: The position(s) to spawn the objects.",
		"parent: The object the spawned objects should be parented to.",
		"prefab: The prefab to spawn.",
		"rotation: A rotation to be applied to the spawned objects.",
		"revertOnStop: Should this Action revert to the state it was in before it ran when it stops?",
		"startState: If spawning an object with a State Machine attached, the name of the initial state.",
		"setTo: The value to set the spawned GameObject to.")]
	public class SpawnAction : CATAction
	{
		[Tooltip("The position(s) to spawn the objects.")]
		public CATargetPosition target;
		[Tooltip("The object the spawned objects should be parented to.")]
		public CATarget parent;
		[Tooltip("The prefab to spawn.")]
		public GameObjectValue prefab;
		[Tooltip("A rotation to be applied to the spawned objects.")]
		public Vector3Value rotation;
		[Tooltip("Should this Action revert to the state it was in before it ran when it stops?")]
		public bool revertOnStop;
		[Tooltip("If spawning an object with a State Machine attatched, the name of the initial state.")]
		public StringValue startState;
		[Tooltip("The value to set the spawned GameObject to. Either GameObject or GameObjectList")]
		public ValueReference storeIn = new ValueReference { target = new CATarget(CATargetType.None, null) };

		List<GameObject> spawn;

		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }

		public override Deferred Run(CATContext context)
		{
			if (IsRunning) return base.Run(context);
			Deferred currentRun = base.Run(context);

			spawn = new List<GameObject>();

			// With no prefab, the action returns early with an empty spawn list,
			// and stays running only if revertOnStop is on.
			if (prefab.GetValue(context) == null)
			{
				if (!revertOnStop) Stop();
				return currentRun;
			}

			target.WithPositions(context,
				position =>
				{
					// The parent is resolved again for each position, and only its first object is
					// used.
					GameObject parentObject = parent.First(context);
					GameObject ins = null;
					if (parentObject != null)
					{
						// With a parent, the instance is created under it without keeping world
						// space, so position and rotation are applied as local values relative to
						// the parent.
						ins = Instantiate(prefab.GetValue(context), parentObject.transform, false);
						ins.transform.localPosition = position;
						ins.transform.localRotation = Quaternion.Euler(rotation.GetValue(context));
					}
					else ins = Instantiate(prefab.GetValue(context), position, Quaternion.Euler(rotation.GetValue(context)));

					if (ins != null)
					{
						spawn.Add(ins);
						// Unity appends "(Clone)" to the names of instantiated objects; removing
						// it keeps the prefab's name.
						ins.name = ins.name.Replace("(Clone)", string.Empty);

						// storeIn is resolved for every spawn. If it yields no value, the instance
						// goes to storeIn.SetValue. A GameObject value is overwritten, so with
						// three positions it ends up holding the third instance. A GameObject list
						// has each instance appended.
						ICATValue value = storeIn.GetValue(context);

						ICATValue<GameObject> goValue = value as ICATValue<GameObject>;
						if (value == null)
						{
							storeIn.SetValue(context, ins);
						}
						else if (goValue != null) goValue.SetValue(context, ins);
						else
						{
							ICATValue<List<GameObject>> goList = value as ICATValue<List<GameObject>>;
							if (goList != null) goList.GetValue(context).Add(ins);
							else if (value != null)
							{
								Debug.LogWarning("storeIn must point to a GameObjectValue or GameObjectListValue, not "
												 + value.GetType().Name,
												 gameObject);
							}
						}

						// The state name is written only when it is non-empty, and only to an
						// instance that has a StateMachine component.
						if (!string.IsNullOrEmpty(startState.GetValue(context)))
						{
							var sm = ins.GetComponent<StateMachine>();
							if (sm != null) sm.InitialState.value = startState.GetValue(context);
						}
					}
				});

			if (!revertOnStop) Stop();

			return currentRun;
		}

		public override bool Stop()
		{
			if (!IsRunning) return false;

			if (revertOnStop)
			{
				for (int i = 0; i < spawn.Count; i++)
				{
					Destroy(spawn[i]);
				}
			}

			// The list is dropped whether or not the instances were destroyed.
			spawn = null;

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("parent"));
			list.AddRange(ValidateField("rotation"));
			list.AddRange(ValidateField("startState"));
			list.AddRange(ValidateField("storeIn"));

			// A referenced prefab is resolved only at run time, so only a direct value can be
			// checked here.
			if (!prefab.IsReference && prefab.value == null)
			{
				list.Add(ValidationResult.Warning(this, "prefab", "No prefab is set to spawn, nothing will happen."));
			}

			return list;
		}
	}
}
