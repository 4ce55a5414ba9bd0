/*
 * Tracks which objects are touching the target objects and reports when contact starts and ends,
 * through Fire. StartListening subscribes enter and exit handlers on each target's
 * CATEventManager, choosing trigger or collision events by isTrigger. It can first replay a
 * contact that the target's StateMachine already holds. The enter handlers add the other object to
 * the shared colliding list once it passes the layer mask and collideTarget filters, and the exit
 * handlers remove it. Fire(true) follows an add while the list is non-empty, Fire(false) follows a
 * removal that empties it, and StopListening releases the subscriptions and drops the list and
 * context.
 */
using UnityEngine;
using EldeVia.CAT.Values;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Spatial")]
	[CATDescription("Triggers when the target collides with the collide target. If collide target is set to none then it will fire on any collision.",
	                "target: The object to check for collisions on.",
	                "collideTarget: The object to collide with. If none, any object will trigger.",
	                "isTrigger: Whether to listen for a trigger collision (if your collider is set as a trigger, use this).",
	                "layerMask: The layer to ignore when checking the RayCast.")]
    public class CollisionTrigger : CATrigger
    {
        [Tooltip("The object to check for collisions on.")]
        public CATarget target;

        [Tooltip("The object to collide with. If none, any object will trigger.")]
        public CATarget collideTarget;

        /// <summary>
        /// An object is tracked only when its layer's bit is set in this mask; the default -1 has
        /// every bit set, so every layer passes.
        /// </summary>
        [Tooltip("The layer to ignore when checking the collision.")]
        public LayerMaskValue layerMask = new LayerMaskValue(-1);

        /// <summary>
        /// Picks which pair of events is subscribed. The handlers then read Collider data for
        /// trigger events and Collision data for collision events.
        /// </summary>
        [Tooltip("Whether to listen for a trigger collision (if your collider is set as a trigger, use this).")]
        public bool isTrigger;

        /// <summary>
        /// Context captured at start, used to resolve layerMask and collideTarget inside the event
        /// handlers.
        /// </summary>
        CATContext context;
        /// <summary>
        /// Handles from every Subscribe call, released in StopListening.
        /// </summary>
        List<EventSubscription> subscriptions;
        /// <summary>
        /// Objects in contact that passed both filters, each held at most once; this list is what
        /// is handed to Fire.
        /// </summary>
        List<GameObject> colliding;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A call while already listening keeps the current subscriptions and the contents of
            // colliding.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            // Fresh state must exist before the replay below, because the handlers it calls read
            // context and colliding.
            this.context = context;
            subscriptions = new List<EventSubscription>();
            colliding = new List<GameObject>();
            var deferred = base.StartListening(context, callback);
            // Replays a contact that began before listening, taking it from the target's
            // StateMachine. The first non-null of 3D trigger, 2D trigger (both only when isTrigger
            // is set), 3D collision and 2D collision goes to the matching enter handler.
            if (checkOnStart)
            {
                target.WithTargets(context, (GameObject obj) =>
                {
                    // A replayed fire may have stopped the trigger already.
                    if (!IsListening)
                    {
                        return;
                    }
                    var sm = obj.GetComponent<StateMachine>();
                    if (sm == null)
                    {
                        return;
                    }
                    if (isTrigger && sm.CurrentTrigger != null)
                    {
                        OnTriggered(new CATEvent(obj, "OnTriggerEnter", sm.CurrentTrigger));
                    }
                    else if (isTrigger && sm.CurrentTrigger2D != null)
                    {
                        OnTriggered(new CATEvent(obj, "OnTriggerEnter", sm.CurrentTrigger2D));
                    }
                    else if (sm.CurrentCollision != null)
                    {
                        OnCollided(new CATEvent(obj, "OnCollisionEnter", sm.CurrentCollision));
                    }
                    else if (sm.CurrentCollision2D != null)
                    {
                        OnCollided(new CATEvent(obj, "OnCollisionEnter", sm.CurrentCollision2D));
                    }
                });
                // If a replayed fire stopped listening, StopListening has already set
                // subscriptions to null, so the subscribing pass must be skipped.
                if (!IsListening)
                {
                    return deferred;
                }
            }
            target.WithTargets(context, (GameObject obj) =>
            {
                // Targets without a CATEventManager get no subscriptions and never report
                // contacts.
                var em = obj.GetComponent<CATEventManager>();
                if (em == null)
                {
                    return;
                }
                if (isTrigger)
                {
                    subscriptions.Add(em.Subscribe("OnTriggerEnter", OnTriggered, false));
                    subscriptions.Add(em.Subscribe("OnTriggerExit", OnTriggerStopped, false));
                }
                else
                {
                    subscriptions.Add(em.Subscribe("OnCollisionEnter", OnCollided, false));
                    subscriptions.Add(em.Subscribe("OnCollisionExit", OnCollisionStopped, false));
                }
            });
            // The base is started before the start contact is replayed, so that fire reaches the
            // callback. Repeat calls return earlier without subscribing again.
            return deferred;
        }
        /// <summary>
        /// Handles a collision enter, taking the other object from the Collision or Collision2D in
        /// evt.data and ignoring any other data. It does not check triggered, so every event that
        /// passes the layer check fires true again while colliding is non-empty.
        /// </summary>
        private void OnCollided(CATEvent evt)
        {
            GameObject go = null;
            var collision = evt.data as Collision;
            if (collision != null)
            {
                go = collision.gameObject;
            }
            else
            {
                var collision2d = evt.data as Collision2D;
                if (collision2d != null)
                {
                    go = collision2d.gameObject;
                }
                else
                {
                    return;
                }
            }
            // Objects on layers outside layerMask are not tracked.
            if ((layerMask.GetValue(context).value & (1 << go.layer)) == 0)
            {
                return;
            }
            // With collideTarget set to None any object counts; otherwise the object must be one
            // of collideTarget's resolved objects, compared by reference. Contains keeps a
            // repeated enter from adding the same object twice.
            if (collideTarget.type == CATargetType.None)
            {
                if (!colliding.Contains(go))
                {
                    colliding.Add(go);
                }
            }
            else
            {
                collideTarget.WithTargets(context, (GameObject obj) =>
                {
                    if (go == obj && !colliding.Contains(go))
                    {
                        colliding.Add(go);
                    }
                });
            }
            if (colliding.Count > 0)
            {
                Fire(true, colliding);
            }
        }
        /// <summary>
        /// Handles a collision exit, reading the object from the contact's collider and applying
        /// the same filters as the enter handler, so only objects that could have been added are
        /// removed. Fire(false) follows any exit that passes the layer check while colliding is
        /// empty, even if that object was not tracked.
        /// </summary>
        private void OnCollisionStopped(CATEvent evt)
        {
            GameObject go = null;
            var collision = evt.data as Collision;
            if (collision != null)
            {
                go = collision.collider.gameObject;
            }
            else
            {
                var collision2d = evt.data as Collision2D;
                if (collision2d != null)
                {
                    go = collision2d.collider.gameObject;
                }
                else
                {
                    return;
                }
            }
            // Example: for an object on layer 8, 1 << 8 = 256; a mask value of 256 lets it through
            // and a mask of 0 skips it.
            if ((layerMask.GetValue(context).value & (1 << go.layer)) == 0)
            {
                return;
            }
            if (collideTarget.type == CATargetType.None)
            {
                if (colliding.Contains(go))
                {
                    colliding.Remove(go);
                }
            }
            else
            {
                collideTarget.WithTargets(context, (GameObject obj) =>
                {
                    if (go == obj && colliding.Contains(go))
                    {
                        colliding.Remove(go);
                    }
                });
            }
            if (colliding.Count == 0)
            {
                Fire(false, colliding);
            }
        }
        /// <summary>
        /// Trigger counterpart of OnCollided, reading the object from the Collider or Collider2D in
        /// evt.data. It fires true only when moving from not triggered to triggered.
        /// </summary>
        private void OnTriggered(CATEvent evt)
        {
            GameObject go = null;
            var collision = evt.data as Collider;
            if (collision != null)
            {
                go = collision.gameObject;
            }
            else
            {
                var collision2d = evt.data as Collider2D;
                if (collision2d != null)
                {
                    go = collision2d.gameObject;
                }
                else
                {
                    return;
                }
            }
            if ((layerMask.GetValue(context).value & (1 << go.layer)) == 0)
            {
                return;
            }
            if (collideTarget.type == CATargetType.None)
            {
                if (!colliding.Contains(go))
                {
                    colliding.Add(go);
                }
            }
            else
            {
                collideTarget.WithTargets(context, (GameObject obj) =>
                {
                    if (go == obj && !colliding.Contains(go))
                    {
                        colliding.Add(go);
                    }
                });
            }
            if (colliding.Count > 0 && !triggered)
            {
                Fire(true, colliding);
            }
        }
        /// <summary>
        /// Trigger counterpart of OnCollisionStopped. It fires false only when the last tracked
        /// object leaves while the trigger is triggered.
        /// </summary>
        private void OnTriggerStopped(CATEvent evt)
        {
            GameObject go = null;
            var collision = evt.data as Collider;
            if (collision != null)
            {
                go = collision.gameObject;
            }
            else
            {
                var collision2d = evt.data as Collider2D;
                if (collision2d != null)
                {
                    go = collision2d.gameObject;
                }
                else
                {
                    return;
                }
            }
            if ((layerMask.GetValue(context).value & (1 << go.layer)) == 0)
            {
                return;
            }
            if (collideTarget.type == CATargetType.None)
            {
                if (colliding.Contains(go))
                {
                    colliding.Remove(go);
                }
            }
            else
            {
                collideTarget.WithTargets(context, (GameObject obj) =>
                {
                    if (go == obj && colliding.Contains(go))
                    {
                        colliding.Remove(go);
                    }
                });
            }
            if (colliding.Count == 0 && triggered)
            {
                Fire(false, colliding);
            }
        }
        /// <summary>
        /// Returns early when not listening. Otherwise it unsubscribes each handler before nulling
        /// the state and calls the base last.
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
            context = null;
            colliding = null;
            base.StopListening();
        }

        /// <summary>
        /// Adds field checks for both targets and warns when target is None; a None collideTarget
        /// passes, because it means any object.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var result = base.Validate();
            result.AddRange(ValidateField("target", target));
            result.AddRange(ValidateField("collideTarget", collideTarget));

            if (target.type == CATargetType.None)
            {
                result.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this trigger to have no effect."));
            }
            return result;
        }
    }
}
