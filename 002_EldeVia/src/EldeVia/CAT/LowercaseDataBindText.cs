/*
 * Lowercases each text part enabled on the base class, using current-culture casing rules.
 */
namespace EldeVia.CAT
{
    using UnityEngine;

    public class LowercaseDataBindText : ModifyDataBindText
    {
        protected override string ModifyText(CATContext context, string text)
        {
            return text.ToLower();
        }
    }
}
