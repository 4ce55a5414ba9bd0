namespace EldeVia.CAT
{
    using System.Collections.Generic;
    using UnityEngine;
    using EldeVia.CAT.Values;

    /// <summary>
    /// Trigger that fires when one or more animators are in a certain state.
    /// </summary>
    [CATegory("Trigger/Animation"),
        CATDescription("Trigger that fires when one or more an Animators are in a certain state.",
        "target: The object where the Animator components can be found.",
        "requirement: How many of the animators must be in the specified state to trigger.",
        "stateName: The name of the animation state to look for.")]
    public class AnimationStateTrigger : CATrigger
    {
        [Tooltip("The object where the Animator components can be found.")]
        public CATarget target;
        [Tooltip("How many of the animators must be in the specified state to trigger.")]
        public EvaluationRequirement requirement = EvaluationRequirement.Any;
        [Tooltip("The name of the animation state to look for.")]
        public StringValue stateName;
        
        //Cached
        private CATContext cachedContext;
        /// <summary>
        /// Holds the state name read once at StartListening, so a change to stateName while
        /// listening has no effect until listening restarts.
        /// </summary>
        private string cachedStateName;
        /// <summary>
        /// Reset to zero on every Check; counts every Animator found under all targets, inactive
        /// children included.
        /// </summary>
        private int animatorCount;
        /// <summary>
        /// Counts matching clips, not animators, so one animator blending two clips with the same
        /// name adds two.
        /// </summary>
        private int validClipCount;
        private Animator[] animators;
        private AnimatorClipInfo[] clipInfo;


        /// <summary>
        /// The type of triggers that this extends. Always a 'FiresOnOnly' trigger. This means the trigger will only ever enable or disable, so
        /// attempting to check if it's enabled will return true if it's on and false if it's off.
        /// </summary>
        public override CATriggerType TriggerType { get { return CATriggerType.FiresOnOnly; } }


        /// <summary>
        /// Start listening.
        /// </summary>
        /// <param name="context">The context to use when evaluating listeners.</param>
        /// <param name="callback">The callback to use when the trigger is fired (See TriggerCallback).</param>
        /// <returns>A promise used to determine when listening has actually started.</returns>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            //Cache data for evaluation
            cachedContext = context;
            // The name is resolved with the context passed in here; Check compares clip names
            // against this cached string every frame.
            cachedStateName = stateName.GetValue(context);
            return base.StartListening(context, callback);
        }


        /// <summary>
        /// Stop listening without waiting for a promise. This is preferred to just setting IsListening = false.
        /// </summary>
        public override void StopListening()
        {
            // Guards against clearing the cache twice and against calling the base class when
            // nothing is listening.
            if (!IsListening) return;
            base.StopListening();
            cachedContext = null;
            cachedStateName = null;
        }


        /// <summary>
        /// Validate the trigger before compiling.
        /// </summary>
        /// <returns></returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> ret = base.Validate();
            ret.AddRange(ValidateField("target", target));
            ret.AddRange(ValidateField("stateName", stateName));

            if (target.type == CATargetType.None)
                ret.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this trigger to have no effect."));
            if (string.IsNullOrEmpty(stateName.value))
                ret.Add(ValidationResult.Warning(this, "stateName", "No animation state name is set, the trigger will have no effect."));

            return ret;
        }


        private void Update()
        {
            if (!IsListening) return;
            Check();
        }


        //Evaluates the trigger for validity
        private void Check()
        {
            // Both counters restart at zero each frame so the requirement below sees only this
            // frame's totals.
            animatorCount = 0; validClipCount = 0;
            foreach (GameObject obj in target.GetTargets(cachedContext))
            {
                // The true argument includes inactive children, so disabled animators count toward
                // the total for All.
                animators = obj.GetComponentsInChildren<Animator>(true);
                if (animators == null || animators.Length == 0) continue;

                animatorCount += animators.Length;
                foreach (Animator anim in animators)
                {
                    // Only layer 0 is read; a state playing on any other layer is never seen.
                    clipInfo = anim.GetCurrentAnimatorClipInfo(0);
                    // The match is on the playing clip's name, exactly and case-sensitively, not
                    // on the state's name in the controller.
                    for(int i = 0; i < clipInfo.Length; i++) if(clipInfo[i].clip.name == cachedStateName) validClipCount++;
                }
            }

            // Each case fires only on a change of state, checking triggered first, so the callback
            // runs once per on or off edge rather than every frame.
            switch(requirement)
            {
                case EvaluationRequirement.All:
                    // With no animators found both counts are 0, so All is satisfied and fires
                    // true.
                    if (!triggered && animatorCount == validClipCount) Fire(true, new List<GameObject>());
                    else if (triggered && animatorCount != validClipCount) Fire(false, new List<GameObject>());
                    break;
                case EvaluationRequirement.Any:
                    if (!triggered && validClipCount > 0) Fire(true, new List<GameObject>());
                    else if (triggered && validClipCount == 0) Fire(false, new List<GameObject>());
                    break;
                case EvaluationRequirement.None:
                    // Also fires true when no animators are found at all, because validClipCount
                    // stays 0.
                    if (!triggered && validClipCount == 0) Fire(true, new List<GameObject>());
                    else if (triggered && validClipCount > 0) Fire(false, new List<GameObject>());
                    break;
                case EvaluationRequirement.One:
                    // One means exactly one matching clip across every animator; two matches
                    // switch it off again.
                    if (!triggered && validClipCount == 1) Fire(true, new List<GameObject>());
                    else if (triggered && validClipCount != 1) Fire(false, new List<GameObject>());
                    break;
            }
        }
    }
}
