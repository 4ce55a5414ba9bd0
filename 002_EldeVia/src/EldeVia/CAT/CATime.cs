/*
 * Wraps Unity's time scale so that each assignment is clamped to zero or more and is announced as
 * a global event before Time.timeScale changes.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    public static class CATime
    {
        const string TIMESCALE_EVENT_NAME = "TimeScaleChanged";
        public static float timeScale
        {
            get { return Time.timeScale; }
            set
            {
                value = Mathf.Clamp(value, 0, float.MaxValue);
                CATEventManager.FireGlobalEvent(null, TIMESCALE_EVENT_NAME, value);
                Time.timeScale = value;
            }
        }
    }
}
