/*
 * Animates the main texture offset of each Renderer among the action's targets, and
 * ScaleTextureAction reuses the same loop for texture scale. Run resolves the offset and duration
 * once, records each renderer's starting values, and starts a coroutine. Each frame, the coroutine
 * advances elapsed time and hands it to Speed, Duration or Continuous. The first two call Stop
 * once the target is reached. Stop ends the coroutine, can restore the starting offsets, and
 * clears the recorded state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// Snapshot of one renderer taken when a run starts: originalTiling holds its starting
    /// mainTextureOffset and originalScale its starting mainTextureScale, used as lerp start points
    /// and revert values.
    /// </summary>
    public class RendererMaterial
    {
        public Renderer rend;
        public Vector2 originalTiling;
        public Vector2 originalScale;

        public RendererMaterial(Renderer r)
        {
            rend = r;
            // Reading Renderer.material gives the renderer its own material instance in Unity, so
            // later offset and scale writes affect this renderer rather than a shared material.
            originalTiling = rend.material.mainTextureOffset;
            originalScale = rend.material.mainTextureScale;
        }
    }

    /// <summary>
    /// Offsets the texture towards the desired offset value.
    /// </summary>
    [CATegory("Action/Rendering")]
    [CATDescription("Offsets the texture towards the desired offset value.",
    "target: The object to change the texture offset of.",
	"revert on stop: revert to original offset once the transition is over",
	"offset: desired offset",
	"duration: How long the offset change should take. 0 is instant.",
	"movement type: duration, speed or constant movement.",
	"curve: Used to modify how the offset is evaluated."
	)]
	public class MoveTextureAction : CATAction
	{
        /// <value>The object to change the offset of.</value>
        [Tooltip("The object to change the offset of.")]
        public CATarget target;
        /// <value>Revert to original offset once the transition is over.</value>
        [Tooltip("Revert to original offset once the transition is over.")]
        public bool revertOnStop;
		/// <value>Desired offset.</value>
		[Tooltip("Desired offset")]
		public Values.Vector2Value offset;
		/// <value>How long the offset change should take. 0 is instant. Also used as transition speed when movement type is speed or continuous.</value>
		[Tooltip("How long the offset change should take. 0 is instant. Also used as transition speed when movement type is speed or continuous")]
		public Values.FloatValue durationOrSpeed;
		/// <value>Duration, speed or constant movement.</value>
		[Tooltip("Duration, speed or constant movement.")]
		public MovementType movementType;
		/// <value>Used to modify how the offset is evaluated.</value>
		[Tooltip("Used to modify how the offset is evaluated.")]
		public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

		protected List<RendererMaterial> originalValues;
        protected float cachedDuration;
        protected float timeElapsed;
        protected Vector2 cachedOffsetScale;
		protected WaitForEndOfFrame waitForEndOfFrame;
		private Coroutine updateCoroutine;

		public override bool IsContinuous
		{
			get
			{
				return movementType.Equals(MovementType.Continuous);
			}
		}

		public override bool IsInstant
        {
            get
            {
                // Only a literal zero duration counts as instant; a referenced duration is not
                // known until Run, and continuous movement never finishes on its own.
                if (!durationOrSpeed.IsReference && durationOrSpeed.value == 0 && movementType != MovementType.Continuous)
                {
                    return true;
                }
                else return false;
            }
		}

        public override Deferred Run(CATContext context)
        {
            // A second Run while running goes to the base without restarting the loop or
            // recapturing start values.
            if (IsRunning)
				return base.Run(context);

            Deferred deferred = base.Run(context);

            originalValues = new List<RendererMaterial>();
			// Duration and offset are resolved once here, so changes to referenced values during
			// the transition are not seen.
			this.cachedDuration = durationOrSpeed.GetValue(context);
			this.cachedOffsetScale = offset.GetValue(context);
			timeElapsed = 0;
			waitForEndOfFrame = new WaitForEndOfFrame();
            this.target.WithTargets(context, obj =>
            {
                Renderer rend = obj.GetComponent<Renderer>();

                // Targets without a Renderer are skipped; with no renderers at all, Speed counts
                // zero of zero targets reached and stops on the first frame.
                if(rend == null)
                {
                    return;
                }
                else
                {
                    originalValues.Add(new RendererMaterial(rend));
                }
            });

			updateCoroutine = StartCoroutine(DoUpdate());
			return deferred;
		}

        public override bool Stop()
        {
            if (!IsRunning)
                return false;
            
            // The handle from Run identifies the running loop, so it ends here even if the
            // action is started again within the same frame.
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
                updateCoroutine = null;
            }

            if (this.revertOnStop && originalValues != null)
            {
                for (int i = 0; i < originalValues.Count; i++)
                {
                    originalValues[i].rend.material.mainTextureOffset = originalValues[i].originalTiling;
                }
            }
            originalValues = null;
            timeElapsed = 0;
            return base.Stop();
        }

        
		protected IEnumerator DoUpdate()
        {
			while(IsRunning)
			{
                timeElapsed += Time.deltaTime;
                switch (movementType)
                {
                    case MovementType.Speed:
                        Speed(timeElapsed);
                        break;
                    case MovementType.Duration:
                        Duration(timeElapsed);
                        break;
                    case MovementType.Continuous:
                        Continuous(Time.time);
                        break;
                }
                yield return waitForEndOfFrame;
            }
        }

        /// <summary>
        /// Here durationOrSpeed acts as a rate: the curve is sampled at elapsed time times speed,
        /// so with the default linear curve a speed of 0.5 reaches the target after 2 seconds.
        /// Stops once every offset compares equal to the target, which Unity's Vector2 equality
        /// allows within a tiny tolerance.
        /// </summary>
        protected virtual void Speed(float time)
        {
            int targetsReached = 0;
            for (int i = 0; i < originalValues.Count; i++)
            {
                var val = originalValues[i];
                val.rend.material.mainTextureOffset = Vector2.Lerp(val.originalTiling, cachedOffsetScale, curve.Evaluate(time * cachedDuration));

				if(val.rend.material.mainTextureOffset == cachedOffsetScale)
				{
					targetsReached++;
				}
            }

			if(targetsReached.Equals(originalValues.Count))
			{
				Stop();
			}
        }

        /// <summary>
        /// The curve is sampled at elapsed over duration; for duration 2 and 1 second elapsed, the
        /// default linear curve gives 0.5, halfway from the start offset. The last value is written
        /// before Stop is called once elapsed reaches the duration.
        /// </summary>
        protected virtual void Duration(float time)
        {
            for (int i = 0; i < originalValues.Count; i++)
            {
                var val = originalValues[i];
                val.rend.material.mainTextureOffset = Vector2.Lerp(val.originalTiling, cachedOffsetScale, curve.Evaluate(time / cachedDuration));
            }
            if (time >= cachedDuration)
            {
                Stop();
                return;
            }
        }

        /// <summary>
        /// Sets the offset outright, not from the start offset: each axis with a nonzero target
        /// becomes Time.time times speed, signed like that target, and a zero-target axis stays 0.
        /// For speed 0.5, target (2, 0) and Time.time 4, every renderer gets (2, 0).
        /// </summary>
        protected virtual void Continuous(float time)
        {
			float x = cachedOffsetScale.x;
			float y = cachedOffsetScale.y;

			if(!cachedOffsetScale.x.Equals(0))
			{
				x = time * cachedDuration * (cachedOffsetScale.x > 0 ? 1 : -1);
			}

			if(!cachedOffsetScale.y.Equals(0))
			{
				y = time * cachedDuration * (cachedOffsetScale.y > 0 ? 1 : -1);
			}

            for (int i = 0; i < originalValues.Count; i++)
            {
                originalValues[i].rend.material.mainTextureOffset = new Vector2(x, y);
            }
        }

		public override List<ValidationResult> Validate()
		{
			var result = base.Validate();
			result.AddRange(ValidateField("target", target));
			result.AddRange(ValidateField("offset", offset));
			result.AddRange(ValidateField("durationOrSpeed", durationOrSpeed));

            if(target.type == CATargetType.None)
            {
                result.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));
            }
            return result;
		}
	}
}
