/*
 * Instantiates a prefab several times in a line starting from each target position. Each copy can
 * be rotated, parented and given a starting state machine state, and the copies are written to a
 * list value. Run records every instance in spawn. With revertOnStop set, the action stays running
 * and Stop destroys the copies; otherwise Run stops itself at once and the copies remain.
 * IsContinuous and IsInstant both follow revertOnStop.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Spawns a set of objects in a row.",
        "target: The position(s) to spawn the objects.",
        "parent: The object the spawned objects should be parented to.",
        "count: How many objects should be spawned in the row.",
        "spacing: The offset between spawned objects.",
        "axis: Which axis to spawn the row of objects on.",
        "prefab: The prefab to spawn.",
        "rotation: A rotation to be applied to the spawned objects.",
        "revertOnStop: Should this Action revert to the state it was in before it ran when it stops?",
        "startState: If spawning an object with a State Machine attached, the name of the initial state.",
        "storeIn: An optional value to save the spawned GameObjects to."
    )]
    [CATegory("Action/Objects")]
    public class SpawnRowAction : CATAction
    {
        [Tooltip("The position(s) to spawn the objects.")]
        public CATargetPosition target;

        [Tooltip("The object the spawned objects should be parented to.")]
        public CATarget parent;
        [Tooltip("How many objects should be spawned in the row.")]
        public IntegerValue count;
        
        [Tooltip("The offset between spawned objects.")]
        public FloatValue spacing;

        [Tooltip("Which axis to spawn the row of objects on.")]
        public Axis axis;

        [Tooltip("The prefab to spawn.")]
        public GameObjectValue prefab;

        [Tooltip("A rotation to be applied to the spawned objects.")]
        public Vector3Value rotation;
        [Tooltip("Should this Action revert to the state it was in before it ran when it stops?.")]
        public bool revertOnStop;

        [Tooltip("If spawning an object with a State Machine attatched, the name of the initial state.")]
        public StringValue startState;

        [Tooltip("An optional value to save the spawned GameObjects to.")]
        public GameObjectListValue storeIn = new GameObjectListValue(CATargetType.None);


        // ACTION STATE
        private List<GameObject> spawn;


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
            // A Run while already running only forwards to the base, so nothing new is spawned.
            if (IsRunning)
            {
                return base.Run(context);
            }

            Deferred result = base.Run(context);
            spawn = new List<GameObject>();

            // Without a prefab nothing is spawned, and the method returns before storeIn is
            // written.
            if (prefab.GetValue(context) == null)
            {
                return result;
            }

            target.WithPositions(context, (Vector3 position) => {
                // The offset is rebuilt for each position and has only the chosen axis set. For
                // example, axis Y with spacing 2 gives (0,2,0).
                Vector3 offset = new Vector3();

                switch (axis)
                {
                    case Axis.X:
                        offset.x = spacing.GetValue(context);
                        break;
                    case Axis.Y:
                        offset.y = spacing.GetValue(context);
                        break;
                    case Axis.Z:
                        offset.z = spacing.GetValue(context);
                        break;
                }

                // The count, like the other values, is resolved again for each target position.
                int num = count.GetValue(context);

                // Each copy goes at the current position, which then moves by the offset. For
                // example, count 3 with spacing 2 on X starting from (1,0,0) places copies at
                // (1,0,0), (3,0,0) and (5,0,0).
                for (int i = 0; i < num; i++)
                {
                    GameObject instance = GameObject.Instantiate(prefab.GetValue(context), position, Quaternion.Euler(rotation.GetValue(context)));
                    spawn.Add(instance);

                    // Only the first parent target is used. When one exists, the position and
                    // rotation given at Instantiate are reapplied as local values relative to that
                    // parent.
                    List<GameObject> parents = parent.GetTargets(context);
                    if (parents.Count > 0)
                    {
                        instance.transform.parent = parents[0].transform;
                        instance.transform.localPosition = position;
                        instance.transform.localRotation = Quaternion.Euler(rotation.GetValue(context));
                    }

                    // The start state is set only when a non-empty name is given and the copy has
                    // a StateMachine component.
                    if (!String.IsNullOrEmpty(startState.GetValue(context)))
                    {
                        StateMachine stateMachine = instance.GetComponent<StateMachine>();
                        if (stateMachine != null)
                        {
                            stateMachine.InitialState.value = startState.GetValue(context);
                        }
                    }

                    position += offset;
                }
            });
            // All copies from every position are written to storeIn in a single call.
            storeIn.SetValue(context, spawn);

            if (!revertOnStop)
            {
                Stop();
            }
            return result;
        }

        public override bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }

            // Copies are destroyed only in revert mode. spawn is cleared in both modes so a
            // finished run keeps no references.
            if (revertOnStop)
            {
                for (int i = 0; i < spawn.Count; i++)
                {
                    GameObject.Destroy(spawn[i]);
                }
            }
            spawn = null;

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("parent"));
            results.AddRange(ValidateField("count"));
            results.AddRange(ValidateField("spacing"));
            results.AddRange(ValidateField("rotation"));
            results.AddRange(ValidateField("startState"));
            results.AddRange(ValidateField("storeIn"));

            // The prefab is checked only here, not through ValidateField. A referenced prefab is
            // instead caught at run time by the null test in Run.
            if (!prefab.IsReference && prefab.value == null)
            {
                results.Add(ValidationResult.Warning(this, "prefab", "No prefab is set to spawn, nothing will happen."));
            }

            // A referenced count is skipped. A literal count of 0 or less earns the warning.
            if (!count.IsReference && count.value < 1)
            {
                results.Add(ValidationResult.Warning(this, "count", "Spawn count is less than 1, so nothing will happen."));
            }

            return results;
        }
    }
}
