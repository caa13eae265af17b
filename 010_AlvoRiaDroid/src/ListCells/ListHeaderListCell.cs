/*
 * Renders a section header row with its text upper-cased and reports every header as disabled, so
 * the list treats headers as non-clickable.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

using AlvoRia.ViewModels.Controls;
using Android.Runtime;

namespace AlvoRia.Droid.ListCells
{
	[Preserve(AllMembers = true)]
	internal class ListHeaderListCell
	{
		public static View Inflate(ListCellInflationArgs args)
		{
			var header = (ListHeader)args.Model;
			var convertView = (View)args.View;
			var context = (Context)args.Context;
			var inflater = (LayoutInflater)args.Inflater;
			var parent = (ViewGroup)args.Parent;

			// The parent supplies layout params without the view being attached, and args.View is
			// not reused.
			convertView = inflater.Inflate(Resource.Layout.headerlistcell_view, parent, false);

			((TextView)convertView.FindViewById(Resource.Id.headerlistcell_label)).Text = header.Text.ToUpper();

			return convertView;
		}

		public static bool IsEnabled(ListHeader header)
		{
			return false;
		}
	}
}
