/*
 * Writes newValue into target. With revertOnStop set, the action stays running and remembers the
 * previous value and the context so that Stop can restore them. Without it, the action is instant
 * and stops itself right after writing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// This action sets a new value to the target.
    /// </summary>
	public class SetValueAction<V, T> : CATAction where V : CATValue<T>
    {
        [Tooltip("The object to set the new value to.")]
        public V target;
        [Tooltip("The new value to set.")]
        public V newValue;
        [Tooltip("When this action stops, should the previous value be reset to the target?")]
        public bool revertOnStop;

        /// <summary>
        /// Captured in Run before the write and written back in Stop using originalContext.
        /// </summary>
        private T originalValue;
        private CATContext originalContext;
        
        /// <summary>
        /// IsContinuous and IsInstant are always opposite, both driven by revertOnStop.
        /// </summary>
        public override bool IsContinuous
        {
            get
            {
                return revertOnStop;
            }
        }

        public override bool IsInstant
        {
            get
            {
                return !revertOnStop;
            }
        }

        public override Deferred Run(CATContext context)
        {
            // A second Run while running only delegates to the base, so the value restored later
            // is the one from before the first Run.
            if (IsRunning)
            {
                return base.Run(context);
            }
            
            Deferred value = base.Run(context);
            originalValue = target.GetValue(context);
            target.SetValue(context, newValue.GetValue(context));

			if(!revertOnStop)
				Stop();
            else
                originalContext = context;

            return value;
        }

        public override bool Stop()
        {
            // Returns false when not running, so a repeated Stop does not restore the value twice.
            if (!IsRunning)
            {
                return false;
            }
            
            if (revertOnStop)
            {
                target.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("newValue"));
            return results;
        }
    }
}
