/*
 * Contract of the client for the mobile server API. Each call takes a request model and a
 * cancellation token, and each call that returns data gives back the parsed response model.
 * IsOnline, IsValidToken and Token expose state that the implementation holds. Members that return
 * a plain Task give no data back, and a failure arrives as an exception from the task.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValviMex.eConnect.MobileClientApi.Models;

namespace ValviMex.eConnect.MobileClientApi
{
	public interface IEConnectMobileClientApi
	{
		bool IsOnline { get; }
		bool IsValidToken { get; }
		string Token { get; }

		Task GetToken(GetTokenRequest request, CancellationToken token);
		void ClearCredentials();

		Task ClearDeviceConfigurationChanged(ClearDeviceConfigurationChangedRequest request, CancellationToken token);
		Task<List<Control>> GetDeviceConfiguration(GetDeviceConfigurationRequest request, CancellationToken token);
		Task<GetDeviceInformationResponse> GetDeviceInformation(GetDeviceInformationRequest request, CancellationToken token);
		Task<List<Company>> GetUserCompanies(GetUserCompaniesRequest request, CancellationToken token);
		Task<GetUserInfoResponse> GetUserInfo(GetUserInfoRequest request, CancellationToken token);
		Task SetDeviceConfiguration(SetDeviceConfigurationRequest request, CancellationToken token);
		Task SetDeviceCoordinates(SetDeviceCoordinatesRequest request, CancellationToken token);
		Task PatchDeviceInformation(PatchDeviceInformationRequest request, CancellationToken token);
		Task ResetPassword(ResetPasswordRequest request, CancellationToken token);
		Task SaveUnitConfigBookmarks(SaveUnitConfigBookmarksRequest request, CancellationToken token);
		/// <summary>
		/// Its Data is the comma separated id list that SaveUnitConfigBookmarks stores in its own
		/// Data for the same unitTypeId.
		/// </summary>
		Task<GetUnitConfigBookmarksResponse> GetUnitConfigBookmarks(GetUnitConfigBookmarksRequest request, CancellationToken token);
	}
}
