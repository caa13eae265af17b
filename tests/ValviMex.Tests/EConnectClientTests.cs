/*
 * Tests EConnectMobileClientApi against a small HttpListener fake on a loopback port. Serve
 * records every request's method, path and JSON body. It answers getToken with token "T1" only for
 * password "secret". Every other path gets the same device-info JSON, with status 200 only when
 * the body carries T1. Tests check both what the client returns and what it sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ValviMex.CloudConnectivity.Abstract;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.eConnect.MobileClientApi.Models;
using Xunit;

namespace ValviMex.Tests
{
    public class EConnectClientTests : IDisposable
    {
        /// <summary>
        /// NetworkAccess is settable so a test can switch to Local and check that requests are
        /// refused.
        /// </summary>
        private class Connectivity : ICloudConnectivity
        {
            public NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
            public void StartMonitoring() { }
            public void StopMonitoring() { }
        }

        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Written by Serve on a background task under a lock on the list; tests read it after
        /// their awaited calls.
        /// </summary>
        private readonly List<(string Method, string Path, JObject Body)> received = new List<(string, string, JObject)>();
        private readonly string baseUrl;

        public EConnectClientTests()
        {
            // Binding a TcpListener to port 0 makes the system choose a free port, which is read
            // and then released for HttpListener to use.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            baseUrl = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            // Serve runs in the background for the life of the instance, without being awaited.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Stop is called, and the catch then ends the loop.
                try { context = await listener.GetContextAsync(); } catch { return; }
                // Every request body is parsed as a JSON object, including GET-like device calls.
                var body = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                lock (received) received.Add((context.Request.HttpMethod, context.Request.Url.AbsolutePath, body));
                string answer;
                if (context.Request.Url.AbsolutePath == "/api/tokenV2/getToken")
                {
                    var ok = (string)body["password"] == "secret";
                    context.Response.StatusCode = ok ? 200 : 401;
                    // A good password gets "T1", valid for one hour. A bad one gets 401 with an
                    // error text and errorCode 7, which the client reports as ErrorCode.Unknown.
                    answer = ok
                        ? new JObject { ["token"] = "T1", ["validThroughUtc"] = DateTime.UtcNow.AddHours(1) }.ToString()
                        : new JObject { ["error"] = "wrong password", ["errorCode"] = 7 }.ToString();
                }
                else
                {
                    // Without "T1" in the body the status is 403, though the same answer body is
                    // still written.
                    context.Response.StatusCode = (string)body["token"] == "T1" ? 200 : 403;
                    // The note echoes serialNumber, so "Hall SN7" shows the serial was sent.
                    // HardwareVersion 3 comes back as Hw Version(3, 0).
                    answer = new JObject { ["configChanged"] = true, ["note"] = "Hall " + body["serialNumber"], ["HardwareVersion"] = 3 }.ToString();
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private EConnectMobileClientApi CreateClient(Connectivity connectivity)
            => new EConnectMobileClientApi(connectivity, baseUrl, "AlvoRia", "device-1", SystemTypes.Android, ReleaseTypes.Production, new Version(1, 2, 3), "AlvoRia/1.2");

        [Fact]
        public async Task SignsIn_AndSendsADeviceRequestWithTheToken()
        {
            using var client = CreateClient(new Connectivity());

            await client.GetToken(new GetTokenRequest("user@example.com", "secret"), CancellationToken.None);
            var info = await client.GetDeviceInformation(new GetDeviceInformationRequest(12, "SN7"), CancellationToken.None);
            await client.PatchDeviceInformation(new PatchDeviceInformationRequest(12, "SN7", "IMEI9") { Unit = { Note = "Lobby", Address = new Address { City = "Oslo" } } }, CancellationToken.None);

            Assert.True(client.IsValidToken);
            Assert.Equal("Hall SN7", info.Note);
            Assert.True(info.ConfiurationChanged);
            Assert.Equal(new Version(3, 0), info.Hw);
            // Each call is awaited before the next, so received[0], [1] and [2] are the login,
            // device read and patch in that order.
            var login = received[0].Body;
            Assert.Equal("user@example.com", (string)login["email"]);
            Assert.Equal(1, (int)login["major"]);
            Assert.Equal("Android", (string)login["systemType"]);
            var request = received[1];
            Assert.Equal("/api/connectMobileV2/getDeviceInfo", request.Path);
            Assert.Equal("T1", (string)request.Body["token"]);
            Assert.Equal(12, (int)request.Body["productId"]);
            var patch = received[2];
            Assert.Equal("PATCH", patch.Method);
            Assert.Equal("Lobby", (string)patch.Body["note"]);
            // The patch body is flat: the Unit's note and address city sit at the top level beside
            // IMEI.
            Assert.Equal("IMEI9", (string)patch.Body["IMEI"]);
            Assert.Equal("Oslo", (string)patch.Body["City"]);
        }

        [Fact]
        public async Task WrongPassword_OrNoInternet_OrNoLogin_Fail()
        {
            var connectivity = new Connectivity();
            using var client = CreateClient(connectivity);

            var failure = await Assert.ThrowsAsync<FailedRequestException>(() => client.GetToken(new GetTokenRequest("user@example.com", "wrong"), CancellationToken.None));
            Assert.Equal(HttpStatusCode.Unauthorized, failure.StatusCode);
            Assert.Equal("wrong password", failure.ErrorResponse.Error);
            Assert.Equal(ErrorCode.Unknown, failure.ErrorResponse.ErrorCode);
            // After a failed sign-in there is no valid token, so a call that needs one throws
            // NotLoggedInException.
            Assert.False(client.IsValidToken);
            await Assert.ThrowsAsync<NotLoggedInException>(() => client.GetUserInfo(new GetUserInfoRequest(), CancellationToken.None));

            // With only local access, even the right password is refused with
            // NoInternetAccessException.
            connectivity.NetworkAccess = NetworkAccess.Local;
            await Assert.ThrowsAsync<NoInternetAccessException>(() => client.GetToken(new GetTokenRequest("user@example.com", "secret"), CancellationToken.None));
        }

        public void Dispose()
        {
            // Stopping the listener also ends the Serve loop.
            listener.Stop();
        }
    }
}
