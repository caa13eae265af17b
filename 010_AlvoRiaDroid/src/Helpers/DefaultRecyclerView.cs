/*
 * Extends RecyclerView so that a separate placeholder view replaces the list whenever the attached
 * adapter has no items. SetDefaultViewElements stores the placeholder, and SetAdapter hands it and
 * the adapter to a nested data observer, so SetDefaultViewElements must run before SetAdapter for
 * the switch to work. The observer rechecks the item count after full changes, insertions and
 * removals, and it flips the placeholder's and the list's visibility as a pair.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace AlvoRia.Droid.Helpers
{
    public class DefaultRecyclerView : RecyclerView
    {
        View defaultView;
        AdapterDataObserver emptyObserver;

        public DefaultRecyclerView(Context context) : base(context)
        {
        }

        public DefaultRecyclerView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DefaultRecyclerView(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected DefaultRecyclerView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void SetAdapter(Adapter adapter)
        {
            // The observer copies the current defaultView reference, so it never sees a
            // placeholder set after this call.
            emptyObserver = new MyDataObserver(this, adapter, defaultView);

            base.SetAdapter(adapter);
            adapter?.RegisterAdapterDataObserver(emptyObserver);
            // Registering an observer fires no callback, so this call sets the starting visibility
            // from the adapter's present count; with a null adapter it changes nothing.
            emptyObserver.OnChanged();
        }

        public void SetDefaultViewElements(View defaultView)
        {
            this.defaultView = defaultView;
        }

        class MyDataObserver : AdapterDataObserver
        {
            private DefaultRecyclerView defaultRecyclerView;
            private Adapter adapter;
            private View defaultView;

            public MyDataObserver(DefaultRecyclerView defaultRecyclerView, Adapter adapter, View defaultView)
            {
                this.defaultRecyclerView = defaultRecyclerView;
                this.adapter = adapter;
                this.defaultView = defaultView;
            }

            public override void OnChanged()
            {
                ToggleDefaultViewVisibility();
            }

            public override void OnItemRangeInserted(int positionStart, int itemCount)
            {
                ToggleDefaultViewVisibility();
            }

            public override void OnItemRangeRemoved(int positionStart, int itemCount)
            {
                ToggleDefaultViewVisibility();
            }

            /// <summary>
            /// Does nothing until both an adapter and a placeholder were supplied, so neither view
            /// is touched in that state.
            /// </summary>
            private void ToggleDefaultViewVisibility()
            {
                if (adapter is not null
                    && defaultView is not null)
                {
                    // For example, removing the last of three items leaves ItemCount at 0, which
                    // hides the list and shows the placeholder; one later insertion reverses both.
                    if (adapter.ItemCount == 0)
                    {
                        defaultView.Visibility = ViewStates.Visible;
                        defaultRecyclerView.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        defaultView.Visibility = ViewStates.Gone;
                        defaultRecyclerView.Visibility = ViewStates.Visible;
                    }
                }
            }
        }
    }
}
