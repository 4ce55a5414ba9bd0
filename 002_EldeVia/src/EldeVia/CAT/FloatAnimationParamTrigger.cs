/*
 * Watches one float parameter on the Animators found on the target objects and fires every frame
 * with the result of a count test. StartListening collects, once, each target object that has its
 * own Animator with the named parameter, and stores that parameter's current value. It also sizes
 * a reusable key buffer. While listening, Update runs Check each frame. Check tests every stored
 * Animator against the chosen comparison, counts how many pass, and turns that count into a true
 * or false Fire through evaluationRequirement. StopListening drops all the cached state, so
 * StartListening must run again before Check can work.
 */
namespace EldeVia.CAT
{
    using System.Collections.Generic;
    using UnityEngine;
    using EldeVia.CAT.Values;
    using EldeVia.CAT.Extensions;

    /// <summary>
    /// Trigger that fires when a float parameter on one or more Animator components changes.
    /// </summary>
    [CATegory("Trigger/Animation"),
        CATDescription("Trigger that fires when a float parameter on one or more Animator components changes.",
        "target: The object(s) where the Animator component can be found.",
        "parameterName: The name of the float animation parameter to look for.",
        "comparison: The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.")]
    public class FloatAnimationParamTrigger : CATrigger
    {
        [Tooltip("The object(s) where the Animator components can be found.")]
        public CATarget target;
        [Tooltip("The name of the bool animation parameter to look for.")]
        public StringValue parameterName;
        [Tooltip("The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.")]
        public FloatValue comparison;
        [Tooltip("Parameters for if the evaluation passes or fails.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
        /// <summary>
        /// With None, an Animator counts only when its value differs from the one stored for it.
        /// Every other choice compares the live value against comparison.
        /// </summary>
        public ComparisonType comparisonType = ComparisonType.None;
        /// <summary>
        /// Read only by InRange, as the largest allowed absolute difference. It is a whole number
        /// even though the parameter is a float.
        /// </summary>
        [Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
        public IntegerValue range;

        /// <summary>
        /// The keys are the Animators found at start. Each value is the last parameter value
        /// recorded for that Animator, and only the None case reads it back.
        /// </summary>
        private Dictionary<Animator, float> animatorStates;
        private Animator[] animatorList;
        private string floatParamName;
        private CATContext context;

        /// <summary>
        /// Start listening.
        /// </summary>
        /// <param name="context">The context to use when evaluating listeners.</param>
        /// <param name="callback">The callback to use when the trigger is fired (See TriggerCallback).</param>
        /// <returns>A promise used to determine when listening has actually started.</returns>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // Rebuilt on each call, so Animators and values from an earlier listen are dropped.
            animatorStates = new Dictionary<Animator, float>();
            floatParamName = parameterName.GetValue(context);
            this.context = context;
            // Only an Animator on the target object itself is used, not one on its children.
            // Objects without one, or whose Animator lacks the parameter, are left out.
            target.WithTargets(context, delegate(GameObject obj){
                Animator animator = obj.GetComponent<Animator>();
                if(animator == null) return;
                if(!animator.HasParameter(parameterName.GetValue(context))) return;
                // The same animator may come from two targets; it is stored only once.
                animatorStates[animator] = animator.GetFloat(floatParamName);
            });
            // The key set does not change until the next StartListening, so a buffer of this size
            // always fits the CopyTo in Check.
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
            floatParamName = string.Empty;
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
            // The loop walks this copy rather than animatorStates.Keys, so values can be written
            // to the dictionary without enumerating it at the same moment.
            animatorStates.Keys.CopyTo(animatorList, 0);
            int numMeetingComparison = 0;
            List<GameObject> triggerers = new List<GameObject>();
            foreach (Animator anim in animatorList)
            {
                float result = anim.GetFloat(floatParamName);
                // Read again for every Animator, so a referenced comparison value that changes
                // takes effect on the same frame.
                float comparisonValue = comparison.GetValue(context);
                // For example, a parameter of 3.5 against a comparison of 2.0 gives 1.5:
                // GreaterThan and NotEqual pass, while Equal and LessThan fail.
                float dif = result - comparisonValue;
                
                switch(comparisonType)
                {
                    case ComparisonType.Equal:
                        if(dif == 0f)
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.GreaterThan:
                        if(dif > 0f)
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.InRange:
                        // For example, with comparison 2.0 and range 1, the value 2.5 gives |0.5|
                        // <= 1 and passes, but 3.5 gives 1.5 and fails.
                        if(Mathf.Abs(dif) <= range.GetValue(context))
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.LessThan:
                        if(dif < 0f)
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.NotEqual:
                        if(dif != 0f)
                        {
                            numMeetingComparison++;
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                        }
                        break;
                    case ComparisonType.None:
                        // For example, if 0.5 is stored and the value is now 0.7, the Animator
                        // counts and 0.7 is stored. On the next frame it stays at 0.7, so it no
                        // longer counts.
                        if(result != animatorStates[anim])
                        {
                            animatorStates[anim] = result;
                            triggerers.Add(anim.gameObject);
                            numMeetingComparison++;
                        }
                        break;
                }
            }
            // Fire runs on every Check with true or false, whatever the previous state. The
            // triggerers list, which holds the objects that passed, goes along either way. With no
            // Animators, All and None give true (0 == 0) and Any and One give false.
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
