/*
 * Changes Time.timeScale, either at once or by interpolating from the scale seen at Run to a new
 * scale over a duration, with optional looping, ping-pong and restoring of the original scale on
 * Stop. Run caches the starting scale, target, duration, loop count and mode; the instant path
 * clamps the new scale to be non-negative and ends the action unless revertOnStop keeps it alive.
 * Otherwise Update moves the scale each frame on unscaled time and ends or repeats the pass at
 * each boundary.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATDescription("Sets Unity's native time scale to a value from 0.0f to 1.0f.")]
    public class SetTimeScaleAction : CATAction
    {
        #region Inspector
        [Tooltip("The value time scale should be set to. Cannot be less than 0")]
        public FloatValue value;
        [Tooltip("The new duration to set. 0 sets the time scale instantly while any value greater lerps it to the target time scale over duration.")]
        public FloatValue duration;
        [Tooltip("If set to zero, it will loop infinitelty, otherwise it will loop a finite number of times.")]
        public IntegerValue loopCount = new IntegerValue(0);
        [Tooltip("Used to determine the looping for the time scale value change." +
    "None: This action will not loop." +
    "Loop: This action will repeat infinitely." +
    "PingPong: This action will ping pong betwen the original timescale value and the new one.")]
        public LoopMode mode;
        [Tooltip("If true, the original sime scale value will be restored when the action is stopped.")]
        public bool revertOnStop = false;
        #endregion

        /// <summary>
        /// cachedMode gates Update, while the end-of-pass switch reads the mode field.
        /// </summary>
        LoopMode cachedMode;
        bool isMovingForward = false;

        int cachedTotalLoops;
        int elapsedLoops;

        float elapsed;

        /// <summary>
        /// Scale in force when Run began: the start of forward passes, the end of backward ones,
        /// and the value put back by a reverting Stop.
        /// </summary>
        float cachedOriginalTimescale;
        float cachedTimescale;
        float cachedDuration;

        public SetTimeScaleAction()
        { }

        public override bool IsContinuous
        {
            get
            {
                return revertOnStop;
            }
        }

        /// <summary>
        /// Reports instant only without revertOnStop and when no fade can run: a literal duration
        /// of exactly 0, or mode None. A referenced duration may be non-zero, so on its own it does
        /// not make the action instant.
        /// </summary>
        public override bool IsInstant
        {
            get
            {
                if (!revertOnStop)
                {
                    if ((!duration.IsReference && duration.value == 0f) || mode == LoopMode.None)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return runDeferred;

            var ret = base.Run(context);

            // Read before anything is changed, so reverting and ping-pong return to the true
            // starting scale.
            cachedOriginalTimescale = Time.timeScale;
            cachedTimescale = value.GetValue(context);
            cachedDuration = duration.GetValue(context);
            elapsed = 0f;
            elapsedLoops = 0;
            isMovingForward = true;
            cachedTotalLoops = loopCount.GetValue(context);
            cachedMode = mode;

            if (cachedDuration <= 0 || cachedMode == LoopMode.None)
            {
                // Mathf.Clamp keeps a negative value from reaching Time.timeScale; for example
                // -0.5 becomes 0.
                Time.timeScale = Mathf.Clamp(cachedTimescale, 0, float.MaxValue);
                if (!revertOnStop)
                    Stop();
            }
            return ret;
        }

        void Update()
        {
            if (!IsRunning)
                return;

            if (cachedMode == LoopMode.None || cachedDuration <= 0f)
                return;

            // Steps by unscaled frame time, so the fade keeps moving even
            // with a time scale of zero.
            elapsed += Time.unscaledDeltaTime;

            // Mathf.Lerp clamps its fraction to 0..1, so the last frame of a pass lands exactly on
            // the end scale even if elapsed overshoots. Example: from 1 toward 0.2 over 2 seconds,
            // 0.5 seconds in gives 1 + (0.2 - 1) × 0.25 = 0.8.
            Time.timeScale = Mathf.Lerp(isMovingForward ? cachedOriginalTimescale : cachedTimescale, isMovingForward ? cachedTimescale : cachedOriginalTimescale, elapsed / cachedDuration);

            if (elapsed >= cachedDuration)
            {
                switch (mode)
                {
                    // A loopCount of 0 repeats without end; a positive count stops the action
                    // after that many completed passes, each Loop pass starting again from the
                    // original scale.
                    case LoopMode.Loop:
                        elapsed = 0f;
                        if (cachedTotalLoops > 0)
                        {
                            elapsedLoops += 1;
                            if (elapsedLoops >= cachedTotalLoops)
                            {
                                Stop();
                            }
                        }
                        break;
                    // Ping-pong swaps the Lerp endpoints each pass, and every one-way pass counts
                    // toward loopCount.
                    case LoopMode.PingPong:
                        elapsed = 0f;
                        isMovingForward = !isMovingForward;
                        if (cachedTotalLoops > 0)
                        {
                            elapsedLoops += 1;
                            if (elapsedLoops >= cachedTotalLoops)
                            {
                                Stop();
                            }
                        }
                        break;
                    default:
                        Stop();
                        break;
                }
            }
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return base.Stop();

            // Puts back the scale cached in Run, undoing both instant and faded changes.
            if (revertOnStop)
                Time.timeScale = cachedOriginalTimescale;

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var ret = base.Validate();
            ret.AddRange(ValidateField(nameof(value)));

            // Only the literal value field is checked against 0.
            if (value.value < 0)
                ret.Add(ValidationResult.Warning(this, "value", "Value must be greater than or equal to 0.0"));
            return ret;
        }
    }
}
