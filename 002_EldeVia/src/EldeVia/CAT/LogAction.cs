/*
 * Writes a console entry built from an optional message and an optional value. The log level is
 * chosen by type, and the resolved ping target is passed as the log's context object.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Logs a message and a value to the console.</summary>
    [CATegory("Action/Debug"), CATDescription("Creates a console log entry for debugging.",
        "type: The type of Debug Log to use.",
        "logs: The information to print to the console.")]
    public class LogAction : CATInstantAction
    {
        [Tooltip("The type of Debug Log to use.")]
        public DebugTypes type;
        [Tooltip("The message to print to the console.")]
        public StringValue message;
        [Tooltip("The value to print to the console.")]
        public ValueReference value;
        [Tooltip("The GameObject to ping in the hirearchy.")]
        public CATarget pingTarget;

        public override bool IsInstant { get { return true; } }

        protected override void DoAction(CATContext context)
        {
            string res = string.Empty;
            string mes = message.GetValue(context);
            ICATValue val = value.GetValue(context);
            // The ping target is resolved even when nothing ends up logged.
            var obj = pingTarget.First(context);

            if (!string.IsNullOrEmpty(mes)) res += mes + " ";
            // A space follows each part that is present. Message "Hit" with value 3 gives "Hit 3
            // ", including the trailing space.
            if (val != null) res += val.GetGenericValue(context).ToString() + " ";
            // Returns without logging when the message is empty and no value is set.
            if (string.IsNullOrEmpty(res)) return;

            // Error and Warning map to the matching Debug calls, and any other type falls through
            // to Debug.Log. The Unity console highlights the context object when the entry is
            // selected.
            if (type == DebugTypes.Error)
                Debug.LogError(res, obj);
            else if (type == DebugTypes.Warning)
                Debug.LogWarning(res, obj);
            else Debug.Log(res, obj);
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("message"));
            results.AddRange(ValidateField("value"));
            results.AddRange(ValidateField("pingTarget"));
            return results;
        }
    }
}
