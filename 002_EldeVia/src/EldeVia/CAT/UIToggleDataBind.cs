/*
 * Keeps a Toggle and a BoolValue in sync in both directions, and only when the value is a
 * reference. Toggle changes reported by UIToggleEvents are written to the value, and value changes
 * set isOn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT{
    [RequireComponent(typeof(Toggle))]
	public class UIToggleDataBind : DataBindBase{
		public BoolValue toggleValue;

		private Toggle toggle;
		private UIToggleEvents toggleEvents;

        protected void Awake()
        {
            toggle = GetComponent<Toggle>();
            toggleEvents = gameObject.GetOrAddComponent<UIToggleEvents>();
            // The event subscription is made once, in Awake, while value subscriptions are added
            // on each bind.
            toggleEvents.Subscribe(toggleEvents.EventName, UpdateValues);
        }

        protected override void BindData()
        {
            base.BindData();
            if (toggleValue.IsReference)
            {
                valueSubs.Add(toggleValue.Subscribe(context, UpdateToggle));
                // Sets the toggle from the current value right away.
                toggle.isOn = toggleValue.GetValue(context);
            }
        }

        /// <summary>
        /// The event data is the Toggle itself, so isOn is read from it.
        /// </summary>
        private void UpdateValues(CATEvent evt)
        {
            var localToggle = evt.data as Toggle;
            if (toggleValue.IsReference)
            {
                toggleValue.SetValue(context, localToggle.isOn);
            }
        }
        
        /// <summary>
        /// The event data must be a boxed bool, because it is cast directly with no coercion.
        /// </summary>
        private void UpdateToggle(CATEvent evt)
        {
            toggle.isOn = (bool)evt.data;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("toggleValue"));

            return results;
        }
    }
}
