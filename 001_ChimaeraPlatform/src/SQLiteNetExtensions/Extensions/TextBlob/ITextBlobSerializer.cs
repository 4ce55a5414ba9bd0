/*
 * Converts objects to text and back, taking the target type when deserializing.
 */
namespace SQLiteNetExtensions.Extensions.TextBlob
{
	public interface ITextBlobSerializer
    {
		string Serialize (object element);
		object Deserialize (string text, System.Type type);
    }
}
