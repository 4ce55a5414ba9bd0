/*
 * Reads XML text into an object of the requested type through XmlSerializer, using the reader
 * settings supplied at construction. CreateSettings gives a default set that can be passed to the
 * constructor.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using JsonFx.Json;

namespace JsonFx.Xml
{
	public class XmlDataReader : IDataReader
	{
		#region Constants

		public const string XmlMimeType = "application/xml";

		#endregion Constants

		#region Fields

		private readonly XmlReaderSettings Settings;

		#endregion Fields

		#region Init

		public XmlDataReader(XmlReaderSettings settings, XmlSerializerNamespaces namespaces)
		{
			// Null settings are rejected at once, because every Deserialize call passes them to
			// XmlReader.Create.
			if (settings == null)
				throw new ArgumentNullException("settings");

			this.Settings = settings;

			if (namespaces == null)
			{
				namespaces = new XmlSerializerNamespaces();
				namespaces.Add(String.Empty, String.Empty);
			}

		}

		#endregion Init

		#region IDataReader Members

		public string ContentType
		{
			get { return XmlDataReader.XmlMimeType; }
		}

		public object Deserialize(TextReader input, Type type)
		{
			XmlReader reader = XmlReader.Create(input, this.Settings);
			// Skips leading nodes such as the declaration and whitespace, so the serializer starts
			// at the root element.
			reader.MoveToContent();
			XmlSerializer xs = new XmlSerializer(type);
			return xs.Deserialize(reader);
		}

		#endregion IDataReader Members

		#region Utility Methods

		public static XmlReaderSettings CreateSettings()
		{
			// CloseInput false leaves the caller's TextReader open after reading, and Auto
			// conformance accepts fragments as well as whole documents.
			return new XmlReaderSettings()
					   {
						   CloseInput = false,
						   ConformanceLevel = ConformanceLevel.Auto,
						   IgnoreComments = true,
						   IgnoreWhitespace = true,
						   IgnoreProcessingInstructions = true,
					   };
		}

		#endregion Utility Methods
	}
}
