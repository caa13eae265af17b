// Stand-in for Android's Android.Widget namespace (Mono.Android), which can't run here: widgets
// keep their text, hint, checked state, image resource and progress, and raise their events when
// the app or the host (a tap, typing) changes them; nothing is drawn.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class TextView : View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Only text, hint, inputType and imeOptions are read from the attributes, while
            // Android's TextView also applies its other attributes and its style.
            text = ResourceFiles.ResolveText(Attr.Android(attrs, "text")) ?? string.Empty;
            Hint = ResourceFiles.ResolveText(Attr.Android(attrs, "hint"));
            IsPassword = Attr.Android(attrs, "inputType")?.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0;
            // Only these five bare values are recognized. actionPrevious, or a combination such as
            // actionDone|flagNoExtractUi, leaves ImeNull, whereas Android parses every action and
            // flag.
            switch (Attr.Android(attrs, "imeOptions"))
            {
                case "actionDone":
                    ImeOptions = ImeAction.Done;
                    break;
                case "actionNext":
                    ImeOptions = ImeAction.Next;
                    break;
                case "actionGo":
                    ImeOptions = ImeAction.Go;
                    break;
                case "actionSearch":
                    ImeOptions = ImeAction.Search;
                    break;
                case "actionSend":
                    ImeOptions = ImeAction.Send;
                    break;
            }
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before.Length, text.Length));
            }
        }

        public string Hint { get; set; }

        public ImeAction ImeOptions { get; set; } = ImeAction.ImeNull;

        /// <summary>
        /// Starts as opaque black, while Android's default text colour comes from the theme.
        /// </summary>
        public int CurrentTextColor { get; private set; } = Color.Black.ToArgb();

        /// <summary>True for a password field (inputType textPassword).</summary>
        internal bool IsPassword { get; set; }

        public void SetText(int resid) => Text = Context.Resources.GetString(resid);

        public virtual void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();

        /// <summary>Sends the keyboard's action key (e.g. Done) to the EditorAction handlers.</summary>
        public virtual bool OnEditorAction(ImeAction actionCode)
        {
            // Android's onEditorAction returns nothing and, when no listener handles the action,
            // runs default handling such as moving focus on Next. Here the result is the handlers'
            // Handled flag (false when there is no handler), and nothing else follows.
            var args = new EditorActionEventArgs(true, actionCode, null);
            var handler = EditorAction;
            if (handler == null)
            {
                return false;
            }

            handler(this, args);
            return args.Handled;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Clickable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = Attr.Bool(Attr.Android(attrs, "clickable"), true);
        }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        private bool isChecked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            isChecked = Attr.Bool(Attr.Android(attrs, "checked"), false);
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }

                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        /// <summary>Whether a tap toggles the checked state (false for a Material action chip).</summary>
        internal virtual bool TogglesOnClick => true;

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            if (TogglesOnClick)
            {
                Toggle();
            }

            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var src = Attr.Android(attrs, "src") ?? Attr.App(attrs, "srcCompat");
            if (src != null && src.StartsWith("@", StringComparison.Ordinal))
            {
                ImageResource = ResourceFiles.ResolveReference(src);
            }
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Drawable Drawable { get; private set; }

        /// <summary>The drawable resource last set (0 for none).</summary>
        internal int ImageResource { get; private set; }

        public virtual void SetImageResource(int resId)
        {
            // Drawable is cleared, not loaded from the resource, so it reads null afterwards,
            // while Android's getDrawable returns the drawable built from the resource.
            ImageResource = resId;
            Drawable = null;
        }

        public virtual void SetImageDrawable(Drawable drawable)
        {
            ImageResource = 0;
            Drawable = drawable;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Attr.Android(attrs, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Orientation Orientation { get; set; }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                // Only layout_weight is read, so Gravity stays -1, whereas Android's
                // LinearLayout.LayoutParams also reads layout_gravity.
                Weight = float.TryParse(Attr.Android(attrs, "layout_weight"), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var weight) ? weight : 0f;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public float Weight { get; set; }
            public int Gravity { get; set; } = -1;
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                Gravity = GravityParser.Parse(Attr.Android(attrs, "layout_gravity"));
            }

            public int Gravity { get; set; } = -1;
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        private int progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Max = Attr.Int(Attr.Android(attrs, "max"), 100);
            // Kept as given, even above max or below 0, where Android clamps it.
            progress = Attr.Int(Attr.Android(attrs, "progress"), 0);
            // Without an indeterminate attribute, the bar is indeterminate exactly when no max
            // attribute is given; Android takes that default from the view's style instead.
            Indeterminate = Attr.Bool(Attr.Android(attrs, "indeterminate"), Attr.Android(attrs, "max") == null);
        }

        /// <summary>
        /// Setting Max does not lower a progress above it, unlike Android's setMax.
        /// </summary>
        public int Max { get; set; } = 100;

        public bool Indeterminate { get; set; }

        public virtual int Progress
        {
            get => progress;
            set => SetProgressInternal(value, false);
        }

        internal virtual void SetProgressInternal(int value, bool fromUser)
        {
            // Clamps, so 150 with Max 100 gives 100 and -5 gives 0. Android ignores setProgress
            // while the bar is indeterminate; this stub does not.
            progress = Math.Max(0, Math.Min(Max, value));
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context)
        {
            Clickable = true;
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
            Indeterminate = false;
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        internal override void SetProgressInternal(int value, bool fromUser)
        {
            var before = Progress;
            base.SetProgressInternal(value, fromUser);
            if (Progress != before)
            {
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
            }
        }

        /// <summary>The user dragging the bar to a value: start, change, stop.</summary>
        internal void Drag(int value)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            SetProgressInternal(value, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(Context context, string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; }
        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context, context.Resources.GetString(resId), duration);

        public void Show() => AndroidHost.RecordToast(Text);

        /// <summary>
        /// Does nothing, and Show has already recorded the text; on Android it hides the toast or
        /// keeps it from showing.
        /// </summary>
        public void Cancel()
        {
        }
    }

    internal static class GravityParser
    {
        public static int Parse(string value)
        {
            if (value == null)
            {
                return -1;
            }

            var result = 0;
            // Tokens other than the nine below, such as fill or clip_vertical, add nothing, though
            // Android accepts them. An empty string gives 0.
            foreach (var part in value.Split('|'))
            {
                switch (part.Trim())
                {
                    case "top": result |= (int)GravityFlags.Top; break;
                    case "bottom": result |= (int)GravityFlags.Bottom; break;
                    case "left": result |= (int)GravityFlags.Left; break;
                    case "right": result |= (int)GravityFlags.Right; break;
                    case "start": result |= (int)GravityFlags.Start; break;
                    case "end": result |= (int)GravityFlags.End; break;
                    case "center": result |= (int)GravityFlags.Center; break;
                    case "center_vertical": result |= (int)GravityFlags.CenterVertical; break;
                    case "center_horizontal": result |= (int)GravityFlags.CenterHorizontal; break;
                }
            }

            return result;
        }
    }
}

namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object
    {
    }
}
