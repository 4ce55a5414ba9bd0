/*
 * Drives an Image's fill amount as a progress bar for block height, from the height seen at bind
 * time toward the state's total block count. BindData records both heights from the game service
 * state and starts a coroutine that polls the current height every half second until the bar is
 * full.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [RequireComponent(typeof(Image))]
    public class UIFastForwardImageFillDataBind : DataBindBase
    {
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
            startBlockCount = TreatfighterGameService.Instance.State.CurrentBlockHeight;
            totalBlockCount = TreatfighterGameService.Instance.State.TotalBlockCount;
            StartCoroutine(DoCheck());
        }

        private System.Collections.IEnumerator DoCheck()
        {
            bool running = true;
            while(running)
            {
                // A total of zero ends the coroutine at once and leaves the fill untouched.
                if(totalBlockCount == 0)
                    yield break;
                int current = TreatfighterGameService.Instance.State.CurrentBlockHeight;
                // Example: start 100, total 200, current 150 gives 50/100 = 0.5.
                float fill = (float)(current-startBlockCount)/(float)(totalBlockCount - startBlockCount);
                image.fillAmount = fill;
                yield return new WaitForSeconds(0.5f);
                // The loop stops only when fill is exactly 1.0. The check runs after the wait, so
                // the full bar has already been drawn.
                if(fill == 1.0f)
                    running = false;
            }
            yield break;
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            return results;
        }
    }
}
