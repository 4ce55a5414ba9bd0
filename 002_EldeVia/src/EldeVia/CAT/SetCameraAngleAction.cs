/*
 * Sets the camera angle of the active camera type on the target's CATCamera and remembers the
 * angle it replaced. With revertOnStop off, the action is instant and stops itself inside Run.
 * With it on, the action stays running and Stop writes the remembered angle back. Stop depends on
 * the camera and angle cached by Run, so it must follow a Run.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Camera"), CATDescription("Sets the Camera Angle on a Camera Controller.", new string[] {
	"target: Camera Controller object you want to set the Camera Angle of.",
	"angle: The new Camera Angle.",
	"revertOnStop: Should the previous Angle be reset when the Action stops?"
	})]
    public class SetCameraAngleAction : CATAction
    {

	#region Components

	[Tooltip("Camera Controller object you want to set the Camera Angle of.")]
	public CATarget target = null;
	[Tooltip("The new Camera angle.")]
	public Values.FloatValue angle = null;
	[Tooltip("Should the previous Angle be reset when the Action stops?")]
	public bool revertOnStop = false;

	#endregion
	#region Utilities

	private CATCamera catCamera;
	private float originalAngle;

	#endregion
	#region Properties

	// Both properties follow revertOnStop, so exactly one of them is true.
	public override bool IsContinuous {
	    get {
		return revertOnStop;
	    }
	}

	public override bool IsInstant {
	    get {
		return !revertOnStop;
	    }
	}

	#endregion


	public override Deferred Run(CATContext context)
	{
	    // A repeat Run while running skips the lookup, so the angle saved by the first Run is kept
	    // for the revert.
	    if (this.IsRunning)
	    {
		return base.Run(context);
	    }

	    var result = base.Run(context);

	    var go = this.target.First(context);
	    catCamera = go.GetComponent<CATCamera>();

	    if (catCamera != null)
	    {
		originalAngle = catCamera.ActiveCameraType.CameraAngle;
		catCamera.ActiveCameraType.CameraAngle = angle.GetValue(context);
	    }

	    // If we won't revert anything no reason to continue running, so stop.
	    if (!revertOnStop)
	    {
		this.Stop();
	    }

	    return result;
	}

	public override bool Stop()
	{
	    // Stopping an idle action does nothing and returns false.
	    if (!this.IsRunning)
		return false;

	    // With revertOnStop set and no CATCamera found in Run, catCamera is null and nothing is restored.
	    if (revertOnStop && catCamera != null)
	    {
		catCamera.ActiveCameraType.CameraAngle = originalAngle;
	    }

	    return base.Stop();
	}


	#region Validation

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();

	    results.AddRange(ValidateField("target"));
	    results.AddRange(ValidateField("angle"));

	    return results;
	}

	#endregion
    }
}
