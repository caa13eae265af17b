/*
 * One file node in the view tree, holding its model, its containing node and optional click and
 * long-click handlers.
 */
using ValviMex.IndexFilePicker.Models.Serializables;
using System;

namespace ValviMex.IndexFilePicker.ViewModels;

public class FileViewModel
{
	public string Name { get; set; } = default!;

	public IContainer? Parent { get; set; }

	public File File { get; set; } = default!;

	public Action<FileViewModel>? OnClicked { get; set; }
	public Action<FileViewModel>? OnLongClicked { get; set; }
}
