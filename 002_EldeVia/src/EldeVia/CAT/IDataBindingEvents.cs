namespace EldeVia.CAT
{
	/// <summary>
	/// Marks the event managers that forward a bound UI component's events (pointer enter and exit
	/// among them), so that a data bind finds them among its parents.
	/// </summary>
	public interface IDataBindingEvents
	{
	}
}
