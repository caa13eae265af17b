/*
 * Root of the view tree, pairing the top-level child view models with the deserialized IdxFile.
 */
using ValviMex.IndexFilePicker.Models.Serializables;
using System.Collections.Generic;

namespace ValviMex.IndexFilePicker.ViewModels;

public class IdxFileViewModel : IContainer
{
	public IReadOnlyList<object> Children { get; set; } = default!;

	public IdxFile IdxFile { get; set; } = default!;
}
