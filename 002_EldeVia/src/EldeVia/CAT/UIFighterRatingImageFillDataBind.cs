/*
 * Fills an Image to show where a fighter's rating sits in a 100-point band that ends at a tier-4
 * threshold derived from the fighter's sweetness. BindData subscribes UpdateFill to changes of the
 * fighter value and calls it once right away so the bar is correct before the first event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [RequireComponent(typeof(Image))]
    public class UIFighterRatingImageFillDataBind : DataBindBase
    {
        public FighterValue fighter;

        private Image image;
        private UIImageEvents imageEvents;

        private int startBlockCount;
        private int totalBlockCount;

        protected void Awake()
        {
            image = GetComponent<Image>();
        }

        protected override void BindData()
        {
            base.BindData();
            bindSubs.Add(fighter.Subscribe(context, UpdateFill,false));
            UpdateFill(null);
        }

        private void UpdateFill(CATEvent evt)
        {
            // When the image or object is gone, the subscriptions are dropped instead of updating.
            if(image == null || this.gameObject == null)
            {
                ClearSubs(false);
                return;
            }

            double rating = fighter.GetValue(context).Rating;

            // The cast truncates Sweetness before the multiply. Example: Sweetness 3 gives tier 4
            // at 1300 and tier 3 at 1200, so a rating of 1250 fills half.
            double tier4StartsAt = (int) fighter.GetValue(context).Sweetness * 100 + 1000;
            double tier3StartsAt = tier4StartsAt - 100;
            // Tier 3 is floored at zero, so the band is narrower than 100 when tier 4 is below
            // 100.
            if(tier3StartsAt < 0)
                tier3StartsAt = 0;

            Debug.Log($"Tier 3 Starts: {tier3StartsAt}");
            Debug.Log($"Tier 4 Starts: {tier4StartsAt}");
            
            double fill = (rating - tier3StartsAt)/(tier4StartsAt - tier3StartsAt);
            
            // The fill is not clamped here. Ratings outside the band give values below 0 or above
            // 1, which Unity's fillAmount setter clamps to 0..1.
            image.fillAmount = (float) fill;
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            return results;
        }
    }
}
