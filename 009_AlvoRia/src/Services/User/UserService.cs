/*
 * Signs the user in to the cloud API and keeps the user's identity in the shared preferences. A
 * cloud login gets a token and fetches user info. It then stores the email, name, company and a
 * SHA-256 hash of email plus password, and saves the password to secure storage or to the
 * preferences, depending on the app setting. LocalLogin checks the stored password against that
 * stored hash without any network call. After Initialize, regaining internet access while the
 * token is invalid triggers an automatic login with the stored credentials.
 */
using Microsoft.Extensions.Logging;
using ValviMex.CloudConnectivity.Abstract;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.MessengerHub;
using AlvoRia.Models.Settings;
using AlvoRia.Services.App;
using AlvoRia.Services.Security.Cryptography;
using AlvoRia.Services.Settings;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace AlvoRia.Services.User
{
    [DependencyRegistration(typeof(IUserService), DependencyRegistrationMethod.Instance)]
    public class UserService : IUserService
    {
        /// <summary>
        /// Key under which the password is kept in secure storage when the app uses secure
        /// passwords.
        /// </summary>
        private const string SecurePasswordKey = "SecurePasswordKey";

        private IApp app;
        private IEConnectMobileClientApi eConnectApi;
        private ISettingsService settingsService;
        private ISecureStorage secureStorage;
        private ILogger logger;
        private IMessengerHub messengerHub;

        /// <summary>
        /// Reads through to the shared preferences, so this and the settings service expose the
        /// same User object.
        /// </summary>
        public Models.Settings.User User => settingsService.Preferences.User;
        public string RegistrationPageUrl => AppData.EconnectRegistrationProdUrl;

        public UserService(IApp app, IEConnectMobileClientApi eConnectApi, ISettingsService settingsService, ISecureStorage secureStorage, IMessengerHub messengerHub, ILogger logger)
        {
            this.app = app;
            this.eConnectApi = eConnectApi;
            this.settingsService = settingsService;
            this.secureStorage = secureStorage;
            this.logger = logger;
            this.messengerHub = messengerHub;
        }

        public void Initialize()
        {
            messengerHub.Subscribe<CloudConnectivityChangedMessage>(OnCloudConnectivityChangedMessageReceived);
        }

        /// <summary>
        /// Runs as an event handler, so every exception is caught here: a FailedRequestException is
        /// ignored silently and all others are logged. The token passed to the login cancels after
        /// 10 seconds.
        /// </summary>
        private async void OnCloudConnectivityChangedMessageReceived(object sender, CloudConnectivityChangedMessage message)
        {
            if (message.NetworkAccess == NetworkAccess.Internet)
            {
                if (!eConnectApi.IsValidToken)
                {
                    try
                    {
                        using CancellationTokenSource cts = new CancellationTokenSource(delay: TimeSpan.FromSeconds(10));

                        await CloudLoginAsync(cts.Token);
                    }
                    catch (FailedRequestException)
                    {
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "failed to login");
                    }
                }
            }
        }

        public async Task CloudLoginAsync(CancellationToken token)
        {
            string password = await GetPassword();
            string email = settingsService.Preferences.User.Email;
            await CloudLoginAsync(email, password, token);
        }

        public async Task CloudLoginAsync(string email, string password, CancellationToken token)
        {
            GetTokenRequest tokenRequest = new GetTokenRequest(userName: email, password: password);
            // If the token or user-info request throws, the method exits before any stored user
            // data changes.
            await eConnectApi.GetToken(tokenRequest, token);

            GetUserInfoRequest userInfoRequest = new GetUserInfoRequest();

            GetUserInfoResponse userInfo = await eConnectApi.GetUserInfo(userInfoRequest, token);

            // These assignments change the shared preferences in memory; the SaveToFile inside
            // SetPassword then writes them to disk.
            settingsService.Preferences.User.LoginHash = HashLoginPassword(email, password);
            settingsService.Preferences.User.Email = email;
            settingsService.Preferences.User.Name = userInfo.UserName;
            settingsService.Preferences.User.CompanyName = userInfo.Company.Name;
            await SetPassword(password);
        }

        public void ClearUser()
        {
            settingsService.Preferences.User.Name = "";
            settingsService.Preferences.User.CompanyName = "";
            settingsService.Preferences.User.Email = "";
            settingsService.Preferences.User.LoginHash = "";
            ClearPassword();

            settingsService.SaveToFile();
        }

        public async Task<bool> LocalLogin()
        {
            string password = await GetPassword();

            logger.LogInformation("Trying to log");

            // True only when the hash of the stored email plus the stored password equals the
            // stored LoginHash, ignoring letter case.
            return VerifyHash(settingsService.Preferences.User.LoginHash, settingsService.Preferences.User.Email, password);
        }

        /// <summary>
        /// The source follows app.UseSecurePassword, and SetPassword and ClearPassword switch on
        /// the same flag, so reads and writes always use one store.
        /// </summary>
        private async Task<string> GetPassword()
        {
            if (app.UseSecurePassword)
            {
                return await secureStorage.GetAsync(SecurePasswordKey);
            }
            else
            {
                return await Task.FromResult(settingsService.Preferences.User.Password);
            }
        }

        private async Task SetPassword(string password)
        {
            if (app.UseSecurePassword)
            {
                await secureStorage.SetAsync(SecurePasswordKey, password);
            }
            else
            {
                settingsService.Preferences.User.Password = password;
            }

            settingsService.SaveToFile();

            await Task.CompletedTask;
        }

        private void ClearPassword()
        {
            if (app.UseSecurePassword)
            {
                // ClearPassword does not save by itself; ClearUser saves after calling it.
                secureStorage.Remove(SecurePasswordKey);
            }
            else
            {
                settingsService.Preferences.User.Password = "";
            }
        }

        private string HashLoginPassword(string email, string password)
        {
            using SHA256 sha256hash = SHA256.Create();

            return sha256hash.GetHashString(GetCryptInput(email, password));
        }

        private bool VerifyHash(string hash, string email, string password)
        {
            using SHA256 sha256hash = SHA256.Create();

            // This value is the plain concatenated input, not a hash; the extension hashes it and
            // compares the result with the stored hash.
            string comparisonHash = GetCryptInput(email, password);

            return sha256hash.VerifyHash(comparisonHash, hash);
        }

        private string GetCryptInput(string email, string password)
        {
            // Joined without a separator: email "x" and password "pw" give "xpw".
            return email + password;
        }

        public async Task<string> GetRegistrationPageToken()
        {
            // Gives the token request a 5-second cancellation token, then returns the API object's
            // Token property rather than a value from the call.
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
            {
                GetTokenRequest tokenRequest = new GetTokenRequest(userName: AppData.EconnectRegistrationPageUser, password: AppData.EconnectRegistrationPagePassword);
                await eConnectApi.GetToken(tokenRequest, cts.Token);
            }

            return eConnectApi.Token;
        }
    }
}
