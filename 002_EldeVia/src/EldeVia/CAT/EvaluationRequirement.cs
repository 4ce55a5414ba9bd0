/*
 * Evaluation requirement levels; None holds value zero and is the default value.
 */
namespace EldeVia.CAT {
	public enum EvaluationRequirement
	{
	    None,
	    One,
	    Any,
	    All
	}
}
