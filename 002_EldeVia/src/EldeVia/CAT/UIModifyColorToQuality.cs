/*
 * Replaces a data-bound color with the game service's color for the resolved quality and ignores
 * the incoming color. Any quality other than the four listed falls back to the common color. The
 * callback overload subscribes the callback to quality changes once, and OnDestroy releases that
 * subscription.
 */
using System;
using UnityEngine;

namespace EldeVia.CAT 
{
	class UIModifyColorToQuality : ModifyDataBindColor {
		public QualityValue quality;

		private EventSubscription sub;

		public override Color ModifyColor(CATContext context, Color currentColor)
		{
			switch(quality.GetValue(context))
			{
				case Treatfighter.Models.Quality.Common:
					return TreatfighterGameService.Instance.CommonColor;
				case Treatfighter.Models.Quality.Uncommon:
					return TreatfighterGameService.Instance.UncommonColor;
				case Treatfighter.Models.Quality.Rare:
					return TreatfighterGameService.Instance.RareColor;
				case Treatfighter.Models.Quality.Epic:
					return TreatfighterGameService.Instance.EpicColor;
			}

			return TreatfighterGameService.Instance.CommonColor;
		}

		public override Color ModifyColor(CATContext context, Color currentColor, Action<CATEvent> callback)
		{
			// The null check on sub keeps repeated calls from stacking subscriptions.
			if (callback != null && sub == null && quality.IsReference)
			{
				sub = quality.Subscribe (context, callback);
			}
			return ModifyColor (context, currentColor);
		}

		void OnDestroy()
		{
			if(sub != null)
			{
				sub.Unsubscribe ();
			}
		}
	}
}
