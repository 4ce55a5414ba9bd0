/*
 * Watches one integer parameter on the Animators of the target objects and reports a pass or fail
 * state on every frame while listening. StartListening gathers each target object whose own
 * Animator has the named parameter, records its current value, and sizes a key buffer. Update then
 * calls Check each frame. Check tests every recorded Animator against the comparison, counts the
 * ones that pass, and maps that count through evaluationRequirement to a single Fire.
 * StopListening clears the gathered state, so Check depends on a prior StartListening.
 */
namespace EldeVia.CAT
{
    using System.Collections.Generic;
    using UnityEngine;
    using EldeVia.CAT.Values;
    using EldeVia.CAT.Extensions;

    /// <summary>
    /// Trigger that fires when an integer parameter on one or more Animator components changes.
    /// </summary>
    [CATegory("Trigger/Animation"),
        CATDescription("Trigger that fires when an integer parameter on one or more Animator components changes.",
        "target: The object(s) where the Animator component can be found.",
        "parameterName: The name of the integer animation parameter to look for.",
        "comparison: The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.")]
    public class IntegerAnimationParamTrigger : CATrigger
    {
        [Tooltip("The object(s) where the Animator components can be found.")]
        public CATarget target;
        [Tooltip("The name of the integer animation parameter to look for.")]
        public StringValue parameterName;
        [Tooltip("The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.")]
        public IntegerValue comparison;
        [Tooltip("Parameters for if the evaluation passes or fails.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
        /// <summary>
        /// None counts an Animator only when its value has moved away from the stored one. The
        /// other types test the live value against comparison.
        /// </summary>
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType = ComparisonType.None;
        /// <summary>
        /// Used only by InRange, as the largest allowed absolute gap between the value and
        /// comparison.
        /// </summary>
        [Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
        public IntegerValue range;

        /// <summary>
        /// Maps each Animator found at start to the last value recorded for it. Only the None case
        /// reads these values.
        /// </summary>
        private Dictionary<Animator, int> animatorStates;
        private Animator[] animatorList;
        private string intParamName;
        private CATContext context;

        /// <summary>
        /// Start listening.
        /// </summary>
        /// <param name="context">The context to use when evaluating listeners.</param>
        /// <param name="callback">The callback to use when the trigger is fired (See TriggerCallback).</param>
        /// <returns>A promise used to determine when listening has actually started.</returns>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A new dictionary on each call, so nothing carries over from an earlier listen.
            animatorStates = new Dictionary<Animator, int>();
            intParamName = parameterName.GetValue(context);
            this.context = context;
            // GetComponent looks only at the target object itself, not its children. Objects with
            // no Animator, or an Animator without the parameter, are skipped.
            target.WithTargets(context, delegate(GameObject obj){
                Animator animator = obj.GetComponent<Animator>();
                if(animator == null) return;
                if(!animator.HasParameter(parameterName.GetValue(context))) return;
                // Two targets may resolve to the same animator; it is stored only once.
                animatorStates[animator] = animator.GetInteger(intParamName);
            });
            // Sized after gathering. The key count stays fixed until the next StartListening,
            // which keeps the CopyTo in Check in bounds.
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
            intParamName = string.Empty;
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
            // Iterating this copy lets the loop write values into animatorStates without
            // enumerating its key collection at the same time.
            animatorStates.Keys.CopyTo(animatorList, 0);
            int numMeetingComparison = 0;
            List<GameObject> triggerers = new List<GameObject>();
            foreach (Animator anim in animatorList)
            {
                int result = anim.GetInteger(intParamName);
                // Fetched per Animator on every frame, so a referenced value is always current.
                int comparisonValue = comparison.GetValue(context);
                // For example, a parameter of 4 against a comparison of 6 gives -2: LessThan and
                // NotEqual pass, while Equal and GreaterThan fail.
                int dif = result - comparisonValue;
                
                switch(comparisonType)
                {
                    case ComparisonType.Equal:
                        if(dif == 0)
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.GreaterThan:
                        if(dif > 0)
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.InRange:
                        // For example, with comparison 5 and range 2, the value 7 gives |2| <= 2
                        // and passes, but 8 gives 3 and fails.
                        if(Mathf.Abs(dif) <= range.GetValue(context))
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.LessThan:
                        if(dif < 0)
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.NotEqual:
                        if(dif != 0)
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.None:
                        // For example, if 3 is stored and the value becomes 4, the Animator counts
                        // and 4 is stored. It will not count again until the value changes once
                        // more.
                        if(result != animatorStates[anim])
                        {
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                            numMeetingComparison++;
                        }
                        break;
                }
            }
            // Exactly one Fire happens per Check, with true or false, whether or not the state
            // changed since the last frame. The passing objects are sent in both cases. With no
            // Animators gathered, All and None yield true and Any and One yield false.
            switch(evaluationRequirement)
            {
                case EvaluationRequirement.All:
                    if(animatorList.Length == numMeetingComparison) Fire(true, triggerers);
                    else Fire(false, triggerers);
                    break;
                case EvaluationRequirement.Any:
                    if(numMeetingComparison > 0) Fire(true, triggerers);
                    else Fire(false, triggerers);
                    break;
                case EvaluationRequirement.None:
                    if(numMeetingComparison == 0) Fire(true, triggerers);
                    else Fire(false, triggerers);
                    break;
                case EvaluationRequirement.One:
                    if(numMeetingComparison == 1) Fire(true, triggerers);
                    else Fire(false, triggerers);
                    break;
            }
        }
    }
}
