/*
 * Moves the targeted objects to the cursor's world position every frame until the action is
 * stopped. Run records the targets and the context. Update then projects the mouse position
 * through the main camera at the offset's Z depth and adds the X and Y offset. For each disabled
 * axis, it keeps the object's current coordinate. The action is always continuous, so it keeps
 * running until Stop is called.
 */
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Movement")]
    [CATDescription("Moves the target(s) to the current cursor position.", "target: The object(s) to move.", "offset: The offset from the cursor. The X and Y offsets are offset relative to the cursor and the Z offset the is distance from the Main Camera.", "X: If checked, movement is enabled on the X axis.", "Y: If checked, movement is enabled on the Y axis.", "Z: If checked, movement is enabled on the Z axis.")]
    public class MouseDragAction : CATAction
    {
        #region Variables
        [Tooltip("The object(s) to move.")]
        public CATarget target;
        [Tooltip("The offset from the cursor. The X and Y offsets are offset relative to the cursor and the Z offset the is distance from the Main Camera.")]
        public Vector3Value offset = new Vector3Value(new Vector3(0, 0, 10));
        [Tooltip("If checked, movement is enabled on the X axis.")]
        public BoolValue X = new BoolValue(true);
        [Tooltip("If checked, movement is enabled on the Y axis.")]
        public BoolValue Y = new BoolValue(true);
        [Tooltip("If checked, movement is enabled on the Z axis.")]
        public BoolValue Z = new BoolValue(true);
        private List<Vector3> originalValues;
        private List<GameObject> originalTargets;

        private CATContext context;
        private List<GameObject> targets;
        #endregion

        #region Initialization
        /// <summary>
        /// Dragging has no natural end, so the action reports itself as continuous and runs until
        /// stopped.
        /// </summary>
        public override bool IsContinuous
        {
            get { return true; }
        }

        /// <summary>
        /// A repeated Run while the action is running goes straight to base.Run without collecting
        /// the targets again.
        /// </summary>
        public override Deferred Run(CATContext context)
        {
            // If the action is already running, there's nothing to do here.
            if (IsRunning)
                return base.Run(context);

            // Otherwise, run dat functionality.
            var toReturn = base.Run(context);

            // The lists are rebuilt on each fresh run, so targets from an earlier run are not
            // dragged.
            originalValues = new List<Vector3>();
            originalTargets = new List<GameObject>();
            targets = new List<GameObject>();

            // Update takes no context argument, so the context is kept here for reading the offset
            // and the axis flags.
            this.context = context;

            target.WithTargets(context, delegate (GameObject obj)
            {
                targets.Add(obj);
                originalTargets.Add(obj);
                originalValues.Add(obj.transform.position);
            });

            return toReturn;
        }
        #endregion

        #region Control
        private void Update()
        {
            if (!IsRunning)
            {
                return;
            }

            // The offset and the axis flags are read for each object on each frame, so referenced
            // values can change during the drag.
            foreach (GameObject obj in targets)
            {
                Vector3 toffset = offset.GetValue(context);
                // ScreenToWorldPoint treats the Z component as a distance from the camera. With
                // the offset at (1, 0, 10), the point 10 units along the ray through the cursor
                // pixel is found, then moved 1 unit along world X.
                Vector3 position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, toffset.z));
                position.x += toffset.x;
                position.y += toffset.y;

                // A disabled axis keeps the object's own coordinate. With only Y enabled, the
                // object moves only vertically under the cursor.
                if (!X.GetValue(context))
                    position.x = obj.transform.position.x;
                if (!Y.GetValue(context))
                    position.y = obj.transform.position.y;
                if (!Z.GetValue(context))
                    position.z = obj.transform.position.z;

                obj.transform.position = position;
            }


        }

        /// <summary>
        /// Nothing is restored here. The check only prevents a second stop before the call goes to
        /// base.Stop.
        /// </summary>
        public override bool Stop()
        {
            // If the action is not running, we don't need to do any of this.
            if (!IsRunning)
                return false;

            return base.Stop();
        }
        #endregion

        #region Validation
        public override List<ValidationResult> Validate()
        {
            var toReturn = base.Validate();

            toReturn.AddRange(ValidateField("target"));

            if (target.type == CATargetType.None)
                toReturn.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));

            // Only a literal offset is checked. A Z at or below zero puts the point at or behind
            // the camera.
            if (!offset.IsReference && offset.value.z <= 0f)
                toReturn.Add(ValidationResult.Warning(this, "offset", "No positive offset is set on the Z-Axis, the objects will move to behind the Main Camera and therefore be invisible."));

            return toReturn;
        }
        #endregion
    }
}
