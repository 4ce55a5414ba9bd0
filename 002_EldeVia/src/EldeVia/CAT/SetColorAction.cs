/*
 * Drives the colour of items of type T found on targets across a Gradient, either at once or over
 * a duration with looping or ping-pong, leaving the reading and writing of colours to subclasses
 * through two abstract hooks. Run resets the progress counters, caches duration, loop count and
 * mode, and calls ExtractColorFromTargetComponent for each target; subclasses fill
 * originalComponents and originalColors so that index i in both lists refers to the same item. A
 * zero duration or LoopMode.None applies the gradient's end colour immediately; otherwise Update
 * advances the fade each frame using scaled time. Stop can restore the captured colours and then
 * releases both lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATDescription("Sets the color to the specified Type in the name.",
        "target: The object to change the color of.",
        "duration: How long the color change should take. 0 is instant.",
        "gradient: The colors to set the targeted object's color to.",
        "curve: Used to modify how the gradient is evaluated.")
    ]
    public abstract class SetColorAction<T> : CATAction
    {
        #region Inspector
        [Tooltip("The object to change the color of.")]
        public CATarget target;
        [Tooltip("How long the color change should take. 0 is instant.")]
        public FloatValue duration;
        [Tooltip("The colors to set the targeted object's color to.")]
        public Gradient gradient;
        [Tooltip("Used to modify how the gradient is evaluated.")]
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        [Tooltip("If set to zero, it will loop infinitelty, otherwise it will loop a finite number of times.")]
        public IntegerValue loopCount = new IntegerValue(0);
        [Tooltip("Used to determine the looping for the color action value change." +
            "None: This action will not loop." +
            "Loop: This action will repeat infinitely." +
            "PingPong: This action will ping pong betwen colors on the gradient.")]
        public LoopMode mode;
        [Tooltip("If true, the original light color value will be restored when the action is stopped.")]
        public bool revertOnStop = false;
        #endregion

        /// <summary>
        /// Filled by subclasses during Run; Stop walks this list to revert, while Run and Update
        /// walk originalColors, so the two lists must stay the same length.
        /// </summary>
        protected List<T> originalComponents;

        protected List<Color> originalColors;

        /// <summary>
        /// Loop count and duration are fixed at Run; cachedMode gates Update, while the end-of-pass
        /// switch below reads mode itself.
        /// </summary>
        LoopMode cachedMode;
        /// <summary>
        /// True while sampling the gradient from start to end; flipped by each ping-pong pass.
        /// </summary>
        bool isMovingForward = false;

        int cachedTotalLoops;
        /// <summary>
        /// Passes completed so far, compared against cachedTotalLoops when that is above zero.
        /// </summary>
        int elapsedLoops;

        float cachedDuration;

        /// <summary>
        /// Seconds into the current pass, reset to zero at each pass boundary rather than carrying
        /// the overshoot over.
        /// </summary>
        float elapsed;

        protected SetColorAction()
        { }

        public override bool IsContinuous => revertOnStop;

        public override bool IsInstant => !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            // A repeated Run while running returns the existing deferred without restarting the
            // fade.
            if (IsRunning)
                return runDeferred;

            var ret = base.Run(context);

            elapsed = 0;
            elapsedLoops = 0;
            isMovingForward = true;

            originalColors = new List<Color>();
            originalComponents = new List<T>();
            cachedTotalLoops = loopCount.GetValue(context);
            cachedDuration = duration.GetValue(context);
            cachedMode = mode;

            // The loops below only visit entries the hook stored, so a target for which the hook
            // adds nothing is skipped.
            target.WithTargets(context, obj =>
            {
                ExtractColorFromTargetComponent(obj);
            });

            // Instant path: every stored item is set to the gradient's colour at 1, its end. With
            // revertOnStop the action keeps running so a later Stop can restore the original
            // colours.
            if (cachedDuration <= 0f || cachedMode == LoopMode.None)
            {
                for (int i = 0; i < originalColors.Count; i++)
                    SetColorToOriginalComponent(i, gradient.Evaluate(1f));
                if (!revertOnStop)
                    Stop();
            }

            return ret;
        }

        /// <summary>
        /// Runs each frame and does work only while running with a positive duration and a mode
        /// other than None.
        /// </summary>
        void Update()
        {
            if (!IsRunning)
                return;

            if (cachedMode == LoopMode.None || cachedDuration <= 0f)
                return;

            // Uses scaled Time.deltaTime, so a time scale of 0 freezes the fade.
            elapsed += Time.deltaTime;

            for (int i = 0; i < originalColors.Count; i++)
            {
                // Forward samples the curve at elapsed/duration, backward at (duration -
                // elapsed)/duration, and the curve's output picks the gradient point. Example:
                // duration 2 and elapsed 0.5 sample at 0.25 going forward and 0.75 going back.
                SetColorToOriginalComponent(i, isMovingForward ? gradient.Evaluate(curve.Evaluate(elapsed / cachedDuration)) : gradient.Evaluate(curve.Evaluate((cachedDuration - elapsed) / cachedDuration)));
            }

            if (elapsed >= cachedDuration)
            {
                // This switch reads the mode field directly, not cachedMode.
                switch (mode)
                {
                    // Loop restarts from the gradient's start; a loopCount of 0 never stops, and a
                    // loopCount of 3 stops after the third completed pass.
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
                    // Each one-way pass counts as a loop: with loopCount 2 the colour goes
                    // forward, comes back, then stops.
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
            // When not running only the base Stop runs, since the lists may already be null.
            if (!IsRunning)
                return base.Stop();

            // Revert pairs originalComponents[a] with originalColors[a], relying on the index
            // alignment set up during extraction.
            if (revertOnStop)
                for (int a = 0; a < originalComponents.Count; a++)
                    SetColorToOriginalComponent(a, originalColors[a]);

            isMovingForward = false;

            // Both lists are dropped here and rebuilt by the next Run.
            originalColors = null;
            originalComponents = null;
            return base.Stop();
        }

        #region Abstract
        /// <summary>
        /// Extract the color from the target component. Called for each target. Store references to any relevant items in the <see cref="originalComponents"/> list.
        /// </summary>
        /// <param name="obj">The target to attempt to exctract the color from.</param>
        protected abstract void ExtractColorFromTargetComponent(GameObject obj);

        /// <summary>
        /// Sets the given <see cref="originalComponents"/> color to <see cref="color"/>.
        /// </summary>
        /// <param name="index">The index of the <see cref="originalComponents"/> list.</param>
        /// <param name="color">The new color.</param>
        protected abstract void SetColorToOriginalComponent(int index, Color color);
        #endregion

        /// <summary>
        /// Target, duration and loopCount go through field validation; the gradient and curve are
        /// not checked, and a None target only raises a warning.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var ret = base.Validate();
            ret.AddRange(ValidateField(nameof(target)));
            ret.AddRange(ValidateField(nameof(duration)));
            ret.AddRange(ValidateField(nameof(loopCount)));

            if (target.type == CATargetType.None)
                ret.Add(ValidationResult.Warning(this, nameof(target), "No target is specified, so this will do nothing."));
            return ret;
        }
    }
}
