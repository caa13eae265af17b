/*
 * Extends the dialog service with an awaitable action sheet, a single-choice picker built on it,
 * and three toast styles. ActionDialog turns each button tap into the result of a
 * TaskCompletionSource. PickerDialog maps strings to options, awaits ActionDialog, and converts
 * the chosen option back to its index.
 */
using Acr.UserDialogs;
using AlvoRia.Models.Controls.ActionDialog;
using AlvoRia.Models.Controls.PickerDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.UserDialogs
{
    public static class UserDialogsExtensions
    {
        public static async Task<ActionDialogResult> ActionDialog(this IUserDialogs userDialogs, string title, List<ActionDialogOption> items, string negativeButtonText)
        {
            TaskCompletionSource<ActionDialogOption> tcs = new TaskCompletionSource<ActionDialogOption>();
            ActionSheetConfig actionSheetConfig = new ActionSheetConfig();

            if (title != null)
            {
                actionSheetConfig.Title = title;
            }

            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                CancellationToken token = cts.Token;

                ActionDialogOption negativeButton = new ActionDialogOption()
                {
                    Title = negativeButtonText
                };
                // The negative option is an object of its own, so the result can tell it apart
                // from the items by reference.
                negativeButton.Action = () => tcs.TrySetResult(negativeButton);
                actionSheetConfig.SetCancel(negativeButton.Title, negativeButton.Action);

                foreach (ActionDialogOption btn in items)
                {
                    // Each callback captures its own item, and TrySetResult means only the first
                    // tap decides the result; later taps are ignored instead of throwing.
                    actionSheetConfig.Add(btn.Title, () => tcs.TrySetResult(btn), btn.Icon);
                }

                IDisposable actionSheet = userDialogs.ActionSheet(actionSheetConfig);

                using (CancellationTokenRegistration subscriptionRegistration = token.Register(actionSheet.Dispose))
                {
                    ActionDialogOption awaitedResult = await tcs.Task;
                    // Ok is false only when the negative option was chosen.
                    return new ActionDialogResult
                    {
                        Ok = awaitedResult != negativeButton,
                        Value = awaitedResult
                    };
                }
            }
        }

        public static async Task<PickerDialogResult> PickerDialog(this IUserDialogs userDialogs, string title, IEnumerable<string> options, string negativeButtonText, int? selectedIndex)
        {
            List<ActionDialogOption> adoItems = options.Select((string opt, int i) => new ActionDialogOption()
            {
                Title = opt,
                Icon = selectedIndex.HasValue ? (selectedIndex == i ? "ic_check_box" : "ic_check_box_outline_blank") : null
            }).ToList();

            ActionDialogResult awaitResult = await userDialogs.ActionDialog(title, adoItems, negativeButtonText);

            // Index stays 0 on cancel, the same value as choosing the first item, so callers must
            // check Ok.
            int index = 0;
            if (awaitResult.Ok)
            {
                // IndexOf searches the same list instances that were passed to ActionDialog.
                index = adoItems.IndexOf(awaitResult.Value);
            }

            return new PickerDialogResult
            {
                Ok = awaitResult.Ok,
                Index = index
            };
        }

        private static void InternalToast(this IUserDialogs userDialogs, string message, string icon, System.Drawing.Color backgroundColor, System.Drawing.Color foregroundColor)
        {
            // Each toast stays on screen for three seconds and shows its icon through the toast
            // action.
            userDialogs.Toast(new ToastConfig(message)
            {
                Action = new ToastAction
                {
                    Icon = icon
                },
                BackgroundColor = backgroundColor,
                MessageTextColor = foregroundColor,
                Duration = TimeSpan.FromSeconds(3)
            });
        }

        public static void ErrorToast(this IUserDialogs userDialogs, string message)
        {
            // Opaque dark red background with white text.
            InternalToast(userDialogs, message, "ic_sentiment_very_dissatisfied", System.Drawing.Color.FromArgb(255, 140, 0, 0), System.Drawing.Color.White);
        }

        public static void SuccessToast(this IUserDialogs userDialogs, string message)
        {
            // Opaque light green background with black text.
            InternalToast(userDialogs, message, "ic_sentiment_very_satisfied", System.Drawing.Color.FromArgb(255, 102, 255, 102), System.Drawing.Color.Black);
        }

        public static void WarningToast(this IUserDialogs userDialogs, string message)
        {
            // Opaque yellow background with black text.
            InternalToast(userDialogs, message, "ic_warning", System.Drawing.Color.FromArgb(255, 255, 221, 68), System.Drawing.Color.Black);
        }
    }
}
