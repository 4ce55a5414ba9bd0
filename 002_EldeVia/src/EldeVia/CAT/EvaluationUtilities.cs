using UnityEngine;

namespace EldeVia.CAT
{	
	public class EvaluationUtilities
	{
		public EvaluationUtilities ()
		{
		}
		
		/// <summary>
		/// Evaluate the matched value according to the requirements specified.
		/// </summary>
		/// <returns>True if the match meets the requirement.</returns>
		/// <param name="requirement">Requirements.</param>
		/// <param name="match">The number of truth statements.</param>
		/// <param name="total">The total number of statements.</param>
		public static bool Evaluate (EvaluationRequirement requirement, int match, int total)
		{
			// match is the count of true statements out of total. For example, with match 2 and
			// total 3, Any is true and All is false.
			switch(requirement)
			{
			case EvaluationRequirement.None:
				return (match == 0);
			case EvaluationRequirement.One:
				return (match == 1);
			case EvaluationRequirement.Any:
				return (match > 0);
			case EvaluationRequirement.All:
				// With total 0 and match 0, All is true, and so is None.
				return (match == total);
			}
			
			// A requirement value not listed here always evaluates to false.
			return false;
		}
	}
}
