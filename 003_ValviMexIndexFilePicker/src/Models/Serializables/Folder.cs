/*
 * Maps a folder element's attributes and its nested folder and file elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ValviMex.IndexFilePicker.Models.Serializables;

public class Folder
{
	[XmlAttribute("val")]
	public string Value { get; set; } = default!;

	[XmlAttribute("name")]
	public string Name { get; set; } = default!;

	[XmlAttribute("seq_num")]
	public int SequenceNumber { get; set; } = default!;

	/// <summary>
	/// Child folder and file elements share one list in document order, each deserialized as Folder
	/// or File.
	/// </summary>
	[XmlElement(ElementName = "folder", Type = typeof(Folder))]
	[XmlElement(ElementName = "file", Type = typeof(File))]
	public List<object> Items { get; set; } = default!;
}
