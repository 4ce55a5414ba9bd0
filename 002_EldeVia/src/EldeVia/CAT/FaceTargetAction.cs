/*
 * Turns one or more objects to face a position in one of three ways: over a fixed time with an
 * optional turn back, at a fixed angular speed, or by following a moving position every frame. Run
 * copies the targets, their starting rotations, the first face position and the duration, pause
 * and revert values into private fields. Update works from those copies, except in Continuous
 * mode, which reads the face position again each frame. Stop clears the target and rotation lists.
 * While the action runs, OnDrawGizmos draws lines to the face position. _targets and
 * _startRotations are filled together, so index i in one matches index i in the other.
 */
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Movement")]
    [CATDescription("Rotates the target object towards the face target object.", "target: The object to rotate.", "faceTarget: The object that the target will rotate towards.", "durationOrSpeed: The amount of time the rotation will take, or the speed of the rotation.", "pause: The delay which affects the duration.", "movementType: Options for how the rotation will be executed.", "curve: How the object will rotate over a duration.", "revert: Should the rotation of the target revert on Stop?")]
    public class FaceTargetAction : CATAction
    {
        #region Variables
        [Tooltip("The object to rotate.")]
        public CATarget target;
        [Tooltip("The object that the target will rotate towards.")]
        public CATargetPosition faceTarget;
        [Tooltip("The object that the target will rotate towards.")]
        public FloatValue durationOrSpeed;
        [Tooltip("The delay which effects the duration.")]
        public FloatValue pause;
        [Tooltip("Options for how the rotation will be executed.")]
        public MovementType movementType;
        [Tooltip("How the object will rotate over a duration.")]
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        [Tooltip("Should the rotation of the target revert on Stop?")] 
        public BoolValue revert;

        /// <summary>
        /// Seconds since Run. It advances only in Duration mode and drives both the forward turn
        /// and the turn back.
        /// </summary>
        private float _elapsed;
        private List<GameObject> _targets;
        private Vector3 _endPosition;
        /// <summary>
        /// Rotation of each target at Run time, in the same order as _targets. Duration mode
        /// interpolates away from it and, with revert, back to it.
        /// </summary>
        private List<Quaternion> _startRotations;
        /// <summary>
        /// durationOrSpeed as read in Run. It means seconds in Duration mode and degrees per second
        /// in Speed and Continuous modes, where it is multiplied by deltaTime and passed to
        /// RotateTowards as the maximum step.
        /// </summary>
        private float _cachedDuration;
        private float _cachedPause;
        private bool _cachedRevert;
        private CATContext _cachedContext;
        #endregion

        #region Initialization
        /// <summary>
        /// Only a literal zero outside Continuous mode counts as instant. A referenced value is
        /// known only at run time, so it never makes the action instant here.
        /// </summary>
        public override bool IsInstant
        {
            get
            {
                if(!durationOrSpeed.IsReference && durationOrSpeed.value == 0f && movementType != MovementType.Continuous)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// A second Run while the action is running returns the existing deferred without reading
        /// anything again.
        /// </summary>
        public override Deferred Run(CATContext context)
        {
            // If the action is already running, there's nothing to do here.
            if (IsRunning)
                return runDeferred;

            // Otherwise, run dat functionality.
            var toReturn = base.Run(context);

            _cachedContext = context;
            _elapsed = 0f;

            _startRotations = new List<Quaternion>();
            _targets = new List<GameObject>();

            // Records each target together with its current rotation, keeping both lists in the
            // same order.
            target.WithTargets(_cachedContext, delegate (GameObject obj) {
                _targets.Add(obj);
                _startRotations.Add(obj.transform.rotation);
            });

            // Only the first face position is used. If no position is returned, Stop is called.
            var positions = faceTarget.GetPositions(_cachedContext);
            if (positions.Count > 0)
                _endPosition = positions[0];
            else
                Stop();

            // These values are read once here, so later changes to referenced values do not affect
            // a turn already under way.
            _cachedDuration = durationOrSpeed.GetValue(_cachedContext);
            _cachedPause = pause.GetValue(_cachedContext);
            _cachedRevert = revert.GetValue(_cachedContext);

            // A zero duration snaps every target straight to the facing direction and ends at
            // once, except in Continuous mode, which keeps following every frame.
            if (_cachedDuration == 0 && movementType != MovementType.Continuous)
            {
                if (_targets != null)
                {
                    for (int i = 0; i < _targets.Count; i++)
                    {
                        if (_targets[i].transform != null)
                        {
                            var startRot = _targets[i].transform.rotation;
                            // SetLookRotation points the forward axis at the face position and
                            // keeps world up as up.
                            startRot.SetLookRotation(_endPosition - _targets[i].transform.position);

                            _targets[i].transform.rotation = startRot;
                        }
                    }
                }

                Stop();
            }

            return toReturn;
        }
        #endregion

        #region Control
        /// <summary>
        /// Per-frame Unity callback that does the actual turning. It does nothing unless the action
        /// is running.
        /// </summary>
        private void Update()
        {
            if (IsRunning)
            {
                if (movementType == MovementType.Duration)
                {
                    _elapsed += Time.deltaTime;
                    // Duration mode has three phases. With a duration of 2 s, a pause of 1 s and
                    // revert set, the targets turn toward the face position from 0 to 2 s, wait
                    // from 2 to 3 s, turn back from 3 to 5 s, and stop from 5 s on. Without
                    // revert, the action stops on the first frame at or past 2 s.
                    if (_elapsed < _cachedDuration)
                    {
                        for (int i = 0; i < _targets.Count; i++)
                        {
                            var lookRot = Quaternion.LookRotation(_endPosition - _targets[i].transform.position);

                            // Targets already within 5 degrees of the goal snap to it, which
                            // skips the rest of their own forward turn.
                            if (Quaternion.Angle(_startRotations[i], lookRot) < 5f)
                            {
                                _targets[i].transform.rotation = lookRot;
                                continue;
                            }

                            // Progress is _elapsed divided by _cachedDuration, passed through the
                            // curve. At 1 s of a 2 s turn with the default linear curve, a target
                            // is halfway between its start rotation and the look rotation. The
                            // look rotation is recomputed each frame from the target's current
                            // position.
                            _targets[i].transform.rotation = Quaternion.Lerp(_startRotations[i], lookRot, curve.Evaluate(_elapsed / _cachedDuration));
                        }
                    }
                    else if (_elapsed < (_cachedDuration * 2 + _cachedPause) && _cachedRevert)
                    {
                        for (int i = 0; i < _targets.Count; i++)
                        {
                            var lookRot = Quaternion.LookRotation(_endPosition - _targets[i].transform.position);

                            // Turns from the look rotation back to the stored start rotation, with
                            // progress counted from the end of the pause. At 4 s in the example
                            // above, progress is (4 - 2 - 1) / 2 = 0.5. During the pause the value
                            // is negative, and Quaternion.Lerp clamps t to the range 0 to 1. With
                            // the default curve this holds the targets at the facing rotation.
                            _targets[i].transform.rotation = Quaternion.Lerp(lookRot, _startRotations[i], curve.Evaluate((_elapsed - _cachedDuration - _cachedPause) / _cachedDuration));
                        }
                    }
                    else if (_elapsed >= _cachedDuration)
                    {
                        Stop();
                    }
                }
                else if (movementType == MovementType.Speed)
                {
                    // Counts the targets that reach their look rotation this frame. The action
                    // stops once all of them have.
                    int amount = 0;
                    for (int i = 0; i < _targets.Count; i++)
                    {
                        var lookRot = Quaternion.LookRotation(_endPosition - _targets[i].transform.position);
                        // The step is speed times frame time. At 90 degrees per second, a 180
                        // degree gap takes 2 seconds to close.
                        _targets[i].transform.rotation = Quaternion.RotateTowards(_targets[i].transform.rotation, lookRot, _cachedDuration * Time.deltaTime);

                        // Unity compares quaternions approximately, so a target counts as arrived
                        // once it is within a tiny angle of the look rotation.
                        if (_targets[i].transform.rotation == lookRot)
                            amount++;
                    }

                    if (amount == _targets.Count)
                        Stop();
                }
                else if (movementType == MovementType.Continuous)
                {
                    // Continuous mode reads the face position again every frame and keeps the last
                    // known one if none is returned. This mode never stops by itself.
                    var positions = faceTarget.GetPositions(_cachedContext);
                    if (positions.Count > 0)
                        _endPosition = positions[0];

                    for (int i = 0; i < _targets.Count; i++)
                    {
                        var lookRot = Quaternion.LookRotation(_endPosition - _targets[i].transform.position);
                        // A zero speed snaps each target straight to the look rotation every frame
                        // instead of turning gradually.
                        if (_cachedDuration != 0f)
                            _targets[i].transform.rotation = Quaternion.RotateTowards(_targets[i].transform.rotation, lookRot, _cachedDuration * Time.deltaTime);
                        else
                            _targets[i].transform.rotation = lookRot;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the target and rotation lists so that Update and the gizmo drawing have nothing to
        /// work on, then returns the result of base.Stop.
        /// </summary>
        public override bool Stop()
        {
            // If the action is not running, we don't need to do any of this.
            if (!IsRunning)
                return false;

            // Run the stopping functionality
            _targets = null;
            _startRotations = null;

            return base.Stop();
        }
        #endregion

        #region Validation
        /// <summary>
        /// Warns about an empty target and about a literal zero in Speed or Continuous mode. A
        /// referenced durationOrSpeed is not checked, because its value is only known at run time.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var toReturn = base.Validate();

            toReturn.AddRange(ValidateField("target"));
            toReturn.AddRange(ValidateField("faceTarget"));
            toReturn.AddRange(ValidateField("duration"));
            toReturn.AddRange(ValidateField("pause"));
            toReturn.AddRange(ValidateField("revert"));

            if (target.type == CATargetType.None)
                toReturn.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));

            if (movementType == MovementType.Speed && !durationOrSpeed.IsReference && durationOrSpeed.value == 0f)
                toReturn.Add(ValidationResult.Warning(this, "duration", "Movement Type is set to Speed but duration is 0, so nothing will happen."));
            else if (movementType == MovementType.Continuous && !durationOrSpeed.IsReference && durationOrSpeed.value == 0f)
                toReturn.Add(ValidationResult.Warning(this, "duration", "Movement Type is set to Continuous but duration is 0, so nothing will happen."));

            return toReturn;
        }
        #endregion

        #region Gizmos
        /// <summary>
        /// Draws an editor line from each running target to the face position stored in Run, or to
        /// the one last read in Continuous mode.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!IsRunning)
                return;

            if (_targets == null || _targets.Count == 0)
                return;


            var endPos = _endPosition;
            for (int i = 0; i < _targets.Count; i++)
            {
                Gizmos.DrawLine(_targets[i].transform.position, endPos);
            }
        }
        #endregion
    }
}
