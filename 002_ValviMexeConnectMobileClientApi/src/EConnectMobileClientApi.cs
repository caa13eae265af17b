/*
 * Client for the mobile API that logs in with email and password, keeps the returned token and its
 * UTC expiry, and sends typed request objects through one shared Rest instance. GetToken and
 * RefreshToken fill the credentials. Every credited call goes through CheckLoggedIn, which
 * refreshes an expired token under a semaphore, then copies the credentials onto the request and
 * hands it to Rest. The expiry starts at construction time, so a client that never called GetToken
 * fails its first credited call with NotLoggedInException. Dispose releases the Rest instance
 * once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using ValviMex.CloudConnectivity.Abstract;
using ValviMex.eConnect.MobileClientApi.Models;

namespace ValviMex.eConnect.MobileClientApi
{
	public class EConnectMobileClientApi : IEConnectMobileClientApi, IDisposable
	{
		/// <summary>
		/// Replaced by a new object on each successful GetToken. Requests receive this reference,
		/// not a copy, so earlier requests keep the old token.
		/// </summary>
		UserCredentials userCredentials = null;
		/// <summary>
		/// Starts at construction time, so IsValidToken stays false until a token is fetched.
		/// </summary>
		DateTime tokenTimeout;
		Rest rest;
		string client;
		string clientId;
		SystemTypes systemType;
		ReleaseTypes releaseType;
		Version clientVersion;
		ICloudConnectivity cloudConnectivity;
		/// <summary>
		/// Lets only one caller refresh at a time, so concurrent credited calls after expiry
		/// trigger a single token request.
		/// </summary>
		readonly SemaphoreSlim refreshLock = new SemaphoreSlim(1, 1);

		public event EventHandler? invalidSSLEvent;

		public bool IsOnline => cloudConnectivity.NetworkAccess == NetworkAccess.Internet;
		public bool IsValidToken => DateTime.UtcNow < tokenTimeout;
		public bool IsValidCredentials => IsValidToken && userCredentials != null;
		public string Token => userCredentials!.Token;
		
		public EConnectMobileClientApi(ICloudConnectivity cloudConnectivity, string baseUrl,
			string client, string clientId, SystemTypes systemType, ReleaseTypes releaseType, Version clientVersion,
			string userAgent)
		{
			rest = new Rest(cloudConnectivity, baseUrl, userAgent);
			tokenTimeout = DateTime.UtcNow;
			this.client = client;
			this.clientId = clientId;
			this.systemType = systemType;
			this.releaseType = releaseType;
			this.clientVersion = clientVersion;
			this.cloudConnectivity = cloudConnectivity;
			// Forwards the invalid-certificate callback from Rest as invalidSSLEvent, with this
			// client as sender.
			rest.invalidSSLAction = () => { invalidSSLEvent?.Invoke(this, EventArgs.Empty); };
		}

		public async Task GetToken(GetTokenRequest request, CancellationToken token)
		{
			// Cleared first, so if the request throws, no stale credentials remain; tokenTimeout
			// keeps its old value in that case.
			userCredentials = null;
			SetupGetTokenRequest(request);
			var response = await rest.GetJsonResultAsync<GetTokenResponse>(request, token);
			// The expiry given by the server becomes the cutoff that IsValidToken compares against
			// DateTime.UtcNow.
			tokenTimeout = response.ValidThroughUtc;
			userCredentials = new UserCredentials()
			{
				Email = request.Email,
				Password = request.Password,
				Token = response.Token
			};
		}

		public void ClearCredentials()
		{
			userCredentials = null;
		}

		public async Task RefreshToken(CancellationToken token)
		{
			// Reuses the stored email and password to log in again. Throws NotLoggedInException if
			// GetToken never succeeded or ClearCredentials ran.
			var savedCredentials = userCredentials ?? throw new NotLoggedInException("userCredentials is null. Before calling this method, GetToken must have been called");
			var request = new GetTokenRequest(savedCredentials.Email, savedCredentials.Password);
			SetupGetTokenRequest(request);
			await GetToken(request, token);
		}

		private void SetupGetTokenRequest(GetTokenRequest request)
		{
			// Overwrites the defaults GetTokenRequest sets (droid, beta, empty strings) with this
			// client's identity and version. A Version built from major and minor only has Build
			// -1, which is sent as is.
			request.Build = clientVersion.Build;
			request.Client = client;
			request.ClientId = clientId;
			request.Major = clientVersion.Major;
			request.Minor = clientVersion.Minor;
			request.ReleaseType = releaseType;
			request.SystemType = systemType;
		}

		public Task ClearDeviceConfigurationChanged(ClearDeviceConfigurationChangedRequest request, CancellationToken token)
			=> PostUserCreditedVoid(request, token);
		
		public Task<List<Control>> GetDeviceConfiguration(GetDeviceConfigurationRequest request, CancellationToken token)
		{
			return GetUserCreditedJsonResult<List<Control>>(request, token);
		}
		
		public Task<GetDeviceInformationResponse> GetDeviceInformation(GetDeviceInformationRequest request, CancellationToken token)
		{
			return GetUserCreditedJsonResult<GetDeviceInformationResponse>(request, token);
		}
		
		public Task<List<Company>> GetUserCompanies(GetUserCompaniesRequest request, CancellationToken token)
		{
			return GetUserCreditedJsonResult<List<Company>>(request, token);
		}
		
		public Task<GetUserInfoResponse> GetUserInfo(GetUserInfoRequest request, CancellationToken token)
		{
			return GetUserCreditedJsonResult<GetUserInfoResponse>(request, token);
		}
		
		public Task SetDeviceConfiguration(SetDeviceConfigurationRequest request, CancellationToken token) 
			=> PostUserCreditedVoid(request, token);
		
		public Task SetDeviceCoordinates(SetDeviceCoordinatesRequest request, CancellationToken token) 
			=> PostUserCreditedVoid(request, token);
		
		public Task PatchDeviceInformation(PatchDeviceInformationRequest request, CancellationToken token) 
			=> PostUserCreditedVoid(request, token);

		public Task ResetPassword(ResetPasswordRequest request, CancellationToken token)
		   => PostUserCreditedVoid(request, token);

		public Task SaveUnitConfigBookmarks(SaveUnitConfigBookmarksRequest request, CancellationToken token)
			=> PostUserCreditedVoid(request, token);

		public Task<GetUnitConfigBookmarksResponse> GetUnitConfigBookmarks(GetUnitConfigBookmarksRequest request, CancellationToken token)
			=> GetUserCreditedJsonResult<GetUnitConfigBookmarksResponse>(request, token);

		private async Task CheckLoggedIn(UserCreditedRequest request, CancellationToken token)
		{
			// Double-checked test: the outer test skips the semaphore while the token is valid.
			// The inner test stops callers that were waiting from refreshing again after another
			// caller already did.
			if (!IsValidToken)
			{
				await refreshLock.WaitAsync(token);
				try
				{
					if (!IsValidToken)
					{
						await RefreshToken(token);
					}
				}
				finally
				{
					// Released in finally so a failed or cancelled refresh does not block later
					// callers.
					refreshLock.Release();
				}
			}
			// Attaches the current credentials, so the request's email, password and token body
			// properties read from them.
			request.UserCredentials = userCredentials;
		}

		/// <summary>
		/// Credits the request, then sends it with PostVoidAsync; every call without a result body
		/// goes this way, PatchDeviceInformation included.
		/// </summary>
		private async Task PostUserCreditedVoid(UserCreditedRequest request, CancellationToken token)
		{
			await CheckLoggedIn(request, token);
			await rest.PostVoidAsync(request, token);
		}

		/// <summary>
		/// Credits the request, then returns the TResult that Rest parses from the response.
		/// </summary>
		public async Task<TResult> GetUserCreditedJsonResult<TResult>(UserCreditedRequest request, CancellationToken token)
			where TResult : class, new()
		{
			await CheckLoggedIn(request, token);
			return await rest.GetJsonResultAsync<TResult>(request, token);
		}
		
		bool isDisposed;

		public void Dispose()
		{
			// The flag turns repeated Dispose calls into no-ops, so Rest is disposed only once.
			if(isDisposed) return;
			isDisposed = true;

			rest.Dispose();
		}
	}
}
