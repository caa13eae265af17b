// Stand-in for Android's Android.Views, Android.Views.InputMethods and Android.Text namespaces
// (Mono.Android), which can't run here: views are a plain object tree with no drawing, measuring or
// touch input; the LayoutInflater builds that tree from the app's Resources/layout/*.xml files and
// the MenuInflater reads Resources/menu/*.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Views here only keep the state that code sets or that the layout and menu XML supplies, and
    /// they report it back. Nothing is drawn, measured or laid out.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        FillHorizontal = 7,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        FillVertical = 112,
        Fill = 119,
        Start = 8388611,
        End = 8388613,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }

    public interface IViewParent : IJavaObject
    {
    }

    public class View : Java.Lang.Object
    {
        private IOnClickListener clickListener;
        private ClickImplementor clickImplementor;
        private IOnLongClickListener longClickListener;
        private LongClickImplementor longClickImplementor;
        private ViewStates visibility = ViewStates.Visible;
        private bool enabled = true;

        public View(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// Only id, visibility, enabled, clickable and tag are read from the attributes. Android's
        /// View also applies padding, background, alpha, focusable and the rest.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            if (attrs == null)
            {
                return;
            }

            var id = Attr.Android(attrs, "id");
            if (id != null)
            {
                Id = ResourceFiles.ResolveReference(id);
            }

            switch (Attr.Android(attrs, "visibility"))
            {
                case "invisible":
                    visibility = ViewStates.Invisible;
                    break;
                case "gone":
                    visibility = ViewStates.Gone;
                    break;
            }

            enabled = Attr.Bool(Attr.Android(attrs, "enabled"), true);
            Clickable = Attr.Bool(Attr.Android(attrs, "clickable"), Clickable);
            var tag = Attr.Android(attrs, "tag");
            if (tag != null)
            {
                Tag = ResourceFiles.ResolveText(tag);
            }
        }

        /// <summary>
        /// defStyleAttr and defStyleRes are ignored here, so no default style is applied, unlike
        /// Android.
        /// </summary>
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; }
        /// <summary>
        /// An unset id stays 0 here, while Android's getId gives NO_ID (-1). That is why id 0 is
        /// treated as "no id" when searching the tree.
        /// </summary>
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public float Alpha { get; set; } = 1f;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        /// <summary>The background colour set by SetBackgroundColor, as ARGB.</summary>
        internal int? BackgroundColor { get; private set; }

        public virtual ViewStates Visibility
        {
            get => visibility;
            set => visibility = value;
        }

        public virtual bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        /// <summary>True when this view and all its parents are visible.</summary>
        public bool IsShown
        {
            get
            {
                for (View view = this; view != null; view = view.Parent as View)
                {
                    if (view.Visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public View RootView
        {
            get
            {
                var view = this;
                while (view.Parent is View parent)
                {
                    view = parent;
                }

                return view;
            }
        }

        public event EventHandler Click
        {
            add
            {
                // As in Xamarin, the first handler installs a listener in place of any other one.
                if (clickImplementor == null)
                {
                    clickImplementor = new ClickImplementor();
                    SetOnClickListener(clickImplementor);
                }

                clickImplementor.Handler += value;
            }
            remove
            {
                if (clickImplementor != null)
                {
                    clickImplementor.Handler -= value;
                }
            }
        }

        public event EventHandler<LongClickEventArgs> LongClick
        {
            add
            {
                if (longClickImplementor == null)
                {
                    longClickImplementor = new LongClickImplementor();
                    SetOnLongClickListener(longClickImplementor);
                }

                longClickImplementor.Handler += value;
            }
            remove
            {
                if (longClickImplementor != null)
                {
                    longClickImplementor.Handler -= value;
                }
            }
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            if (l != clickImplementor)
            {
                clickImplementor = null;
            }

            clickListener = l;
            if (l != null)
            {
                Clickable = true;
            }
        }

        public void SetOnLongClickListener(IOnLongClickListener l)
        {
            if (l != longClickImplementor)
            {
                longClickImplementor = null;
            }

            longClickListener = l;
            if (l != null)
            {
                LongClickable = true;
            }
        }

        internal bool HasClickListener => clickListener != null;

        public virtual bool PerformClick()
        {
            if (clickListener == null)
            {
                return false;
            }

            clickListener.OnClick(this);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            return longClickListener != null && longClickListener.OnLongClick(this);
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public virtual void SetBackgroundColor(Color color)
        {
            BackgroundColor = color.ToArgb();
        }

        /// <summary>
        /// Empty in this stub. Android sets the drawable as the background.
        /// </summary>
        public virtual void SetBackgroundResource(int resid)
        {
        }

        /// <summary>
        /// Empty in this stub. Android renders the view onto the canvas.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
        }

        /// <summary>
        /// Empty in this stub. Android schedules a redraw.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// Empty in this stub. Android schedules a measure and layout pass.
        /// </summary>
        public void RequestLayout()
        {
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);

        public View FindViewById(int id) => FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => id != 0 && Id == id ? this : null;

        /// <summary>Inflates a layout into root (attached), or alone when root is null.</summary>
        public static View Inflate(Context context, int resource, ViewGroup root)
        {
            return LayoutInflater.From(context).Inflate(resource, root);
        }

        public override string ToString()
        {
            var name = Id == 0 ? null : ResourceIdMap.GetName(Id);
            return GetType().Name + (name == null ? string.Empty : "#" + name);
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener : IJavaObject
        {
            bool OnLongClick(View v);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        private sealed class ClickImplementor : Java.Lang.Object, IOnClickListener
        {
            public event EventHandler Handler;

            public void OnClick(View v) => Handler?.Invoke(v, EventArgs.Empty);
        }

        private sealed class LongClickImplementor : Java.Lang.Object, IOnLongClickListener
        {
            public event EventHandler<LongClickEventArgs> Handler;

            public bool OnLongClick(View v)
            {
                var args = new LongClickEventArgs(true);
                Handler?.Invoke(v, args);
                return args.Handled;
            }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public int IndexOfChild(View child) => children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1, null);

        public virtual void AddView(View child, int index) => AddView(child, index, null);

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }

            child.LayoutParameters = @params ?? child.LayoutParameters ?? GenerateDefaultLayoutParams();
            child.Parent = this;
            // An index past the end appends here. Android throws IndexOutOfBoundsException for an
            // index above the child count.
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public virtual void RemoveViewAt(int index) => RemoveView(GetChildAt(index));

        public virtual void RemoveAllViews()
        {
            foreach (var child in children)
            {
                child.Parent = null;
            }

            children.Clear();
        }

        /// <summary>
        /// This stub returns MarginLayoutParams, unlike Android's base ViewGroup, which returns
        /// plain LayoutParams.
        /// </summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new MarginLayoutParams(Context, attrs);

        /// <summary>
        /// Android's base ViewGroup returns plain LayoutParams here, not MarginLayoutParams.
        /// </summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View FindViewTraversal(int id)
        {
            if (id != 0 && Id == id)
            {
                return this;
            }

            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            /// <summary>
            /// A missing layout_width or layout_height falls back to WrapContent here. Android
            /// throws a RuntimeException asking for the attribute.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs)
            {
                Width = Attr.Dimension(Attr.Android(attrs, "layout_width"), WrapContent);
                Height = Attr.Dimension(Attr.Android(attrs, "layout_height"), WrapContent);
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                var all = Attr.Dimension(Attr.Android(attrs, "layout_margin"), 0);
                LeftMargin = Attr.Dimension(Attr.Android(attrs, "layout_marginLeft"), all);
                TopMargin = Attr.Dimension(Attr.Android(attrs, "layout_marginTop"), all);
                RightMargin = Attr.Dimension(Attr.Android(attrs, "layout_marginRight"), all);
                BottomMargin = Attr.Dimension(Attr.Android(attrs, "layout_marginBottom"), all);
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    /// <summary>A window: the decor view that holds an activity's or a dialog's content.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(View decorView)
        {
            DecorView = decorView;
        }

        public View DecorView { get; }

        /// <summary>The size last asked for with SetLayout (width, height).</summary>
        internal (int Width, int Height)? Layout { get; private set; }

        /// <summary>
        /// Only records the size. Android updates the window's layout attributes.
        /// </summary>
        public void SetLayout(int width, int height)
        {
            Layout = (width, height);
        }

        /// <summary>
        /// The mode is ignored here, unlike Android, which stores it on the window.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            return Inflater.Inflate(Context, ResourceFiles.Layout(resource), root, attachToRoot);
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var target = menu as Menu ?? throw new ArgumentException("Only menus made by the host can be inflated into.", nameof(menu));
            foreach (var element in ResourceFiles.Menu(menuRes).Elements())
            {
                InflateElement(element, target, 0);
            }
        }

        private void InflateElement(XElement element, Menu menu, int groupId)
        {
            var attrs = new XmlAttributeSet(element);
            switch (element.Name.LocalName)
            {
                case "group":
                    var group = ResourceFiles.ResolveReference(Attr.Android(attrs, "id"));
                    foreach (var child in element.Elements())
                    {
                        InflateElement(child, menu, group);
                    }

                    break;

                // Child elements of an item are not read, so a nested menu inside an item is
                // dropped. Android builds a submenu from it.
                case "item":
                    var item = new MenuItem(menu, groupId, ResourceFiles.ResolveReference(Attr.Android(attrs, "id")),
                        ResourceFiles.ResolveText(Attr.Android(attrs, "title")) ?? string.Empty);
                    item.SetVisible(Attr.Bool(Attr.Android(attrs, "visible"), true));
                    item.SetEnabled(Attr.Bool(Attr.Android(attrs, "enabled"), true));
                    item.SetCheckable(Attr.Bool(Attr.Android(attrs, "checkable"), false));
                    item.SetChecked(Attr.Bool(Attr.Android(attrs, "checked"), false));
                    var icon = Attr.Android(attrs, "icon");
                    if (icon != null)
                    {
                        item.SetIcon(ResourceFiles.ResolveReference(icon));
                    }

                    var actionLayout = Attr.App(attrs, "actionLayout") ?? Attr.Android(attrs, "actionLayout");
                    if (actionLayout != null)
                    {
                        item.SetActionView(LayoutInflater.From(Context).Inflate(ResourceFiles.ResolveReference(actionLayout), null));
                    }

                    menu.AddItem(item);
                    break;
            }
        }
    }

    public interface IMenu : IJavaObject
    {
        bool HasVisibleItems { get; }
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        void RemoveItem(int id);
        void Clear();
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        View ActionView { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsCheckable { get; }
        bool IsChecked { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetActionView(View view);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetIcon(int iconRes);
    }

    /// <summary>The menu the host hands to OnCreateOptionsMenu and that BottomNavigationView holds.</summary>
    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> items = new List<MenuItem>();

        public event EventHandler Changed;

        public bool HasVisibleItems => items.Any(i => i.IsVisible);

        public IReadOnlyList<MenuItem> Items => items;

        public int Size() => items.Count;

        public IMenuItem GetItem(int index) => items[index];

        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        /// <summary>
        /// The order argument is ignored, and items stay in insertion order. Android sorts items by
        /// order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(this, groupId, itemId, title);
            AddItem(item);
            return item;
        }

        internal void AddItem(MenuItem item)
        {
            items.Add(item);
            OnChanged();
        }

        public void RemoveItem(int id)
        {
            items.RemoveAll(i => i.ItemId == id);
            OnChanged();
        }

        public void Clear()
        {
            items.Clear();
            OnChanged();
        }

        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Menu menu;

        public MenuItem(Menu menu, int groupId, int itemId, string title)
        {
            this.menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            TitleFormatted = new Java.Lang.CharSequence(title);
        }

        public int ItemId { get; }
        public int GroupId { get; }
        public Java.Lang.ICharSequence TitleFormatted { get; private set; }
        public View ActionView { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsCheckable { get; private set; }
        public bool IsChecked { get; private set; }
        public int IconRes { get; private set; }

        public IMenuItem SetTitle(string title)
        {
            TitleFormatted = new Java.Lang.CharSequence(title);
            menu.OnChanged();
            return this;
        }

        public IMenuItem SetActionView(View view)
        {
            ActionView = view;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetCheckable(bool checkable)
        {
            IsCheckable = checkable;
            return this;
        }

        public IMenuItem SetChecked(bool @checked)
        {
            IsChecked = @checked;
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            IconRes = iconRes;
            return this;
        }

        public override string ToString() => TitleFormatted.ToString();
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}
