/*
 * Polls a Text every frame and fires a "UITextEvent" carrying the Text when its content, color or
 * font size has changed. The starting values are taken in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT{
    public class UITextEvents : DataBindingEvents<Text> {
        private string lastValue;
        private Color lastColor;
        private int lastFontSize;
        private bool shouldFire;
        
        public override string EventName{
            get{
                return "UITextEvent";
            }
        }

        protected override void Awake(){
            base.Awake();
			lastValue = source.text;
			lastColor = source.color;
			lastFontSize = source.fontSize;
        }

        private void Update() {
            // Without subscribers the stored values are not updated. A change made during that
            // time therefore fires on the first frame after someone subscribes.
            if (this.callbacks.Count == 0)
            {
                return;
            }
            // Reset each frame, so several changes in one frame produce a single event.
            shouldFire = false;
            if(source.text != lastValue)
            {
                lastValue = source.text;
                shouldFire = true;
            }
            if (source.color != lastColor)
            {
                lastColor = source.color;
                shouldFire = true;
            }
            if (source.fontSize != lastFontSize)
            {
                lastFontSize = source.fontSize;
                shouldFire = true;
            }
            if (shouldFire)
            {
                FireEvent(EventName, source);
            }
        }
    }
}
