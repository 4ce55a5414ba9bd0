/*
 * Polls its transform each frame and fires one TransformEvent, carrying the Transform, when the
 * child count, position or rotation differs from the last snapshot.
 */
namespace EldeVia.CAT
{
    using UnityEngine;

    public class TransformEvents : DataBindingEvents<Transform>
    {
        public override string EventName
        {
            get { return "TransformEvent"; }
        }

        private int lastChildCount;
        private Vector3 lastPosition;
        private Quaternion lastRotation;
        private bool shouldFire;

        protected override void Awake()
        {
            base.Awake();
            this.lastChildCount = this.transform.childCount;
            this.lastPosition = this.transform.position;
            this.lastRotation = this.transform.rotation;
        }

        private void Update()
        {
            // With no subscribers the snapshot is not refreshed, so the first frame after someone
            // subscribes fires if anything moved in the meantime.
            if (this.callbacks.Count == 0)
            {
                return;
            }
            this.shouldFire = false;

            if (this.source.childCount != this.lastChildCount)
            {
                this.lastChildCount = this.source.childCount;
                this.shouldFire = true;
            }

            // Unity compares Vector3 and Quaternion values approximately, so very small drift does
            // not fire.
            if (this.source.position != this.lastPosition)
            {
                this.lastPosition = this.source.position;
                this.shouldFire = true;
            }

            if (this.source.rotation != this.lastRotation)
            {
                this.lastRotation = this.source.rotation;
                this.shouldFire = true;
            }

            if (this.shouldFire)
            {
                this.FireEvent(this.EventName, this.source);
            }
        }
    }
}
