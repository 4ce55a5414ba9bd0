/*
 * Links a transform to referenced values in both directions. Changes detected by TransformEvents
 * are written into the child count, position and rotation values, and changes to the position and
 * rotation values move the transform. Only values marked as references take part.
 */
namespace EldeVia.CAT
{
    using EldeVia.CAT.Values;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class TransformDataBind : DataBindBase
    {
        public IntegerValue childCountValue;
        public Vector3Value positionValue;
        public QuaternionValue rotationValue;

        private TransformEvents transformEvents;

        /// <summary>
        /// Reuses or adds a TransformEvents on this object and listens for its change event; this
        /// subscription is not kept in valueSubs, so rebinding does not remove it.
        /// </summary>
        protected void Awake()
        {
            this.transformEvents = this.gameObject.GetOrAddComponent<TransformEvents>();
            this.transformEvents.Subscribe(this.transformEvents.EventName, this.UpdateValues);
        }

        /// <summary>
        /// Applies the current referenced position and rotation right after subscribing, so the
        /// transform matches them before any change event arrives.
        /// </summary>
        protected override void BindData()
        {
            base.BindData();
            if (this.positionValue.IsReference == true)
            {
                this.valueSubs.Add(this.positionValue.Subscribe(this.context, this.UpdatePosition));
                this.transform.position = this.positionValue.GetValue(this.context);
            }
            if (this.rotationValue.IsReference == true)
            {
                this.valueSubs.Add(this.rotationValue.Subscribe(this.context, this.UpdateRotation));
                this.transform.rotation = this.rotationValue.GetValue(this.context);
            }
        }

        /// <summary>
        /// evt.data must be a boxed Vector3 or the cast throws; UpdateRotation likewise needs a
        /// Quaternion.
        /// </summary>
        private void UpdatePosition(CATEvent evt)
        {
            this.transform.position = (Vector3)evt.data;
        }

        private void UpdateRotation(CATEvent evt)
        {
            this.transform.rotation = (Quaternion)evt.data;
        }

        private void UpdateValues(CATEvent evt)
        {
            var trans = evt.data as Transform;
            if (this.childCountValue.IsReference == true)
            {
                this.childCountValue.SetValue(this.context, trans.childCount);
            }
            if (this.positionValue.IsReference == true)
            {
                this.positionValue.SetValue(this.context, trans.position);
            }
            if (this.rotationValue.IsReference == true)
            {
                this.rotationValue.SetValue(this.context, trans.rotation);
            }
        }
    }
}
