using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	/// <summary>
	/// Trigger that fires when a Toggle is switched on in a Toggle Group.
	/// </summary>
	public class UIToggleGroupEvents : DataBindingEvents<ToggleGroup>
	{
		/// <summary>
		/// Optionally specify a value for the Toggle Name string. If unspecified, the name of the toggle that was switched on will be passed.
		/// </summary>
		[Tooltip("Optionally specify a value for the Toggle Name string. If unspecified, the name of the toggle that was switched on will be passed.")]
		public string toggleName;

		List<Toggle> togglesInGroup;

		/// <summary>
		/// Returns the Toggles in the group that is triggering these events.
		/// </summary>
		public List<Toggle> groupToggles { get { return togglesInGroup;} }

		public override string EventName
		{
			get
			{
				return "UIToggleGroupEvent";
			}
		}

		protected override void Awake()
		{
			base.Awake();

			togglesInGroup = new List<Toggle>();
			// The search happens once in Awake, so Toggles added to the group later never raise
			// this event. FindObjectsOfType skips inactive objects, so inactive Toggles are not
			// included either.
			Toggle[] toggles = GameObject.FindObjectsOfType<Toggle>();
			foreach (Toggle toggle in toggles)
			{
				// Membership is checked by reference against the ToggleGroup this component binds
				// to.
				if (toggle.group == source)
				{
					togglesInGroup.Add(toggle);
					toggle.onValueChanged.AddListener(OnToggleChanged);
				}
			}
		}

		protected override void OnDestroy()
		{
			foreach (Toggle toggle in togglesInGroup)
			{
				toggle.onValueChanged.RemoveListener(OnToggleChanged);
			}
		}

		/// <summary>
		/// Every member's change fires the event, including the one switched off, so a single
		/// switch can fire twice.
		/// </summary>
		void OnToggleChanged(bool value)
		{
			FireEvent(EventName, source);
		}
	}
}
