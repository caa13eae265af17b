/*
 * Renders a plain string row by placing the model text in the layout's Text1 view.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace AlvoRia.Droid.ListCells
{
	[Preserve(AllMembers = true)]
	internal class StringListCell
	{
		public static View Inflate(ListCellInflationArgs args)
		{
			var item = (string)args.Model;
			var convertView = (View)args.View;
			var context = (Context)args.Context;
			var inflater = (LayoutInflater)args.Inflater;
			var parent = (ViewGroup)args.Parent;


			// Inflating with a null root means layout params declared on the layout's root element
			// are not applied.
			convertView = inflater.Inflate(Resource.Layout.stringlistcell_view, null);

			convertView.FindViewById<TextView>(Android.Resource.Id.Text1).Text = item;

			return convertView;
		}  
	}
}
