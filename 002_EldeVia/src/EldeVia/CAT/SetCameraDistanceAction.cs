/*
 * Writes a distance value to the active camera type of the target's CATCamera and keeps the
 * previous distance. If revertOnStop is off, the action is instant and stops itself at the end of
 * Run. If it is on, the action remains running and Stop restores the kept distance. Run fills the
 * cached camera and distance that Stop later reads.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Camera"), CATDescription("Sets the Camera Distance on a Camera Controller.", new string[] {
	"target: Camera Controller object you want to set the Camera Distance of.",
	"distanceValue: The new distance value (0-1)",
	"revertOnStop: Should the previous distance be reset when the Action stops?"
	})]
    public class SetCameraDistanceAction : CATAction
    {

	#region Components

	[Tooltip("Where the Camera can be found.")]
	public CATarget target = null;
	[Tooltip("The new distance value (0-1)")]
	public Values.FloatValue distanceValue = null;
	[Tooltip("Should the previous distance be reset when the Action stops?")]
	public bool revertOnStop = false;

	#endregion
	#region Utilities

	private CATCamera catCamera;
	private float originalDistance;

	#endregion
	#region Properties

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
	    // Repeat calls while running do not look up the camera again, so the distance saved first
	    // is the one restored.
	    if (this.IsRunning)
	    {
		return base.Run(context);
	    }

	    var result = base.Run(context);

	    var go = this.target.First(context);
	    catCamera = go.GetComponent<CATCamera>();

	    if (catCamera != null)
	    {
		originalDistance = catCamera.ActiveCameraType.CameraDistance;
		// The value is written as given; nothing here clamps it to the 0-1 range.
		catCamera.ActiveCameraType.CameraDistance = distanceValue.GetValue(context);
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
	    // Returns false without touching the camera when the action is not running.
	    if (!this.IsRunning)
		return false;

	    if (revertOnStop && catCamera != null)
	    {
		// Restores the distance saved at the first Run. Nothing is restored if no CATCamera was found.
		catCamera.ActiveCameraType.CameraDistance = originalDistance;
	    }

	    return base.Stop();
	}


	#region Validation

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();

	    results.AddRange(ValidateField("target"));
	    results.AddRange(ValidateField("distanceValue"));

	    return results;
	}

	#endregion
    }
}
