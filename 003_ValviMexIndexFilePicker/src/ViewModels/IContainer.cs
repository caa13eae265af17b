/*
 * Common shape of nodes that hold child folder and file view models.
 */
using System.Collections.Generic;

namespace ValviMex.IndexFilePicker.ViewModels;

public interface IContainer
{
	IReadOnlyList<object> Children { get; }
}
