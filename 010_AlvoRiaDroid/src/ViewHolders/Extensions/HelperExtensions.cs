/*
 * Extension methods that every view holder here uses to inflate its row and fill its views. The
 * icon binders turn a drawable name into a resource id with Resources.GetIdentifier in the view's
 * own package. The other helpers show or hide a view according to its text or flag, dim views at
 * half alpha when disabled, and toggle an expandable description.
 */
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Chip;
using System;

namespace AlvoRia.Droid.ViewHolders.Extensions
{
    public static class HelperExtensions
    {
        public static Android.Views.View InflateView(this Android.Views.ViewGroup viewGroup, int resourceId)
        {
            // Passing the parent with attachToRoot false gives the inflated view layout parameters
            // that fit the parent without adding it. RecyclerView attaches the row itself.
            return Android.Views.LayoutInflater.From(viewGroup.Context).Inflate(resourceId, viewGroup, false);
        }

        /// <summary>
        /// A null or empty text hides the view and leaves its old text in place. Any other text
        /// shows the view and sets the text. The view is returned so calls can be chained.
        /// </summary>
        public static Android.Widget.TextView BindTextGoneOnNull(this Android.Widget.TextView textView, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                textView.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                textView.Visibility = Android.Views.ViewStates.Visible;
                textView.Text = text;
            }

            return textView;
        }

        /// <summary>
        /// Only toggles visibility according to the string; it sets no image.
        /// </summary>
        public static Android.Widget.ImageView BindIconGoneOnNull(this Android.Widget.ImageView imageView, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                imageView.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                imageView.Visibility = Android.Views.ViewStates.Visible;
            }

            return imageView;
        }

        /// <summary>
        /// getIconFunc is invoked only when hasIcon is true, so the icon name is not computed for a
        /// hidden view.
        /// </summary>
        public static Android.Widget.ImageView BindIcon(this Android.Widget.ImageView imageView, bool hasIcon, System.Func<string> getIconFunc)
        {
            if (hasIcon == false)
            {
                imageView.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                imageView.Visibility = Android.Views.ViewStates.Visible;
                var context = imageView.Context;
                int resId =
                    context.Resources.GetIdentifier(getIconFunc.Invoke(), "drawable", context.PackageName);
                imageView.SetImageResource(resId);
            }

            return imageView;
        }

        /// <summary>
        /// Takes a drawable name, not an id. A null or empty name hides the view; any other name
        /// shows it and resolves the name in the app's package.
        /// </summary>
        public static Android.Widget.ImageView BindIcon(this Android.Widget.ImageView imageView, string icon)
        {
            if (string.IsNullOrEmpty(icon))
            {
                imageView.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                imageView.Visibility = Android.Views.ViewStates.Visible;
                var context = imageView.Context;
                
                int resId = context.Resources.GetIdentifier(icon, "drawable", context.PackageName);
                imageView.SetImageResource(resId);
            }
            return imageView;
        }

        /// <summary>
        /// Unlike the ImageView overloads, an empty name here throws ArgumentNullException as well
        /// as a null one, and the chip's visibility is never changed.
        /// </summary>
        public static Chip BindIcon(this Chip chip, string icon)
        {
            if (string.IsNullOrEmpty(icon))
            {
                throw new ArgumentNullException(nameof(icon));
            }
            else
            {
                var context = chip.Context;

                int resId = context.Resources.GetIdentifier(icon, "drawable", context.PackageName);
                chip.SetChipIconResource(resId);
            }
            return chip;
        }

        /// <summary>
        /// Disabled views draw at half alpha. The view is clickable and focusable only when both
        /// flags are true, so clickable true with enabled false makes it neither.
        /// </summary>
        public static Android.Views.View BindBackgroundEnabled(this Android.Views.View view, bool clickable, bool enabled)
        {
            view.Alpha = enabled ? 1f : .5f;
            view.Clickable = clickable && enabled;
            view.Focusable = clickable && enabled;
            return view;
        }

        /// <summary>
        /// Walks the whole view tree below ItemView and dims only the leaf views. ViewGroups are
        /// recursed into but keep their own alpha, so if they were dimmed elsewhere the two
        /// dimmings combine.
        /// </summary>
        public static RecyclerView.ViewHolder BindAllChildrenEnabled(this RecyclerView.ViewHolder viewHolder, bool enabled)
        {
            void BindView(Android.Views.View view)
            {
                if (view is Android.Views.ViewGroup viewGroup)
                {
                    for(int i = 0; i < viewGroup.ChildCount; i++)
                    {
                        BindView(viewGroup.GetChildAt(i));
                    }
                    return;
                }

                view.Alpha = enabled ? 1f : .5f;
            }

            BindView(viewHolder.ItemView);

            return viewHolder;
        }

        /// <summary>
        /// Toggles the description: a Gone description is shown and the image switches to
        /// ic_expand, while a Visible or Invisible one becomes Gone and the image switches to
        /// ic_collapsed.
        /// </summary>
        public static Android.Widget.ImageView ExpandTextView(this Android.Widget.ImageView dependentView, Android.Widget.TextView descriptionView)
        {
            if (descriptionView.Visibility == Android.Views.ViewStates.Gone)
            {
                descriptionView.Visibility = Android.Views.ViewStates.Visible;
                dependentView.SetImageResource(Resource.Drawable.ic_expand);
            }
            else
            {
                descriptionView.Visibility = Android.Views.ViewStates.Gone;
                dependentView.SetImageResource(Resource.Drawable.ic_collapsed);
            }
            return dependentView;
        }
    }
}
