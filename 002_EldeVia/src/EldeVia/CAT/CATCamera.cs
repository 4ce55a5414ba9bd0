using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
    /// <summary>
    /// An optional but recommended Controller for managing multiple Camera Actions on the same object.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CATCamera : StateMachine
    {
        /// <summary>The Camera Targets that the Camera should pay attention to.</summary>
        public List<GameObject> CameraTargets { get; set; }

        /// <summary>The currently-active Camera Action.</summary>
        public CameraTypeAction ActiveCameraType { get { return activeCameraType; } }

        /// <summary>
        /// Only one camera type is tracked; a newly run type replaces it, and a stopping type
        /// clears it only if it is still the active one.
        /// </summary>
        protected CameraTypeAction activeCameraType;

        /// <summary>
        /// Sets the behaviour to be used by the camera.
        /// Used internally in a Camera Action's Run() method.
        /// </summary>
        /// <param name="action">The Action to set as the camera's type.</param>
        public void SetActiveCameraType(CameraTypeAction action)
        {
            activeCameraType = action;
        }
    }
}
