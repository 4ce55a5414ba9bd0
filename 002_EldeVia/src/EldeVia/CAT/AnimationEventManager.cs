using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// Forwards animation clip events to local and global CAT listeners, all under the single event
    /// name OnAnimationEvent.
    /// </summary>
    public class AnimationEventManager : CATEventManager
    {
        /// <summary>
        /// Overridden with an empty body, so the base Start logic does not run.
        /// </summary>
        protected override void Start()
        {

        }

        //Add Event to your every animation clips 
        void OnAnimationEventString(string eventName)
        {// if you use string parameter
            FireEvent("OnAnimationEvent", eventName);
            FireGlobalEvent(gameObject, "OnAnimationEvent", eventName);
        }

        //Add Event to your every animation clips 
        void OnAnimationEventInt(int eventValue)
        {// if you use int parameter
            FireEvent("OnAnimationEvent", eventValue);
            FireGlobalEvent(gameObject, "OnAnimationEvent", eventValue);
        }

        //Add Event to your every animation clips 
        void OnAnimationEventFloat(float eventValue)
        {// if you use float parameter
            FireEvent("OnAnimationEvent", eventValue);
            FireGlobalEvent(gameObject, "OnAnimationEvent", eventValue);
        }
    }
}
