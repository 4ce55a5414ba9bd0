/// <summary>
/// Holds one Deferred's outcome for DeferredList: a success flag plus its result or error.
/// </summary>
public class DeferredListEntry
{
	public bool isSuccess;
	public object result;

	public DeferredListEntry(bool success, object res)
	{
		isSuccess = success;
		result = res;
	}
}
