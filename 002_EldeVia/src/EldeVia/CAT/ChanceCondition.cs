/*
 * Rolls a random percentage each time the condition is checked and succeeds when the roll falls
 * below the configured percent. An editor validation pass flags literal percents outside 0 to 100.
 * No targets are read or added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// This condition returns true or false based on a randomly generated number.
    /// </summary>
    [CATegory("Condition/Random")]
    [CATDescription("Checks the specified percentage against a randomly generated percentage (out of 100%).",
        new string[]
        {
            "percent: The percentage of the time you want this condition to be met."
        })]
    public class ChanceCondition : CATCondition
    {
        // Defaults to 50, so a new condition passes on roughly half of its checks.
        [Tooltip("The percentage of the time you want this condition to be met.")]
        public FloatValue percent = new FloatValue(50);

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // The percent is read through the context on every check, so a referenced value can
            // change between checks; with percent 30, a roll of 12.5 succeeds and a roll of 30
            // fails.
            if (UnityEngine.Random.Range(0f, 100f) < percent.GetValue(context))
                return Deferred.Succeed(true);

            return Deferred.Succeed(false);
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("percent"));

            // Only a literal percent can be range-checked in the editor; a referenced percent is
            // known only once a context exists at check time.
            if (!percent.IsReference)
            {
                if (percent.value < 0 || percent.value > 100)
                {
                    string extra = "This condition will always be met.";
                    if (percent.value < 0)
                        extra = "This condition will never be met.";
                    results.Add(ValidationResult.Warning(this, "percent", "Percent should be between 0 and 100. " + extra));
                }
            }

            return results;
        }
    }
}
