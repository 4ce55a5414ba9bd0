/*
 * Turns clicks on the Button of this GameObject into a UIButtonEvent that carries that Button; the
 * listener added in Awake is removed in OnDestroy.
 */
namespace EldeVia.CAT
{
    using UnityEngine;
    using UnityEngine.UI;

    public class UIButtonEvents : DataBindingEvents<Button>
    {
        public override string EventName
        {
            get { return "UIButtonEvent"; }
        }

        /// <summary>
        /// Needs a Button on the same object, because source comes from the base Awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.source.onClick.AddListener(this.OnButtonClicked);
        }

        protected override void OnDestroy()
        {
            this.source.onClick.RemoveListener(this.OnButtonClicked);
        }

        private void OnButtonClicked()
        {
            this.FireEvent(this.EventName, this.source);
        }
    }
}
