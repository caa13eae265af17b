/*
 * Bundles the model, recycled view, context, inflater, parent and position that the static Inflate
 * methods of the list cells unpack by casting.
 */
using System;
using Android.Views;
using Android.Content;
using Android.Runtime;

namespace AlvoRia.Droid.ListCells
{
	[Preserve(AllMembers = true)]
	public class ListCellInflationArgs
	{
		public object Model { get; set; }

		public View View { get; set; }

		public Context Context { get; set; }

		public LayoutInflater Inflater { get; set; }

		public ViewGroup Parent { get; set; }

		public int Position { get; set; }

		public Action<int> ClickListener { get; set; }
	}
}
