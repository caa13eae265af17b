/*
 * Drives the login screen: sign-in, registration, password reset and an optional remembered email.
 * OnPrepare must run first, because it sets the saved-email path and starts tracking cloud
 * connectivity through the messenger hub. Login checks for a forced update, signs in to the cloud,
 * fetches companies, sends the cached change log, saves or deletes the remembered email, and then
 * pushes the root view model. Registration and reset call user and mobile client services and
 * report missing internet access with alerts. Dispose ends the connectivity subscription.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Services.Companies;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.ForceUpdate;
using AlvoRia.Services.Globalization;
using AlvoRia.Services.IO;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;
using AlvoRia.Services.UserDialogs;
using System;
using System.IO;
using System.Threading;

namespace AlvoRia.ViewModels
{
    public class LoginViewModel : ViewModel
    {
        /// <summary>
        /// Starts from the client's online flag and is then updated by connectivity messages.
        /// </summary>
        private bool isCloudConnected;

        private string emailCache;

        /// <summary>
        /// Set in OnPrepare; TrySetUserSavedEmail and Login both read and write this path.
        /// </summary>
        private string savedEmailFilePath;


        private readonly IUserDialogs userDialogs;

        private readonly IUserService userService;

        private readonly ISettingsService settingsService;

        private readonly ILocalizer localizer;

        private readonly ILogger logger;

        private readonly ICultureProvider culture;

        private readonly IEConnectMobileClientApi mobileClientApi;

        private readonly IMessengerHub messengerHub;

        private readonly ICompaniesService companiesService;

        private readonly IForceUpdateService forceUpdateService;

        private readonly IChangeLogFileSystemCache changeLogFileSystemCache;

        private readonly IFileSystemService fileSystemService;

        /// <summary>
        /// Kept so Dispose can end the connectivity subscription.
        /// </summary>
        private SubscriptionToken cloudConnectivityChangedMessageSubscriptionToken;


        public bool IsCloudConnected
        {
            get { return isCloudConnected; }
            set { SetProperty(ref isCloudConnected, value); }
        }

        public string EmailCache
        {
            get { return emailCache; }
            set { SetProperty(ref emailCache, value); }
        }

        public string LoginText => localizer["LOGIN"];

        public string EnterYourCredentialsText => localizer["ENTER_YOUR_CREDENTIALS"];

        public string RegisterText => localizer["REGISTER"];

        public string ForgotPasswordText => localizer["FORGOT_PASSWORD"];

        public string SaveEmailText => localizer["REMEMBER_EMAIL"];

        public string EmailLabel => localizer["EMAIL"];

        public string PasswordLabel => localizer["PASSWORD"];

        public string Title => localizer["ACCOUNT"];

        /// <summary>
        /// Receives the email read from the saved file; when null, the read email goes nowhere.
        /// </summary>
        public Action<string> OnEmailUpdated { get; set; }

        /// <summary>
        /// Read only after a successful sign-in, to choose between writing and deleting the saved
        /// email file.
        /// </summary>
        public bool SaveEmail { get; set; } 


        public LoginViewModel(
            IUserDialogs userDialogs,
            IUserService userService,
            ISettingsService settingsService,
            ILocalizer localizer,
            ILogger logger,
            ICultureProvider culture,
            IEConnectMobileClientApi mobileClientApi,
            IMessengerHub messengerHub,
            ICompaniesService companiesService,
            IForceUpdateService forceUpdateService,
            IChangeLogFileSystemCache changeLogFileSystemCache,
            IFileSystemService fileSystemService)
        {
            this.userDialogs = userDialogs;
            this.userService = userService;
            this.settingsService = settingsService;
            this.localizer = localizer;
            this.logger = logger;
            this.culture = culture;
            this.mobileClientApi = mobileClientApi;
            this.messengerHub = messengerHub;
            this.companiesService = companiesService;
            this.forceUpdateService = forceUpdateService;
            this.changeLogFileSystemCache = changeLogFileSystemCache;
            this.fileSystemService = fileSystemService;
        }

        protected override void OnPrepare()
        {
            // Also used as the default text of the password reset prompt.
            EmailCache = userService.User.Email;
            // The path is built by plain concatenation with a forward slash.
            savedEmailFilePath = fileSystemService.GetUserFolderPath() + "/userEmail.txt";
            IsCloudConnected = mobileClientApi.IsOnline;
            cloudConnectivityChangedMessageSubscriptionToken = messengerHub.Subscribe<global::ValviMex.CloudConnectivity.Abstract.CloudConnectivityChangedMessage>((sender, args) =>
            {
                // Only NetworkAccess.Internet counts as connected; any other access level sets the
                // flag to false.
                IsCloudConnected = args.NetworkAccess == global::ValviMex.CloudConnectivity.Abstract.NetworkAccess.Internet;
            });            
        }
        /// <summary>
        /// If the saved file exists, its whole content is passed to OnEmailUpdated. Read errors are
        /// only logged at debug level, so the email field stays as it was.
        /// </summary>
        public async void TrySetUserSavedEmail()
        {
            try
            {
                if (File.Exists(savedEmailFilePath))
                {
                    var userEmail = await File.ReadAllTextAsync(savedEmailFilePath);
                    OnEmailUpdated?.Invoke(userEmail);                   
                }
            }
            catch (Exception exception)
            {
                logger.LogDebug(exception);
            }
            
        }

        public async void RegisterButtonClicked()
        {
            try
            {               
                string RegistrationPageToken = await userService.GetRegistrationPageToken();
                // The registration URL is a format string: the UI culture name (for example
                // "en-US") fills the first placeholder and the fetched token fills the second.
                var url = string.Format(userService.RegistrationPageUrl, culture.CurrentUICulture.Name, RegistrationPageToken);
                messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(WebViewModel), PushSettings.DisposeSource, new WebViewModel.Config(localizer["REGISTER_NEW_ACCOUNT"], url)));
            }
            catch (Exception exception)
            {
                // Only a missing internet connection produces an alert; other exceptions end the
                // method without a message.
                if (exception is NoInternetAccessException)
                {
                    await userDialogs.AlertAsync(localizer["NO_INTERNET_CONNECTION"]);
                }
            }
            finally
            {
                // Runs after both success and failure, so the API client's credentials are cleared
                // whenever this method finishes.
                mobileClientApi.ClearCredentials();
            }

        }

        public async void Login(string email, string password)
        {
            try
            {
                // The loading indicator covers the whole flow and is disposed on the early return
                // for a forced update and when an exception is thrown.
                using (userDialogs.Loading())
                {
                    try
                    {
                        // A non-null result sends the user to the force-update screen and stops
                        // the login. A failure of the check itself is only logged, and the login
                        // continues.
                        var forceUpdate = await forceUpdateService.GetForceUpdateServiceResult();
                        if (forceUpdate != null)
                        {
                            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(ForceUpdateViewModel), PushSettings.DisposeSource, ForceUpdateViewModel.Config.Create(forceUpdate.ForceUpgradeUrl, forceUpdate.ForceUpgradeFallbackUrl)));
                            return;
                        }

                    }
                    catch (Exception e)
                    {
                        logger.LogDebug(e);
                    }
                    // One timeout source covers both the cloud login and the company fetch, so the
                    // configured timeout is shared by both calls rather than applied to each.
                    using (var cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
                    {
                        await userService.CloudLoginAsync(email, password, cts.Token);
                        logger.LogInformation("companiesService.FetchCompanies");
                        await companiesService.FetchCompanies(cts.Token);
                        logger.LogInformation("Successful companiesService.FetchCompanies");
                        // Runs only after sign-in and the company fetch have both succeeded.
                        changeLogFileSystemCache.TransmitLogCache();
                        try 
                        {
                            // The user folder is created before the write. Any failure while
                            // saving or deleting the email is logged at debug level and does not
                            // block navigation.
                            Directory.CreateDirectory(fileSystemService.GetUserFolderPath());
                            if (SaveEmail)
                            {
                                await File.WriteAllTextAsync(savedEmailFilePath, email);
                            }
                            else
                            {
                                // File.Delete does not throw when the file is missing, so
                                // unchecking the option works even if no email was ever saved.
                                File.Delete(savedEmailFilePath);
                            }
                        }
                        catch (Exception exception)
                        {
                            logger.LogDebug(exception);
                        }
                        
                        // Reached only when sign-in and the company fetch have succeeded; the root
                        // is pushed with PushSettings.None.
                        messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(RootViewModel), PushSettings.None, null));
                    }
                }
            }
            catch (FailedRequestException failedRequestException)
            {
                // Caught before the general handler: the server's error text is the alert message,
                // and the localized invalid-credentials text is its title.
                await userDialogs.AlertAsync(failedRequestException.ErrorResponse.Error, localizer["INVALID_LOGIN_CREDENTIALS"]);
            }
            catch (Exception exception)
            {
                // Every other failure is logged as an error, but only a missing internet
                // connection is shown to the user.
                logger.LogError(exception);
                if (exception is NoInternetAccessException)
                {
                    await userDialogs.AlertAsync(localizer["NO_INTERNET_CONNECTION"]);
                }
            }
        }

        public async void ResetPassword()
        {
            var promt = new PromptConfig
            {
                Placeholder = "name@address.com",
                Text = EmailCache,
                Title = localizer["FORGOT_PASSWORD"],
                Message = localizer["FORGOT_PASSWORD_MESSAGE"],
                InputType = InputType.EmailAddress,
                OnTextChanged = (t) =>
                {
                    // An entry needs more than three characters and an '@' that is not at the
                    // start: "a@bc" is valid, "@abc" fails on position and "a@b" fails on length.
                    t.IsValid = t.Value.Length > 3 && t.Value.IndexOf("@") > 0;
                }
            };
            var response = await userDialogs.PromptAsync(promt);
            // A cancelled prompt sends no request and leaves EmailCache unchanged.
            if (!response.Ok)
            {
                return;
            }
            // Stored so that the next reset prompt is prefilled with the last entered address.
            EmailCache = response.Text;

            try
            {   
                using (userDialogs.Loading())
                {   
                    var RegistrationPageToken = await userService.GetRegistrationPageToken();
                    using (var cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
                    {
                        // The request carries only the two-letter language (for example "en"),
                        // unlike the registration URL, which uses the full culture name.
                        var resetPasswordRequest = new ResetPasswordRequest(EmailCache, culture.CurrentUICulture.TwoLetterISOLanguageName);
                        await mobileClientApi.ResetPassword(resetPasswordRequest, cts.Token);
                    }
                }

                // Shown only after the loading indicator is disposed and the reset call has
                // completed without an exception.
                userDialogs.SuccessToast(localizer["FORGOT_PASSWORD_SUCCESS"]);
            }
            catch (Exception exception)
            {
                // Alerts only for missing internet access; every exception is logged as an error
                // either way.
                if (exception is NoInternetAccessException)
                {
                    await userDialogs.AlertAsync(localizer["NO_INTERNET_CONNECTION"]);
                }
                logger.LogError(exception);
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Disposed after the base cleanup, so connectivity messages stop updating
            // IsCloudConnected.
            cloudConnectivityChangedMessageSubscriptionToken.Dispose();
        }
    }
}
