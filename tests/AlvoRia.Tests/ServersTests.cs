/*
 * Integration tests that run real API clients against the in-process ServerHost's eConnect,
 * firmware and documents endpoints. xUnit builds a new instance per test, so each test gets its
 * own started host and signed-out client. Dispose closes the client and then the host. The Online
 * stub always reports internet access, so clients go ahead with requests.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using AlvoRia.Servers;
using AlvoRia.Services.Companies;
using AlvoRia.Services.DeviceFirmware.Api;
using AlvoRia.Services.ValviMexWebsiteApiService;
using ValviMex.CloudConnectivity.Abstract;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.eConnect.MobileClientApi.Models;
using Xunit;

namespace AlvoRia.Tests
{
    public class ServersTests : IDisposable
    {
        /// <summary>
        /// Always reports internet access; as EConnectClientTests shows, the eConnect client throws
        /// NoInternetAccessException when it reports Local instead.
        /// </summary>
        private class Online : ICloudConnectivity
        {
            public NetworkAccess NetworkAccess => NetworkAccess.Internet;
            public void StartMonitoring() { }
            public void StopMonitoring() { }
        }

        private readonly ServerHost host = new ServerHost();
        private readonly EConnectMobileClientApi client;

        public ServersTests()
        {
            host.Start(0);
            // The client is built only after the host has started and points at host.EConnectUrl.
            client = new EConnectMobileClientApi(new Online(), host.EConnectUrl, "AlvoRia", "test-device", SystemTypes.Android, ReleaseTypes.Production, new Version(1, 0, 0), "AlvoRia/1.0");
        }

        [Fact]
        public async Task EConnect_SignsIn_ListsCompanies_AndReadsBackWhatTheAppStores()
        {
            // A wrong password must fail with 401, and the right one then signs in and keeps the
            // token in the client for the calls below.
            var wrong = await Assert.ThrowsAsync<FailedRequestException>(() => client.GetToken(new GetTokenRequest("demo@example.com", "nope"), CancellationToken.None));
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);

            await client.GetToken(new GetTokenRequest("demo@example.com", "demo1234"), CancellationToken.None);
            // CompaniesService fetches through the signed-in client, and the demo company must be
            // in the list.
            var companies = new CompaniesService(NullLogger.Instance, client);
            await companies.FetchCompanies(CancellationToken.None);
            Assert.Contains(companies.Companies, c => c.Name == "Demo Security AB");

            var patch = new PatchDeviceInformationRequest(24, "000123", "356938035643809");
            patch.Unit.Note = "Lift 2, north entrance";
            patch.Unit.Address = new Address { City = "Lund" };
            // Reading the device back after the patch shows the server stored the note, IMEI and
            // city.
            await client.PatchDeviceInformation(patch, CancellationToken.None);
            var info = await client.GetDeviceInformation(new GetDeviceInformationRequest(24, "000123"), CancellationToken.None);
            Assert.Equal("Lift 2, north entrance", info.Note);
            Assert.Equal("356938035643809", info.IMEINumber);
            Assert.Equal("Lund", info.Address.City);

            // Bookmarks are stored as comma-separated text per unit type and must read back
            // unchanged.
            await client.SaveUnitConfigBookmarks(new SaveUnitConfigBookmarksRequest { UnitTypeId = 34, Data = "5,9" }, CancellationToken.None);
            var bookmarks = await client.GetUnitConfigBookmarks(new GetUnitConfigBookmarksRequest { UnitTypeId = 34 }, CancellationToken.None);
            Assert.Equal("5,9", bookmarks.Data);
        }

        [Fact]
        public async Task FirmwareAndDocuments_AreListedAndDownloaded()
        {
            var firmwareApi = new DeviceFirmwareApi(new DeviceFirmwareApiConfig(host.DeviceFirmwareUrl, "firmware-app", "firmware-secret"), new Online());
            // SL6 with model 2 must list exactly one firmware image, whose download URL is then
            // fetched, ignoring progress.
            var firmware = await firmwareApi.GetDeviceFirmware("SL6", 2);
            var item = Assert.Single(firmware);
            var bytes = await firmwareApi.DownloadDeviceFirmware(item.DownloadUrl, progress => { });
            Assert.NotEmpty(bytes);

            var websiteApi = new ValviMexWebsiteApi(null, new Online(), new ValviMexWebsiteApiConfig(host.DocumentsUrlFormat, "website-app", "website-secret"));
            var documents = await websiteApi.GetDocuments("SL6-100", "manualer", "en");
            Assert.Equal(2, documents.Count());
            // Every document URL must point at the local host, so nothing is fetched from the
            // internet.
            Assert.All(documents, d => Assert.StartsWith("http://127.0.0.1", d.Url));
        }

        public void Dispose()
        {
            // The client is disposed before the host it talks to.
            client.Dispose();
            host.Dispose();
        }
    }
}
