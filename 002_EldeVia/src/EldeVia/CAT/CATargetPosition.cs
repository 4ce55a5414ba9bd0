/*
 * Extends a target with positions. Each resolved object yields its world position plus an optional
 * offset. When useMouse is set, the mouse point is used instead, and when type is None, the offset
 * alone is used. GetOffset is called once per produced position, so a randomized offset differs
 * from target to target. PositionFromMouse either raycasts into the scene or projects the cursor
 * at a fixed depth.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [System.Serializable]
    public class CATargetPosition : CATarget
    {
        public Vector3Value offset;
        public bool useOffset;
        public bool useMouse;
        public bool raycast;
        public bool randomizeOffset;

        public CATargetPosition()
            : base()
        {
        }

        public List<Vector3> GetPositions(CATContext context)
        {
            List<Vector3> res = new List<Vector3>();

            // Mouse takes priority over type. With None, the offset alone is used as an absolute
            // point.
            if (useMouse) {
                res.Add(this.PositionFromMouse + GetOffset(context));
            } else if (type == CATargetType.None) {
                res.Add(GetOffset(context));
            } else {
                WithTargets(context, obj => res.Add(obj.transform.position + GetOffset(context)));
            }

            return res;
        }

        public void WithPositions(CATContext context, System.Action<Vector3> fn)
        {
            if (useMouse) {
                fn(this.PositionFromMouse + GetOffset(context));
                return;
            } else if (type == CATargetType.None) {
                fn(GetOffset(context));
            }

            WithTargets(context, obj => fn(obj.transform.position + GetOffset(context)));
        }
        
        public void WithTargetsAndPositions(CATContext context, System.Action<GameObject, Vector3> fn) {
            if (useMouse) {
                fn(null, this.PositionFromMouse + GetOffset(context));
                return;
            } else if (type == CATargetType.None) {
                fn(null, GetOffset(context));
            }

            WithTargets(context, obj => fn(obj, obj.transform.position + GetOffset(context)));
        }

        public Vector3 PositionFromMouse
        {
            get {
                Vector3 position = UnityEngine.Input.mousePosition;
                if (raycast) {
                    RaycastHit hit;
                    // If nothing is hit within 1000 units, position keeps the raw screen pixel
                    // coordinates.
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(position), out hit, 1000.0f)) {
                        position = hit.point;
                    }
                } else {
                    // Projects the cursor 10 units in front of the main camera after flipping the
                    // screen y.
                    position.z = 10.0f;
                    position.y = Camera.main.pixelHeight - position.y;
                    position = Camera.main.ScreenToWorldPoint(position);
                    // Negate since we're Flipped in the z
                    position.y = -position.y;
                }
                return position;
            }
        }

        public Vector3 GetOffset(CATContext context)
        {
            if (!useOffset) {
                return Vector3.zero;
            }
            // Example: offset (2, 0, 4) scaled by the random point (0.5, 0.9, -0.25) gives (1, 0,
            // -1), so each axis stays within plus or minus its configured value.
            Vector3 res = useOffset ? offset.GetValue(context) : Vector3.zero;

            if (randomizeOffset) {
                res.Scale(UnityEngine.Random.insideUnitSphere);
            }

            return res;
        }

        public Vector3 FirstPosition(CATContext context)
        {
            List<Vector3> objs = GetPositions(context);
            if (objs.Count == 0) {
                // Returns the zero vector when no position was produced.
                return new Vector3();
            }

            return objs[0];
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            // Warns only for an enabled, literal offset of zero length, since scaling zero by a
            // random point stays zero.
            if (randomizeOffset && offset.referenceTarget.type == CATargetType.None && useOffset && offset.value.magnitude == 0.0f) {
                results.Add(ValidationResult.Warning(null, "CATargetPosition", "Randomize offset set but offset is not. Result will be no effect."));
            }

            return results;
        }
    }
}
