/*
 * Puts prefix, text and postfix on the system clipboard, joined in that order; a null part adds
 * nothing to the joined string.
 */
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/TreatFighter")]
    public class CopyTextToClipboardAction : CATInstantAction
    {
        public EldeVia.CAT.Values.StringValue prefix;
        public StringValue text;
        public EldeVia.CAT.Values.StringValue postfix;

        protected override void DoAction(CATContext context)
        {
            GUIUtility.systemCopyBuffer = prefix.GetValue(context) + text.GetValue(context) + postfix.GetValue(context);
        }
    }
}
