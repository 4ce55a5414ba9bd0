/*
 * Base for colour modifiers that need a DataBindBase on the same object; subclasses implement both
 * overloads, one of which also takes an event callback.
 */
namespace EldeVia.CAT
{
    using UnityEngine;

    [RequireComponent(typeof(DataBindBase))]
    public abstract class ModifyDataBindColor : CATComponent
    {
        public abstract Color ModifyColor(CATContext context, Color currentColor);
        public abstract Color ModifyColor(CATContext context, Color currentColor, System.Action<CATEvent> callback);
    }
}
