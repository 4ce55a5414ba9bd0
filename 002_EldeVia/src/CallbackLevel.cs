/*
 * A single level of the callback chain.  Holds one level of callback and its arguments, same for errbacks.
 */
public class CallbackLevel
{	
	/** Var: cb
	 * The CallbackFunction that should be called in this level in the callback chain. */
	private CallbackFunction cb;
	/** Var: cbArgs
	 * An Array of objects to be passed as arguments to the cb. */
	private object[] cbArgs;
	
	/** Var: eb
	 * The CallbackFunction that should be called in this level in the errback chain. */
	private CallbackFunction eb;
	/** Var: ebArgs
	 * An Array of objects to be passed as arguments to the eb. */
	private object[] ebArgs;
	
	/** Function: CallbackLevel(cb, cbArgs, eb, ebArgs)
	 * Construct a new CallbackLevel with the given callback and errback functions and args. */
	public CallbackLevel(CallbackFunction cb, object[] cbArgs, CallbackFunction eb, object[] ebArgs)
	{
		this.cb = cb;
		this.cbArgs = cbArgs;
		this.eb = eb;
		this.ebArgs = ebArgs;
	}


	/** Function: Callback(result)
	 * Called by Deferreds to pass  off a success result to the CallbackFunction of this CallbackLevel object. */
	public object Callback(object result)
	{
		// A level with no callback passes a success through unchanged, so errback-only levels
		// don't interrupt the success path.
		if (cb == null)
			return result;
		else
			return cb(result, cbArgs);
	}


	/** Function: Errback(result)
	 * Called by Deferreds to pass  off a error result to the CallbackFunction of this CallbackLevel object. */
	public object Errback(object error)
	{
		// A level with no errback passes the error through unchanged to the next level.
		if (eb == null)
			return error;
		else
			return eb(error, ebArgs);
	}
}
