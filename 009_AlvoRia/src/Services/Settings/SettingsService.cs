/*
 * Keeps the app's preferences in a JSON file inside a folder under the file system service's
 * private root. The Preferences property loads that file once, on first access, through a Lazy
 * wrapper, and every later caller shares that one object. Changes made to it reach disk only when
 * SaveToFile is called, which serializes the same object on the main thread. A missing or
 * unreadable file, or one that deserializes to null, yields a default Preferences object rather
 * than an error.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using AlvoRia.Models.Settings;
using AlvoRia.Services.IO;
using System;
using System.IO;
using Xamarin.Essentials.Interfaces;

namespace AlvoRia.Services.Settings
{
    [DependencyRegistration(typeof(ISettingsService), DependencyRegistrationMethod.Singleton)]
    public class SettingsService : ISettingsService
    {
        private IFileSystemService fileSystemService;
        private IMainThread mainThread;
        private Lazy<Preferences> preferencesLazyLoader;
        private ILogger logger;

        private string directoryPath
        {
            get
            {
                return Path.Combine(fileSystemService.RootPrivate, "CONNECT");
            }
        }

        private string configurationFilePath
        {
            get
            {
                return Path.Combine(directoryPath, "CONNECT_Preferences.json");
            }
        }

        public Models.Settings.Preferences Preferences
        {
            get
            {
                return preferencesLazyLoader.Value;
            }
        }

        public SettingsService(IFileSystemService fileSystemService, ILogger<SettingsService> logger, IMainThread mainThread)
        {
            this.fileSystemService = fileSystemService;
            this.mainThread = mainThread;
            this.logger = logger;

            // LoadFromFile runs here only on the first read of Preferences; calling LoadFromFile
            // directly returns a new object and leaves the shared one unchanged.
            preferencesLazyLoader = new Lazy<Preferences>(LoadFromFile);
        }

        public Preferences LoadFromFile()
        {
            logger.LogInformation("Load app settings from file");

            // CreateDirectory does nothing when the folder already exists, so it is cheap to call
            // on every load.
            Directory.CreateDirectory(directoryPath);

            Preferences preferences;

            if (!File.Exists(configurationFilePath))
            {
                logger.LogInformation("App settings file does not exist - create a new preferences-object");

                preferences = new Preferences();
            }
            else
            {
                try
                {
                    using (StreamReader reader = File.OpenText(configurationFilePath))
                    {
                        JsonSerializer serializer = new JsonSerializer();

                        // A file holding only JSON null deserializes to null, which is replaced
                        // with defaults.
                        preferences = (Preferences)serializer.Deserialize(reader, typeof(Preferences)) ?? new Preferences();
                    }
                }
                catch (Exception e)
                {
                    // Any read or parse failure is logged and replaced with defaults, so callers
                    // never see an exception from loading.
                    logger.LogError(e, "Failed to load preferences file - create a new preferences-object");

                    preferences = new Preferences();
                }
            }

            return preferences;
        }

        public void SaveToFile()
        {
            // The write is queued to the main thread, so this method returns before the file is
            // written, and a failure is only logged, never passed to the caller.
            mainThread.BeginInvokeOnMainThread(() =>
            {
                logger.LogInformation("Save preferences to file");

                try
                {
                    Directory.CreateDirectory(directoryPath);

                    // File.Create truncates an existing file, so the whole preferences object is
                    // rewritten each time.
                    using (StreamWriter writer = new StreamWriter(File.Create(configurationFilePath)))
                    {
                        JsonSerializer serializer = new JsonSerializer();

                        serializer.Serialize(writer, Preferences);
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, $"Failed to serialize/write settings file");
                }
            });
        }
    }
}
