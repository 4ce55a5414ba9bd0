/*
 * Passes each change of the Slider's value on as a "UISliderEvent". The event carries the Slider
 * rather than the float. The listener is added after base.Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT{
	public class UISliderEvents : DataBindingEvents<Slider>{

        public override string EventName
        {
            get
            {
                return "UISliderEvent";
            }
        }

        protected override void Awake()
        {
            base.Awake();
            source.onValueChanged.AddListener(OnSliderChanged);
        }

        protected override void OnDestroy()
        {
            source.onValueChanged.RemoveListener(OnSliderChanged);
        }

        private void OnSliderChanged(float value)
        {
            FireEvent(EventName, source);
        }
    }
}
