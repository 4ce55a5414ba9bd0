/*
 * Each frame while listening, finds 3D and 2D colliders within radius of every position from
 * target, optionally keeping only collideTarget's objects, and fires for objects that arrived or
 * left. StartListening sets up the state Update relies on: the context, the active list of objects
 * already reported, the tnt flag and a reusable 2D buffer and filter. Update compares the frame's
 * hits with active, fires false for objects gone and true for new ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using UnityEngine.Events;
using System.Linq;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Spatial")]
	[CATDescription("Triggers if any objects get within the specified radius of the target(s).",
		"target: The objects to check the area of.",
		"radius: How far from the target should be searched.",
		"collideTarget: Will only Fire if a specific target is within the radius.",
		"triggerForNewTargets: Should this trigger for new targets?",
		"layerMask: The layer to ignore when checking the radius.")]
	public class ProximityTrigger : CATrigger
	{
		[TooltipAttribute("The objects to check the area of.")]
		public CATargetPosition target;

		[TooltipAttribute("How far from the target should be searched.")]
		public FloatValue radius;

		[TooltipAttribute("The layer to ignore when checking the RayCast.")]
		public LayerMaskValue layerMask = new LayerMaskValue(-1);

		[TooltipAttribute("Will only Fire if a specific target is within the radius. Set to None to disable.")]
		public CATarget collideTarget;

		[TooltipAttribute("Should this trigger for new targets?")]
		public BoolValue triggerForNewTargets;

		#region Variables

		private CATContext context;
		private bool justStarted;
		private List<GameObject> active;
		private bool tnt;
		private Collider2D[] collisions;
		private ContactFilter2D filter;

		#endregion

		public override CATriggerType TriggerType
		{
			get
			{
				return (triggerForNewTargets.GetValue(context) ? CATriggerType.TargetedTrigger : CATriggerType.FiresOnOnly);
			}
		}

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			this.context = context;
			justStarted = true;
			// Update uses this copy, so a change to triggerForNewTargets takes effect only on the
			// next StartListening.
			tnt = triggerForNewTargets.GetValue(context);
			active = new List<GameObject>();
			// The 2D query writes into this fixed buffer, so at most 20 2D colliders are seen per
			// position each frame.
			collisions = new Collider2D[20];
			filter = new ContactFilter2D();
			return base.StartListening(context, callback);
		}

		void Update()
		{
			if (IsListening)
			{
				List<GameObject> newTargets = new List<GameObject>();
				// Starts as a copy of what was reported before; each active object found again is
				// removed, so what remains after the scans has left the radius.
				List<GameObject> notSeenTargets = new List<GameObject>(active);
				target.WithPositions(context, pos =>
				{
					Collider[] cols = Physics.OverlapSphere(pos, radius.GetValue(context), layerMask.GetValue(context).value);
					foreach (var collider in cols)
					{
						if (collideTarget.type == CATargetType.None)
						{
							// An object hit by both the 3D and 2D query, or near several
							// positions, can be added to newTargets more than once.
							if (!active.Contains(collider.gameObject))
							{
								newTargets.Add(collider.gameObject);
							}
							else if (notSeenTargets.Contains(collider.gameObject))
							{
								notSeenTargets.Remove(collider.gameObject);
							}
						}
						else
						{
							// Only a collider whose GameObject is one of collideTarget's objects
							// counts; any other is skipped.
							collideTarget.WithTargets(context, obj =>
							{
								if (obj == collider.gameObject)
								{
									if (!active.Contains(collider.gameObject))
									{
										newTargets.Add(collider.gameObject);
									}
									else if (notSeenTargets.Contains(collider.gameObject))
									{
										notSeenTargets.Remove(collider.gameObject);
									}
								}
							});
						}
					}

					filter.layerMask = layerMask.GetValue(context).value;
					filter.useLayerMask = true;
					int count2D = Physics2D.OverlapCircle(pos, radius.GetValue(context), filter, collisions);
					for(int i = 0; i < count2D; i++)
					{
						Collider2D collider = collisions[i];
						if (collideTarget.type == CATargetType.None)
						{
							if (!active.Contains(collider.gameObject))
							{
								newTargets.Add(collider.gameObject);
							}
							else if (notSeenTargets.Contains(collider.gameObject))
							{
								notSeenTargets.Remove(collider.gameObject);
							}
						}
						else
						{
							collideTarget.WithTargets(context, obj =>
							{
								if (obj == collider.gameObject)
								{
									if (!active.Contains(collider.gameObject))
									{
										newTargets.Add(collider.gameObject);
									}
									else if (notSeenTargets.Contains(collider.gameObject))
									{
										notSeenTargets.Remove(collider.gameObject);
									}
								}
							});
						}
					}
				});
				// Example with tnt true: object A comes in range, fires true with A and joins
				// active; next frame A is still in range, so nothing fires; on the frame A leaves
				// it stays in notSeenTargets, is dropped from active and fires false with A.
				if (notSeenTargets.Count > 0)
				{
					for (int i = 0; i < notSeenTargets.Count; i++)
					{
						active.Remove(notSeenTargets[i]);
					}
					Fire(false, notSeenTargets);
				}
				if (newTargets.Count > 0)
				{
					// With tnt false, active stays empty, so every object in range counts as new
					// each frame and true fires only while not already triggered.
					if (tnt)
					{
						active.AddRange(newTargets.Distinct());
					}
					if (tnt || triggered == false)
					{
						Fire(true, newTargets);
					}
				}
				else if (justStarted)
				{
					Fire(false, newTargets);
				}
				else if (tnt == false && triggered)
				{
					Fire(false, newTargets);
				}
				justStarted = false;
			}
		}

		public override void StopListening()
		{
			context = null;
			active = null;
			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();
			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("radius"));
			list.AddRange(ValidateField("collideTarget"));
			list.AddRange(ValidateField("triggerForNewTargets"));
			list.AddRange(ValidateField("layerMask"));

			if (!radius.IsReference && radius.value <= 0)
			{
				list.Add(ValidationResult.Warning(this, "radius", "Radius should not be less than or equal to 0."));
			}
			if (target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			return list;
		}
	}
}
