/*
 * Builds the list row for an ImageButton model: a label, optional details and icon, and a
 * background tint that marks disabled or important entries. IsEnabled tells the list whether the
 * row can be tapped.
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

using Android.Graphics;
using Android.Runtime;

namespace AlvoRia.Droid.ListCells
{
	[Preserve(AllMembers = true)]
	internal class ImageButtonListCell
	{
		public static View Inflate(ListCellInflationArgs args)
		{
			var imageButton = (ImageButton)args.Model;
			var convertView = (View)args.View;
			var context = (Context)args.Context;
			var inflater = (LayoutInflater)args.Inflater;
			var parent = (ViewGroup)args.Parent;

			// A fresh view is inflated on every call, and the incoming args.View is overwritten
			// rather than reused.
			convertView = inflater.Inflate(Resource.Layout.imagebuttonlistcell_view, parent, false);

			((TextView)convertView.FindViewById(Resource.Id.imagebuttonlistcell_label)).Text = imageButton.Header;

			if (string.IsNullOrEmpty(imageButton.Details))
			{
				((TextView)convertView.FindViewById(Resource.Id.imagebuttonlistcell_details)).Visibility = ViewStates.Gone;
			}
			else
			{
				((TextView)convertView.FindViewById(Resource.Id.imagebuttonlistcell_details)).Text = imageButton.Details;
			}

			if (imageButton.Icon == null)
			{
				((ImageView)convertView.FindViewById(Resource.Id.imagebuttonlistcell_icon)).Visibility = ViewStates.Gone;
			}
			else
			{
				// The icon's file name is looked up as a drawable resource name in the app
				// package; GetIdentifier returns 0 when no such drawable exists.
				int resId = context.Resources.GetIdentifier(imageButton.Icon.FileName, "drawable",context.PackageName);

				((ImageView)convertView.FindViewById(Resource.Id.imagebuttonlistcell_icon)).SetImageResource(resId);

			}

			// Disabled takes precedence over Important, so a disabled important button gets the
			// grey tint. Colors are #AARRGGBB, so CC is the alpha.
			if (!imageButton.Enabled)
			{
				//ghosted

				var colorString = string.Format("#{0}{1}", "CC", "C1C2C3").ToUpper();

				Color filterColor = Color.ParseColor(colorString);

				((LinearLayout)convertView.FindViewById(Resource.Id.imageButtonListCellLayout)).SetBackgroundColor(filterColor);
			}
			else if (imageButton.Important) //red
			{
				

				var colorString = string.Format("#{0}{1}", "CC", "FF8080").ToUpper();

				Color filterColor = Color.ParseColor(colorString);

				((LinearLayout)convertView.FindViewById(Resource.Id.imageButtonListCellLayout)).SetBackgroundColor(filterColor);
			}

			return convertView;
		}

		public static bool IsEnabled(ImageButton imageButton)
		{
			if (imageButton.Enabled)
			{
				return true;
			}

			return false;
		}
	}
}
