/*
 * Watches the left mouse button and fires true once a press, drag and release moves far enough
 * along one screen axis within a time limit. StartListening caches the direction, duration and
 * distance from the context, along with the context targets. Update then runs a two-state loop: a
 * held button starts a swipe, each held frame re-measures progress, and the release decides the
 * outcome. Only true is ever fired.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Input")]
	[CATDescription("Fires if the screen is swiped in a specified direction.", new string[] { "direction: The direction to swipe.", "maximumDuration: The maximum amount of time a swipe should take.", "minimumDistance: How far the swipe should travel to be valid." })]
	public class SwipeTrigger : CATrigger
	{
		[Tooltip("Fires if the screen is swiped in a specified direction.")]
		public SwipeDirectionValue direction;

		[Tooltip("The maximum amount of time a swipe should take.")]
		public FloatValue maximumDuration = new FloatValue(0.5f);

		[Tooltip("How far the swipe should travel to be valid.")]
		public FloatValue minimumDistance = new FloatValue(50);

		private bool started;
		private bool success;
		private Vector3 startPos;
		private float elapsed;
		private List<GameObject> originalTargets;

		private SwipeDirection cachedDirection;
		private float cachedMaximumDuration;
		private float cachedMinimumDistance;

		public override CATriggerType TriggerType
		{
			get { return CATriggerType.FiresOnOnly; }
		}

		// Unit axis vector for the cached direction; any other direction value leaves it zero, so
		// no distance can reach a positive minimum.
		private Vector3 directionVector
		{
			get
			{
				Vector3 vec = new Vector3();

				switch (cachedDirection)
				{
					case SwipeDirection.Down:
						vec.y = -1;
						break;
					case SwipeDirection.Left:
						vec.x = -1;
						break;
					case SwipeDirection.Right:
						vec.x = 1;
						break;
					case SwipeDirection.Up:
						vec.y = 1;
						break;
				}

				return vec;
			}
		}

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening)
			{
				return listenDeferred;
			}

			// These values are read once here, so changes to referenced values while listening
			// take effect only on the next StartListening.
			cachedDirection = direction.GetValue(context);
			cachedMaximumDuration = maximumDuration.GetValue(context);
			cachedMinimumDistance = minimumDistance.GetValue(context);

			originalTargets = context.targets;
			started = false;
			success = false;

			return base.StartListening(context, callback);
		}

		private void Update()
		{
			if (IsListening)
			{
				if (!started)
				{
					// The held state, not the press edge, starts a swipe, so the first frame in
					// which the button is seen down becomes the start.
					if (Input.GetMouseButton(0))
					{
						started = true;
						success = false;
						startPos = Input.mousePosition;
						// elapsed begins at 0 on the start frame, and only the later held frames
						// add Time.deltaTime.
						elapsed = 0;
					}
				}
				else
				{
					// If player lets go.
					if (Input.GetMouseButton(0) == false)
					{
						started = false;

						if (success && elapsed < cachedMaximumDuration)
						{
							// if mouse button has gone below time to finish the swipe and the task has been completed successfully, fire as true.
							Fire(true, originalTargets);
						}
					}
					else
					{
						elapsed += Time.deltaTime;

						Vector3 delta = Input.mousePosition - startPos;
						// Scaling keeps the signed component along the chosen axis: swiping Left
						// with a delta of (-80, 10) gives an x of 80, which meets the default 50
						// pixels.
						Vector3 vel = Vector3.Scale(delta, directionVector);

						float mag = 0f;

						if (cachedDirection == SwipeDirection.Down || cachedDirection == SwipeDirection.Up)
						{
							mag = vel.y;
						}
						else
						{
							mag = vel.x;
						}

						// success is recomputed from the start position each frame, so dragging
						// back under the distance before release cancels it.
						if (mag >= cachedMinimumDistance)
						{
							success = true;
						}
						else
						{
							success = false;
						}
					}
				}
			}
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("direction"));
			results.AddRange(ValidateField("maximumDuration"));
			results.AddRange(ValidateField("minimumDistance"));

			if (!maximumDuration.IsReference && maximumDuration.value <= 0)
			{
				results.Add(ValidationResult.Warning(this, "maximumDuration", "The duration of a swipe must be greater than 0. Nothing will happen."));
			}

			if (!minimumDistance.IsReference && minimumDistance.value <= 0)
			{
				results.Add(ValidationResult.Warning(this, "minimumDistance", "The distance of a swipe must be greater than 0. Nothing will happen."));
			}

			return results;
		}
	}
}
