/*
 * Opens the platform share chooser to write support emails after the user confirms a localized
 * dialog. ComposeSupportEmail attaches a screenshot captured through IScreenshotService and shared
 * through a FileProvider URI, and ComposeSupportConfigEmail sends a configuration text body
 * instead. Both use the localized support address, and if building or starting the chooser throws,
 * both log the error and show a localized alert. Both are async void, so callers get no result or
 * exception back.
 */
using System;
using Android.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using Acr.UserDialogs;
using ValviMex.Localization;
using AlvoRia.Services.Email;
using Java.IO;
using ValviMex.Logging.AppCenter;
using Microsoft.Extensions.Logging;
using AlvoRia.Services.Screenshot;

namespace AlvoRia.Droid.Services;

[DependencyRegistration(typeof(IEmailService), DependencyRegistrationMethod.Singleton)]
public class EmailService : IEmailService
{
    readonly ILocalizer           localizer;
    readonly IScreenshotService   screenshotService;
    readonly IUserDialogs         userDialogs;
    readonly ILogger              logger;

    public
        EmailService(ILocalizer localizer, IScreenshotService screenshotService, IUserDialogs userDialogs,
            ILogger logger)
    {
        this.localizer          = localizer;
        this.screenshotService  = screenshotService;
        this.userDialogs        = userDialogs;
        this.logger             = logger;
    }

    /// <summary>
    /// Cancelling the confirmation dialog does nothing further.
    /// </summary>
    public async void ComposeSupportEmail()
    {
        string message = localizer["SUPPORT_EMAIL_DIALOG_MESSAGE"];
        string title   = localizer["SUPPORT_EMAIL_DIALOG_TITLE"];
        string ok      = localizer["COMPOSE_SUPPORT_EMAIL"];
        string cancel  = localizer["CANCEL"];

        if (await userDialogs.ConfirmAsync(message, title, ok, cancel))
        {
            try
            {
                string screenshotFilePath = await screenshotService.CaptureScreenshot();

                // An empty path means capture failed before a file name was built;
                // ScreenshotService has already shown its own alert, so this returns silently.
                if (!string.IsNullOrEmpty(screenshotFilePath))
                {
                    File screenshot = new (screenshotFilePath);

                    // A missing or unreadable file also ends silently, with no chooser and no
                    // alert.
                    if (!screenshot.Exists() || !screenshot.CanRead())
                    {
                        return;
                    }

                    var    activity = CrossCurrentActivity.Current.Activity;
                    // The authority is the package name plus .fileprovider and must match a
                    // FileProvider declared for the app; otherwise GetUriForFile throws and the
                    // catch shows the alert.
                    var    uri      = FileProvider.GetUriForFile(activity, activity.PackageName + ".fileprovider", screenshot);

                    // The MIME type comes from the content resolver for that URI, so the
                    // attachment is typed to match the file.
                    ShareCompat.IntentBuilder
                            .From(activity)
                            .SetType(activity.ContentResolver.GetType(uri))
                            .SetStream(uri)
                            .SetEmailTo(new string[] { localizer["SUPPORT_EMAIL_ADDRESS"] })
                            .SetChooserTitle(localizer["SUPPORT_EMAIL_HEADER"])
                            .StartChooser();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
                title   = localizer["SUPPORT_EMAIL_DIALOG_UNKNOWN_EMAIL_ERROR_TITLE"];
                message = localizer["SUPPORT_EMAIL_DIALOG_UNKNOWN_EMAIL_ERROR_MESSAGE"];
                await userDialogs.AlertAsync(message, title, localizer["OK"]);
            }
        }
    }

    /// <summary>
    /// The subject is productName, a space, then the localized configuration word, and the body is
    /// sent typed as text/html.
    /// </summary>
    public async void ComposeSupportConfigEmail(string body, string productName)
    {
        string message = localizer["SUPPORT_EMAIL_CONFIG_DIALOG_MESSAGE"];
        string title   = localizer["SUPPORT_EMAIL_CONFIG_DIALOG_TITLE"];
        string ok      = localizer["COMPOSE_SUPPORT_EMAIL"];
        string cancel  = localizer["CANCEL"];

        if (await userDialogs.ConfirmAsync(message, title, ok, cancel))
        {
            try
            {
                ShareCompat.IntentBuilder
                        .From(CrossCurrentActivity.Current.Activity)
                        .SetType("text/html")
                        .SetEmailTo(new string[] { localizer["SUPPORT_EMAIL_ADDRESS"] })
                        .SetChooserTitle(localizer["SUPPORT_EMAIL_HEADER"])
                        .SetSubject(productName + " " + localizer["CONFIGURATION"])
                        .SetText(body)
                        .StartChooser();
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
                title   = localizer["SUPPORT_EMAIL_DIALOG_UNKNOWN_EMAIL_ERROR_TITLE"];
                message = localizer["SUPPORT_EMAIL_DIALOG_UNKNOWN_EMAIL_ERROR_MESSAGE"];
                await userDialogs.AlertAsync(message, title, localizer["OK"]);
            }
        }
    }
}
