/*
 * Applies each replacement in list order to the result of the previous one, so replacing a with b
 * and then b with c turns a into c.
 */
namespace EldeVia.CAT
{
    using System.Collections.Generic;
    using UnityEngine;

    public class ReplaceCharsDataBindText : ModifyDataBindText
    {
        public List<ReplaceOptions> replaceOptions;

        protected override string ModifyText(CATContext context, string text)
        {
            foreach (var replace in this.replaceOptions)
            {
                text = text.Replace(replace.oldValue.GetValue(context), replace.newValue.GetValue(context));
            }
            return text;
        }
    }
}
