namespace EldeVia.CAT
{
    using System.Collections.Generic;
    using UnityEngine;
    using EldeVia.CAT.Values;
    using EldeVia.CAT.Extensions;

    /// <summary>
    /// Trigger that fires when a bool parameter on one or more Animator components changes.
    /// </summary>
    [CATegory("Trigger/Animation"),
        CATDescription("Trigger that fires when a bool parameter on one or more Animator components changes.",
        "target: The object(s) where the Animator component can be found.",
        "parameterName: The name of the bool animation parameter to look for.",
        "comparison: The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.")]
    public class BoolAnimationParamTrigger : CATrigger
    {
        [Tooltip("The object(s) where the Animator components can be found.")]
        public CATarget target;
        [Tooltip("The name of the bool animation parameter to look for.")]
        public StringValue parameterName;
        [Tooltip("The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.")]
        public BoolValue comparison;
        /// <summary>
        /// Maps each watched animator to its last seen bool value; only animators present at
        /// StartListening are ever watched.
        /// </summary>
        private Dictionary<Animator, bool> animatorStates;
        /// <summary>
        /// Sized to the dictionary count in StartListening so CopyTo in Check fills it exactly.
        /// </summary>
        private Animator[] animatorList;
        private string boolParamName;
        private CATContext context;

        /// <summary>
        /// Start listening.
        /// </summary>
        /// <param name="context">The context to use when evaluating listeners.</param>
        /// <param name="callback">The callback to use when the trigger is fired (See TriggerCallback).</param>
        /// <returns>A promise used to determine when listening has actually started.</returns>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // The set of watched animators is fixed here; animators added to the targets later are
            // not picked up until listening restarts.
            animatorStates = new Dictionary<Animator, bool>();
            boolParamName = parameterName.GetValue(context);
            this.context = context;
            target.WithTargets(context, delegate(GameObject obj){
                // GetComponent looks only on the target object itself, not its children.
                Animator animator = obj.GetComponent<Animator>();
                if(animator == null) return;
                // Targets whose animator lacks the named parameter are skipped instead of failing
                // in GetBool later.
                if(!animator.HasParameter(parameterName.GetValue(context))) return;
                // The same animator may show up twice, for example when two targets
                // resolve to the same object; it is stored only once.
                animatorStates[animator] = animator.GetBool(boolParamName);
            });
            // The array is allocated once here and reused every frame.
            animatorList = new Animator[animatorStates.Count];
            return base.StartListening(context, callback);
        }


        /// <summary>
        /// Stop listening without waiting for a promise. This is preferred to just setting IsListening = false.
        /// </summary>
        public override void StopListening()
        {
            if(!IsListening) return;
            base.StopListening();
            // Cleared so the per-frame reads cannot use a stale name after listening stops.
            boolParamName = string.Empty;
            animatorStates = null;
            animatorList = null;
            context = null;
        }


        /// <summary>
        /// Validate the trigger before compiling.
        /// </summary>
        /// <returns></returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> ret = base.Validate();
            ret.AddRange(ValidateField("target", target));

            if(target != null && target.type == CATargetType.None) 
                ret.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this trigger to have no effect."));
            if(parameterName != null && string.IsNullOrEmpty(parameterName.value))
                ret.Add(ValidationResult.Warning(this, "parameterName", "No parameter name is set, the trigger will have no effect."));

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
            // The keys are copied to an array because the loop writes to animatorStates, which
            // would break a foreach over the dictionary's own key collection.
            animatorStates.Keys.CopyTo(animatorList, 0);
            foreach (Animator anim in animatorList)
            {
                bool result = anim.GetBool(boolParamName);
                // Fires only when the value flips, once per animator, so two animators flipping in
                // one frame give two Fire calls.
                if(result != animatorStates[anim])
                {
                    animatorStates[anim] = result;
                    List<GameObject> triggerersList = new List<GameObject>{anim.gameObject};
                    // The state passed is whether the new value equals comparison; for example,
                    // with comparison true, a flip to false fires false.
                    Fire(result == comparison.GetValue(context), triggerersList);
                }
            }
        }
    }
}
