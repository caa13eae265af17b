// Stand-in for the Acr.UserDialogs package's entry point and Android implementation, which no
// registry serves here. Every dialog is an Android.App.AlertDialog (or Toast) of the Android
// stand-in (stubs/Android), shown on the main looper over the activity in front, so the Android host
// prints it and the user's button, item or text comes back to the awaiting code.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Instance works here before any Init call, through CrossCurrentActivity, unlike the package,
    /// whose Instance throws on Android until one of the Init overloads has been called.
    /// </summary>
    public static class UserDialogs
    {
        /// <summary>Shows over CrossCurrentActivity's activity unless Init names another source.</summary>
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl(() => CrossCurrentActivity.Current.Activity);

        public static void Init(Func<Activity> topActivityFactory)
        {
            Instance = new UserDialogsImpl(topActivityFactory);
        }

        public static void Init(Application application)
        {
            CrossCurrentActivity.Current.Init(application);
            Instance = new UserDialogsImpl(() => CrossCurrentActivity.Current.Activity);
        }
    }

    public class UserDialogsImpl : IUserDialogs
    {
        /// <summary>Id of a prompt's text field (android:id/edit), so the host can type into it.</summary>
        public const int PromptEditTextId = 0x01020003;

        private readonly Func<Activity> topActivity;

        public UserDialogsImpl(Func<Activity> topActivity)
        {
            this.topActivity = topActivity;
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            return Show(b => b.SetTitle(title).SetMessage(message).SetCancelable(false).SetPositiveButton(okText ?? "Ok", null));
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = Show(b => b.SetTitle(title).SetMessage(message).SetCancelable(false)
                .SetPositiveButton(okText ?? "Ok", (s, e) => answer.TrySetResult(true)));
            return Await(answer, dialog, cancelToken);
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? "Ok", CancelText = cancelText ?? "Cancel" }, cancelToken);
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = Show(b => b.SetTitle(config.Title).SetMessage(config.Message).SetCancelable(false)
                .SetPositiveButton(config.OkText, (s, e) => answer.TrySetResult(true))
                .SetNegativeButton(config.CancelText, (s, e) => answer.TrySetResult(false)));
            return Await(answer, dialog, cancelToken);
        }

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var answer = new TaskCompletionSource<PromptResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            EditText field = null;
            var dialog = Show(b =>
            {
                field = new EditText(b.Context) { Id = PromptEditTextId, Text = config.Text ?? string.Empty, Hint = config.Placeholder };
                b.SetTitle(config.Title).SetMessage(config.Message).SetView(field).SetCancelable(false)
                    .SetPositiveButton(config.OkText, (s, e) => answer.TrySetResult(new PromptResult(true, field.Text)));
                if (config.IsCancellable)
                {
                    b.SetNegativeButton(config.CancelText, (s, e) => answer.TrySetResult(new PromptResult(false, field.Text)));
                }
            }, alert =>
            {
                if (config.OnTextChanged != null)
                {
                    var ok = alert.GetButton((int)DialogButtonType.Positive);
                    void Check()
                    {
                        var args = new PromptTextChangedArgs { Value = field.Text };
                        config.OnTextChanged(args);
                        ok.Enabled = args.IsValid;
                        if (args.Value != field.Text)
                        {
                            field.Text = args.Value;
                        }
                    }

                    field.TextChanged += (s, e) => Check();
                    Check();
                }
            });
            return Await(answer, dialog, cancelToken);
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var options = config.Options;
            var items = new string[options.Count];
            for (var i = 0; i < items.Length; i++)
            {
                // This stub turns only the two check box icons into text markers and drops any
                // other ItemIcon, unlike the package, which draws item icons as images beside the
                // text.
                items[i] = Marker(options[i].ItemIcon) + options[i].Text;
            }

            return Show(b =>
            {
                b.SetTitle(config.Title).SetCancelable(false).SetItems(items, (s, e) => options[e.Which].Action?.Invoke());
                if (config.Cancel != null)
                {
                    b.SetNegativeButton(config.Cancel.Text, (s, e) => config.Cancel.Action?.Invoke());
                }
            });
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            return new ProgressDialog(this, title, false, onCancel, cancelText, show);
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            return new ProgressDialog(this, title, true, onCancel, cancelText, show);
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            return Toast(new ToastConfig(title) { Duration = dismissTimer ?? TimeSpan.FromSeconds(2.5) });
        }

        public IDisposable Toast(ToastConfig cfg)
        {
            Android.Widget.Toast toast = null;
            RunOnUiThread(() =>
            {
                // This stub has only two lengths, so any Duration above 2.5 seconds gives Long and
                // the rest Short, and it ignores Action, BackgroundColor and MessageTextColor,
                // unlike the package, which shows a snackbar for the given Duration with those
                // colors and action.
                var length = cfg.Duration > TimeSpan.FromSeconds(2.5) ? ToastLength.Long : ToastLength.Short;
                toast = Android.Widget.Toast.MakeText(Context, cfg.Message, length);
                toast.Show();
            });
            return new Disposer(() => RunOnUiThread(() => toast?.Cancel()));
        }

        internal Context Context => (Context)topActivity?.Invoke() ?? Application.Context;

        internal static void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        /// <summary>Builds and shows an alert dialog on the UI thread; disposing dismisses it.</summary>
        internal Disposer Show(Action<AlertDialog.Builder> build, Action<AlertDialog> shown = null)
        {
            AlertDialog dialog = null;
            var dismissed = false;
            RunOnUiThread(() =>
            {
                if (dismissed)
                {
                    return;
                }

                var builder = new AlertDialog.Builder(Context);
                build(builder);
                dialog = builder.Create();
                dialog.Show();
                shown?.Invoke(dialog);
            });
            return new Disposer(() => RunOnUiThread(() =>
            {
                dismissed = true;
                dialog?.Dismiss();
            }));
        }

        private static async Task<T> Await<T>(TaskCompletionSource<T> answer, IDisposable dialog, CancellationToken? cancelToken)
        {
            using (cancelToken?.Register(() =>
            {
                dialog.Dispose();
                answer.TrySetCanceled();
            }))
            {
                return await answer.Task.ConfigureAwait(false);
            }
        }

        /// <summary>The check box icons a picker puts before its items, as text.</summary>
        private static string Marker(string icon) => icon switch
        {
            "ic_check_box" => "[x] ",
            "ic_check_box_outline_blank" => "[ ] ",
            _ => string.Empty
        };
    }

    internal sealed class Disposer : IDisposable
    {
        private Action action;

        public Disposer(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref action, null)?.Invoke();
        }
    }

    /// <summary>Loading (a spinner) or progress (a bar with percent) over the activity in front.</summary>
    internal sealed class ProgressDialog : IProgressDialog
    {
        private readonly UserDialogsImpl dialogs;
        private readonly bool determinate;
        private readonly Action onCancel;
        private readonly string cancelText;
        private AlertDialog dialog;
        private TextView titleView;
        private ProgressBar bar;
        private TextView percentView;
        private string title;
        private int percent;
        private bool disposed;

        public ProgressDialog(UserDialogsImpl dialogs, string title, bool determinate, Action onCancel, string cancelText, bool show)
        {
            this.dialogs = dialogs;
            this.title = title ?? "Loading";
            this.determinate = determinate;
            this.onCancel = onCancel;
            this.cancelText = cancelText;
            if (show)
            {
                Show();
            }
        }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                UserDialogsImpl.RunOnUiThread(Refresh);
            }
        }

        public int PercentComplete
        {
            get => percent;
            set
            {
                percent = Math.Max(0, Math.Min(100, value));
                UserDialogsImpl.RunOnUiThread(Refresh);
            }
        }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
            UserDialogsImpl.RunOnUiThread(() =>
            {
                if (disposed || !IsShowing)
                {
                    return;
                }

                if (dialog == null)
                {
                    var context = dialogs.Context;
                    var layout = new LinearLayout(context) { Orientation = Orientation.Vertical };
                    titleView = new TextView(context) { Id = Android.Resource.Id.Message };
                    bar = new ProgressBar(context) { Indeterminate = !determinate, Max = 100 };
                    layout.AddView(titleView);
                    layout.AddView(bar);
                    if (determinate)
                    {
                        percentView = new TextView(context) { Id = Android.Resource.Id.Text1 };
                        layout.AddView(percentView);
                    }

                    var builder = new AlertDialog.Builder(context).SetView(layout).SetCancelable(false);
                    if (onCancel != null)
                    {
                        builder.SetNegativeButton(cancelText ?? "Cancel", (s, e) =>
                        {
                            IsShowing = false;
                            onCancel();
                        });
                    }

                    dialog = builder.Create();
                }

                Refresh();
                dialog.Show();
            });
        }

        public void Hide()
        {
            IsShowing = false;
            UserDialogsImpl.RunOnUiThread(() => dialog?.Hide());
        }

        public void Dispose()
        {
            IsShowing = false;
            UserDialogsImpl.RunOnUiThread(() =>
            {
                disposed = true;
                dialog?.Dismiss();
            });
        }

        private void Refresh()
        {
            if (titleView == null)
            {
                return;
            }

            titleView.Text = title;
            bar.Progress = percent;
            if (percentView != null)
            {
                percentView.Text = percent + "%";
            }
        }
    }
}
