// Stand-in for the eConnect mobile API server of the maker (token, user info, companies, device
// information and configuration, bookmarks, password reset, and the registration page), which can't
// be had here. It answers the request classes of ValviMex.eConnect.MobileClientApi: JSON objects
// whose keys are their [Body] keys, credentials (email, password, token) in every body but sign-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace AlvoRia.Servers
{
    internal class EConnectApi
    {
        /// <summary>
        /// errorCode values of an ErrorResponse; the client knows none of them by name.
        /// </summary>
        public const int InvalidCredentials = 1, InvalidToken = 2, BadRequest = 3, NotFound = 4, Forbidden = 5, WrongMethod = 6, Conflict = 7;

        readonly ServerHost host;
        readonly Dictionary<string, (string Email, DateTime ValidThroughUtc)> tokens = new Dictionary<string, (string, DateTime)>();
        readonly Dictionary<string, (string Method, Func<JsonObject, UserRecord, Exchange, Reply> Handler)> routes;

        ServerState State => host.State;

        public EConnectApi(ServerHost host)
        {
            this.host = host;
            routes = new Dictionary<string, (string, Func<JsonObject, UserRecord, Exchange, Reply>)>
            {
                ["/api/tokenV2/getToken"] = ("POST", GetToken),
                ["/api/connectMobileV2/getUserInfo"] = ("POST", GetUserInfo),
                ["/api/companyV2/getUserCompanies"] = ("POST", GetUserCompanies),
                ["/api/connectMobileV2/getDeviceInfo"] = ("POST", GetDeviceInfo),
                ["/api/connectMobileV2/patchDeviceInfo"] = ("PATCH", PatchDeviceInfo),
                ["/api/connectMobileV2/setDeviceCoordinates"] = ("POST", SetDeviceCoordinates),
                ["/api/connectMobileV2/getDeviceConfiguration"] = ("POST", GetDeviceConfiguration),
                ["/api/connectMobileV2/setDeviceConfiguration"] = ("POST", SetDeviceConfiguration),
                ["/api/connectMobileV2/clearDeviceConfigurationChanged"] = ("POST", ClearDeviceConfigurationChanged),
                ["/api/connectMobileV2/saveUnitConfigBookmarks"] = ("POST", SaveUnitConfigBookmarks),
                ["/api/connectMobileV2/getUnitConfigBookmarks"] = ("POST", GetUnitConfigBookmarks),
                ["/api/userV2/passwordReset"] = ("POST", PasswordReset),
            };
        }

        public Reply Handle(Exchange x)
        {
            if (x.Path == "/registration")
            {
                return Registration(x);
            }
            if (!routes.TryGetValue(x.Path, out var route))
            {
                return Error(x, HttpStatusCode.NotFound, NotFound, "No such API: " + x.Path);
            }
            if (x.Method != route.Method)
            {
                return Error(x, HttpStatusCode.MethodNotAllowed, WrongMethod, $"{x.Path} takes {route.Method}, not {x.Method}");
            }
            JsonObject body;
            try
            {
                body = JsonNode.Parse(x.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
            }
            catch (JsonException)
            {
                body = null;
            }
            if (body == null)
            {
                return Error(x, HttpStatusCode.BadRequest, BadRequest, "The body must be a JSON object");
            }
            UserRecord user = null;
            if (x.Path != "/api/tokenV2/getToken")
            {
                user = Authenticate(body);
                if (user == null)
                {
                    return Error(x, HttpStatusCode.Unauthorized, InvalidToken, "Invalid or expired token, or credentials that do not match it");
                }
            }
            try
            {
                return route.Handler(body, user, x);
            }
            catch (ApiError e)
            {
                return Error(x, e.Status, e.Code, e.Message);
            }
        }

        /// <summary>
        /// The user whose email, password and unexpired token the body carries, else null.
        /// </summary>
        UserRecord Authenticate(JsonObject body)
        {
            var token = Str(body, "token");
            if (token == null || !tokens.TryGetValue(token, out var issued) || issued.ValidThroughUtc <= DateTime.UtcNow)
            {
                return null;
            }
            var user = State.FindUser(Str(body, "email"));
            return user != null && string.Equals(user.Email, issued.Email, StringComparison.OrdinalIgnoreCase) && user.Password == Str(body, "password")
                ? user : null;
        }

        string IssueToken(UserRecord user, out DateTime validThroughUtc)
        {
            foreach (var stale in tokens.Where(t => t.Value.ValidThroughUtc <= DateTime.UtcNow).Select(t => t.Key).ToList())
            {
                tokens.Remove(stale);
            }
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            validThroughUtc = DateTime.UtcNow.Add(host.TokenLifetime);
            tokens[token] = (user.Email, validThroughUtc);
            return token;
        }

        Reply GetToken(JsonObject body, UserRecord unused, Exchange x)
        {
            var user = State.FindUser(Str(body, "email"));
            if (user == null || user.Password != Str(body, "password"))
            {
                return Error(x, HttpStatusCode.Unauthorized, InvalidCredentials, "Wrong email or password");
            }
            var token = IssueToken(user, out var validThroughUtc);
            user.LastClient = $"{Str(body, "client")} {Str(body, "clientId")} {Str(body, "systemType")} {Str(body, "releaseType")} "
                + $"{Int(body, "major")}.{Int(body, "minor")}.{Int(body, "build")}";
            user.LastSignInUtc = DateTime.UtcNow;
            x.Changed = true;
            return Reply.Json(200, new JsonObject
            {
                ["token"] = token,
                ["validThroughUtc"] = validThroughUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
            });
        }

        Reply GetUserInfo(JsonObject body, UserRecord user, Exchange x)
        {
            // A user without a company gets a company with no id and an empty name, which the
            // client reads as Company.NullId.
            var company = State.FindCompany(user.CompanyId);
            return Reply.Json(200, new JsonObject
            {
                ["userName"] = user.UserName,
                ["email"] = user.Email,
                ["company"] = company != null ? CompanyJson(company) : new JsonObject { ["id"] = null, ["companyName"] = "" }
            });
        }

        Reply GetUserCompanies(JsonObject body, UserRecord user, Exchange x) =>
            Reply.Json(200, new JsonArray(UserCompanies(user).Select(c => (JsonNode)CompanyJson(c)).ToArray()));

        IEnumerable<CompanyRecord> UserCompanies(UserRecord user) =>
            user.CompanyIds.Concat(user.CompanyId is int own ? new[] { own } : Array.Empty<int>()).Distinct()
                .Select(id => State.FindCompany(id)).Where(c => c != null).OrderBy(c => c.Name);

        Reply GetDeviceInfo(JsonObject body, UserRecord user, Exchange x) => Reply.Json(200, DeviceJson(Device(body, user, x, register: true)));

        Reply PatchDeviceInfo(JsonObject body, UserRecord user, Exchange x)
        {
            var device = Device(body, user, x, register: true);
            // The unit's fields and its address's come flat in the body; fields left null stay as they are.
            var unit = body;
            if (Int(unit, "companyId") is int companyId && companyId != device.CompanyId)
            {
                if (State.FindCompany(companyId) == null)
                {
                    throw new ApiError(HttpStatusCode.NotFound, NotFound, $"No company with id {companyId}");
                }
                if (!UserCompanies(user).Any(c => c.Id == companyId))
                {
                    throw new ApiError(HttpStatusCode.Forbidden, Forbidden, $"{user.Email} does not work for company {companyId}");
                }
                device.CompanyId = companyId;
            }
            device.Note = Str(unit, "note") ?? device.Note;
            device.PhoneNumber = Str(unit, "phoneNumber") ?? device.PhoneNumber;
            device.Imei = Str(unit, "IMEI") ?? device.Imei;
            device.SoftwareVersionMajor = Int(unit, "SoftwareVersionMajor") ?? device.SoftwareVersionMajor;
            device.SoftwareVersionMinor = Int(unit, "SoftwareVersionMinor") ?? device.SoftwareVersionMinor;
            device.HardwareVersion = Int(unit, "HardwareVersion") ?? device.HardwareVersion;
            device.Address.AddressLine1 = Str(unit, "AddressLine1") ?? device.Address.AddressLine1;
            device.Address.AddressLine2 = Str(unit, "AddressLine2") ?? device.Address.AddressLine2;
            device.Address.PostalCode = Str(unit, "PostalCode") ?? device.Address.PostalCode;
            device.Address.City = Str(unit, "City") ?? device.Address.City;
            Touch(device, user, x);
            return Reply.Json(200, DeviceJson(device));
        }

        Reply SetDeviceCoordinates(JsonObject body, UserRecord user, Exchange x)
        {
            var device = Device(body, user, x, register: true);
            var coordinates = body["contentCoordinates"] as JsonObject
                ?? throw new ApiError(HttpStatusCode.BadRequest, BadRequest, "contentCoordinates is missing");
            double longitude = Double(coordinates, "longitude"), latitude = Double(coordinates, "latitude");
            if (latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
            {
                throw new ApiError(HttpStatusCode.BadRequest, BadRequest, $"No such place: longitude {longitude}, latitude {latitude}");
            }
            device.Coordinates = new CoordinatesRecord
            {
                Longitude = longitude,
                Latitude = latitude,
                Range = Double(coordinates, "range"),
                GeocodeStatus = Int(body, "geocodeStatus") ?? 0
            };
            Touch(device, user, x);
            return Reply.Json(200, new JsonObject());
        }

        Reply GetDeviceConfiguration(JsonObject body, UserRecord user, Exchange x)
        {
            var device = Device(body, user, x, register: false);
            return Reply.Json(200, new JsonArray(device.Controls.OrderBy(c => c.ControlId)
                .Select(c => (JsonNode)new JsonObject { ["controlId"] = c.ControlId, ["controlData"] = c.ControlData?.DeepClone() }).ToArray()));
        }

        /// <summary>
        /// Keeps the sent controls (a control sent again replaces its value). The device then has
        /// a pending configuration unless the request says changeConfigFlag false, as the app does
        /// when it uploads what it read from the device itself.
        /// </summary>
        Reply SetDeviceConfiguration(JsonObject body, UserRecord user, Exchange x)
        {
            var device = Device(body, user, x, register: true);
            var configs = body["configs"] as JsonArray ?? throw new ApiError(HttpStatusCode.BadRequest, BadRequest, "configs is missing");
            foreach (var item in configs)
            {
                var control = item as JsonObject;
                var id = control == null ? null : Int(control, "controlId");
                if (id == null)
                {
                    throw new ApiError(HttpStatusCode.BadRequest, BadRequest, "Every control needs a controlId");
                }
                device.Controls.RemoveAll(c => c.ControlId == id);
                device.Controls.Add(new ControlRecord { ControlId = id.Value, ControlData = control["controlData"]?.DeepClone() });
            }
            device.ConfigChanged = Bool(body, "changeConfigFlag") ?? true;
            device.ConfigChangeDateTimeUtc = Str(body, "changeDateTimeUtc") ?? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.ffffffZ", CultureInfo.InvariantCulture);
            Touch(device, user, x);
            return Reply.Json(200, new JsonObject());
        }

        Reply ClearDeviceConfigurationChanged(JsonObject body, UserRecord user, Exchange x)
        {
            var device = Device(body, user, x, register: false);
            device.ConfigChanged = false;
            Touch(device, user, x);
            return Reply.Json(200, new JsonObject());
        }

        Reply SaveUnitConfigBookmarks(JsonObject body, UserRecord user, Exchange x)
        {
            int unitTypeId = Int(body, "unitTypeId") ?? throw new ApiError(HttpStatusCode.BadRequest, BadRequest, "unitTypeId is missing");
            var ids = (Str(body, "data") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (ids.Any(id => !int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)))
            {
                throw new ApiError(HttpStatusCode.BadRequest, BadRequest, "data must be parameter ids separated by commas");
            }
            var record = State.Bookmarks.FirstOrDefault(b => b.UnitTypeId == unitTypeId && string.Equals(b.Email, user.Email, StringComparison.OrdinalIgnoreCase));
            if (record == null)
            {
                State.Bookmarks.Add(record = new BookmarkRecord { Email = user.Email, UnitTypeId = unitTypeId });
            }
            record.Data = string.Join(",", ids.Distinct());
            x.Changed = true;
            return Reply.Json(200, new JsonObject());
        }

        Reply GetUnitConfigBookmarks(JsonObject body, UserRecord user, Exchange x)
        {
            int unitTypeId = Int(body, "unitTypeId") ?? throw new ApiError(HttpStatusCode.BadRequest, BadRequest, "unitTypeId is missing");
            var record = State.Bookmarks.FirstOrDefault(b => b.UnitTypeId == unitTypeId && string.Equals(b.Email, user.Email, StringComparison.OrdinalIgnoreCase));
            // No bookmarks give a null data rather than "", which the app would fail to parse.
            return Reply.Json(200, new JsonObject { ["data"] = string.IsNullOrEmpty(record?.Data) ? null : record.Data });
        }

        /// <summary>
        /// Gives the end user a new password and "mails" it: the mail goes to the outbox and the
        /// host's log.
        /// </summary>
        Reply PasswordReset(JsonObject body, UserRecord user, Exchange x)
        {
            var endUser = State.FindUser(Str(body, "endUserEmail"))
                ?? throw new ApiError(HttpStatusCode.NotFound, NotFound, $"No user with email {Str(body, "endUserEmail")}");
            endUser.Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(5)).ToLowerInvariant();
            var mail = new MailRecord
            {
                To = endUser.Email,
                LangCode = Str(body, "langCode") ?? "en",
                Subject = "eConnect password reset",
                Text = $"Hello {endUser.UserName}, your new eConnect password is {endUser.Password}",
                SentUtc = DateTime.UtcNow
            };
            State.Outbox.Add(mail);
            host.Log?.WriteLine($"Mail to {mail.To} ({mail.LangCode}): {mail.Text}");
            x.Changed = true;
            return Reply.Json(200, new JsonObject());
        }

        /// <summary>
        /// The registration page the app opens with a token of its registration-page account: GET
        /// shows the form, POST creates the user and their company.
        /// </summary>
        Reply Registration(Exchange x)
        {
            var form = x.Method == "POST" ? HttpUtility.ParseQueryString(x.Body) : x.Query;
            var token = form["token"];
            if (token == null || !tokens.TryGetValue(token, out var issued) || issued.ValidThroughUtc <= DateTime.UtcNow)
            {
                return Reply.Text(401, Page("Registration", "<p>This link has expired. Open the registration again from the app.</p>"), "text/html; charset=utf-8");
            }
            string Field(string name) => (form[name] ?? "").Trim();
            string message = "";
            if (x.Method == "POST")
            {
                if (Field("email").IndexOf('@') <= 0 || Field("password").Length < 4 || Field("userName").Length == 0)
                {
                    message = "Give a name, an email address and a password of at least 4 characters.";
                }
                else if (State.FindUser(Field("email")) != null)
                {
                    message = "An account with this email address exists already.";
                }
                else
                {
                    int? companyId = null;
                    if (Field("companyName").Length > 0)
                    {
                        companyId = State.Companies.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1;
                        State.Companies.Add(new CompanyRecord { Id = companyId.Value, Name = Field("companyName") });
                    }
                    State.Users.Add(new UserRecord
                    {
                        Email = Field("email"),
                        Password = Field("password"),
                        UserName = Field("userName"),
                        CompanyId = companyId,
                        CompanyIds = companyId is int id ? new List<int> { id } : new List<int>()
                    });
                    x.Changed = true;
                    return Reply.Text(201, Page("Registration", $"<p>Account {HttpUtility.HtmlEncode(Field("email"))} created. Sign in from the app.</p>"), "text/html; charset=utf-8");
                }
            }
            var html = $"<p>{HttpUtility.HtmlEncode(message)}</p><form method=\"post\" action=\"/registration\">"
                + $"<input type=\"hidden\" name=\"token\" value=\"{HttpUtility.HtmlAttributeEncode(token)}\">"
                + $"<input type=\"hidden\" name=\"lang\" value=\"{HttpUtility.HtmlAttributeEncode(Field("lang"))}\">"
                + "<p>Name <input name=\"userName\"></p><p>Email <input name=\"email\"></p><p>Password <input name=\"password\" type=\"password\"></p>"
                + "<p>Company <input name=\"companyName\"></p><p><button type=\"submit\">Register</button></p></form>";
            return Reply.Text(message.Length == 0 ? 200 : 400, Page("Registration", html), "text/html; charset=utf-8");
        }

        static string Page(string title, string body) => $"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>";

        /// <summary>
        /// The device named by productId and serialNumber, if the user may see it. A device the
        /// server has never heard of is registered on first contact when register is set (no
        /// company owns it yet), else it is a 404.
        /// </summary>
        DeviceRecord Device(JsonObject body, UserRecord user, Exchange x, bool register)
        {
            int productId = Int(body, "productId") ?? throw new ApiError(HttpStatusCode.BadRequest, BadRequest, "productId is missing");
            var serial = Str(body, "serialNumber");
            if (string.IsNullOrWhiteSpace(serial))
            {
                throw new ApiError(HttpStatusCode.BadRequest, BadRequest, "serialNumber is missing");
            }
            var device = State.FindDevice(productId, serial);
            if (device == null)
            {
                if (!register)
                {
                    throw new ApiError(HttpStatusCode.NotFound, NotFound, $"No device {productId} with serial number {serial}");
                }
                device = new DeviceRecord { ProductId = productId, SerialNumber = serial.Trim(), ModifiedBy = user.Email, ModifiedUtc = DateTime.UtcNow };
                State.Devices.Add(device);
                x.Changed = true;
            }
            if (device.CompanyId is int owner && !UserCompanies(user).Any(c => c.Id == owner))
            {
                throw new ApiError(HttpStatusCode.Forbidden, Forbidden, $"{user.Email} has no access to device {productId} with serial number {serial}");
            }
            return device;
        }

        static void Touch(DeviceRecord device, UserRecord user, Exchange x)
        {
            device.ModifiedBy = user.Email;
            device.ModifiedUtc = DateTime.UtcNow;
            x.Changed = true;
        }

        JsonObject DeviceJson(DeviceRecord d)
        {
            var company = State.FindCompany(d.CompanyId);
            return new JsonObject
            {
                ["productId"] = d.ProductId,
                ["serialNumber"] = d.SerialNumber,
                ["configChanged"] = d.ConfigChanged,
                ["Address"] = AddressJson(d.Address),
                ["CompanyId"] = d.CompanyId,
                ["Company"] = company == null ? null : CompanyJson(company),
                ["note"] = d.Note,
                ["phoneNumber"] = d.PhoneNumber,
                ["IMEI"] = d.Imei,
                ["ModifiedBy"] = d.ModifiedBy,
                ["ModifiedDateTimeLocal"] = d.ModifiedUtc.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                ["HardwareVersion"] = Math.Clamp(d.HardwareVersion, 0, 255),
                ["SoftwareVersionMajor"] = Math.Clamp(d.SoftwareVersionMajor, 0, 255),
                ["SoftwareVersionMinor"] = Math.Clamp(d.SoftwareVersionMinor, 0, 255),
                ["coordinates"] = d.Coordinates == null ? null : new JsonObject
                {
                    ["longitude"] = d.Coordinates.Longitude,
                    ["latitude"] = d.Coordinates.Latitude,
                    ["range"] = d.Coordinates.Range,
                    ["geocodeStatus"] = d.Coordinates.GeocodeStatus
                }
            };
        }

        static JsonObject CompanyJson(CompanyRecord c) =>
            new JsonObject { ["id"] = c.Id, ["companyName"] = c.Name, ["address"] = AddressJson(c.Address) };

        static JsonObject AddressJson(AddressRecord a) => a == null ? null : new JsonObject
        {
            ["AddressLine1"] = a.AddressLine1,
            ["AddressLine2"] = a.AddressLine2,
            ["PostalCode"] = a.PostalCode,
            ["City"] = a.City
        };

        static Reply Error(Exchange x, HttpStatusCode status, int code, string message)
        {
            var parts = x.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            return Reply.Json((int)status, new JsonObject
            {
                ["apiErrorModule"] = parts.Length > 1 ? parts[1] : "api",
                ["error"] = message,
                ["errorCode"] = code,
                ["dateTimeUtc"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
            });
        }

        static string Str(JsonObject o, string key) =>
            o[key] is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;

        static int? Int(JsonObject o, string key)
        {
            if (o[key] is not JsonValue v)
            {
                return null;
            }
            if (v.TryGetValue(out int i))
            {
                return i;
            }
            if (v.TryGetValue(out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                return i;
            }
            throw new ApiError(HttpStatusCode.BadRequest, BadRequest, $"{key} must be a whole number");
        }

        static double Double(JsonObject o, string key) =>
            o[key] is JsonValue v && v.TryGetValue(out double d) ? d : throw new ApiError(HttpStatusCode.BadRequest, BadRequest, $"{key} must be a number");

        static bool? Bool(JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue(out bool b) ? b : null;

        class ApiError : Exception
        {
            public HttpStatusCode Status { get; }
            public int Code { get; }

            public ApiError(HttpStatusCode status, int code, string message) : base(message)
            {
                Status = status;
                Code = code;
            }
        }
    }
}
