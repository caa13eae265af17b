// Stand-in for the Acr.UserDialogs package (interface, config and result types), which no registry
// serves here. Only the types and members that the app uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        IDisposable ActionSheet(ActionSheetConfig config);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig cfg);
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public enum InputType
    {
        Default,
        EmailAddress,
        Number,
        Phone,
        Password
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public class PromptTextChangedArgs
    {
        public string Value { get; set; }
        public bool IsValid { get; set; } = true;
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public bool IsCancellable { get; set; } = true;
        public InputType InputType { get; set; } = InputType.Default;
        public Action<PromptTextChangedArgs> OnTextChanged { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string icon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = icon;
        }

        public string Text { get; set; }
        public Action Action { get; set; }
        public string ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
        public ActionSheetOption Cancel { get; set; }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action, icon);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }
    }

    public class ToastAction
    {
        public string Icon { get; set; }
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public ToastAction Action { get; set; }
        public Color? BackgroundColor { get; set; }
        public Color? MessageTextColor { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
    }
}
