using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ValviMex.Localization;
using AlvoRia.Services.ModeHandler;

namespace AlvoRia.ViewModels.Extensions.PasswordPrompt
{
    public class PasswordPromptResult
    {
        /// <summary>
        /// True when the device accepted the password the user gave.
        /// </summary>
        public bool Success { get; set; }
        public LoginResult LoginResult { get; set; }
    }

    public static class PasswordPromptExtensions
    {
        /// <summary>
        /// Asks the user for the device's password and logs in with it; a cancelled prompt is no
        /// success.
        /// </summary>
        public static async Task<PasswordPromptResult> EnterPasswordProtectedMode(this object caller, ILoginModeService loginModeService, ILocalizer localizer, IUserDialogs userDialogs)
        {
            var prompt = await userDialogs.PromptAsync(new PromptConfig
            {
                Title = localizer["PASSWORD_REQUIRED_TITLE"],
                Placeholder = localizer["PASSWORD"],
                InputType = InputType.Password,
                OkText = localizer["OK"],
                CancelText = localizer["CANCEL"]
            });
            if (!prompt.Ok)
            {
                return new PasswordPromptResult();
            }

            var loginResult = await loginModeService.EnterLoginMode(prompt.Text, CancellationToken.None);
            if (loginResult != LoginResult.Ok)
            {
                await userDialogs.AlertAsync(localizer["INVALID_PASSWORD"]);
            }
            return new PasswordPromptResult { Success = loginResult == LoginResult.Ok, LoginResult = loginResult };
        }
    }
}
