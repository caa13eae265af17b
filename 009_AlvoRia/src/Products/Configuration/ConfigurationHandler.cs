/*
 * Keeps a product's parameter configuration in step with the connected unit: it loads a
 * configuration definition, reads parameter values through a communication interface, writes
 * edited values back, and keeps bookmarked parameters in a local JSON file and a cloud API.
 * InitializeAsync must be awaited first; it loads the sound index, then the configuration, then
 * the bookmarks that mark parameters in that configuration. Reads move each parameter's
 * Synchronized state from Pending through Active to Successful or Failed. A single replaceable
 * cancellation token source and the isBackgroundTaskComplete flag let a running read be stopped
 * before group reads, factory reset or cloud relay start another. Subclasses add setup through
 * SetupParameters and can override the write and factory-default steps.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.eConnect.MobileClientApi.Models;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Extensions.IEnumerable;
using AlvoRia.Models.DeviceConfig;
using AlvoRia.Models.Products;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Data;
using AlvoRia.Services.ComInterfaces;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.IO;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;
using AlvoRia.Services.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static AlvoRia.Products.Configuration.ConfigurationHandler;

namespace AlvoRia.Products.Configuration
{
    public abstract class ConfigurationHandler : IDisposable
    {
        #region Events
        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check;
        /// ConfigurationItemChanged fires when an item's Removed flag flips, and
        /// OnShowResolveDialog fires at most once per full read.
        /// </summary>
        public event EventHandler<ConfigurationItemEventArgs> ConfigurationItemChanged = delegate { };
        public event EventHandler OnShowResolveDialog = delegate { };
        #endregion

        #region Properties
        private string _configurationXmlFileName;
        /// <summary>
        /// Set to true before every write that is actually sent to the device; nothing in this
        /// class sets it back.
        /// </summary>
        public bool ChangesMadeToConfiguration { get; set; }
        public Configuration Configuration { get; set; }
        /// <summary>
        /// Starts as the configuration trunk after loading and is replaced by EnterGroupAsync;
        /// WriteParameter refreshes dependants among this group's direct items.
        /// </summary>
        public GroupControl CurrentGroup { get; set; }
        /// <summary>
        /// Set from outside; when not null, WriteParameter calls OnFixed on every item in it after
        /// any write, whether or not the item depends on the written parameter.
        /// </summary>
        public List<ParameterBaseControl> CurrentStepItems { get; set; }
        public string LocalStorageDirectory { get; protected set; }

        protected readonly IDeviceSoundIndexService soundIndexService;
        protected ILogger logger;
        protected IChangeLogFileSystemCache ChangeLogFileSystemCache;
        protected IComIf ComIf { get; set; }
        public IProduct Device { get; private set; }
        /// <summary>
        /// Replaced by a fresh source before each read run; StopBackgroundParameterReadFromDevice
        /// cancels whichever source is current at that moment.
        /// </summary>
        protected CancellationTokenSource backgroundReadFromDeviceCancellectionTokenSource;
        protected IEConnectMobileClientApi eConnectApi;
        public bool CanReset { get; protected set; }
        public bool CanReplaceUnit { get; protected set; }
        /// <summary>
        /// Factories taken from the device configuration that build the read, write and
        /// factory-default commands for a parameter.
        /// </summary>
        public Func<ParameterBaseControl, ReadParameterCommand> NewReadParameter { get; set; }
        protected Func<ParameterBaseControl, WriteParameterCommand> NewWriteParameter { get; set; }
        protected Func<SerialDataCommand> NewFactoryDefaultCommand { get; set; }
        private IUserDialogs userDialogs;
        #endregion

        private IFileSystemService fileSystemService;

        protected enum PhoneNumberOptions
        {
            P100,
            Voice,
            Q23,
            CPC
        }

        protected enum InputFunctionOptions
        {
            None = 0,
            Filter = 1,
            LMS = 2,
            ClearMaintenance = 3,
            CallDelay = 4,
            BatteryLow = 5,
        }

        protected enum InputFunctionValues
        {
            LMSMax = 65535,
            OtherMax = 30,
        }

        public enum ParameterProtocols
        {
            ValviMexPro,
            CANOpen
        }

        /// <summary>
        /// Chooses how read responses are decoded in OnParameterReadSuccessful; left unset it holds
        /// the first enum member.
        /// </summary>
        public ParameterProtocols ParameterProtocol { get; set; }

        /// <summary>
        /// Looked up by id on every access: null when no item has that id, which is what
        /// IsPasswordResetable tests, while an item with that id of another type makes the cast
        /// throw.
        /// </summary>
        private StringControl passwordParameter => (StringControl)Configuration.Parameters.Where(x => x.Id == "BLE_CONFIGURATION_PASSWORD").FirstOrDefault();
        public bool IsPasswordResetable => passwordParameter != null;

        /// <summary>
        /// Bookmarks are kept per signed-in user and per product, in a JSON file named after the
        /// product, so both paths change with the user or the device.
        /// </summary>
        public string bookmarksFolderPath => fileSystemService.GetDeviceConfigBookmarksFolderPath(userService.User.Email, Device.DeviceInfo.ProductInfo.Name);
        public string bookmarksFileName => Device.DeviceInfo.ProductInfo.Name + ".json";

        /// <summary>
        /// Required: the constructor throws when the configuration supplies none.
        /// </summary>
        public readonly ConfigStyle ConfigStyle;

        /// <summary>
        /// When true, ReadAllParametersFromDevice skips the resolve-dialog check; that method
        /// resets it to false at its end, so one suppression covers a single full read.
        /// </summary>
        public bool ignoreErrorDialog;

        public List<Enum> FactoryDefaultOptions;

        private bool isInitialized;

        private IUserService userService;

        /// <summary>
        /// Copies the per-product settings out of config and stores the services; only ConfigStyle
        /// is checked for null. No I/O happens here, so InitializeAsync must be awaited before
        /// Configuration is used.
        /// </summary>
        public ConfigurationHandler(IComIf comIf, 
                                    DeviceConfigurationConfig config, 
                                    IProduct device,  
                                    IDeviceSoundIndexService soundIndexService, 
                                    ILogger logger, 
                                    IMessengerHub messengerHub, 
                                    IChangeLogFileSystemCache changeLogFileSystemCache, 
                                    IEConnectMobileClientApi eConnectApi, 
                                    ILocalizer localizer, 
                                    IFileSystemService fileSystemService,
                                    IUserService userService,
                                    IUserDialogs userDialogs,
                                    ISettingsService settingsService)
        {
            _configurationXmlFileName = config.Resource;
            LocalStorageDirectory = config.LocalStorageDirectoryName;
            FactoryDefaultOptions = config.FactoryDefaultOptions;
            NewFactoryDefaultCommand = config.CreateFactoryDefaultCommand;
            NewReadParameter = config.CreateReadParameterCommand;
            NewWriteParameter = config.CreateWriteParameterCommand;
            CanReplaceUnit = config.CanReplaceUnit;
            ConfigStyle = config.ConfigStyle ?? throw new ArgumentNullException("DeviceConfigurationConfig.ConfigStyle cannot be null");

            ChangeLogFileSystemCache = changeLogFileSystemCache;
            ComIf = comIf;
            Device = device;
            this.soundIndexService = soundIndexService;
            this.logger = logger;
            this.eConnectApi = eConnectApi;

            CanReset = true;
            isInitialized = false;
            // A live source exists from the start, so Stop, Start and Dispose always have one to
            // work on.
            backgroundReadFromDeviceCancellectionTokenSource = new CancellationTokenSource();
            this.localizer = localizer;
            // True while no read pass is running, so an early
            // StopBackgroundParameterReadFromDevice returns without waiting.
            isBackgroundTaskComplete = true;
            ignoreErrorDialog = false;
            this.fileSystemService = fileSystemService;
            this.userService = userService;
            this.userDialogs = userDialogs;
            this.settingsService = settingsService;
        }

        ISettingsService settingsService;
        /// <summary>
        /// The two flags are reset on every call, but loading runs only once; isInitialized is set
        /// before the awaits, so a second call made while the first is still loading returns at
        /// once without waiting for it.
        /// </summary>
        public async Task InitializeAsync()
        {
            isBackgroundTaskComplete = true;
            ignoreErrorDialog = false;
            if (isInitialized)
            {
                return;
            }

            isInitialized = true;
            // The sound index comes first because Configuration.Load reads
            // soundIndexService.IdxFile; bookmarks come last because they mark parameters in the
            // loaded trunk.
            await soundIndexService.LoadIdxFileAsync();
            await Task.Run(LoadConfigurationXmlResource);
            await TryPopulateCachedBookmarks();
        }

        /// <summary>
        /// Merges bookmarks from the cloud API with the local JSON cache and marks matching
        /// parameters as bookmarked; bookmarks are only set here, never cleared. Example: the cache
        /// holds ids 3 and 7 and the server returns 7,9; id 9 is added, the file is rewritten with
        /// 3, 7 and 9, the server receives 3,7,9, and parameters 3, 7 and 9 are marked.
        /// </summary>
        private async Task TryPopulateCachedBookmarks()
        {
            try
            {
                List<DeviceConfigBookmarksModel> responseItems = null;
                try
                {
                    // The timeout from settings cancels the request through this token; the source
                    // is disposed once the call returns.
                    using (CancellationTokenSource cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
                    {
                        GetUnitConfigBookmarksResponse response = await eConnectApi.GetUnitConfigBookmarks(new GetUnitConfigBookmarksRequest()
                        {
                            UnitTypeId = Device.DeviceInfo.ProductInfo.Id
                        }, cts.Token);

                        // A null response or null Data gives a null list; int.Parse throws on any
                        // non-numeric entry, and the catch below turns that into a log entry with
                        // no remote items.
                        responseItems = response?.Data?.Split(",")?.Select(item => new DeviceConfigBookmarksModel
                        {
                            ParameterId = int.Parse(item)
                        }).ToList();
                    }
                }
                catch(Exception e)
                {
                    logger.LogError(e);
                }

                var cachedJsonFile = await fileSystemService.GetJsonString(bookmarksFolderPath, bookmarksFileName);
                // A file that deserializes to null is skipped entirely, and the remote list is
                // then not saved either.
                if (cachedJsonFile != null)
                {
                    var cachedBookmarks = JsonConvert.DeserializeObject<List<DeviceConfigBookmarksModel>>(cachedJsonFile);
                    var nonCachedItems = new List<DeviceConfigBookmarksModel>();
                    if (cachedBookmarks != null)
                    {
                        // Remote ids missing from the cache are appended to it and also collected,
                        // so nonCachedItems holds exactly what the server added.
                        responseItems?.ForEach(item =>
                        {
                            if (cachedBookmarks.FirstOrDefault(bookmark => bookmark.ParameterId == item.ParameterId) == null)
                            {
                                var newBookmark = new DeviceConfigBookmarksModel { ParameterId = item.ParameterId };
                                nonCachedItems.Add(newBookmark);
                                cachedBookmarks.Add(newBookmark);
                            }
                        });

                        // Only when the server added something is the merged list written locally
                        // and pushed back, so both sides end up with the union; a failed push is
                        // logged and the local file keeps the merge.
                        if (nonCachedItems.Count > 0)
                        {
                            await fileSystemService.SaveJsonFileString(bookmarksFolderPath, bookmarksFileName, cachedBookmarks.Cast<object>().ToList());

                            try
                            {
                                using (CancellationTokenSource cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
                                {
                                    await eConnectApi.SaveUnitConfigBookmarks(new SaveUnitConfigBookmarksRequest()
                                    {
                                        UnitTypeId = Device.DeviceInfo.ProductInfo.Id,
                                        Data = string.Join(",", cachedBookmarks.Select(item => item.ParameterId.ToString()).ToArray())
                                    }, cts.Token);
                                }
                            }
                            catch(Exception e)
                            {
                                logger.LogError(e);
                            }
                        }

                        if (cachedBookmarks.Count > 0)
                        {
                            // Every parameter in the trunk and its subitems is matched against the
                            // merged list by ParameterId.
                            Configuration.Trunk.ItemsAndSubitems.Where(item => item is ParameterBaseControl).Cast<ParameterBaseControl>().ForEach(item =>
                            {
                                if (cachedBookmarks.FirstOrDefault(bookmark => bookmark.ParameterId == item.ParameterId) != null)
                                {
                                    item.IsBookmarked = true;
                                }
                            });
                        }
                    }
                }
                else
                {
                    // With no cache file, the remote list becomes the cache as is; null or empty
                    // remote data leaves both the file and the parameters untouched.
                    if (responseItems?.Count() > 0)
                    {
                        await fileSystemService.SaveJsonFileString(bookmarksFolderPath, bookmarksFileName, responseItems.Cast<object>().ToList());
                        Configuration.Trunk.ItemsAndSubitems.Where(item => item is ParameterBaseControl).Cast<ParameterBaseControl>().ForEach(item =>
                        {
                            if (responseItems.FirstOrDefault(bookmark => bookmark.ParameterId == item.ParameterId) != null)
                            {
                                item.IsBookmarked = true;
                            }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }
        }

        /// <summary>
        /// Awaits the local save of the given list, then sends the same ids comma-joined to the
        /// server on a task this method does not await; the returned task completes after the local
        /// save, and upload failures are only logged.
        /// </summary>
        public async Task SaveBookmark(IEnumerable<DeviceConfigBookmarksModel> items)
        {
            try
            {
                await fileSystemService.SaveJsonFileString(bookmarksFolderPath, bookmarksFileName, items.Cast<object>().ToList());
                // The ids are joined here, before the task starts, so the upload sends exactly the
                // ids enumerated at this point.
                var data = string.Join(",", items.Select(item => item.ParameterId).ToArray());
                Task.Run(async () =>
                {
                    try
                    {
                        var request = new SaveUnitConfigBookmarksRequest
                        {
                            UnitTypeId = Device.DeviceInfo.ProductInfo.Id,
                            Data = data
                        };
                        using (CancellationTokenSource cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
                        {
                            await eConnectApi.SaveUnitConfigBookmarks(request, cts.Token);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e);
                    }
                });
            }
            catch(Exception e)
            {
                logger.LogError(e);
            }
        }

        /// <summary>
        /// Does nothing on products without the password parameter; otherwise sets it to a single
        /// NUL character and writes it under the normal write rules, so a phony or read-only case
        /// skips the device.
        /// </summary>
        public async Task ResetPassword(CancellationToken cancellationToken)
        {
            if (passwordParameter == null)
                return;
            passwordParameter.SetValue("\0");
            await WriteParameter(passwordParameter, cancellationToken);
        }

        /// <summary>
        /// Loads the configuration only while Configuration is null. Positions are numbered 0, 1, 2
        /// and on in Items order before version filtering, and every item gets the Removed-change
        /// handler.
        /// </summary>
        public void LoadConfigurationXmlResource()
        {
            if(Configuration != null)
            {
                return;
            }

            Configuration = Configuration.Load(_configurationXmlFileName, soundIndexService.IdxFile);
            long position = 0;
            foreach (var item in Configuration.Items)
            {
                item.Position = position;
                position++;
                item.PropertyChanged += ConfigurationItem_PropertyChanged;
            }
            // Filtering needs the device's firmware and hardware versions, so DeviceInfo must be
            // filled before this runs; Initialize then receives this handler.
            Configuration.RemoveNonVersionMatchItems(Device.DeviceInfo.FirmwareVersion, Device.DeviceInfo.HardwareVersion.ToInt());
            Configuration.Initialize(Device.DeviceInfo, this);
            CurrentGroup = Configuration.Trunk;
            // Subclass hook, called only once the configuration is set up and the trunk is
            // current.
            SetupParameters();
        }

        /// <summary>
        /// Turns changes of an item's Removed flag into ConfigurationItemChanged events, Removed
        /// when the flag is now true and Added when it is false; other property changes are
        /// ignored.
        /// </summary>
        private void ConfigurationItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ConfigurationItem.Removed) &&
                sender is ConfigurationItem item)
            {
                ConfigurationItemEventArgs.EventType t = item.Removed
                    ? ConfigurationItemEventArgs.EventType.Removed
                    : ConfigurationItemEventArgs.EventType.Added;
                ConfigurationItemChanged(this, new ConfigurationItemEventArgs(item, t));
            }
        }

        protected virtual void SetupParameters()
        { }

        /// <summary>
        /// Sends a value only on a real connection, for parameters that were not read-only from the
        /// start, are not removed, are not read-only now unless writeReadonly is set, and are not
        /// OPERATION_MODE on firmware 2.10.0 or later; every other case is marked Successful
        /// without sending. Write errors are caught and shown as a toast, not thrown, so callers
        /// learn the outcome only from Synchronized.
        /// </summary>
        public virtual async Task WriteParameter(ParameterBaseControl pbc, CancellationToken token = default, bool writeReadonly = false, bool showToast = true)
        {
            if (!ComIf.IsPhony && 
                !pbc.InitialReadOnly &&
                !(pbc.Id == "OPERATION_MODE" && Device.DeviceInfo.FirmwareVersion >= new Version(2, 10, 0)) &&
                !pbc.Removed &&
                (writeReadonly || !pbc.ReadOnly))
            {
                try
                {
                    logger.LogDebug($"WriteParameter: {pbc}");
                    // ChangesMadeToConfiguration is set before the send, so it is true even when
                    // the write then fails.
                    pbc.Synchronized = Synchronized.Active;
                    logger.LogTrace("Setting Synchronized.Active");
                    ChangesMadeToConfiguration = true;
                    await ExecuteWriteParameterCommand(pbc, token);

                    pbc.Synchronized = Synchronized.Successful;
                    logger.LogTrace("Setting Synchronized.Successful");

                    if(showToast)
                        userDialogs.SuccessToast(localizer[pbc.Name] + " " + localizer["WRITE_CONFIG_PARAM_SUCCESSFULLY"]);
                }
                catch (Exception e)
                {
                    pbc.Synchronized = Synchronized.Failed;
                    logger.LogError(e, "Unspecified exception: Failed to write parameter", new { pbc.Name });
                    if (showToast)
                        userDialogs.ErrorToast(localizer[pbc.Name] + " " + localizer["WRITE_CONFIG_PARAM_ERROR"]);
                }
            }
            else
            {
                pbc.Synchronized = Synchronized.Successful;
                if (showToast)
                    userDialogs.SuccessToast(localizer[pbc.Name] + " " + localizer["WRITE_CONFIG_PARAM_SUCCESSFULLY"]);
            }
            // Whichever branch ran, refreshes the parameter, then direct items of the current
            // group that list it as a dependency, all current step items, and dependants among
            // SearchConfigItems when that list is not null.
            pbc.OnFixed();

            var conrolsDependentOnpbc = CurrentGroup.Items.Where(configurationItem => configurationItem.Dependencies.Any(dependency => dependency == pbc));
            foreach (var dependee in conrolsDependentOnpbc)
            {
                dependee.OnFixed();
            }

            CurrentStepItems?.ForEach(dependee =>
            {
                dependee.OnFixed();
                
            });

            if (Configuration.SearchConfigItems != null)
            {
                var conrolsDependentOnpbcSearch = Configuration.SearchConfigItems.Where(configurationItem => configurationItem.Dependencies.Any(dependency => dependency == pbc));

                foreach (var dependee in conrolsDependentOnpbcSearch)
                {
                    dependee.OnFixed();
                }
            }
        }

        /// <summary>
        /// Overridable single write: builds the command with the configured factory and sends it,
        /// letting any send error reach the catch in WriteParameter.
        /// </summary>
        protected virtual async Task ExecuteWriteParameterCommand(ParameterBaseControl pbc, CancellationToken token)
        {
            WriteParameterCommand writeCommand = NewWriteParameter(pbc);
            logger.LogDebug($"Set parameter data: {pbc.Name}, {writeCommand.Response}");
            await ComIf.SendReceive(writeCommand, token);
        }

        /// <summary>
        /// Reads one parameter only when it is Pending; removed items are skipped and items with
        /// ParameterId 0 are marked Successful without a read. The finally block turns a left-over
        /// Active back to Pending, so a read that ends without a valid response is retried by the
        /// next pass. Cancellation is rethrown as an OperationCanceledException for token, with the
        /// item back at Pending when token was the one cancelled; other errors mark it Failed and
        /// are rethrown.
        /// </summary>
        public async Task ReadParameter(ParameterBaseControl pbc, CancellationToken token, bool isDemo = false)
        {
            try
            {
                if (pbc.Removed)
                {
                    return;
                }

                if (pbc.ParameterId == 0)
                {
                    pbc.Synchronized = Synchronized.Successful;
                    return;
                }

                if (pbc.Synchronized != Synchronized.Pending)
                {
                    return;
                }

                logger.LogDebug("Get parameter data: " + pbc.Name);

                pbc.Synchronized = Synchronized.Active;

                // From firmware 2.10.0 on, OPERATION_MODE counts as read without asking the
                // device, matching WriteParameter, which also skips it.
                if (pbc.Id == "OPERATION_MODE" && Device.DeviceInfo.FirmwareVersion >= new Version(2, 10, 0))
                {
                    pbc.Synchronized = Synchronized.Successful;
                    return;
                }

                if (!ComIf.IsPhony)
                {
                    ReadParameterCommand command = NewReadParameter(pbc);

                    // Up to five attempts: a TaskCanceledException from the send waits 500 ms and
                    // retries, and the first send that completes ends the loop. After five
                    // failures the loop falls through, the response check below returns, and the
                    // finally block sets Pending.
                    for (var i = 0; i < 5; i++)
                    {
                        try
                        {
                            //You need to pass a cancellation token to SendReceive so that timeout exceptions work properly.
                            var cts = new CancellationTokenSource();
                            await ComIf.SendReceive(command, cts.Token);
                            // Checked after each send; the OperationCanceledException thrown here
                            // is not a TaskCanceledException, so it skips the retry catch and
                            // reaches the outer catch.
                            token.ThrowIfCancellationRequested();
                            logger.LogDebug($"Got parameter data: {pbc.Name}, {command.Response}");
                            break;
                        }
                        catch (TaskCanceledException)
                        {
                            await Task.Delay(500);
                            logger.LogDebug("Retry get parameter: " + pbc.Name);
                        }
                    }

                    logger.LogDebug($"Got parameter data: {pbc.Name}, {command.Response}");
                    if (command.Response == null || command.Response.SendReceiveState != SendReceiveState.Ok)
                    {
                        return;
                    }

                    // A false result means the item has already been marked Failed.
                    var readSuccessful = OnParameterReadSuccessful(pbc, command.Response, command);
                    if (!readSuccessful)
                    {
                        return;
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                if (ex.CancellationToken == token)
                {
                    pbc.Synchronized = Synchronized.Pending;
                }

                throw new OperationCanceledException(token);
            }
            catch (Exception e)
            {
                pbc.Synchronized = Synchronized.Failed;
                logger.LogError(e, "Unspecified exception: Failed to read parameter", new { pbc.Name });
                throw e;
            }
            finally
            {
                if (pbc.Synchronized == Synchronized.Active)
                {
                    pbc.Synchronized = Synchronized.Pending;
                }


                // With a phony interface no device I/O happens and every item reaching here,
                // removed or not, ends Successful. In demo mode, items whose Minfw is null or at
                // most 5.0 get their DemoValue, or a null value when DemoValue is empty.
                if (ComIf.IsPhony)
                {
                    pbc.Synchronized = Synchronized.Successful;

                    if (isDemo)
                    {
                        if((pbc.Minfw ?? new Version(0, 0)) <= new Version(5,0))
                        {
                            if (!string.IsNullOrEmpty(pbc.DemoValue))
                                pbc.SetValue(pbc.DemoValue);
                            else
                                pbc.SetValue(null);
                        }
                    }
                }

                // OnFixed runs only for a successful result, which includes the phony and
                // ParameterId 0 cases.
                if (pbc.Synchronized == Synchronized.Successful)
                {
                    pbc.OnFixed();
                }
            }
        }

        /// <summary>
        /// Decodes a read response for the current ParameterProtocol and accepts it only when the
        /// value handler returns true and the id in the response equals pbc.ParameterId; then the
        /// item becomes Successful and true is returned. A rejected value, an id mismatch or any
        /// exception logs the response with the device details, marks the item Failed and returns
        /// false.
        /// </summary>
        private bool OnParameterReadSuccessful(ParameterBaseControl pbc, ParameterDataResponse parameterDataResponse, ReadParameterCommand command)
        {
            try
            {
                byte[] data = parameterDataResponse.Data;

                Func<byte[], bool> setValueForHandler;
                int responseParamId = 0;
                pbc.readParameterCommand = command;
                if (ParameterProtocol == ParameterProtocols.ValviMexPro)
                {
                    setValueForHandler = pbc.SetValueFromMessageValviMexProStyle;
                    try
                    {
                        // In the ValviMexPro response, the parameter id is taken from the two
                        // bytes at offset 2. If this fails, the exception text goes into
                        // ResponseParameterId, responseParamId stays 0 and the id check below
                        // fails.
                        pbc.ResponseParameterId = Utils
                            .MergeBytes2Uint(parameterDataResponse.Data.Skip(2).Take(2).ToArray(), 2, 0)
                            .ToString();
                        int.TryParse(pbc.ResponseParameterId, out responseParamId);
                    }
                    catch (Exception ex)
                    {
                        var exMsg = ex.Message == null ? string.Empty : ex.Message;
                        pbc.ResponseParameterId = exMsg + " \n\n " + ex.StackTrace;
                    }

                }
                else if (ParameterProtocol == ParameterProtocols.CANOpen)
                {
                    setValueForHandler = pbc.SetValueFromMessageCanOpenStyle;
                    try
                    {
                        // In the CANOpen response the two bytes at offset 3 give the base id and
                        // the byte at offset 2 the index; the combined id is the base shifted left
                        // eight bits with the index in the low byte. Example: base 4660 and index
                        // 5 give 4660 << 8 | 5 = 1192965, which must equal ParameterId.
                        pbc.ResponseParameterId = Utils
                            .MergeBytes2Uint(parameterDataResponse.Data.Skip(3).Take(2).ToArray(), 2, 0)
                            .ToString();
                        int.TryParse(pbc.ResponseParameterId, out responseParamId);                        

                        var index = parameterDataResponse.Data[2];
                        responseParamId = responseParamId << 8 | index;
                        pbc.ResponseParameterId = responseParamId.ToString();
                        pbc.ResponseIndex = index;
                    }
                    catch (Exception ex)
                    {
                        var exMsg = ex.Message == null ? string.Empty : ex.Message;
                        pbc.ResponseParameterId = exMsg + " \n\n " + ex.StackTrace;
                    }
                }
                else
                {
                    logger.LogDebug("Setting Synchronized.Failed");
                    // An unhandled protocol throws here and lands in the outer catch, so the read
                    // ends as Failed.
                    throw new Exception(string.Format("ReadParameter, ParameterProtocol {0} is not handled", ParameterProtocol));
                }

                // The value handler runs first, and the id is compared only when the handler
                // returns true.
                if (!setValueForHandler(data) || responseParamId != pbc.ParameterId)
                {
                    // Logging is wrapped so that a failure while gathering device details cannot
                    // stop the item from being marked Failed.
                    try
                    {
                        var dataStr = string.Join(" ", data);
                        logger.LogWarning($"Failed to read ReadParameter: {pbc}\n" +
                                            $"Response param id: {pbc.ResponseParameterId} \n" +
                                            $"Product name: {Device.DeviceInfo.ProductInfo.Name} \n" +
                                            $"Product id: {Device.DeviceInfo.ProductInfo.Id}\n" +
                                            $"Product serial: {Device.DeviceInfo.Serial}\n" +
                                            $"Has pending config: {Device.DeviceInfo.HasPendingConfiguration}\n" +
                                            $"Response data: {dataStr}\n" +
                                            $"Hardware version: {Device.DeviceInfo.HardwareVersion}\n" +
                                            $"Firmware version: {Device.DeviceInfo.FirmwareVersion}");

                    }
                    catch (Exception)
                    { }

                    pbc.Synchronized = Synchronized.Failed;
                    return false;
                }
                
                logger.LogDebug($"ReadParameter successful: {pbc}");
                pbc.Synchronized = Synchronized.Successful;
                return true;
            }
            catch (Exception e)
            {
                logger.LogDebug($"ReadParameter unsuccessful: {pbc}");
                var exMsg = e.Message == null ? string.Empty : e.Message;
                pbc.ResponseException = exMsg + " \n\n " + e.StackTrace;

                try
                {
                    var dataStr = string.Join(" ", parameterDataResponse.Data);
                    logger.LogWarning($"Failed to read ReadParameter: {pbc}\n" +
                                        $"Response param id: {pbc.ResponseParameterId} \n" +
                                        $"Product name: {Device.DeviceInfo.ProductInfo.Name} \n" +
                                        $"Product id: {Device.DeviceInfo.ProductInfo.Id}\n" +
                                        $"Product serial: {Device.DeviceInfo.Serial}\n" +
                                        $"Has pending config: {Device.DeviceInfo.HasPendingConfiguration}\n" +
                                        $"Response data: {dataStr}\n" +
                                        $"Hardware version: {Device.DeviceInfo.HardwareVersion}\n" +
                                        $"Firmware version: {Device.DeviceInfo.FirmwareVersion}");

                }
                catch (Exception)
                { }

                pbc.Synchronized = Synchronized.Failed;
            }
            return false;
        }

        /// <summary>
        /// Sends the factory-default command with background reads stopped and the resolve dialog
        /// suppressed, then marks every parameter Pending so that the restarted background read
        /// fetches all values again. The suppression is lifted before the restart, so parameters
        /// that fail in that read can raise the dialog. For a phony interface on the product whose
        /// id is SL6.ID, SetDemoValue makes the restarted read load demo values.
        /// </summary>
        public virtual async Task FactoryDefault(CancellationToken cancellationToken, object param = null)
        {
            ignoreErrorDialog = true;
            await StopBackgroundParameterReadFromDevice();

            await ExecuteFactoryDefaultCommand(cancellationToken, param);

            foreach (var parameter in Configuration.Parameters)
            {
                parameter.Synchronized = Synchronized.Pending;
            }
            ignoreErrorDialog = false;

            if (this.ComIf is PhonyComIf comIf && Device.DeviceInfo.ProductInfo.Id == SL6.ID)
            {
                comIf.SetDemoValue = true;
            }

            StartBackgroundParameterReadFromDevice();
        }

        /// <summary>
        /// Without a factory-default factory the error is logged and nothing is sent, yet
        /// FactoryDefault still resets the states and restarts reading.
        /// </summary>
        protected virtual async Task ExecuteFactoryDefaultCommand(CancellationToken cancellationToken, object param = null)
        {
            if (NewFactoryDefaultCommand == null)
            {
                logger.LogError($"Trying to run NewFactoryDefaultCommand on a product which is not setup for factory reset: {Device.DeviceInfo.ProductInfo.Name}, {Device.DeviceInfo.FirmwareVersion}");
                return;
            }
            SerialDataCommand command = NewFactoryDefaultCommand();
            await ComIf.SendReceive(command, cancellationToken);
        }

        /// <summary>
        /// Makes newGroup current when given, otherwise re-reads the current group; dependencies
        /// are read before items. For the trunk only its direct parameters are read, and then a
        /// background read of all parameters starts; any other group reads the parameters in the
        /// group and its subitems and starts no background read.
        /// </summary>
        public async Task EnterGroupAsync(GroupControl newGroup = null, bool ignoreErrorDiag = false)
        {

            if (newGroup != null)
            {
                CurrentGroup = newGroup;
            }

            var dependencies = CurrentGroup.DependenciesForItemsInGroup;
            IEnumerable<ParameterBaseControl> items = null;
            if (CurrentGroup == Configuration.Trunk)
            {
                items = CurrentGroup.Items.Where(item => item is ParameterBaseControl).Cast<ParameterBaseControl>();
                await ReadGroupParams(dependencies, items);
                StartBackgroundParameterReadFromDevice();
            }
            else
            {
                items = CurrentGroup.ItemsAndSubitems.Where(item => item is ParameterBaseControl).Cast<ParameterBaseControl>();
                await ReadGroupParams(dependencies, items, ignoreErrorDiag);
            }
        }

        /// <summary>
        /// Reads the dependencies and then the items, each pass with a new token after stopping any
        /// running read, so neither pass overlaps another read. ignoreErrorDialog is assigned again
        /// after each stop because a background read that ends during the stop resets it to false
        /// in ReadAllParametersFromDevice.
        /// </summary>
        public virtual async Task ReadGroupParams(IEnumerable<ParameterBaseControl> dependencies, IEnumerable<ParameterBaseControl> items, bool ignoreErrorDiag = false)
        {
            ignoreErrorDialog = ignoreErrorDiag;
            await StopBackgroundParameterReadFromDevice();
            // The old source is disposed only after it has been cancelled and its pass has
            // reported completion.
            backgroundReadFromDeviceCancellectionTokenSource.Dispose();
            backgroundReadFromDeviceCancellectionTokenSource = new CancellationTokenSource();
            var token = backgroundReadFromDeviceCancellectionTokenSource.Token;

            ignoreErrorDialog = ignoreErrorDiag;
            await ReadParametersInListFromDevice(dependencies, token, null);

            ignoreErrorDialog = ignoreErrorDiag;
            await StopBackgroundParameterReadFromDevice();
            backgroundReadFromDeviceCancellectionTokenSource.Dispose();
            backgroundReadFromDeviceCancellectionTokenSource = new CancellationTokenSource();
            token = backgroundReadFromDeviceCancellectionTokenSource.Token;

            ignoreErrorDialog = ignoreErrorDiag;
            await ReadParametersInListFromDevice(items, token, null);
        }

        public T Child<T>(string id) where T : ConfigurationItem
        {
            return GetChild<T>(id);
        }

        /// <summary>
        /// Returns the first item in Configuration.Items with exactly this Id. A missing id and an
        /// item of another type both throw the same wrong-type message, so null is never returned;
        /// a null or empty id throws before the search.
        /// </summary>
        public T GetChild<T>(string id) where T : ConfigurationItem
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new Exception("ConfigurationHandler.GetChild(id) error: id cannot be null");
            }

            T item = Configuration.Items.FirstOrDefault(p => Object.Equals(id, p.Id)) as T;
            if (item != null)
            {
                return item;
            }

            throw new Exception("ConfigurationHandler.GetChild(id) error: parameter " + id + " is of wrong type");
        }

        public ConfigurationItem Child(string id)
        {
            return Child<ConfigurationItem>(id);
        }

        /// <summary>
        /// Reads items in order, first clearing each item's last response details so diagnostics
        /// refer to this pass only. Progress is reported before each read as a whole percent of the
        /// starting count, so four items report 0, 25, 50 and 75 and never 100; an empty list
        /// reports nothing. isBackgroundTaskComplete stays false for the whole pass, and
        /// StopBackgroundParameterReadFromDevice waits on it.
        /// </summary>
        public async Task ReadParametersInListFromDevice(IEnumerable<ParameterBaseControl> items, CancellationToken token, Action<int> onProgress = null, bool isDemo=false)
        {
            try
            {
                isBackgroundTaskComplete = false;
                var current = 0;
                int startingCount = items.Count();
                foreach (var item in items)
                {
                    onProgress?.Invoke((current * 100) / startingCount);
                    item.readParameterCommand = null;
                    item.ResponseParameterId = null;
                    item.ResponseException = null;
                    item.ResponseIndex = null;
                    
                    await ReadParameter(item, token, isDemo);
                    // Catches cancellation that ReadParameter did not raise, for example in phony
                    // mode or on its early returns, and stops after the current item.
                    if (token.IsCancellationRequested)
                    {
                        logger.LogDebug("Downloading parameters was cancelled. break");
                        break;
                    }

                    current++;
                }
            }
            catch (OperationCanceledException e)
            {
                // Cancellation ends the pass quietly; other errors from ReadParameter reach the
                // caller after the finally block has reset the flag.
                logger.LogDebug(e);
            }
            finally
            {
                isBackgroundTaskComplete = true;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and get control back at its first await
        /// while the read goes on; errors are logged here because they cannot reach the caller.
        /// Replacing the source means a pass still using the old token can no longer be cancelled
        /// through StopBackgroundParameterReadFromDevice, which is why the callers here stop reads
        /// first.
        /// </summary>
        public async void StartBackgroundParameterReadFromDevice()
        {
            backgroundReadFromDeviceCancellectionTokenSource.Dispose();
            backgroundReadFromDeviceCancellectionTokenSource = new CancellationTokenSource();
            var token = backgroundReadFromDeviceCancellectionTokenSource.Token;

            try
            {
                // SetDemoValue is used for one pass and then cleared, so demo values are applied
                // only on the first read after it is set.
                if (ComIf is PhonyComIf comIf)
                {
                    await ReadAllParametersFromDevice(null, token, comIf.SetDemoValue);
                    comIf.SetDemoValue = false;
                }
                else
                {
                    await ReadAllParametersFromDevice(null, token, false);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }
        }

        private bool isBackgroundTaskComplete;
        /// <summary>
        /// Cancels the current token and polls every 200 ms until the running pass reports
        /// completion; with no pass running the flag is already true and this returns right after
        /// the cancel.
        /// </summary>
        public async Task StopBackgroundParameterReadFromDevice()
        {
            backgroundReadFromDeviceCancellectionTokenSource.Cancel();
            while (!isBackgroundTaskComplete)
            {
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Reads every parameter, logs each trunk item's state and, unless suppressed, marks every
        /// writable parameter that failed or carries ErrorText as Failed, raising
        /// OnShowResolveDialog once if there is any. The check also runs after a cancelled pass,
        /// because cancellation is caught in ReadParametersInListFromDevice.
        /// </summary>
        public async Task ReadAllParametersFromDevice(Action<int> onProgress, CancellationToken token, bool isDemo=false)
        {
           
            await ReadParametersInListFromDevice(Configuration.Parameters, token, onProgress, isDemo);

            foreach (var pbc in Configuration.Trunk.ItemsAndSubitems)
            {
                logger.LogDebug($"Item state: {pbc}");
            }


            if (!ignoreErrorDialog)
            {
                var failed = Configuration.Parameters.Where(item => !item.ReadOnly && (item.Synchronized == Synchronized.Failed || item.ErrorText != null)).ToList();
                failed.ForEach(item => { item.Synchronized = Synchronized.Failed; });

                if (failed.Count > 0)
                {
                    OnShowResolveDialog?.Invoke(this, new EventArgs());
                }
            }

            // Cleared whether or not the check ran, so each suppression covers exactly one full
            // read.
            ignoreErrorDialog = false;
        }

        public ILocalizer localizer;

        /// <summary>
        /// Queues two requests in the change-log cache, pushed in this order: a snapshot of every
        /// parameter's id and JSON export value for this serial, then a request to clear the
        /// device's changed flag. Errors are logged, not thrown.
        /// </summary>
        public void SaveConfigToCacheService()
        {
            try
            {
                IEnumerable<ParameterBaseControl> readParamas = Configuration.Parameters;
                var pushConfig = new SetDeviceConfigurationRequest(Device.DeviceInfo.ProductInfo.Id, Device.DeviceInfo.Serial, true)
                {
                    configs = readParamas.Select(i => new Control(i.ParameterId, i.JsonExportValue)).ToList()
                };

                ChangeLogFileSystemCache.Push(pushConfig);
                ChangeLogFileSystemCache.Push(new ClearDeviceConfigurationChangedRequest(Device.DeviceInfo.ProductInfo.Id, Device.DeviceInfo.Serial));
            }
            catch(Exception e)
            {
                logger.LogError(e, "Failed to stash configuration");
            }
        }

        /// <summary>
        /// Fetches the cloud configuration before stopping background reads, so a failed fetch
        /// leaves the running read alone. The writes run with reads stopped after a 200 ms pause;
        /// the pending cache is cleared only when the write loop completes, and the background read
        /// restarts even when it throws.
        /// </summary>
        public async Task RelayConfigurationFromCloudToDevice(string serial, CancellationToken cancellationToken, Action<int> onProgress)
        {
            var cloudDataItems = await GetConfigurationFromCloud(serial, cancellationToken);
            await StopBackgroundParameterReadFromDevice();
            try
            {
                await Task.Delay(200);
                await WriteParameterCollectionToDevice(cloudDataItems, cancellationToken, onProgress);
                Device.DeviceInfo.PendingConfigurationCache = null;
            }
            finally
            {
                StartBackgroundParameterReadFromDevice();
            }
        }
        /// <summary>
        /// Walks the configuration's parameters, not dataItems, so entries with unknown ids are
        /// ignored, and parameters with ParameterId 0 or no matching entry are skipped; duplicates
        /// log a warning and the first entry wins. Matches are written with writeReadonly, so only
        /// parameters read-only from the start stay unwritten. Progress counts skipped parameters
        /// too: with 10 parameters, writing the 3rd reports 30.
        /// </summary>
        public async Task WriteParameterCollectionToDevice(IEnumerable<Control> dataItems, CancellationToken cancellationToken, Action<int> onProgress, bool showToast = true)
        {
            int current = 0;
            int startingCount = Configuration.Parameters.Count();
            foreach (var parameter in Configuration.Parameters)
            {
                current++;
                if (parameter.ParameterId == 0)
                    continue;

                var svdParams = dataItems.Where(di => di.ControlId == parameter.ParameterId);
                if (svdParams.Count() == 0)
                    continue;
                if (svdParams.Count() != 1)
                {
                    logger.LogWarning($"Multiple items with paramter id {parameter.ParameterId} found");
                }

                parameter.Synchronized = Synchronized.Pending;
                parameter.SetValue(svdParams.First().ControlData);
                await WriteParameter(parameter, cancellationToken, writeReadonly: true, showToast);

                var progress = (current * 100) / startingCount;
                onProgress?.Invoke(progress);
            }
        }

        /// <summary>
        /// Uses the pending configuration already attached to the device when present; only when
        /// that is null is the cloud API asked for this product id and serial.
        /// </summary>
        private async Task<IEnumerable<Control>> GetConfigurationFromCloud(string serial, CancellationToken token)
        {
            var request = new GetDeviceConfigurationRequest(Device.DeviceInfo.ProductInfo.Id, serial);
            var cloudData = Device.DeviceInfo.PendingConfigurationCache;
            if (cloudData == null)
            {
                cloudData = await eConnectApi.GetDeviceConfiguration(request, token);
            }
            return cloudData;
        }

        public void Dispose()                                   //This class needs to be disposed when the user exits the Navigation because it crashes or consumes too much resource
        {
            backgroundReadFromDeviceCancellectionTokenSource.Dispose();
        }
    }
}
