/*
 * Supplies the two storage roots used by the shared file system base class, resolved from the
 * application context on every read.
 */
using Plugin.CurrentActivity;
using AlvoRia.Services.IO;

namespace AlvoRia.Droid.Services;

[DependencyRegistration(typeof(IFileSystemService), DependencyRegistrationMethod.Transient)]
public class FileSystemService : FileSystemServiceAbstract
{
    /// <summary>
    /// The app-specific Documents folder on external storage.
    /// </summary>
    public override string RootPublic
    {
        get => CrossCurrentActivity.Current.AppContext.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments)
                                   .AbsolutePath;
    }

    public override string RootPrivate
    {
        // The app's private internal files directory.
        get => CrossCurrentActivity.Current.AppContext.FilesDir.AbsolutePath;
    }
}
