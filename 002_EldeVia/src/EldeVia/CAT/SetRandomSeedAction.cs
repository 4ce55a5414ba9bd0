using System.Collections.Generic;
using UnityEngine;
using System;
using Random = UnityEngine.Random;

namespace EldeVia.CAT
{
	/// <summary>
	/// Used to set the seed for Unity's Random class.
	/// </summary>
	[CATegory("Action/Random")]
	[CATDescription("Used to set the seed for Unity's Random class.",
					"seed: The new seed to generate Random numbers from.",
					"randomSeed: Will override seed and generate a new seed randomly.",
					"revertOnStop: Will set the Random State to the previous Random State before " +
					"the new seed was applied when the Action stops."
					)]
	public class SetRandomSeedAction : CATAction
	{
		/// <value>The new seed to generate Random numbers from.</value>
		[Tooltip("The new seed to generate Random numbers from.")]
		public Values.IntegerValue seed;
		/// <value>Will override seed and generate a new seed randomly.</value>
		[Tooltip("Will override seed and generate a new seed randomly.")]
		public Values.BoolValue randomSeed;
		/// <value>Will set the Random State to the previous Random State before the new seed was applied when the Action stops.</value>
		[Tooltip("Will set the Random State to the previous Random State before the new seed was applied when the Action stops.")]
		public bool revertOnStop;

		/// <summary>
		/// The whole generator state is saved, not just the seed, so a revert resumes the earlier
		/// sequence exactly where it was.
		/// </summary>
		private Random.State originalState;

		public override bool IsContinuous
		{
			get
			{
				return revertOnStop;
			}
		}

		public override bool IsInstant
		{
			get
			{
				return !revertOnStop;
			}
		}

		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);
			// Captured before InitState replaces it.
			this.originalState = Random.state;

			if(randomSeed.GetValue(context))
			{
				// The generated seed is written back into the seed value, so it can be read later
				// to reproduce the sequence.
				seed.SetValue(context, Guid.NewGuid().GetHashCode());
			}

			Random.InitState(seed.GetValue(context));

			if(!revertOnStop)
			{
				Stop();
			}

			return deferred;
		}
		
		public override bool Stop()
		{
			if (!IsRunning)
			{
				return false;
			}

            if (revertOnStop)
            {
				// Restores the generator as it was before Run, discarding every number drawn
				// since.
				Random.state = this.originalState;
            }


            return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var result = base.Validate();
			result.AddRange(ValidateField("seed"));

			return result;
		}
	}
}
