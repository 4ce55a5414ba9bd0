using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
	// Class used for creating custome Drowdown UI events
	public class UIDropdownEvents : DataBindingEvents<Dropdown>
	{
		// Event name for the dropdown update event
		public override string EventName
		{
			get
			{
				return "UIDropdownEvent";
			}
		}
		// Used for subscribing to the needed Unity UI Dropdown events
		protected override void Awake()
		{
			base.Awake();

			// The listener goes on in Awake after base.Awake, which is where source has to be
			// available.
			source.onValueChanged.AddListener(OnDropdownChanged);
		}
		// Used for unsubscribing from the Unity UI Dropdown events
		protected override void OnDestroy()
		{
			source.onValueChanged.RemoveListener(OnDropdownChanged);
		}
		// Used for firing our event when the dropdown value changes
		private void OnDropdownChanged(int value)
		{
			// Instead of the index, the whole dropdown is passed on, so subscribers read any state
			// they need from it.
			FireEvent(EventName, source);
		}
	}
}
