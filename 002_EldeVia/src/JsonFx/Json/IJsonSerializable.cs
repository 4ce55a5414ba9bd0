namespace JsonFx.Json
{
	/// <summary>
	/// Defines an interface for more manual control over JSON serialization and deserialization.
	/// This should be implemented by types that can read/write their own JSON specification.
	/// </summary>
	public interface IJsonSerializable
	{
		/// <summary>
		/// Reads the JSON representation from the reader.
		/// </summary>
		void ReadJson(JsonReader reader);

		/// <summary>
		/// Writes the JSON representation to the writer.
		/// </summary>
		void WriteJson(JsonWriter writer);
	}
}
