/*
 * Applies a new bob amount to the active camera type of the target's CATCamera, saving the amount
 * it overwrote. When revertOnStop is false, the action counts as instant and ends itself during
 * Run. When it is true, the action keeps running until Stop, which puts the saved amount back. The
 * saved amount and the camera are fields filled by Run and read by Stop.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Camera"), CATDescription("Sets the amount of Bob on a Camera Controller.", new string[] {
	"target: Camera Controller object you want to set the amount of Bob on.",
	"bobAmount: The new amount of Bob.",
	"revertOnStop: Should the previous Bob amount be reset when the Action stops?"
	})]
    public class SetCameraBobAction : CATAction
    {

	#region Components

	[Tooltip("Camera Controller object you want to set the amount of Bob on.")]
	public CATarget target = null;
	[Tooltip("The new amount of Bob.")]
	public Values.FloatValue bobAmount = null;
	[Tooltip("Should the previous Bob amount be reset when the Action stops?")]
	public bool revertOnStop = false;

	#endregion
	#region Utilities

	private CATCamera catCamera;
	private float originalBob;

	#endregion
	#region Properties

	// These two properties are opposites driven by revertOnStop.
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
	    // When already running, the base Run is called again, but the camera and saved bob are
	    // left untouched.
	    if (this.IsRunning)
	    {
		return base.Run(context);
	    }

	    var result = base.Run(context);

	    var go = this.target.First(context);
	    catCamera = go.GetComponent<CATCamera>();

	    if (catCamera != null)
	    {
		originalBob = catCamera.ActiveCameraType.CameraBob;
		catCamera.ActiveCameraType.CameraBob = bobAmount.GetValue(context);
	    }

	    // If we won't revert anything no reason to continue running, so stop.
	    if (!revertOnStop)
	    {
		// This Stop call skips the revert branch, since revertOnStop is false here.
		this.Stop();
	    }

	    return result;
	}

	public override bool Stop()
	{
	    if (!this.IsRunning)
		return false;

	    // This needs the catCamera found in Run; a null camera skips the revert.
	    if (revertOnStop && catCamera != null)
	    {
		catCamera.ActiveCameraType.CameraBob = originalBob;
	    }

	    return base.Stop();
	}


	#region Validation

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();

	    results.AddRange(ValidateField("target"));
	    results.AddRange(ValidateField("bobAmount"));

	    return results;
	}

	#endregion
    }
}
