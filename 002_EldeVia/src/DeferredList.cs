using System.Collections;
using System.Collections.Generic;

public class DeferredList : Deferred
{

	private List<DeferredListEntry> results;
	private int remain;
	private bool ready;

	public DeferredList(IEnumerable dfrds)
	{
		results = new List<DeferredListEntry>();
		remain = 0;
		ready = false;

		int i = 0;
		// Each entry gets its input index as a callback argument, so results keep input order
		// whatever order they finish in.
		foreach (var obj in dfrds)
		{
			results.Add(new DeferredListEntry(false, null));
			(obj as Deferred).AddBoth(new CallbackFunction(GotResult), i++);

			remain++;
		}

		// Ready stops deferreds that finish during this setup loop from firing the list before
		// every entry has been added.
		ready = true;

		// Stop it immediately if they are all done.
		if (remain == 0 && !called)
			Callback(results);
	}

	private object GotResult(object result, object[] args)
	{
		remain--;
		// Success means the result is not an Exception; a null result counts as success.
		results[(int)args[0]].isSuccess = (result as System.Exception) == null;
		results[(int)args[0]].result = result;

		// Trigger when we are all done.
		if (ready && remain == 0 && !called)
			Callback(results);

		// Pass back our result to the normal queue.
		return result;
	}

}
