using System.IO;
using System.Text;

namespace JsonFx.Json
{
	/// <summary>
	/// This interface defines the contract between formats and their respective serialization services.
	/// </summary>
	public interface IDataWriter
	{
		/// <summary>
		/// Gives the output encoding, content type and file extension of one format.
		/// </summary>
		Encoding ContentEncoding {
			get;
		}

		string ContentType {
			get;
		}

		string FileExtension {
			get;
		}

		void Serialize(TextWriter output, object data);
	}
}
