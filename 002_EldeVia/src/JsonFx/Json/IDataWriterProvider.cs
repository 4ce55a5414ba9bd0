namespace JsonFx.Json
{
	/// <summary>
	/// Finds a data writer by file extension or by request headers.
	/// </summary>
	public interface IDataWriterProvider
	{
		IDataWriter DefaultDataWriter {
			get;
		}

		/// <summary>
		/// Looks up a writer by file extension, or by the accept and content type headers.
		/// </summary>
		IDataWriter Find(string extension);

		IDataWriter Find(string acceptHeader, string contentTypeHeader);
	}
}
