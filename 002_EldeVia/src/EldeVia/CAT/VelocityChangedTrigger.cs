/*
 * Records the velocity of each target's Rigidbody, or its Rigidbody2D when there is no Rigidbody,
 * at StartListening. On every physics step it compares the current velocity with that recorded
 * value. For each body whose velocity is above the start value on every tracked axis (Accelerate)
 * or below it (Decelerate), it fires true with the whole list of collected objects. The comparison
 * is always against the velocity captured at start, not the previous step, and no call here fires
 * false.
 */
using UnityEngine;
using EldeVia.CAT.Values;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Physics")]
	[CATDescription("Triggers if the Target's Rigidbody or Rigidbody2D velocity changes on one or more axes and depending on the VelocityEvaluation mode either when the Target's velocity changes by way of Accelerating or Decelerating.",
	                "target: The Target's Rigidbody or Rigidbody2D to check the velocity of.",
	                "changeType: For a Target's velocity, whether to fire the trigger based on Acceleration or Deceleration changes.",
	                "x: Whether or not to track velocity changes on the X axis.",
	                "y: Whether or not to track velocity changes on the Y axis.",
	                "z: Whether or not to track velocity changes on the Z axis.")]
    public class VelocityChangedTrigger : CATrigger
    {
        public CATarget target;

        public VelocityEvaluation changeType;

        public BoolValue x = new BoolValue(true);

        public BoolValue y = new BoolValue(true);

        public BoolValue z = new BoolValue(true);

        List<EventSubscription> subscriptions;
        /// <summary>
        /// Each 3D body with its velocity at start; the keys are read live in FixedUpdate and
        /// compared with these values.
        /// </summary>
        Dictionary<Rigidbody, Vector3> originalTargets;
        /// <summary>
        /// Each 2D body with its start velocity widened to Vector3, which leaves z at 0.
        /// </summary>
        Dictionary<Rigidbody2D, Vector3> originalTargets2d;
        /// <summary>
        /// Every object that has a body, passed as a whole to each Fire call.
        /// </summary>
        List<GameObject> targets;
        private CATContext cachedContext;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            var ret = base.StartListening(context, callback);
            subscriptions = new List<EventSubscription>();
            originalTargets = new Dictionary<Rigidbody, Vector3>();
            originalTargets2d = new Dictionary<Rigidbody2D, Vector3>();
            targets = new List<GameObject>();
            cachedContext = context;
            target.WithTargets(context, (GameObject obj) =>
            {
                var body = obj.GetComponent<Rigidbody>();
                var body2d = obj.GetComponent<Rigidbody2D>();
                // A 3D body takes precedence, so an object with both kinds is tracked only in 3D.
                // Dictionary.Add throws on a repeated key, so each body must be reached only once.
                if (body != null)
                {
                    originalTargets.Add(body, body.velocity);
                    targets.Add(obj);
                }
                else if (body2d != null)
                {
                    originalTargets2d.Add(body2d, body2d.velocity);
                    targets.Add(obj);
                }
            });
            return ret;
        }

        /// <summary>
        /// Releases every stored handle and then stops the base. The recorded velocities stay until
        /// the next StartListening replaces them.
        /// </summary>
        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }
            for (var i = 0; i < subscriptions.Count; i++)
            {
                subscriptions[i].Unsubscribe();
            }
            subscriptions = null;
            base.StopListening();
        }

        void FixedUpdate()
        {
            if (!IsListening)
            {
                return;
            }
            // Axis flags are resolved once per step and shared by all bodies.
            var trackX = x.GetValue(cachedContext);
            var trackY = y.GetValue(cachedContext);
            var trackZ = z.GetValue(cachedContext);
            if (originalTargets != null)
            {
                foreach (var obj in originalTargets)
                {
                    // One entry per tracked axis; a body passes only when every entry is true.
                    var results = new List<bool>();
                    if (changeType == VelocityEvaluation.Accelerate)
                    {
                        if (trackX)
                        {
                            results.Add(obj.Key.velocity.x > obj.Value.x);
                        }
                        if (trackY)
                        {
                            results.Add(obj.Key.velocity.y > obj.Value.y);
                        }
                        if (trackZ)
                        {
                            results.Add(obj.Key.velocity.z > obj.Value.z);
                        }
                    }
                    else if (changeType == VelocityEvaluation.Decelerate)
                    {
                        if (trackX)
                        {
                            results.Add(obj.Key.velocity.x < obj.Value.x);
                        }
                        if (trackY)
                        {
                            results.Add(obj.Key.velocity.y < obj.Value.y);
                        }
                        if (trackZ)
                        {
                            results.Add(obj.Key.velocity.z < obj.Value.z);
                        }
                    }
                    // Example: Accelerate with x and y tracked and a start velocity of (1,0,0); a
                    // current (2,1,0) gives [true, true] and fires, while (2,0,0) gives [true,
                    // false] and skips the body. With no axis tracked, or neither branch taken,
                    // results is empty and the body fires every step.
                    var failed = false;
                    foreach (var res in results)
                    {
                        if (!res)
                        {
                           failed = true;
                           break; 
                        }
                    }
                    if (failed)
                    {
                        continue;
                    }
                    // Fires once per passing body, so several passing bodies fire several times in
                    // one step, each with the full targets list.
                    Fire(true, targets);
                }
            }
            if (originalTargets2d != null)
            {
                foreach (var obj in originalTargets2d)
                {
                    // 2D bodies have no z axis, so the z flag is never read here.
                    var results = new List<bool>();
                    if (changeType == VelocityEvaluation.Accelerate)
                    {
                        if (trackX)
                        {
                            results.Add(obj.Key.velocity.x > obj.Value.x);
                        }
                        if (trackY)
                        {
                            results.Add(obj.Key.velocity.y > obj.Value.y);
                        }
                    }
                    else if (changeType == VelocityEvaluation.Decelerate)
                    {
                        if (trackX)
                        {
                            results.Add(obj.Key.velocity.x < obj.Value.x);
                        }
                        if (trackY)
                        {
                            results.Add(obj.Key.velocity.y < obj.Value.y);
                        }
                    }
                    // res is true when some tracked axis failed, the same role that failed plays
                    // in the 3D loop.
                    var res = false;
                    foreach (var result in results)
                    {
                        if (!result)
                        {
                            res = true;
                            break; 
                        }
                    }
                    if (res)
                    {
                        continue;
                    }
                    Fire(true, targets);
                }
            }
        }
        /// <summary>
        /// Warns when target is None; the axis flags and changeType get no check here.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var result = base.Validate();
            result.AddRange(ValidateField("target"));

            if (target.type == CATargetType.None)
            {
                result.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            }
            return result;
        }
    }
}
