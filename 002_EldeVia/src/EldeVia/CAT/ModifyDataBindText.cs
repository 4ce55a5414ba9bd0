/*
 * Base for text modifiers placed beside a DataBindBase. The prefix, body and postfix of a text
 * each pass through ModifyText only when their flag is set, and otherwise come back unchanged. All
 * three flags start true.
 */
namespace EldeVia.CAT
{
    using UnityEngine;

    [RequireComponent(typeof(DataBindBase))]
    public abstract class ModifyDataBindText : CATComponent
    {
        public bool changePrefix = true;
        public bool changeBody = true;
        public bool changePostfix = true;

        public string ModifyPrefix(CATContext context, string prefix)
        {
            if (this.changePrefix == false)
            {
                return prefix;
            }
            return this.ModifyText(context, prefix);
        }

        public string ModifyBody(CATContext context, string body)
        {
            if (this.changeBody == false)
            {
                return body;
            }
            return this.ModifyText(context, body);
        }

        public string ModifyPostfix(CATContext context, string postfix)
        {
            if (this.changePostfix == false)
            {
                return postfix;
            }
            return this.ModifyText(context, postfix);
        }

        /// <summary>
        /// Subclasses implement the transformation once, and it is applied to each enabled part
        /// separately.
        /// </summary>
        protected abstract string ModifyText(CATContext context, string text);
    }
}
