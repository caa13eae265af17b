/*
 * Declares capturing a screenshot, which returns a string, or saving one to the photo library,
 * which returns a success bool.
 */
using System.Threading.Tasks;

namespace AlvoRia.Services.Screenshot
{
    public interface IScreenshotService
    {
        Task<string> CaptureScreenshot();

        Task<bool> CaptureScreenshotToPhotoLib();
    }
}
