namespace JsonFx.Json
{
	/// <summary>
	/// This delegate used for callbacks.
	/// </summary>
	/// <typeparam name="T">The type of the object being serialized/deserialized.</typeparam>
	/// <param name="writer">The JSON writer.</param>
	/// <param name="value">The object being serialized.</param>
	public delegate void WriteDelegate<T>(JsonWriter writer, T value);
}
