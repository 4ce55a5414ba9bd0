using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Fires when the left mouse button goes down or up over a target. It uses event-manager events
	/// where a target has a CATEventManager and a per-frame raycast for all targets.
	/// </summary>
	[CATegory("Trigger/Input")]
	[CATDescription("Triggers if the Left Mouse Button is pressed on a target.", new string[] { "target: The target(s) to be clicked on.", "direction: The direction to press the Left Mouse Button." })]
	public class PressTrigger : CATrigger
	{
		[Tooltip("The target(s) to be clicked on.")]
		public CATarget target;

		[Tooltip("The direction to press the Left Mouse Button.")]
		public PressTypeValue direction;

		private CATContext context;
		private List<EventSubscription> subscriptions;
		private PressType cachedDirection;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// If the Trigger is already listening, don't subscribe again.
			if (IsListening)
			{
				// A second call skips resubscribing, so each target's handlers are added only once
				// per listening period.
				return base.StartListening(context, callback);
			}

			this.context = context;
			this.subscriptions = new List<EventSubscription>();
			// The direction is read once here; a change to its source while listening has no
			// effect until listening restarts.
			this.cachedDirection = direction.GetValue(context);
			// The base is started first, so a fire from the start check reaches the callback.
			var result = base.StartListening(context, callback);

			if (checkOnStart)
			{
				if (this.cachedDirection == PressType.Down)
				{
					Check(Input.GetMouseButtonDown(0));
				}
				else
				{
					Check(Input.GetMouseButtonUp(0));
				}
				if (!IsListening)
				{
					return result;
				}
			}

			target.WithTargets(context, obj =>
			{
				CATEventManager em = obj.GetComponent<CATEventManager>();
				if (em == null)
				{
					return;
				}

				subscriptions.Add(em.Subscribe("MouseDown", eobj =>
				{
					// Creating a new list instead of declaring one before calling WithTargets and adding new targets to it instead of resetting it constantly.
					List<GameObject> newTargets = new List<GameObject>();

					// The opposite event clears a fired trigger; for example, with direction Down,
					// MouseUp on a target fires false.
					if (!triggered)
					{
						if (cachedDirection == PressType.Down)
						{
							newTargets.Add(obj);
							Fire(true, newTargets);
						}
					}
					else if (cachedDirection == PressType.Up)
					{
						newTargets.Add(obj);
						Fire(false, newTargets);
					}
				}));
				subscriptions.Add(em.Subscribe("MouseUp", eobj =>
				{
					// Creating a new list instead of declaring one before calling WithTargets and adding new targets to it instead of resetting it constantly.
					List<GameObject> newTargets = new List<GameObject>();

					if (!triggered)
					{
						if (cachedDirection == PressType.Up)
						{
							newTargets.Add(obj);
							Fire(true, newTargets);
						}
					}
					else if (cachedDirection == PressType.Down)
					{
						newTargets.Add(obj);
						Fire(false, newTargets);
					}
				}));
			});

			return result;
		}

		private void Update()
		{
			if (IsListening)
			{
				if (cachedDirection == PressType.Down)
				{
					Check(Input.GetMouseButtonDown(0));

					// For Down, the trigger stays true only while the button is held.
					if (triggered && !Input.GetMouseButton(0))
					{
						Fire(false, new List<GameObject>());
					}
				}
				else
				{
					Check(Input.GetMouseButtonUp(0));

					// For Up, the trigger stays true only until the button is pressed again.
					if (triggered && Input.GetMouseButton(0))
					{
						Fire(false, new List<GameObject>());
					}
				}
			}
		}

		private void Check(bool mouseButton)
		{
			// If the trigger is fired or left mouse button is clicked.
			if (triggered || mouseButton)
			{
				// new list for storing new targets.
				List<GameObject> newTargets = new List<GameObject>();

				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

				// array of hits from here -> direction.
				RaycastHit[] missingHits = Physics.RaycastAll(ray, 100f);

				// for each thing we got hit with.
				foreach (RaycastHit hit in missingHits)
				{
					// item we hit is in our target list.
					target.WithTargets(context, (obj) => {
						// A None target resolves nothing here; the checks below then take the objects
						// that were hit.
						if (hit.collider.gameObject == obj || target.type == CATargetType.None)
						{
							newTargets.Add(obj);
						}
					});
				}

				// Check 2d.
				if (newTargets.Count == 0)
				{
					// getting array of things hit in 2d.
					Vector3 mousePosition = Input.mousePosition;
					// A zero depth puts the world point on the camera plane; the 2D cast of zero
					// length then tests only what lies under that point.
					mousePosition.z = 0;

					Vector3 mWP = Camera.main.ScreenToWorldPoint(mousePosition);
					Vector2 rayPoint = new Vector2(mWP.x, mWP.y); // converting world point to 2d


					// At most 10 2D hits are recorded; further hits are dropped.
					RaycastHit2D[] missingHits2D = new RaycastHit2D[10];

					int count = Physics2D.Raycast(rayPoint, Vector2.zero, new ContactFilter2D().NoFilter(), missingHits2D);
					if (count > 0)
					{
						for (int i = 0; i < count; i++)
						{
							RaycastHit2D hit2 = missingHits2D[i];
							if (hit2 == null || hit2.collider == null)
							{
								continue;
							}

							// look through our targets for things we collided into.
							target.WithTargets(context, (obj) =>
							{
								if (hit2.collider.gameObject == obj)
								{
									newTargets.Add(obj);
								}
							});

							if (target.type == CATargetType.None)
							{
								newTargets.Add(hit2.collider.gameObject);
							}
						}
					}
				}

				if (newTargets.Count > 0)
				{
					if (!triggered && mouseButton)
					{
						Fire(true, newTargets);
					}
				}
				else if (target.type == CATargetType.None && missingHits.Length > 0)
				{
					foreach (RaycastHit hit in missingHits)
					{
						newTargets.Add(hit.collider.gameObject);
					}

					if (!triggered && mouseButton)
					{
						Fire(true, newTargets);
					}
				}
				else if (triggered)
				{
					Fire(false, newTargets);
				}
			}
		}

		public override void StopListening()
		{
			// This relies on StartListening having run first, since the subscription list is
			// created there.
			for (int i = 0; i < subscriptions.Count; ++i)
			{
				subscriptions[i].Unsubscribe();
			}

			context = null;

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("direction"));

			return results;
		}
	}
}
