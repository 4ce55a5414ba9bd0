/*
 * Looks up an IDataReader from a content-type header string.
 */
namespace JsonFx.Json
{
	public interface IDataReaderProvider
	{

		IDataReader Find(string contentTypeHeader);
	}
}
