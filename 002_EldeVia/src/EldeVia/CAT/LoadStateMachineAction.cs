using System;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.Storage;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Storage")]
	[CATDescription("Loads a single State Machine stored in a specified Storage Level using a specified Storage Key.",
		"storageLevel: The level of storage to load the State Machine from.",
		"storageKey: The unique key the State Machine is stored under.",
		"target: The State Machine template or target to set to the loaded State Machines.",
		"parent: Object to parent the new State Machine to.",
		"overwrite: If true, the target will be overwritten with the loaded data. Otherwise a copy will be made."
	)]
	public class LoadStateMachineAction : CATAction
	{

		// The level of storage to load the State Machine from
		[UnityEngine.Tooltip("The level of storage to load the State Machine from.")]
		public StorageLevel storageLevel = StorageLevel.Area;

		// The unique key the State Machine is stored under
		[UnityEngine.Tooltip("The unique key the State Machine is stored under.")]
		public StringValue storageKey;

		// The State Machine template or target to set to the loaded State Machines
		[UnityEngine.Tooltip("The State Machine template or target to set to the loaded State Machines.")]
		public GameObjectValue target;

		// Object to parent the new State Machine to
		[UnityEngine.Tooltip("Object to parent the new State Machine to.")]
		public CATarget parent;

		// If true, the target will be overwritten with the loaded data. Otherwise a copy will be made
		[UnityEngine.Tooltip("If true, the target will be overwritten with the loaded data. Otherwise a copy will be made.")]
		public BoolValue overwrite;

		/// <summary>
		/// A second Run while the action is still running defers to the base without starting
		/// another load, so one action never has two loads in flight.
		/// </summary>
		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
				return base.Run(context);

			var runDfrd = base.Run(context);

			// Get the storage service
			var storageRef = Conductor.instance.GetLocalServiceByInterface<IStorageService>();
			// Without a storage service the action stops at once, so the returned deferred still
			// completes and the script is not left waiting.
			if (storageRef == null)
			{
				Stop();
				return runDfrd;
			}

			// Build the storage keys
			List<string> keys = StorageUtilities.GenerateGenericStorageKeys(storageLevel);
			// The storage key goes last, under the generic level keys, so it names the file's
			// final folder; the path is built from these keys in order.
			keys.Add(storageKey.GetValue(context));

			// Parent the state machine if specified
			GameObject parentGO = parent.First(context);
			Transform parentTransform = null;
			if (parentGO != null)
				parentTransform = parentGO.transform;

			// Load the State Machines
			storageRef.Load<StateMachine>(keys, target.GetValue(context), !overwrite.GetValue(context), parentTransform).AddBoth(
				(object result, object[] args) =>
				{
					Stop();
					return null;
				}
			);

			return runDfrd;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> failures = base.Validate();

			failures.AddRange(ValidateField("storageKey"));
			failures.AddRange(ValidateField("target"));
			failures.AddRange(ValidateField("overwrite"));

			// None is not handled by the key builder's early returns, so it falls through and gets
			// every level key.
			if (storageLevel == StorageLevel.None)
				failures.Add(ValidationResult.Warning(this, "storageLevel", "None is an invalid Storage Level for loading, nothing will happen."));

			// A reference value is resolved only at run time, so only literal values are checked
			// for being blank.
			if (!storageKey.IsReference && string.IsNullOrEmpty(storageKey.value))
				failures.Add(ValidationResult.Warning(this, "storageKey", "Storage Key is blank, which is probably not what you want."));

			if (!target.IsReference && target.value == null)
				failures.Add(ValidationResult.Warning(this, "target", "Target is null, which is probably not what you want."));

			return failures;
		}

	}
}
