/*
 * Polls a named input axis while the action runs and forwards its value as an event, named after
 * inputType, through the CATEventManager on the target object. Run resolves the target, caches its
 * event manager and reads the axis name once, when the action first starts. Update depends on
 * those cached fields and does nothing until the action is running. OnRun and OnJump fire only
 * when the value changes; other types fire on every frame the value is nonzero.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;

using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Input"), CATDescription("Forwards input axis events to a camera or player controller.", new string[] {
	"target: The object where the CATEventManager to be used for events can be found.",
	"inputAxisName: The name of the Input Axis to use.",
	"inputType: The type of Event to fire on Input."
	})]
    public class AxisInputAction : CATAction
    {

	#region Components

	[Tooltip("The object where the CATEventManager to be used for events can be found.")]
	public CATarget target = null;
	[Tooltip("The name of the Input Axis to use.")]
	public StringValue inputAxisName = null;
	[Tooltip("The type of Event to fire on Input.")]
	public InputEventType inputType;

	#endregion
	#region Utilities

	private CATEventManager eventManager;
	private float input = 0f;
	private float lastInputValue = 0f;
	private string axis;

	#endregion
	#region Properties

	// Always continuous, so the action stays running and Update keeps polling until something
	// stops it.
	public override bool IsContinuous {
	    get {
		return true;
	    }
	}

	#endregion


	public override Deferred Run(CATContext context)
	{
	    // A repeat Run while already running keeps the cached event manager and axis name.
	    if (this.IsRunning)
	    {
		return base.Run(context);
	    }

	    var result = base.Run(context);

	    var t = this.target.First(context);
	    this.eventManager = t.GetComponent<CATEventManager>();
	    this.axis = this.inputAxisName.GetValue(context);

	    return result;
	}

	private void Update()
	{
	    if (!IsRunning) return;

	    input = Input.GetAxis(axis);

	    // Edge versus level firing: an axis held at 0.5 for three frames fires OnRun once, while
	    // any other type fires three times.
	    if (inputType == InputEventType.OnRun || inputType == InputEventType.OnJump)
	    {
		if (input != lastInputValue)
		{
		    eventManager.FireEvent(inputType.ToString(), input);
		}
	    }
	    else
	    {
		if (input != 0)
		    eventManager.FireEvent(inputType.ToString(), input);
	    }
	    lastInputValue = input;
	}


	#region Validation

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();

	    results.AddRange(ValidateField("target"));
	    results.AddRange(ValidateField("inputAxisName"));

	    if (this.inputAxisName != null && !this.inputAxisName.IsReference && string.IsNullOrEmpty(this.inputAxisName.value))
	    {
		results.Add(ValidationResult.Warning(this, "inputAxisName", "Axis Name is not set, this script will do nothing."));
	    }

	    return results;
	}

	#endregion
    }
}
