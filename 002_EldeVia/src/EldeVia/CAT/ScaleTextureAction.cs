/*
 * Reuses MoveTextureAction's run and per-frame loop but drives each renderer's main texture scale
 * instead of its offset, lerping from the scale recorded at Run. Its Stop restores scales and then
 * hands over to the base Stop, which ends the loop.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// Scales the texture towards the desired offset value.
    /// </summary>
    [CATegory("Action/Rendering")]
    [CATDescription("Scales the texture towards the desired offset value.",
    "target: The object to change the texture offset of.",
	"revert on stop: revert to original offset once the transition is over",
	"offset: desired scale",
	"duration: How long the offset change should take. 0 is instant.",
	"movement type: duration, speed or constant movement.",
	"curve: Used to modify how the offset is evaluated."
	)]
	public class ScaleTextureAction : MoveTextureAction
    {
        public override bool Stop()
        {
            if (!IsRunning)
                return false;
            
            StopCoroutine(DoUpdate());

            if (this.revertOnStop)
            {
                for (int i = 0; i < originalValues.Count; i++)
                {
                    originalValues[i].rend.material.mainTextureScale = originalValues[i].originalScale;
                }
            }
            // Clearing the list before base.Stop makes the base skip its offset revert, so only
            // the scale is restored.
            originalValues = null;
            timeElapsed = 0;
            return base.Stop();
        }

        /// <summary>
        /// Same rate sampling as the offset version: elapsed time times speed feeds the curve, and
        /// the action stops when every scale reaches the target.
        /// </summary>
        protected override void Speed(float time)
        {
            int targetsReached = 0;
            for (int i = 0; i < originalValues.Count; i++)
            {
                var val = originalValues[i];
                val.rend.material.mainTextureScale = Vector2.Lerp(val.originalScale, cachedOffsetScale, curve.Evaluate(time * cachedDuration));

				if(val.rend.material.mainTextureScale == cachedOffsetScale)
				{
					targetsReached++;
				}
            }

			if(targetsReached.Equals(originalValues.Count))
			{
				Stop();
			}
        }

        protected override void Duration(float time)
        {
            for (int i = 0; i < originalValues.Count; i++)
            {
                var val = originalValues[i];
                val.rend.material.mainTextureScale = Vector2.Lerp(val.originalScale, cachedOffsetScale, curve.Evaluate(time / cachedDuration));
            }
            if (time >= cachedDuration)
            {
                Stop();
                return;
            }
        }

        /// <summary>
        /// Unlike the offset version, this adds to the current scale each frame: every axis with a
        /// nonzero target grows by Time.time times speed in that target's direction, so at
        /// Time.time 10 and speed 0.1 an axis with a positive target gains 1 per frame.
        /// </summary>
        protected override void Continuous(float time)
        {
			float tempX = 0;
			float tempY = 0;

            for (int i = 0; i < originalValues.Count; i++)
            {
                tempX = originalValues[i].rend.material.mainTextureScale.x;
                tempY = originalValues[i].rend.material.mainTextureScale.y;

                if (!cachedOffsetScale.x.Equals(0))
                {
                    tempX += time * cachedDuration * (cachedOffsetScale.x > 0 ? 1 : -1);
                }

                if (!cachedOffsetScale.y.Equals(0))
                {
                    tempY += time * cachedDuration * (cachedOffsetScale.y > 0 ? 1 : -1);
                }

                originalValues[i].rend.material.mainTextureScale = new Vector2(tempX, tempY);
            }
        }
    }
}
