/*
 * Builds a filtered copy of a list: each element is tested by the child conditions in its own
 * context, and the elements that meet the evaluation requirement are written to another list. Run
 * starts every condition check as a deferred result, gathers each element's results into one
 * pass/fail flag, then gathers those flags. In the final callback it copies the passing elements
 * in order and stops the action, so the action stays running until that callback has fired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
    [CATDescription("Filters the list pointed to by sourceList based on child Conditions and saves the output in targetList.",
        "targetList: The list to be filtered (can be any type)")]
    [CATAllowSubObjects(typeof(CATCondition))]
    public class FilterListValueAction : CATAction
    {
        [Header("Use Local / value to reference the value being tested in conditions.")]
        [Tooltip("The list to be filtered (can be any list type)")]
        public ValueReference sourceList;
        [Tooltip("The list to save the results in (must be same type as sourceList)")]
        public ValueReference targetList;
        [Tooltip("Determines how many conditions must be true to not filter each element in the list.")]
        public EvaluationRequirement evaluationRequirement;

        public FilterListValueAction()
        { }

        /// <summary>
        /// A second Run while already running only defers to the base class; no new filtering pass
        /// is started.
        /// </summary>
        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return base.Run(context);
            var ret = base.Run(context);
            // The source is read once as a non-generic IList so any element type can be iterated;
            // the final callback indexes this same list object.
            IList filteredList = sourceList.GetValue(context).GetGenericValue(context) as IList;

            // Each element gets its own context, with "value" in its scope set to the
            // element being tested.
            CATContext valueContextWithConditions = new CATContext(context);
            
            // The child conditions are collected once and reused for every element.
            var conditions = FilterChildren<CATCondition>(null, false);
            List<Deferred> conditionsDefList = new List<Deferred>();
            foreach (var item in filteredList)
            {
                valueContextWithConditions = new CATContext(context);
                // Conditions read the current element under the name "value", which is what the
                // inspector hint about Local / value refers to.
                valueContextWithConditions.scope["value"] = new CATValue<object>(item);

                List<Deferred> defList = new List<Deferred>();
                for (int d = 0; d < conditions.Count; d++)
                    defList.Add(conditions[d].Check(valueContextWithConditions, new List<GameObject>()));

                // Turns one element's condition results into a single bool: with three conditions
                // of which two return true, trueConditions is 2 and EvaluationUtilities.Evaluate
                // decides with (evaluationRequirement, 2, 3).
                conditionsDefList.Add(Deferred.GatherResults(defList).AddCallback((result, args) =>
                {
                    IList array = result as IList;
                    int trueConditions = 0;
                    for (int a = 0; a < array.Count; a++)
                        if ((bool)array[a])
                            trueConditions++;

                    return EvaluationUtilities.Evaluate(evaluationRequirement, trueConditions, array.Count);
                }));
            }

            // Position a in the gathered flags is paired with element a of the source list, so the
            // flags must come back in element order for the right items to be kept.
            Deferred.GatherResults(conditionsDefList).AddCallback((result, args) =>
            {
                IList trueConditionList = result as IList;

                ICATValue rawValue = sourceList.GetValue(context);
                // The source value is fetched again only to learn its list type; if it is not an
                // ICATListValue nothing is saved, but the action still stops.
                ICATListValue listValue = rawValue as ICATListValue;

                if(listValue != null)
                {
                    // CreateNewList supplies a fresh list of the source's own type, so the target
                    // receives a new list rather than a trimmed source, matching the tooltip's
                    // rule that targetList has the same type as sourceList.
                    IList saveList = listValue.CreateNewList();
                    var savableSource = filteredList;

                    // Example: flags [true, false, true] over [a, b, c] give the saved list [a,
                    // c].
                    for (int a = 0; a < trueConditionList.Count; a++)
                    {
                        if ((bool)trueConditionList[a])
                            saveList.Add(savableSource[a]);
                    }

                    targetList.SetValue(context, saveList);
                }

                // Stopping here, after the results are saved, is what ends the run started above.
                Stop();
                return null;
            });

            return ret;
        }

        /// <summary>
        /// Only targetList is passed to field validation; sourceList is not checked here.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var ret = base.Validate();
            ret.AddRange(ValidateField(nameof(targetList)));
            return ret;
        }
    }
}
