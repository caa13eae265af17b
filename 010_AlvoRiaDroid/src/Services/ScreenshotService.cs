/*
 * Captures the current activity's window as a PNG file in the screenshot folder and returns its
 * path. The decor view is drawn into a bitmap of its own size, the folder is created if needed,
 * and the image is written under a timestamped name. Failures are logged and shown to the user in
 * a localized alert instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using Android.Provider;
using Plugin.CurrentActivity;
using AlvoRia.Services.IO;
using AlvoRia.Services.Screenshot;
using Android.Graphics;
using Java.IO;
using System.IO;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using Java.Lang;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using Exception = System.Exception;

namespace AlvoRia.Droid.Services;

[DependencyRegistration(typeof(IScreenshotService), DependencyRegistrationMethod.Singleton)]
public class ScreenshotService : IScreenshotService
{
    readonly IFileSystemService         fileSystemService;
    readonly ILogger                    logger;
    readonly IUserDialogs               userDialogs;
    readonly ILocalizer                 localizer;

    public ScreenshotService(IFileSystemService         fileSystemService,
                             ILogger                    logger,
                             IUserDialogs               userDialogs,
                             ILocalizer                 localizer)
    {
        this.fileSystemService      = fileSystemService;
        this.logger                 = logger;
        this.userDialogs            = userDialogs;
        this.localizer              = localizer;
    }

    /// <summary>
    /// Returns an empty string if the failure happens before the file name is built; if opening or
    /// writing the file fails, the built path is still returned, so callers check the file itself.
    /// </summary>
    public async Task<string> CaptureScreenshot()
    {
        var fullFileName = string.Empty;

        try
        {
            var      view        = CrossCurrentActivity.Current.Activity.Window.DecorView;
            // ARGB_8888 uses 4 bytes per pixel, so a 1080 by 2400 view needs about 10.4 MB.
            var      screenShot  = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
            Canvas   canvas      = new (screenShot);
            view.Draw(canvas);

            //Directory
            Directory.CreateDirectory(fileSystemService.GetScreenshotFolderPath());

            //EncodeImageAndSave
            fullFileName = fileSystemService.GetScreenshotFolderPath() + "/Screenshot-" +
                             DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss") +
                             ".png";

            // The using declaration disposes the stream when the try block ends, which flushes the
            // PNG before the path is returned.
            using var output = new FileStream(fullFileName, FileMode.Create);
            // PNG is lossless, so Android ignores the quality value here.
            screenShot.Compress(Bitmap.CompressFormat.Png, 100, output);
        }
        catch (Exception exception)
        {
            logger.LogError(exception);
            string message      = localizer["SUPPORT_EMAIL_DIALOG_UNKNOWN_ERROR_SAVING_SCREENSHOT_MESSAGE"];
            string title        = localizer["SUPPORT_EMAIL_DIALOG_UNKNOWN_ERROR_SAVING_SCREENSHOT_TITLE"];
            await userDialogs.AlertAsync(message, title, localizer["OK"]);
        }

        return fullFileName;
    }

    public async Task<bool> CaptureScreenshotToPhotoLib()
    {
        return await Task.FromResult(true);
    }
}
