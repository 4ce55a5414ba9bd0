/*
 * Writes a bool, optionally negated, from a source value into a target value, and can put the
 * target's earlier value back when the action stops. Run captures the target's current value
 * before overwriting it; with revertOnStop off the action stops at once, otherwise it keeps
 * running and remembers its context so Stop can restore that value in the same context. IsInstant
 * and IsContinuous both follow revertOnStop, so that flag alone decides which kind of action this
 * is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
    [CATDescription("Modifies a Bool to toggle it's value.", 
        "sourceValue: The source Bool to modify. The source will not actually be modified unless the source is also the target.",
        "negate: Should the source be set to it's opposite value?",
        "targetValue: Where to set the result of the modification.",
        "revertOnStop: When this Action stops, should the previous value be reset to the target?")
    ]
    public class ModifyBoolValueAction : CATAction
    {
        #region Inspector
        [Tooltip("The source Bool to modify. The source will not actually be modified unless the source is also the target.")]
        [FormerlySerializedAs("source")]
        public BoolValue sourceValue;
        [Tooltip("Should the source be set to it's opposite value?")]
        public BoolValue negate;
        [Tooltip("Where to set the result of the modification.")]
        [FormerlySerializedAs("target")]
        public BoolValue targetValue;
        [Tooltip("When this Action stops, should the previous value be reset to the target?")]
        public bool revertOnStop = false;
        #endregion

        /// <summary>
        /// The target's value as read at the start of the latest Run, restored by Stop when
        /// revertOnStop is set.
        /// </summary>
        bool originalValue;
        /// <summary>
        /// Context of the run to revert; held only while a reverting run is active and cleared
        /// after restoring.
        /// </summary>
        CATContext originalContext;

        public ModifyBoolValueAction()
        { }

        public override bool IsContinuous => revertOnStop;

        public override bool IsInstant => !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return base.Run(context);

            var ret = base.Run(context);
            // Captured before the write below, so the restore sees the pre-action value even when
            // source and target are the same value.
            originalValue = targetValue.GetValue(context);

            // Example: source true with negate true writes false; with negate false it copies true
            // unchanged. The source itself only changes when it is also the target.
            var toggleValue = sourceValue.GetValue(context);
            if (negate.GetValue(context))
                toggleValue = !toggleValue;

            targetValue.SetValue(context, toggleValue);

            // Without revertOnStop there is nothing to undo, so the action ends within the same
            // call.
            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return ret;
        }

        public override bool Stop()
        {
            // Stop on an idle action returns false without touching the target.
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                // Restores through the context captured in Run, not whatever context is current
                // when Stop is called.
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var ret = base.Validate();
            ret.AddRange(ValidateField(nameof(sourceValue)));
            ret.AddRange(ValidateField(nameof(negate)));
            ret.AddRange(ValidateField(nameof(targetValue)));

            // A literal target has nowhere to store the result, so validation adds a warning for
            // it.
            if (!targetValue.IsReference)
                ret.Add(ValidationResult.Warning(this, "target", "Target must be a reference, nothing will happen."));

            return ret;
        }
    }
}
