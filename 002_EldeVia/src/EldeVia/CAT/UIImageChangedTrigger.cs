/*
 * Fires true with an Image's GameObject when the UIImageEvents on one of target's Images reports a
 * change and the sprite differs from the last one recorded. StartListening records each Image's
 * starting sprite in lastSprites and subscribes OnImageSpriteChanged; StopListening cancels the
 * subscriptions. The trigger only fires true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EldeVia.CAT
{
	[CATegory("Trigger/UI")]
	[CATDescription("Triggers when the sprite value on a UI Image component changes.",
		"target: The object where the UI Image can be found.")]
	public class UIImageChangedTrigger : CATrigger
	{
		#region Variables

		[TooltipAttribute("The object where the UI Image can be found.")]
		public CATarget target;

		private List<EventSubscription> subscriptions;

		private Dictionary<Image, Sprite> lastSprites;

		#endregion

		public override CATriggerType TriggerType
		{
			get
			{
				return CATriggerType.FiresOnOnly;
			}
		}

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// When already listening, it passes through without re-subscribing or resetting the
			// recorded sprites.
			if (IsListening)
			{
				return base.StartListening(context, callback);
			}
			subscriptions = new List<EventSubscription>();
			lastSprites = new Dictionary<Image, Sprite>();
			target.WithTargets(context, obj =>
			{
				var image = obj.GetComponent<Image>();
				if (image != null)
				{
					var events = image.gameObject.GetOrAddComponent<UIImageEvents>();
					// The sprite is recorded before subscribing, so an event that arrives with no
					// real change is filtered out.
					lastSprites[image] = image.sprite;
					subscriptions.Add(events.Subscribe(events.EventName, OnImageSpriteChanged));
				}
			});
			return base.StartListening(context, callback);
		}

		public override void StopListening()
		{
			if (!IsListening)
				return;
			base.StopListening();
			for(int i = 0; i < subscriptions.Count; i++)
			{
				subscriptions[i].Unsubscribe();
			}
			subscriptions = null;
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();
			list.AddRange(ValidateField("target", target));

			if(target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this trigger to have no effect."));
			}

			return list;
		}

		private void OnImageSpriteChanged(CATEvent evt)
		{
			// Only events carrying an Image whose sprite changed fire. Any other payload is ignored.
			var image = evt.data as Image;
			if(image != null)
			{
				Sprite previous;
				// Example: started with sprite A, an event while A is still set returns here;
				// after a switch to B it fires and records B, so a second event with B returns
				// again. An Image missing from the dictionary always fires.
				if (lastSprites != null && lastSprites.TryGetValue(image, out previous) && previous == image.sprite)
				{
					return;
				}
				if (lastSprites != null)
				{
					lastSprites[image] = image.sprite;
				}
				var list = new List<GameObject>();
				list.Add(image.gameObject);
				Fire(true, list);
			}
		}
	}
}
