/*
 * Joins three string values into one PlayerPrefs key and succeeds when that key exists; the stored
 * value itself is never read or compared. No targets are used. Validation raises an error when all
 * three parts are literal and empty.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// This condition checks to see if a specific value is saved in player prefs.
    /// </summary>
    [CATegory("Condition/Prefs")]
    [CATDescription("Check if a specific value from Player Prefs exists.",
        new string[]
        {
            "prefNamePrefix: The prefix of the value to save it under.",
            "prefNameBody: The body of the value to save it under.",
            "prefNamePostfix: The postfix of the value to save it under."
        })]
    public class HasPrefCondition : CATCondition
    {
        [Tooltip("The prefix of the value to save it under.")]
        public StringValue prefNamePrefix;
        [Tooltip("The body of the value to save it under.")]
        public StringValue prefNameBody;
        [Tooltip("The postfix of the value to save it under.")]
        public StringValue prefNamePostfix;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // The parts join without separators: prefix "Level", body "3" and postfix "Score" give
            // the key "Level3Score". Each part can come from the context, so the key can differ
            // from one check to the next.
            var name = prefNamePrefix.GetValue(context) + prefNameBody.GetValue(context) + prefNamePostfix.GetValue(context);
            return Deferred.Succeed(PlayerPrefs.HasKey(name));
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();


            results.AddRange(ValidateField("prefNamePrefix"));
            results.AddRange(ValidateField("prefNamePostfix"));
            results.AddRange(ValidateField("prefNameBody"));

            // A referenced part may be filled at run time, so the error is raised only when all
            // three parts are literal and empty.
            if (!prefNamePrefix.IsReference && prefNamePrefix.value == string.Empty && !prefNameBody.IsReference && prefNameBody.value == string.Empty && !prefNamePostfix.IsReference && prefNamePostfix.value == string.Empty)
                results.Add(ValidationResult.Error(this, "prefName", "No name is set, so this will not work."));

            return results;
        }
    }
}
