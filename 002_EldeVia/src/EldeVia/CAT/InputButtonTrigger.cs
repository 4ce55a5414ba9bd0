namespace EldeVia.CAT
{
    using System.Collections.Generic;
    using UnityEngine;
    using EldeVia.CAT.Values;
    using EldeVia.CAT.Extensions;

    /// <summary>
    /// Trigger that fires when a specific named input button is pressed or released.
    /// </summary>
    [CATegory("Trigger/Input"),
        CATDescription("Trigger that fires when a specific named input button is pressed or released.",
        "buttonName: The input button name to listen to. This needs to be set on Edit-> Project Settings-> Input.",
        "direction: The direction of the button press (Up or Down) to trigger on.")]
    public class InputButtonTrigger : CATrigger
    {
        [Tooltip("The button name to listen to. This needs to be set on Edit-> Project Settings-> Input.")]
        public StringValue buttonName;
        [Tooltip("The direction of the button press (Up or Down) to trigger on.")]
        public PressTypeValue direction;

        //Cached
        private CATContext cachedContext;


        /// <summary>
        /// Start listening.
        /// </summary>
        /// <param name="context">The context to use when evaluating listeners.</param>
        /// <param name="callback">The callback to use when the trigger is fired (See TriggerCallback).</param>
        /// <returns>A promise used to determine when listening has actually started.</returns>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // Calling this again while listening forwards to the base class without re-caching the
            // context or checking again.
            if(IsListening) return base.StartListening(context, callback);
            Deferred ret = base.StartListening(context, callback);
            cachedContext = context;
            // The check is optional at start because a GetButtonDown in this same frame would fire
            // immediately.
            if(checkOnStart) CheckInput();
            return ret;
        }


        //Checks the input every frame while listening.
        private void Update()
        {
            if(IsListening) CheckInput();
        }


        //Set to Update cycle
        private void CheckInput()
        {
            // Direction is read every frame, so a referenced direction can change while listening.
            PressType triggerType = direction.GetValue(cachedContext);
            // Down and Up are the single-frame edges; holding a button fires nothing.
            if(Input.GetButtonDown(buttonName.GetValue(cachedContext))) OnDown(triggerType); 
            else if(Input.GetButtonUp(buttonName.GetValue(cachedContext))) OnUp(triggerType); 
        }


        //Called when the key was pressed down.
        private void OnDown(PressType pressType)
        {
            // The first press edge switches on a Down trigger, and the next one switches off an Up
            // trigger that was on.
            if(!triggered && pressType.Equals(PressType.Down)) Fire(true, new List<GameObject>()); 
            else if(triggered && pressType.Equals(PressType.Up)) Fire(false, new List<GameObject>());
        }


        //Called when the key is released.
        private void OnUp(PressType pressType)
        {
            // The mirror of OnDown: the release edge switches on an Up trigger and switches off a
            // Down trigger.
            if(!triggered && pressType.Equals(PressType.Up)) Fire(true, new List<GameObject>());
            else if(triggered && pressType.Equals(PressType.Down)) Fire(false, new List<GameObject>());
        }


        /// <summary>
        /// Stop listening without waiting for a promise. This is preferred to just setting IsListening = false.
        /// </summary>
        public override void StopListening()
        {
            if(!IsListening) return;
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
            ret.AddRange(ValidateField("buttonName"));
            ret.AddRange(ValidateField("direction"));
            return ret;
        }
    }
}
