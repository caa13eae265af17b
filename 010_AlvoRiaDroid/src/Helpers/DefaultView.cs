/*
 * A compound layout that inflates layout_empty_recyclerview into itself and exposes its text and
 * image children, so callers can set an empty-state message and picture directly.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace AlvoRia.Droid.Helpers
{
    public class DefaultView : LinearLayout
    {
        public TextView DefaultTextView { get; set; }
        public ImageView DefaultImageView { get; set; }

        public DefaultView(Context context) : base(context)
        {
            InitViews(context);
        }

        public DefaultView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitViews(context);
        }

        public DefaultView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitViews(context);
        }

        public DefaultView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitViews(context);
        }

        /// <summary>
        /// This constructor, used when wrapping an existing Java handle, skips InitViews, so
        /// DefaultTextView and DefaultImageView stay null.
        /// </summary>
        protected DefaultView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        void InitViews(Context context)
        {
            // Passing this as root attaches the inflated children to this layout and returns it,
            // so the lookups below search this view's own children.
            View view = Inflate(context, Resource.Layout.layout_empty_recyclerview, this);

            DefaultTextView = view.FindViewById<TextView>(Resource.Id.defaultTextView);
            DefaultImageView = view.FindViewById<ImageView>(Resource.Id.defaultImageView);
        }
    }
}
