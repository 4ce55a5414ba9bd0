namespace EldeVia.CAT
{
    using System.Collections.Generic;
    using UnityEngine;
    using EldeVia.CAT.Values;
    using EldeVia.CAT.Extensions;

    /// <summary>
    /// Trigger that fires when movement on the 'axisName' is detected.
    /// </summary>
    [CATegory("Trigger/Input"),
        CATDescription("Trigger that fires when movement on the 'axisName' is detected.",
        "axisName: The input axis name to listen to. This needs to be set on Edit-> Project Settings-> Input.",
        "comparisonType: The type of comparison to use on the axis. Set to None to trigger on any change.",
        "range: For use in the range comparison type to specify the range.")]
    public class InputAxisTrigger : CATrigger
    {
        //Inspector variables
        [Tooltip("The axis name to listen to. This needs to be set on Edit-> Project Settings-> Input.")]
        public StringValue axisName;
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType = ComparisonType.None;
        [Tooltip("The value the target should be compared against.")]
        public FloatValue comparison;
        [Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
        public FloatValue range;
        
        //Cached vars
        private CATContext cachedContext;
        /// <summary>
        /// Seeded in StartListening so the first frame does not count the starting value as
        /// movement.
        /// </summary>
        private float previousAxisValue;


        /// <summary>
        /// Start listening.
        /// </summary>
        /// <param name="context">The context to use when evaluating listeners.</param>
        /// <param name="callback">The callback to use when the trigger is fired (See TriggerCallback).</param>
        /// <returns>A promise used to determine when listening has actually started.</returns>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            //Don't set up again if it's already listening.
            if(IsListening) return base.StartListening(context, callback);
            // The base call comes first so IsListening is already set when the optional Check
            // below runs.
            Deferred ret = base.StartListening(context, callback);
            cachedContext = context;
            // The seeding read resolves the axis name with the context passed in, before
            // cachedContext is used in Update.
            previousAxisValue = Input.GetAxis(axisName.GetValue(context));
            if(checkOnStart)Check();
            return ret;
        }


        //Checks the axis every frame while listening.
        private void Update()
        {
            // Every frame while listening; the comparison runs only on frames where the axis value
            // changed.
            if(IsListening) Check();
        }


        //Used only during Update
        private void Check()
        {
            // The name is resolved every frame, so a referenced axis name can change while
            // listening.
            float axisVal = Input.GetAxis(axisName.GetValue(cachedContext));
            //If any movement on the axis is detected, MOVE ON!
            if(!axisVal.Equals(previousAxisValue))
            {
                //Handle when no comparison.
                if(comparisonType.Equals(ComparisonType.None)) Fire(true, new List<GameObject>());
                //Handle comparison.
                else if(!comparisonType.Equals(ComparisonType.None)) CheckComparison(axisVal);                
                //Set the cached axis value to it (for comparison later)
                previousAxisValue = axisVal;
            }
        }


        //Used to check the comparison of the axis, if requested.
        private void CheckComparison(float axisVal)
        {
            // This trigger only ever fires true; it never fires false when the comparison stops
            // holding.
            switch(comparisonType)
            {
                case ComparisonType.Equal:
                    if(axisVal.Equals(comparison.GetValue(cachedContext))) Fire(true, new List<GameObject>());
                    break;
                case ComparisonType.NotEqual:
                    if(!axisVal.Equals(comparison.GetValue(cachedContext))) Fire(true, new List<GameObject>());
                    break;
                case ComparisonType.GreaterThan:
                    if(axisVal > comparison.GetValue(cachedContext)) Fire(true, new List<GameObject>());
                    break;
                case ComparisonType.LessThan:
                    if(axisVal < comparison.GetValue(cachedContext)) Fire(true, new List<GameObject>());
                    break;
                case ComparisonType.InRange:
                    // For InRange, comparison is the lower bound and range is the upper bound;
                    // with 0.2 and 0.8, only values from 0.2 to 0.8 pass.
                    if(IsInRange(axisVal, comparison.GetValue(cachedContext), range.GetValue(cachedContext))) Fire(true, new List<GameObject>());
                    break;
            }
        }


        //Used to check for InRange comparison type
        private bool IsInRange(float value, float min, float max)
        {
            return value >= min && value <= max;
        }


        /// <summary>
        /// Stop listening without waiting for a promise. This is preferred to just setting IsListening = false.
        /// </summary>
        public override void StopListening()
        {
            if(!IsListening) return;
            base.StopListening();
            cachedContext = null;
        }


        /// <summary>
        /// Validate the trigger before compiling.
        /// </summary>
        /// <returns></returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> ret = base.Validate();
            ret.AddRange(ValidateField("axisName"));
            ret.AddRange(ValidateField("comparison"));
            ret.AddRange(ValidateField("range"));

            // A field set to a reference is not checked here, because its value is resolved only
            // at run time.
            if(!axisName.IsReference && string.IsNullOrEmpty(axisName.value)) 
                ret.Add(ValidationResult.Warning(this, "axisName", "No reference and the value is empty."));

            return ret;
        }
    }
}
