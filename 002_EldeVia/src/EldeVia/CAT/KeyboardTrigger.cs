namespace EldeVia.CAT
{
    using System.Collections.Generic;
    using UnityEngine;
    using EldeVia.CAT.Values;

    /// <summary>
    /// Trigger that fires when a specific key (or any key) is pressed or released.
    /// </summary>
    [CATegory("Trigger/Input"),
        CATDescription("Trigger that fires when a specific key (or any key) is pressed or released.",
        "anyInput: If true, this will trigger on any input instead of a specific key.",
        "key: The key to trigger on.",
        "direction: The direction of the keypress to trigger on.")]
    public class KeyboardTrigger : CATrigger
    {
        [Tooltip("Overrides 'Key' and accepts any input instead.")]
        public BoolValue anyInput;
        [Tooltip("The key to trigger on.")]
        public KeyCodeValue key;
        [Tooltip("The direction of the keypress to trigger on.")]
        public PressTypeValue direction;

        //Cached
        private CATContext cachedContext;
        //Stored bool
        private bool holdingDown;

        /// <summary>
        /// Start listening.
        /// </summary>
        /// <param name="context">The context to use when evaluating listeners.</param>
        /// <param name="callback">The callback to use when the trigger is fired (See TriggerCallback).</param>
        /// <returns>A promise used to determine when listening has actually started.</returns>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A second call while listening is forwarded to the base class without caching the
            // context or firing again.
            if(IsListening) return base.StartListening(context, callback);
            Deferred ret = base.StartListening(context, callback);
            cachedContext = context;
            // The start check covers only a single key being held; anyInput is not checked at
            // start.
            if(checkOnStart && !anyInput.GetValue(context) && direction.GetValue(context) == PressType.Down && Input.GetKey(key.GetValue(context))) Fire(true, new List<GameObject>());
            return ret;
        }


        //Update cycle
        private void Update()
        {
            //If it's listening...
            if(IsListening)
            {
                KeyCode keyVal = key.GetValue(cachedContext);
                PressType triggerType = direction.GetValue(cachedContext);
                //Handle any/all keys
                if(anyInput.GetValue(cachedContext))
                {
                    //If any key is currently held down
                    if(Input.anyKey)
                    {
                        // Records that a key was held, so the Up branch below can tell a release
                        // from no input at all.
                        holdingDown = true;
                        if(!triggered && triggerType == PressType.Down) Fire(true, new List<GameObject>()); 
                    }
                    else if(triggered && triggerType == PressType.Down) Fire(false, new List<GameObject>()); 
                    //Used for up comparison when listening to any key.
                    if(!Input.anyKey && holdingDown && !triggered && triggerType == PressType.Up)
                    {
                        // Cleared only when the Up branch fires true; a Down direction leaves it
                        // set.
                        holdingDown = false;
                        Fire(true, new List<GameObject>());
                    }
                    else if(!Input.anyKey && holdingDown && triggered && triggerType == PressType.Up)
                        Fire(false, new List<GameObject>());
                }
                else //Handle single key
                {
                    //Down comparison
                    if(Input.GetKeyDown(keyVal)) { if(!triggered && triggerType == PressType.Down) Fire(true, new List<GameObject>()); }
                    else if(triggered && triggerType == PressType.Down && !Input.GetKey(keyVal)) Fire(false, new List<GameObject>()); 
                    //Up comparison
                    if(Input.GetKeyUp(keyVal)) { if(!triggered && triggerType == PressType.Up) Fire(true, new List<GameObject>()); }
                    else if (triggered && triggerType == PressType.Up && Input.GetKey(keyVal)) Fire(false, new List<GameObject>());
                }
            }
        }


        /// <summary>
        /// Unlike the other triggers this does not check IsListening first, so base.StopListening
        /// runs even when not listening.
        /// </summary>
        public override void StopListening()
        {
            base.StopListening();
            cachedContext = null;
        }


        /// <summary>
        /// Validate the trigger before compiling.
        /// </summary>
        /// <returns></returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> ret = base.Validate();
            ret.AddRange(ValidateField("anyInput", anyInput));
            ret.AddRange(ValidateField("key", key));
            ret.AddRange(ValidateField("direction", direction));

            return ret;
        }
    }
}
