/*
 * Queues cloud device requests as JSON files in a PendingSaveLogs folder and uploads them one at a
 * time when the user is logged in and the cloud API is online. Push writes one file per request
 * type, product id and serial number, so a newer request of the same kind replaces the older one,
 * and it cancels any upload loop in progress. Uploads start from Commit, Initialize,
 * TransmitLogCache, ReuploadLogCache and each switch to Internet access. An interlocked flag lets
 * only one loop run at a time. Each pass peeks the first file, sends it by type under a timeout,
 * then pops it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ValviMex.CloudConnectivity.Abstract;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.MessengerHub;
using AlvoRia.Services.IO;
using AlvoRia.Services.User;

namespace AlvoRia.Services.DeviceConfiguration
{
    [DependencyRegistration(typeof(IChangeLogFileSystemCache), DependencyRegistrationMethod.Singleton)]
    public class ChangeLogFileSystemCache : IChangeLogFileSystemCache
    {
        /// <summary>
        /// Reason for the last Synchronized.Failed result; reset to NoError after a finished loop
        /// or ClearLogCache.
        /// </summary>
        public enum SyncErrorTypes
        {
            NoError,
            NoInternet,
            InvalidLoginSession,
            FailedToUpload
        }

        private readonly IMessengerHub messengerHub;
        private readonly IUserService userService;
        private readonly ILogger logger;
        private readonly IEConnectMobileClientApi eConnectApi;
        private readonly ICloudConnectivity cloudConnectivity;

        private SubscriptionToken subscriptionToken;
        private Synchronized synchronized;
        /// <summary>
        /// Folder under the private root holding one JSON file per pending request; the file name
        /// encodes type name, product id and serial number.
        /// </summary>
        private readonly string PendingSaveLogsPath;
        /// <summary>
        /// Cancelled by Push and replaced at the start of each upload loop; the loop checks its
        /// token only between entries.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Serializes Push's file write with Pop's read, compare and delete, so the two never
        /// interleave on one file.
        /// </summary>
        private readonly object queueLock = new object();
        /// <summary>
        /// Path and text captured by the last Peek; Pop compares the file against these before
        /// deleting it.
        /// </summary>
        private string peekedFilePath;
        private string peekedContents;
        /// <summary>
        /// 0 when idle and 1 while an upload loop runs; CompareExchange sets it and the finally
        /// block resets it.
        /// </summary>
        private int uploadRunning;

        public SyncErrorTypes SyncErrorType { get; private set; }

        /// <summary>
        /// Every assignment publishes UploadToCloudStatusMessage, even when the value is unchanged.
        /// The constructor writes the field directly, so nothing is published at construction.
        /// </summary>
        public Synchronized Synchronized
        {
            get => synchronized;
            set
            {
                synchronized = value;
                messengerHub.PublishAsync(this, new UploadToCloudStatusMessage(value));
            }
        }

        /// <summary>
        /// Re-reads the folder on each access, so it sees Push calls made while an upload loop
        /// runs.
        /// </summary>
        public int Count => Directory.EnumerateFiles(PendingSaveLogsPath).Count();

        public ChangeLogFileSystemCache(
            ILogger logger, 
            IFileSystemService fileSystemService, 
            IMessengerHub messengerHub,
            IUserService userService,
            IEConnectMobileClientApi eConnectApi,
            ICloudConnectivity cloudConnectivity
            )
        {
            this.messengerHub = messengerHub;
            this.userService = userService;
            this.logger = logger;
            this.eConnectApi = eConnectApi;

            synchronized = Synchronized.Pending;
            PendingSaveLogsPath = Path.Combine(fileSystemService.RootPrivate, "PendingSaveLogs");
            Directory.CreateDirectory(PendingSaveLogsPath);
            cancellationTokenSource = new CancellationTokenSource();
            this.cloudConnectivity = cloudConnectivity;
        }
        public void Commit()
        {
            // Fire-and-forget: the upload runs on the thread pool and Commit returns at once. With
            // forwardException false, failures show only in Synchronized and SyncErrorType.
            Task.Run(() => UploadLogCache(false));
        }

        public void Push<T>(T request) where T : IDeviceRequest
        {
            // Stops a running upload loop before its next entry, since the loop checks this token
            // before each one.
            cancellationTokenSource.Cancel();

            // The same type, product and serial give the same name, e.g.
            // SetDeviceCoordinatesRequest-12-000042, so only the newest such request is kept.
            string fileName = $"{typeof(T).Name}-{request.ProductId}-{request.SerialNumber}";
            logger.LogInformation($"Saving cached configuration to file system {fileName}");

            string filePath = Path.Combine(PendingSaveLogsPath, fileName);
            string content = JsonConvert.SerializeObject(request);
            lock (queueLock)
            {
                File.WriteAllText(filePath, content);
            }
        }

        private Type GetRequestType(string filePath)
        {
            string fileName = Path.GetFileNameWithoutExtension(filePath);

            // The type name is the part before the first dash, e.g. SetDeviceConfigurationRequest
            // from SetDeviceConfigurationRequest-12-000042.
            string typeName = fileName.Split('-').First();
            // Searches only the assembly that defines IDeviceRequest; an unknown name yields null.
            return typeof(IDeviceRequest).Assembly
                .GetTypes()
                .Where(type => type.Name == typeName)
                .FirstOrDefault();
        }

        private IDeviceRequest Peek()
        {
            // First throws InvalidOperationException on an empty folder, so the upload loop checks
            // Count before calling this.
            string firstFilePath = GetFirstFilePath();
            string contents = File.ReadAllText(firstFilePath);
            peekedFilePath = firstFilePath;
            peekedContents = contents;

            var requestType = GetRequestType(firstFilePath);

            // The path and contents are already stored as peeked, so Pop can still delete an entry
            // of unknown type.
            if (requestType == null)
            {
                return null;
            }

            return (IDeviceRequest)JsonConvert.DeserializeObject(contents, requestType);
        }

        private IDeviceRequest Pop()
        {
            // Captured before Peek runs again, because Peek overwrites the peeked fields.
            string filePath = peekedFilePath;
            string contents = peekedContents;
            IDeviceRequest request = Peek();
            // Deletes the entry even when Peek returned null, so unreadable entries are dropped
            // rather than blocking the queue. Only the entry read by the last Peek is deleted,
            // and only if no Push has changed it since.
            lock (queueLock)
            {
                if (File.Exists(filePath) && File.ReadAllText(filePath) == contents)
                {
                    File.Delete(filePath);
                }
            }
            return request;
        }

        /// <summary>
        /// Deletes every pending file without uploading it and reports the queue as successfully
        /// synchronized.
        /// </summary>
        public void ClearLogCache()
        {
            foreach (var filePath in Directory.EnumerateFiles(PendingSaveLogsPath))
            {
                File.Delete(filePath);
            }
            Synchronized = Synchronized.Successful;
            SyncErrorType = SyncErrorTypes.NoError;
        }

        public async Task ReuploadLogCache()
        {
            // Uses the default forwardException of false, so failures do not reach the awaiting
            // caller.
            await UploadLogCache();
        }

        private string GetFirstFilePath()
        {
            // Takes whichever file the directory listing yields first; no sorting is applied.
            return Directory.EnumerateFiles(PendingSaveLogsPath).First();
        }

        public void Initialize()
        {
            // Subscribes before the first upload attempt, so a later switch to Internet access
            // also triggers uploads.
            subscriptionToken = messengerHub.Subscribe<CloudConnectivityChangedMessage>(OnCloudConnectivityChangedMessageReceived);

            Task.Run(async () =>
            {
                // The upload starts only after a successful local login, and its task is not
                // awaited.
                if (await userService.LocalLogin())
                {
                    UploadLogCache();
                }
            });
        }

        private void OnCloudConnectivityChangedMessageReceived(object sender, CloudConnectivityChangedMessage message)
        {
            // Other access levels are ignored; a queue left behind by a failed run is tried again
            // on the next switch to Internet.
            if (message.NetworkAccess == NetworkAccess.Internet)
            {
                Task.Run(() => UploadLogCache());
            }
        }

        public void TransmitLogCache()
        {
            // Without Internet this does nothing and leaves Synchronized unchanged.
            if (cloudConnectivity.NetworkAccess == NetworkAccess.Internet)
            {
                Task.Run(async () => 
                {
                   await UploadLogCache();
                });
            }
        }

        private async Task UploadLogCache(bool forwardException = false)
        {
            // Checks run in order: login, then eConnectApi.IsOnline, then the single-run guard.
            // The first two set Failed with a reason, while a concurrent run just returns.
            if (await userService.LocalLogin())
            {
                if (!eConnectApi.IsOnline)
                {
                    Synchronized = Synchronized.Failed;
                    SyncErrorType = SyncErrorTypes.NoInternet;
                    return;
                }
                // The Active check returns early, and the interlocked flag makes the claim atomic
                // when two calls race.
                if (Synchronized == Synchronized.Active || Interlocked.CompareExchange(ref uploadRunning, 1, 0) != 0)
                {
                    return;
                }

                // An empty queue skips Active and goes straight to Successful below.
                if (Count != 0)
                {
                    Synchronized = Synchronized.Active;
                }

                try
                {
                    cancellationTokenSource?.Dispose();
                    // A fresh source for each loop, so a cancellation from an earlier Push does
                    // not stop this run.
                    cancellationTokenSource = new CancellationTokenSource();
                    var cancellationToken = cancellationTokenSource.Token;
                    logger.LogDebug($"Upload {Count} number of cached items");

                    while (Count != 0)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // Each entry gets at most ten seconds; the linked token cancels on the
                        // timeout or on a Push.
                        using (var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                        {
                            using (var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                                cancellationToken,
                                timeoutCts.Token))
                            {
                                IDeviceRequest request = Peek();
                                logger.LogDebug($"Uploading {request?.GetType().Name}");

                                // Entries of unknown type, or whose serial is not exactly six
                                // digits, are not sent but are still popped, e.g. serial 42 is
                                // dropped while 000042 is sent.
                                if (request != null && Regex.IsMatch(request.SerialNumber, "^[0-9]{6}$"))
                                {
                                    // A request type not matched here is popped without sending
                                    // anything.
                                    switch (request)
                                    {
                                        case SetDeviceConfigurationRequest setDeviceConfigurationRequest:
                                            await eConnectApi.SetDeviceConfiguration(setDeviceConfigurationRequest, linkedCancellationTokenSource.Token);
                                            break;
                                        case ClearDeviceConfigurationChangedRequest clearDeviceConfigurationChangedRequest:
                                            await eConnectApi.ClearDeviceConfigurationChanged(clearDeviceConfigurationChangedRequest, linkedCancellationTokenSource.Token);
                                            break;
                                        case SetDeviceCoordinatesRequest setDeviceCoordinatesRequest:
                                            await eConnectApi.SetDeviceCoordinates(setDeviceCoordinatesRequest, linkedCancellationTokenSource.Token);
                                            break;
                                        case PatchDeviceInformationRequest patchDeviceInformationRequest:
                                            await eConnectApi.PatchDeviceInformation(patchDeviceInformationRequest, linkedCancellationTokenSource.Token);
                                            break;
                                    }

                                    logger.LogDebug($"Successfully uploaded {request.GetType().Name} for {request.ProductId}-{request.SerialNumber}");

                                }
                                // Reached only if the send did not throw; a failed send leaves the
                                // entry in place for the next run.
                                Pop();
                            }
                        }
                    }
                    // Also reached when the loop breaks on cancellation.
                    Synchronized = Synchronized.Successful;
                    SyncErrorType = SyncErrorTypes.NoError;
                }
                catch (Exception ex)
                {
                    Synchronized = Synchronized.Failed;
                    SyncErrorType = SyncErrorTypes.FailedToUpload;
                    logger.LogError(ex, "Failed to upload log cache");
                    // Rethrown only when the caller asks; every call in this class leaves the flag
                    // false.
                    if (forwardException)
                    {
                        throw ex;
                    }
                }
                finally
                {
                    // Reset in finally, so a failed run does not block later uploads.
                    Interlocked.Exchange(ref uploadRunning, 0);
                }
            }
            else
            {
                // Without a local login nothing is uploaded and the queue stays as it is.
                Synchronized = Synchronized.Failed;
                SyncErrorType = SyncErrorTypes.InvalidLoginSession;
            }
        }
        #region IDisposable Support

        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                disposedValue = true;

                subscriptionToken.Dispose();
                cancellationTokenSource.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

    }
}
