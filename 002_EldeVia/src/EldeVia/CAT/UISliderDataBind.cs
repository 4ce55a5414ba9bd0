/*
 * Keeps a Slider and a FloatValue in sync in both directions, and only when the value is a
 * reference. Slider movements reported by UISliderEvents are written to the value. Changes to the
 * value move the slider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT{
    [RequireComponent(typeof(Slider))]
	public class UISliderDataBind : DataBindBase{
		public FloatValue sliderValue;

		private Slider slider;
		private UISliderEvents sliderEvents;

        protected void Awake()
        {
            slider = GetComponent<Slider>();
            sliderEvents = gameObject.GetOrAddComponent<UISliderEvents>();
            // The event subscription is made once, in Awake, while value subscriptions are added
            // on each bind.
            sliderEvents.Subscribe(sliderEvents.EventName, UpdateValues);
        }

        protected override void BindData()
        {
            base.BindData();
            // Moves the slider to the current value right away, without waiting for the first
            // change.
            if (sliderValue.IsReference)
            {
                valueSubs.Add(sliderValue.Subscribe(context, UpdateSlider));
                slider.value = sliderValue.GetValue(context);
            }
        }
        
        /// <summary>
        /// The event data is the Slider itself, so the new value is read from it.
        /// </summary>
        private void UpdateValues(CATEvent evt)
        {
            var localSlider = evt.data as Slider;
            if (sliderValue.IsReference)
            {
                sliderValue.SetValue(context, localSlider.value);
            }
        }


        /// <summary>
        /// CoerceData converts the event data to a float before it is assigned.
        /// </summary>
        private void UpdateSlider(CATEvent evt)
        {
            slider.value = CoerceData<float>(evt.data);
        }


        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("sliderValue"));

            return results;
        }
    }
}
