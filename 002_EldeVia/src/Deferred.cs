using System;
using System.Collections;
using System.Collections.Generic;

/*
 * The basic building block of asynchronicity.  Provides a
 * chain of callbacks and errbacks that the deferred passes its result through.
 */
public class Deferred : UnityEngine.CustomYieldInstruction
{

	/// <summary>
	/// Pending CallbackLevels, run in the order they were added; each level's return becomes the
	/// next level's input.
	/// </summary>
	private Queue callbacks;
	public bool called;
	private bool paused;

	public object result;

	/** Function: Deferred()
	 * Construct a new Deferred object. */
	public Deferred() : base()
	{
		callbacks = new Queue();
	}

	/** Function: ~Deferred().
	 * Destruct this Deferred object and report any unhandled errors. */
	~Deferred()
	{
		// Only an error that has not fired yet is reported; the cast to string would throw for an
		// Exception.
		if (!called && result is Exception)
			Log.getInstance().log("Unhandled error in Deferred!" + (string)result, LogSeverity.warning);
	}

	/** Function: Succeed(val)
	 * Return a new Deferred that has already been successfully completed with a given value.
	 *
	 * A static helper function for constructing a Deferred that does not need any callback/errback added to it. */
	public static Deferred Succeed(object value)
	{
		Deferred d = new Deferred();
		d.Callback(value);
		return d;
	}

	/** Function: Fail(val)
	 * Returns a new Deferred that has already been completed with a given error.
	 *
	 * A static helper function for constructing a Deferred that does not need any callback/errback added to it. */
	public static Deferred Fail(object value)
	{
		Deferred d = new Deferred();
		d.Errback(value);
		return d;
	}

	/** Function: AddCallback(cb, *args)
	 * Add a new callback with the given arguments, the return of the callback will
	 * be passed onto the next callback or errback if something has already died by then. */
	public Deferred AddCallback(CallbackFunction cb, params object[] args)
	{
		CallbackLevel cl = new CallbackLevel(cb, args, null, null);
		callbacks.Enqueue(cl);
		// Adding to a deferred that has already fired runs the new level right away, with the
		// stored result.
		if (called && !paused)
			RunCallbacks(result);
		return this;
	}

	/** Function: AddErrback(cb, *args)
	 * Add a new errback with the given arguments, the return of the errback will
	 * be passed onto the next callback or errback. */
	public Deferred AddErrback(CallbackFunction cb, params object[] args)
	{
		CallbackLevel cl = new CallbackLevel(null, null, cb, args);
		callbacks.Enqueue(cl);
		if (called && !paused)
			RunCallbacks(result);
		return this;
	}

	/** Function: AddBoth(cb, *args)
	 * Add a new callback that will be called on both succes and failure of the Deferred with the given arguments,
	 * the return of the returned function will be passed onto the next callback or errback. */
	public Deferred AddBoth(CallbackFunction cb, params object[] args)
	{
		CallbackLevel cl = new CallbackLevel(cb, args, cb, args);
		callbacks.Enqueue(cl);
		if (called && !paused)
			RunCallbacks(result);
		return this;
	}

	/** Function: Callback(result)
	 * Called when one level of the deferred is completed successfully, passes the success code down to the next
	 * callback object (if one exists, otherwise it holds it to be passed on when one is added). */
	public void Callback(object result)
	{
		// A deferred can fire only once; a second Callback or Errback throws.
		if (result != null && result is Deferred)
			throw new Exception("Passed deferred to errback");

		if (called)
			throw new Exception("Already called back deferred!");

		called = true;

		RunCallbacks(result);
	}

	/** Function: Errback(error)
	 * Called when one level of the deferred is completed with an error, passes the error code down to the next
	 * callback object (if one exists, otherwise it holds it to be called when one is added). */
	public void Errback(object error)
	{
		if (error == null || error is Deferred)
			throw new Exception("Passed deferred or none to errback");

		if (called)
			throw new Exception("Already called back deferred!");

		called = true;

		RunCallbacks(error);
	}

	/** Function: WaitFor()
	 * Wait for the result of the next callback or errback in the callback chain. */
	public IEnumerator WaitFor()
	{
		// Paused covers the case where the chain is waiting on an inner deferred, so the final
		// result is not ready yet.
		while (!called || paused)
		{
			yield return null;
		}

		if (result != null && result is Exception)
			throw result as Exception;

		yield return result;
	}

	public override bool keepWaiting
	{
		get
		{
			if (!called || paused)
				return true;

			if (result != null && result is Exception)
				throw result as Exception;

			return false;
		}
	}

	/** Function: RunCallbacksCb(result, args)
	 * Calls RunCallbacks(result), used to call RunCallbacks after results waited for by Deferred. */
	private object RunCallbacksCb(object result, object[] args)
	{
		RunCallbacks(result);
		return null;
	}

	/** Function: RunCallbacks(result)
	 * Runs the callback chain with the given result, updating the deferred's result after each callback
	 * and calling that next function with the new result. */
	private void RunCallbacks(object result)
	{
		this.result = result;

		paused = true;

		while (callbacks.Count != 0)
		{
			CallbackLevel cb = callbacks.Dequeue() as CallbackLevel;

			try
			{
				// An Exception result goes down the errback path; any other value, including null,
				// goes down the callback path.
				if (this.result != null && this.result is Exception)
					this.result = cb.Errback(this.result);
				else
					this.result = cb.Callback(this.result);
			}
			catch (Exception e)
			{
				// A throwing callback turns into an error result, so later errbacks can handle it.
				this.result = e;
				UnityEngine.Debug.LogError(e);
			}

			// If we got back a deferred, which will come from the MultiRequestHelper or other
			// Pausing callbacks, then stop running callbacks here and add one as a callback
			// to that deferred so we can continue after it.
			if (this.result != null && this.result is Deferred)
			{
				(this.result as Deferred).AddBoth(new CallbackFunction(RunCallbacksCb));
				break;
			}
		}

		if (callbacks.Count == 0)
		{
			// Don't ustop until we finish running through.
			if (this.result == null || !(this.result is Deferred))
				paused = false;
		}
	}

	/// <summary>
	/// Gathers up the results of multiple Deferreds.  If all of them are successful, then they are
	/// passed as a list to the next callback in the chain.  If any are unsuccessful, then the first
	/// result passes the error onto the next callback in the chain.
	/// </summary>
	/// <returns>The results.</returns>
	/// 
	/// <param name="dfrds">Deferreds.</param>
	public static DeferredList GatherResults(IEnumerable dfrds)
	{
		DeferredList list = new DeferredList(dfrds);
		list.AddCallback(CbGatherResults);

		return list;
	}

	/// <summary>
	/// Returns a list of all results in input order, or the first error in that order; a later
	/// success does not hide an earlier failure.
	/// </summary>
	private static object CbGatherResults(object result, object[] args)
	{
		List<DeferredListEntry> lstResult = result as List<DeferredListEntry>;

		List<object> list = new List<object>();
		foreach (DeferredListEntry dfrd in lstResult)
		{
			if (dfrd.isSuccess)
			{
				list.Add(dfrd.result);
			}
			else
			{
				// Give back an error if there was one.
				return dfrd.result;
			}
		}

		return list;
	}
}
