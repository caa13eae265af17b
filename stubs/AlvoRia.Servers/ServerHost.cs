// Stand-in for the maker's four servers (eConnect mobile API, website documents API, device
// firmware API, force-update API), which can't be had here. ServerHost serves all four on one port
// of 127.0.0.1, in-process for tests or from Program for a run.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace AlvoRia.Servers
{
    /// <summary>
    /// One HTTP request, as the API classes see it.
    /// </summary>
    public class Exchange
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public NameValueCollection Query { get; set; } = new NameValueCollection();
        public NameValueCollection Headers { get; set; } = new NameValueCollection();
        public string Body { get; set; } = "";
        /// <summary>
        /// Set by a handler that changed the state, so the host saves it.
        /// </summary>
        public bool Changed { get; set; }
    }

    public class Reply
    {
        public int Status { get; set; } = 200;
        public string ContentType { get; set; } = "application/json; charset=utf-8";
        public byte[] Body { get; set; } = Array.Empty<byte>();
        public NameValueCollection Headers { get; } = new NameValueCollection();

        public static Reply Json(int status, JsonNode json) =>
            new Reply { Status = status, Body = Encoding.UTF8.GetBytes(json?.ToJsonString() ?? "null") };

        public static Reply Text(int status, string text, string contentType = "text/plain; charset=utf-8") =>
            new Reply { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };

        public static Reply Bytes(byte[] body, string contentType) => new Reply { ContentType = contentType, Body = body };
    }

    /// <summary>
    /// Start it, point the app's settings at the URLs below, Stop (or Dispose) it when done.
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        readonly object stateLock = new object();
        readonly string statePath;
        HttpListener listener;
        Task loop;

        public string DataFolder { get; }
        public ServerState State { get; }
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
        /// <summary>
        /// Gets one line per request when set, e.g. Console.Out.
        /// </summary>
        public TextWriter Log { get; set; }
        public string BaseUrl { get; private set; }

        /// <summary>
        /// The app's eConnect base URL: the request classes' paths (/api/...) go right after it.
        /// </summary>
        public string EConnectUrl => BaseUrl;
        /// <summary>
        /// Format string of the documents request: {0} language, {1} article number, {2} category.
        /// </summary>
        public string DocumentsUrlFormat => BaseUrl + "/website/api/documents/{0}/{1}/{2}";
        /// <summary>
        /// The app appends /Firmware/{device name} to it.
        /// </summary>
        public string DeviceFirmwareUrl => BaseUrl + "/firmware-api";
        public string ForceUpdateUrl => BaseUrl + "/force-update";
        /// <summary>
        /// Format string of the eConnect registration page: {0} culture name, {1} token.
        /// </summary>
        public string RegistrationUrlFormat => BaseUrl + "/registration?lang={0}&token={1}";

        internal EConnectApi EConnect { get; }
        internal WebsiteDocumentsApi Documents { get; }
        internal DeviceFirmwareApi Firmware { get; }
        internal ForceUpdateApi ForceUpdate { get; }

        /// <summary>
        /// dataFolder holds seed.json, Documents/ and Firmware/ (default: the Data folder beside
        /// this assembly). With a stateFolder, the state is read from and saved to
        /// stateFolder/servers-state.json, so it outlives a restart.
        /// </summary>
        public ServerHost(string dataFolder = null, string stateFolder = null)
        {
            DataFolder = Path.GetFullPath(dataFolder ?? Path.Combine(AppContext.BaseDirectory, "Data"));
            statePath = stateFolder == null ? null : Path.Combine(Path.GetFullPath(stateFolder), "servers-state.json");
            State = statePath != null && File.Exists(statePath)
                ? ServerState.Load(statePath)
                : ServerState.Load(Path.Combine(DataFolder, "seed.json"));
            EConnect = new EConnectApi(this);
            Documents = new WebsiteDocumentsApi(this);
            Firmware = new DeviceFirmwareApi(this);
            ForceUpdate = new ForceUpdateApi(this);
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 picks a free port) and returns the base URL, e.g.
        /// http://127.0.0.1:5080.
        /// </summary>
        public string Start(int port = 0)
        {
            if (listener != null)
            {
                throw new InvalidOperationException("Already started");
            }
            for (int attempt = 0; ; attempt++)
            {
                int chosen = port != 0 ? port : FreePort();
                var candidate = new HttpListener();
                candidate.Prefixes.Add($"http://127.0.0.1:{chosen}/");
                try
                {
                    candidate.Start();
                    listener = candidate;
                    BaseUrl = $"http://127.0.0.1:{chosen}";
                    break;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10)
                {
                    candidate.Close();
                }
            }
            loop = Task.Run(AcceptLoop);
            return BaseUrl;
        }

        public void Stop()
        {
            var current = listener;
            listener = null;
            if (current == null)
            {
                return;
            }
            current.Close();
            try
            {
                loop?.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
        }

        public void Dispose() => Stop();

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task AcceptLoop()
        {
            var current = listener;
            while (current != null && current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync();
                }
                catch (Exception) when (!current.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var exchange = new Exchange
            {
                Method = request.HttpMethod.ToUpperInvariant(),
                Path = request.Url.AbsolutePath,
                Query = request.QueryString,
                Headers = request.Headers
            };
            Reply reply;
            try
            {
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                {
                    exchange.Body = reader.ReadToEnd();
                }
                reply = Handle(exchange);
            }
            catch (Exception e)
            {
                reply = Reply.Text(500, e.ToString());
            }
            Log?.WriteLine($"{DateTime.Now:HH:mm:ss} {exchange.Method} {request.Url.PathAndQuery} -> {reply.Status}");
            try
            {
                var response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                foreach (string key in reply.Headers)
                {
                    response.Headers[key] = reply.Headers[key];
                }
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to tell it.
            }
        }

        /// <summary>
        /// Routes one request to its API by path and saves the state when the API changed it.
        /// Callable without HTTP, e.g. from a test.
        /// </summary>
        public Reply Handle(Exchange exchange)
        {
            lock (stateLock)
            {
                var path = exchange.Path;
                Reply reply =
                    path.StartsWith("/api/", StringComparison.Ordinal) || path.StartsWith("/registration", StringComparison.Ordinal) ? EConnect.Handle(exchange)
                    : path.StartsWith("/website/", StringComparison.Ordinal) ? Documents.Handle(exchange)
                    : path.StartsWith("/firmware-api/", StringComparison.Ordinal) ? Firmware.Handle(exchange)
                    : path == "/force-update" ? ForceUpdate.Handle(exchange)
                    : Reply.Text(404, "No such path: " + path);
                if (exchange.Changed && statePath != null)
                {
                    State.Save(statePath);
                }
                return reply;
            }
        }

        /// <summary>
        /// The user and password of a Basic authorization header, or nulls without one.
        /// </summary>
        internal static (string User, string Password) BasicAuth(Exchange exchange)
        {
            var header = exchange.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return (null, null);
            }
            try
            {
                var text = Encoding.Latin1.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = text.IndexOf(':');
                return colon < 0 ? (text, null) : (text.Substring(0, colon), text.Substring(colon + 1));
            }
            catch (FormatException)
            {
                return (null, null);
            }
        }

        /// <summary>
        /// Null when the request carries the given Basic credentials, else the 401 to send.
        /// </summary>
        internal static Reply CheckBasicAuth(Exchange exchange, BasicCredentials expected, string realm)
        {
            var (user, password) = BasicAuth(exchange);
            if (user != null && user == expected.User && password == expected.Password)
            {
                return null;
            }
            var reply = Reply.Json(401, new JsonObject { ["error"] = "Wrong or missing Basic credentials" });
            reply.Headers["WWW-Authenticate"] = $"Basic realm=\"{realm}\"";
            return reply;
        }

        /// <summary>
        /// A file or folder name from a URL, or null if it could leave its folder.
        /// </summary>
        internal static string SafeName(string name)
        {
            name = Uri.UnescapeDataString(name ?? "");
            return name.Length == 0 || name == "." || name == ".." || name.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0 ? null : name;
        }
    }
}
