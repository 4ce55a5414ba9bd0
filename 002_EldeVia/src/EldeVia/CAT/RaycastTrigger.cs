/*
 * Each frame while listening, casts a ray from every start position to every end position, in 2D
 * or 3D as is2D says, and fires for hit objects that are new or no longer hit. Hits can be limited
 * to collideTarget's objects. While tnt is set, active holds the objects already reported. Each
 * frame's hits are compared with active to fire false for objects that dropped out and true for
 * new ones.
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
	[CATDescription("Fires whenever a Collide Target's collider is hit by the ray between Start and End.",
		"start: The start position of the ray",
		"end: The end position of the ray",
		"layerMask: A layer mask to apply to the raycast",
		"collideTarget: The target to test for. Set to None for any target.",
		"triggerForNewTargets: Should this trigger re-trigger with true if a new collide target is hit by the ray.",
		"is2D: Determines whether to do the raycast in 2D or 3D.")]
	public class RaycastTrigger : CATrigger
	{
		[TooltipAttribute("The start position of the ray")]
		public CATargetPosition start;

		[TooltipAttribute("The end position of the ray")]
		public CATargetPosition end;

		[TooltipAttribute("A layer mask to apply to the raycast")]
		public LayerMaskValue layerMask = new LayerMaskValue(-1);

		[TooltipAttribute("The target to test for. Set to None for any target.")]
		public CATarget collideTarget;

		[TooltipAttribute("Should this trigger re-trigger with true if a new collide target is hit by the ray.")]
		public BoolValue triggerForNewTargets;

		[TooltipAttribute("Determines whether to do the raycast in 2D or 3D.")]
		public BoolValue is2D;

		#region Variables

		private CATContext context;
		private bool justStarted;
		private List<GameObject> active;
		private bool tnt;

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
			tnt = triggerForNewTargets.GetValue(context);
			active = new List<GameObject>();
			return base.StartListening(context, callback);
		}

		void Update()
		{
			if (IsListening)
			{
				List<GameObject> newTargets = new List<GameObject>();
				List<GameObject> notSeenTargets = new List<GameObject>(active);
				// Every start/end pair is cast, so two starts and three ends give six rays per
				// frame.
				start.WithPositions(context, spos =>
				{
					end.WithPositions(context, epos =>
					{
						// is2D is read for each pair, so switching it takes effect while
						// listening.
						if(is2D.GetValue(context) == true)
						{
							// A fresh 20-slot buffer per cast means at most 20 2D hits per ray are
							// examined.
							RaycastHit2D[] hits2D = new RaycastHit2D[20];
							var filter = new ContactFilter2D
							{
								layerMask = layerMask.GetValue(context).value,
								useLayerMask = true
							};
							// The direction is the normalized vector from start to end and the
							// distance is its length, so the ray stops at end; start (0,0) and end
							// (3,4) cast along (0.6,0.8) for 5 units.
							int size = Physics2D.Raycast(spos, (epos - spos).normalized, filter, hits2D, (epos - spos).magnitude);
							for(int i = 0; i < size; i++)
							{
								RaycastHit2D hit = hits2D[i];
								if (hit.collider == null)
									continue;

								if(collideTarget.type == CATargetType.None)
								{
									if (!active.Contains(hit.collider.gameObject))
									{
										newTargets.Add(hit.collider.gameObject);
									}
									else if (notSeenTargets.Contains(hit.collider.gameObject))
									{
										notSeenTargets.Remove(hit.collider.gameObject);
									}
								}
								else
								{
									collideTarget.WithTargets(context, obj =>
									{
										if (obj == hit.collider.gameObject)
										{
											if (!active.Contains(hit.collider.gameObject))
											{
												newTargets.Add(hit.collider.gameObject);
											}
											else if (notSeenTargets.Contains(hit.collider.gameObject))
											{
												notSeenTargets.Remove(hit.collider.gameObject);
											}
										}
									});
								}
							}
						}
						else
						{
							var ray = new Ray(spos, (epos - spos).normalized);
							// RaycastAll returns every collider along the segment, not only the
							// first, so objects lined up behind one another all count.
							var hits = Physics.RaycastAll(ray, (epos - spos).magnitude, layerMask.GetValue(context));
							foreach(var hit in hits)
							{
								if(collideTarget.type == CATargetType.None)
								{
									if (!active.Contains(hit.collider.gameObject))
									{
										newTargets.Add(hit.collider.gameObject);
									}
									else if (notSeenTargets.Contains(hit.collider.gameObject))
									{
										notSeenTargets.Remove(hit.collider.gameObject);
									}
								}
								else
								{
									collideTarget.WithTargets(context, obj =>
									{
										if (obj == hit.collider.gameObject)
										{
											if (!active.Contains(hit.collider.gameObject))
											{
												newTargets.Add(hit.collider.gameObject);
											}
											else if (notSeenTargets.Contains(hit.collider.gameObject))
											{
												notSeenTargets.Remove(hit.collider.gameObject);
											}
										}
									});
								}
							}
						}
					});
				});
				// Objects reported earlier and hit by no ray this frame are removed from active
				// and fire false together.
				if (notSeenTargets.Count > 0)
				{
					for (int i = 0; i < notSeenTargets.Count; i++)
					{
						active.Remove(notSeenTargets[i]);
					}
					Fire(false, notSeenTargets);
				}
				// With tnt true, each newly hit object fires true once and joins active; with tnt
				// false, active stays empty, so hits count as new every frame and true fires only
				// while not triggered.
				if (newTargets.Count > 0)
				{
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
			list.AddRange(ValidateField("start", start));
			list.AddRange(ValidateField("end", end));
			list.AddRange(ValidateField("collideTarget", collideTarget));
			list.AddRange(ValidateField("triggerForNewTargets", triggerForNewTargets));

			return list;
		}
	}
}
