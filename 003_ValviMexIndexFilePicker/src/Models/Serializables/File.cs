/*
 * Maps a file element's val, name and seq_num attributes.
 */
using System.Globalization;
using System.Xml.Serialization;

namespace ValviMex.IndexFilePicker.Models.Serializables;

public class File
{
	[XmlAttribute("val")]
	public string Value { get; set; } = default!;

	[XmlAttribute("name")]
	public string Name { get; set; } = default!;

	/// <summary>
	/// Parses val as hexadecimal on each read, so "1A" gives 26; non-hex text throws.
	/// </summary>
	[XmlIgnore]
	public uint UIntValue => uint.Parse(Value, NumberStyles.HexNumber);

	[XmlAttribute("seq_num")]
	public int SequenceNumber { get; set; } = default!;
}
