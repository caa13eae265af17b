/*
 * Turns a deserialized IdxFile into a tree of view models, recursing through folders and linking
 * each node to its parent container. BuildViewModels stores the click callbacks in fields, and the
 * folder and file builders copy them onto each node. Calling those builders directly before
 * BuildViewModels therefore leaves the callbacks null.
 */
using ValviMex.IndexFilePicker.Models.Serializables;
using ValviMex.IndexFilePicker.ViewModels;
using System;
using System.Collections.Generic;

namespace ValviMex.IndexFilePicker;

public class ViewModelBuilder
{
	/// <summary>
	/// Set on each BuildViewModels call; a later call replaces them for nodes built afterwards.
	/// </summary>
	private Action<FileViewModel>? onFileClick;
	private Action<FolderViewModel>? onFolderClick;
	private Action<FileViewModel>? onFileLongClick;

	public IdxFileViewModel BuildViewModels(IdxFile idxFile, Action<FileViewModel> onFileClick, Action<FileViewModel>? onFileLongClick, Action<FolderViewModel>? onFolderClick)
	{
		this.onFileClick = onFileClick;
		this.onFolderClick = onFolderClick;
		this.onFileLongClick = onFileLongClick;

		var viewModel = new IdxFileViewModel();

		var children = new List<object>();

		// Items that are neither Folder nor File are skipped.
		foreach (var child in idxFile.Items)
		{
			if (child is Folder folder)
			{
				children.Add(BuildFolderViewModel(folder, viewModel));
			}
			else if (child is File file)
			{
				children.Add(BuildFileViewModel(file, viewModel));
			}
		}

		// Children are assigned after the loop, so while child nodes are built their parent's
		// Children is still unset.
		viewModel.Children = children;
		viewModel.IdxFile = idxFile;
		return viewModel;
	}

	public FolderViewModel BuildFolderViewModel(Folder folder, IContainer parent)
	{
		var vm = new FolderViewModel
		{
			Name = folder.Name,
			Parent = parent,
			Folder = folder,
			OnClicked = onFolderClick
		};
		var children = new List<object>();

		foreach (var child in folder.Items)
		{
			if (child is Folder childrenFolder)
			{
				children.Add(BuildFolderViewModel(childrenFolder, vm));
			}
			else if (child is File file)
			{
				children.Add(BuildFileViewModel(file, vm));
			}
		}
		vm.Children = children;
		return vm;
	}

	public FileViewModel BuildFileViewModel(File file, IContainer parent)
	{
		var vm = new FileViewModel
		{
			Name = file.Name,
			File = file,
			Parent = parent,
			OnClicked = onFileClick,
			OnLongClicked = onFileLongClick
		};

		return vm;
	}
}
