using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	// Class used for the image object
	public class UIImageEvents : DataBindingEvents<Image>
	{
		//Storing Variables so that we don't do update of the views when nothing has changed.
		private Sprite lastSprite;
		/// <summary>
		/// UIImageEvents keeps the last seen values so it can spot changes, because Image has no
		/// change callback and has to be polled every frame.
		/// </summary>
		private Color lastColor;
		private bool shouldFire;

		// Event name for the image update event
		public override string EventName
		{
			get
			{
				return "UIImageEvent";
			}
		}

		//Awaking and setting the variables appropriately
		protected override void Awake()
		{
			base.Awake();
			lastSprite = source.sprite;
			lastColor = source.color;
		}
		//Currently checks the Sprite and Color, fires event if changed.
		private void Update()
		{
			// Polling is skipped while nothing is subscribed, so the stored values can go stale
			// and the first check after subscribing compares against them.
			if(callbacks.Count == 0)
			{
				return;
			}

			shouldFire = false;
			// A sprite and colour change in the same frame fire a single event.
			if(source.sprite != lastSprite)
			{
				lastSprite = source.sprite;
				shouldFire = true;
			}
			if(source.color != lastColor)
			{
				lastColor = source.color;
				shouldFire = true;
			}
			if(shouldFire)
			{
				FireEvent(EventName, source);
			}
		}
	}
}
