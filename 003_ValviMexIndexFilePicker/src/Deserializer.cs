/*
 * Reads an idx_file XML document from a stream into an IdxFile tree.
 */
using ValviMex.IndexFilePicker.Models.Serializables;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ValviMex.IndexFilePicker;

public class Deserializer
{
	public IdxFile DeserializeXml(Stream stream)
	{
		using (var reader = XmlReader.Create(stream))
		{
			var serializer = new XmlSerializer(typeof(IdxFile));
			// A null result from the serializer throws rather than being returned.
			return (IdxFile?)serializer.Deserialize(reader) ?? throw new Exception("Failed to deserialize xml");
		}
	}
}
