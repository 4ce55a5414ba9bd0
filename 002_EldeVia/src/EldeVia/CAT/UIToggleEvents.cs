/*
 * Forwards each value change of the Toggle in source as a "UIToggleEvent", subscribing in Awake
 * and unsubscribing in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace EldeVia.CAT
{   
	public class UIToggleEvents : DataBindingEvents<Toggle>
	{
		public override string EventName
		{
			get
			{
				return "UIToggleEvent";
			}
		}

		protected override void Awake()
		{
			base.Awake();
			source.onValueChanged.AddListener(OnToggleChanged);
		}

		protected override void OnDestroy()
		{
			source.onValueChanged.RemoveListener(OnToggleChanged);
		}

		void OnToggleChanged(bool value)
		{
			// The new bool is not passed on; the event carries the Toggle itself.
			FireEvent(EventName, source);
		}
	}
}
