using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ValviMex.IndexFilePicker.Models.Serializables;

[XmlRoot("idx_file")]
public class IdxFile
{
	[XmlElement(ElementName = "folder", Type = typeof(Folder))]
	[XmlElement(ElementName = "file", Type = typeof(File))]
	public List<object> Items { get; set; } = default!;

	public Version Version { get; set; } = default!;

	/// <summary>
	/// Looks two folder levels deep only and takes the first match at each level, so duplicate
	/// values or sequence numbers resolve to the earliest entry. A missing folder throws; a sub
	/// folder with no file of that sequence number gives null.
	/// </summary>
	public File? GetFile(string languageFolderVal, string subFolderVal, int seq)
	{
		var languageFolder = Items.Where(x => x is Folder).Select(x => x as Folder).FirstOrDefault(x => x!.Value == languageFolderVal) ?? throw new Exception($"Could not find language folder with value {languageFolderVal}");

		var subFolder = languageFolder.Items.Where(x => x is Folder).Select(x => x as Folder).FirstOrDefault(x => x!.Value == subFolderVal) ?? throw new Exception($"Could not find sub folder with value {subFolderVal}");

		return subFolder.Items.Where(x => x is File).Select(x => x as File).FirstOrDefault(x => x!.SequenceNumber == seq);
	}

	/// <summary>
	/// Depth-first search in document order; returns the first file whose hex value matches, or
	/// null if none does.
	/// </summary>
	public File? FindFile(uint value)
	{
		File? ObjectCheck(object item)
		{
			// Reading UIntValue parses Value, so a non-hex value in any file visited before the
			// match throws.
			if (item is File file && file.UIntValue == value)
			{
				return file;
			}
			else if (item is Folder folder)
			{
				var found = FindFolderFile(folder);
				if (found is not null)
				{
					return found;
				}
			}
			return null;
		}

		File? FindFolderFile(Folder folder)
		{
			foreach (var child in folder.Items)
			{
				var found = ObjectCheck(child);
				if (found is not null)
					return found;
			}
			return null;
		}

		foreach (var item in Items)
		{
			var found = ObjectCheck(item);
			if (found is not null)
				return found;
		}
		return null;
	}
}
