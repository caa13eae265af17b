/*
 * A folder node: its name, model, parent container, child folder and file view models and an
 * optional click handler.
 */
using ValviMex.IndexFilePicker.Models.Serializables;
using System;
using System.Collections.Generic;

namespace ValviMex.IndexFilePicker.ViewModels;

public class FolderViewModel : IContainer
{
	public string Name { get; set; } = default!;

	public IReadOnlyList<object> Children { get; set; } = default!;

	public IContainer? Parent { get; set; }

	public Folder Folder { get; set; } = default!;

	public Action<FolderViewModel>? OnClicked { get; set; }
}
