// Stand-in for the antivirus vendor's cloud console API (the "Belnetia" console): a small HTTP
// server on 127.0.0.1 that keeps its state in memory, loaded from a JSON seed file, and changes it
// as calls are made. Only the calls the plug-in's BelnetiaService makes are served.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelnetiaApi
{
    public class BelnetiaConsole : IDisposable
    {
        private readonly JObject _state;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, (string User, DateTime Expires)> _accessTokens = new Dictionary<string, (string, DateTime)>();
        private readonly Dictionary<string, (string User, DateTime Expires)> _refreshTokens = new Dictionary<string, (string, DateTime)>();
        private readonly object _lock = new object();
        private Thread _thread;

        public BelnetiaConsole(JObject seed, string prefix = "http://127.0.0.1:8765/")
        {
            _state = seed;
            _listener.Prefixes.Add(prefix);
        }

        public static BelnetiaConsole FromFile(string seedFile, string prefix = "http://127.0.0.1:8765/")
        {
            return new BelnetiaConsole(JObject.Parse(File.ReadAllText(seedFile)), prefix);
        }

        /// <summary>The live state, as the API has changed it.</summary>
        public JObject State => _state;

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    lock (_lock) Handle(context);
                }
            }) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status;
            string body;
            try
            {
                var path = request.Url.AbsolutePath.Trim('/').Split('/');
                var query = ParseQuery(request.Url.Query);
                var content = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                (status, body) = path.Length == 2 && path[0] == "auth" && path[1] == "token" && request.HttpMethod == "POST"
                    ? Token(request.Headers["Authorization"], ParseQuery(content))
                    : Service(request.HttpMethod, path, query, content, request.Headers["Authorization"], request.ContentType);
            }
            catch (ApiError e)
            {
                (status, body) = (e.Status, Error(e.Status, e.Message));
            }
            catch (Exception e)
            {
                (status, body) = (500, Error(500, e.Message));
            }
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // POST /auth/token: client credentials in Basic auth, then a password or refresh-token grant.
        private (int, string) Token(string authorization, Dictionary<string, string> form)
        {
            var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_state.Value<string>("ClientId") + ":" + _state.Value<string>("ClientSecret")));
            if (authorization != expected) throw new ApiError(400, "Invalid client credentials");
            string user;
            switch (Get(form, "grant_type"))
            {
                case "password":
                    var match = _state["Users"].FirstOrDefault(u => u.Value<string>("Email") == Get(form, "username") && u.Value<string>("Password") == Get(form, "password"))
                                ?? throw new ApiError(400, "Invalid username or password");
                    user = match.Value<string>("UserId");
                    break;
                case "refresh_token":
                    if (!_refreshTokens.TryGetValue(Get(form, "refresh_token") ?? "", out var refresh) || refresh.Expires < DateTime.UtcNow)
                        throw new ApiError(401, "Invalid or expired refresh token");
                    _refreshTokens.Remove(form["refresh_token"]);
                    user = refresh.User;
                    break;
                default:
                    throw new ApiError(400, "Unsupported grant type");
            }
            var lifetime = _state.Value<int?>("TokenLifetimeSeconds") ?? 3600;
            var accessToken = Guid.NewGuid().ToString("N");
            var refreshToken = Guid.NewGuid().ToString("N");
            _accessTokens[accessToken] = (user, DateTime.UtcNow.AddSeconds(lifetime));
            _refreshTokens[refreshToken] = (user, DateTime.UtcNow.AddSeconds(_state.Value<int?>("RefreshTokenLifetimeSeconds") ?? 86400));
            return (200, new JObject
            {
                ["access_token"] = accessToken, ["refresh_token"] = refreshToken, ["token_type"] = "Bearer", ["expires_in"] = lifetime
            }.ToString(Formatting.None));
        }

        private (int, string) Service(string method, string[] path, Dictionary<string, string> query, string content, string authorization, string contentType)
        {
            if (path.Length < 3 || path[0] != "service" || path[1] != "api") throw new ApiError(404, "Unknown resource");
            var token = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : "";
            if (!_accessTokens.TryGetValue(token, out var access) || access.Expires < DateTime.UtcNow)
                throw new ApiError(401, "Invalid or expired access token");
            var user = access.User;
            var route = string.Join("/", path.Skip(2));

            // service/api/status/site/{keycode} and service/api/status/gsm/dnsp/{keycode}
            if (path[2] == "status")
            {
                if (path.Length == 5 && path[3] == "site" && method == "GET") return SkyStatus(path[4], query);
                if (path.Length == 6 && path[3] == "gsm" && path[4] == "dnsp" && method == "GET") return DnsStatus(path[5], query);
                throw new ApiError(404, "Unknown resource " + route);
            }

            // service/api/console/gsm/{parent}/...
            if (path.Length < 5 || path[2] != "console" || path[3] != "gsm") throw new ApiError(404, "Unknown resource " + route);
            if (path[4] != _state.Value<string>("ParentKeyCode")) throw new ApiError(404, "Unknown parent keycode " + path[4]);
            var rest = path.Skip(5).ToArray();
            switch (rest.Length == 0 ? "" : rest[0])
            {
                case "sites" when rest.Length == 1 && method == "GET":
                    return Ok(SitesQuery(Sites(), user));
                case "sites" when rest.Length == 1 && method == "POST":
                    return Ok(CreateSite(JObject.Parse(content), user));
                case "policies" when rest.Length == 1 && method == "GET":
                    return Ok(new JObject { ["TotalCount"] = _state["Policies"].Count(), ["Policies"] = _state["Policies"] });
                case "admins" when rest.Length == 1 && method == "GET":
                    var admins = new JArray(_state["Users"].Select(u => new JObject
                    {
                        ["UserId"] = u["UserId"], ["Email"] = u["Email"], ["FirstName"] = u["FirstName"], ["LastName"] = u["LastName"], ["UserState"] = "Active"
                    }));
                    return Ok(new JObject { ["TotalCount"] = admins.Count, ["Admins"] = admins });
                case "dnsp" when rest.Length == 2 && rest[1] == "trafficsummary" && method == "GET":
                    return Ok(TrafficSummary(query));
                case "sites" when rest.Length >= 2:
                    return Site(method, Site(rest[1]), rest.Skip(2).ToArray(), query, content, contentType, user);
            }
            throw new ApiError(404, "Unknown resource " + route);
        }

        private (int, string) Site(string method, JObject site, string[] rest, Dictionary<string, string> query, string content, string contentType, string user)
        {
            var call = method + " " + string.Join("/", rest);
            if (call == "GET ") return Ok(SitesQuery(new[] { site }, user));
            if (call == "PUT admins")
            {
                foreach (var admin in JObject.Parse(content)["Admins"])
                {
                    var userId = admin.Value<string>("UserId");
                    if (_state["Users"].All(u => u.Value<string>("UserId") != userId)) throw new ApiError(400, "Unknown user " + userId);
                    Array(site, "Admins").Add(userId);
                }
                return (200, "");
            }
            if (!HasAccess(site, user)) throw new ApiError(403, "User does not have access to site " + site["SiteId"]);
            switch (call)
            {
                case "PUT ":
                    // The edit body must be JSON.
                    if (contentType == null || !contentType.StartsWith("application/json")) throw new ApiError(400, "The site edit must be a JSON body");
                    EditSite(site, JObject.Parse(content));
                    return (200, "");
                case "GET groups":
                    return Ok(new JObject { ["TotalCount"] = Array(site, "Groups").Count, ["Groups"] = Array(site, "Groups") });
                case "GET policies":
                    var policies = new JArray(Array(site, "Policies").Concat(_state["Policies"]));
                    return Ok(new JObject { ["TotalCount"] = policies.Count, ["Policies"] = policies });
                case "GET endpoints":
                    var endpoints = Array(site, "Endpoints");
                    if (query.ContainsKey("machineId"))
                    {
                        var endpoint = endpoints.FirstOrDefault(e => string.Equals(e.Value<string>("MachineId"), query["machineId"], StringComparison.OrdinalIgnoreCase))
                                       ?? throw new ApiError(404, "Unknown endpoint " + query["machineId"]);
                        return Ok(new JObject { ["Endpoints"] = new JArray(endpoint) });
                    }
                    var pageNr = Math.Max(1, int.Parse(Get(query, "pageNr") ?? "1"));
                    var pageSize = Math.Max(1, int.Parse(Get(query, "pageSize") ?? "50"));
                    return Ok(new JObject
                    {
                        ["Endpoints"] = new JArray(endpoints.Skip((pageNr - 1) * pageSize).Take(pageSize)),
                        ["TotalAvailable"] = endpoints.Count, ["PageNr"] = pageNr, ["PageSize"] = pageSize
                    });
                case "PUT endpoints/policy":
                    var setPolicy = JObject.Parse(content);
                    var policy = Array(site, "Policies").Concat(_state["Policies"]).FirstOrDefault(p => p.Value<string>("PolicyId") == setPolicy.Value<string>("PolicyId"))
                                 ?? throw new ApiError(400, "Unknown policy " + setPolicy["PolicyId"]);
                    foreach (var endpoint in Endpoints(site, setPolicy.Value<string>("EndpointsList")))
                    {
                        endpoint["PolicyId"] = policy["PolicyId"];
                        endpoint["PolicyName"] = policy["PolicyName"];
                        endpoint["ModifiedDate"] = Now();
                    }
                    return (200, "");
                case "POST endpoints/deactivate":
                    foreach (var endpoint in Endpoints(site, JObject.Parse(content).Value<string>("EndpointsList")))
                    {
                        endpoint["Deactivated"] = true;
                        endpoint["ModifiedDate"] = Now();
                        foreach (var status in Array(site, "Statuses").Where(s => string.Equals(s.Value<string>("MachineID"), endpoint.Value<string>("MachineId"), StringComparison.OrdinalIgnoreCase)))
                        {
                            status["Deactivated"] = true;
                            status["LastChanged"] = Now();
                        }
                    }
                    return (200, "");
            }
            throw new ApiError(404, "Unknown resource sites/" + site["SiteId"] + "/" + string.Join("/", rest));
        }

        // Status of the endpoints under a site keycode, changed since modifiedSince, in pages linked
        // by continuation tokens.
        private (int, string) SkyStatus(string keycode, Dictionary<string, string> query)
        {
            var site = Sites().FirstOrDefault(s => s.Value<string>("KeyCode") == keycode) ?? throw new ApiError(404, "Unknown site keycode " + keycode);
            var statuses = Array(site, "Statuses").Cast<JObject>();
            if (query.ContainsKey("machineId"))
            {
                var status = statuses.FirstOrDefault(s => string.Equals(s.Value<string>("MachineID"), query["machineId"], StringComparison.OrdinalIgnoreCase))
                             ?? throw new ApiError(404, "Unknown endpoint " + query["machineId"]);
                return Ok(new JObject { ["QueryResults"] = new JArray(status), ["Count"] = 1 });
            }
            return Ok(Page(statuses, "LastChanged", query, "service/api/status/site/" + keycode));
        }

        // DNS protection status of the endpoints under a site keycode or under the parent keycode.
        private (int, string) DnsStatus(string keycode, Dictionary<string, string> query)
        {
            var sites = keycode == _state.Value<string>("ParentKeyCode")
                ? Sites()
                : new[] { Sites().FirstOrDefault(s => s.Value<string>("KeyCode") == keycode) ?? throw new ApiError(404, "Unknown site keycode " + keycode) };
            return Ok(Page(sites.SelectMany(s => Array(s, "DnsStatuses").Cast<JObject>()), "LastModifiedDate", query, "service/api/status/gsm/dnsp/" + keycode));
        }

        private JObject Page(IEnumerable<JObject> rows, string changedField, Dictionary<string, string> query, string uri)
        {
            var since = ParseDate(Get(query, "modifiedSince")) ?? DateTime.MinValue;
            var matching = rows.Where(r => (ParseDate(r.Value<string>(changedField)) ?? DateTime.MaxValue) >= since).ToList();
            var offset = int.Parse(Get(query, "Continuation") ?? "0");
            var batch = Limit(int.Parse(Get(query, "batchSize") ?? "1000"));
            var page = matching.Skip(offset).Take(batch).ToList();
            var next = offset + page.Count < matching.Count ? (offset + page.Count).ToString() : null;
            return new JObject
            {
                ["QueryResults"] = new JArray(page), ["Count"] = page.Count, ["ContinuationToken"] = next,
                ["ContinuationURI"] = next == null ? null : uri + "?Continuation=" + next
            };
        }

        private JObject TrafficSummary(Dictionary<string, string> query)
        {
            var start = ParseDate(Get(query, "startDate")) ?? throw new ApiError(400, "startDate is required");
            var end = ParseDate(Get(query, "endDate")) ?? DateTime.UtcNow;
            var sites = new JArray();
            foreach (var site in Sites())
            {
                var days = Array(site, "DnsTraffic").Where(d => TrafficDay(d) >= start.Date && TrafficDay(d) < end.Date).ToList();
                if (days.Count == 0) continue;
                sites.Add(new JObject
                {
                    ["SiteId"] = site["SiteId"], ["SiteName"] = site["SiteName"],
                    ["DNSRequests"] = days.Sum(d => d.Value<int>("DNSRequests")),
                    ["BlockedDNSRequests"] = days.Sum(d => d.Value<int>("BlockedDNSRequests")),
                    ["RiskyDNSRequests"] = days.Sum(d => d.Value<int>("RiskyDNSRequests"))
                });
            }
            return new JObject { ["StartDate"] = start.ToString("o"), ["EndDate"] = end.ToString("o"), ["Sites"] = sites };
        }

        // A traffic day is a date, or a number of days before today.
        private static DateTime TrafficDay(JToken day) =>
            ParseDate(day.Value<string>("Date")) ?? DateTime.UtcNow.Date.AddDays(-(day.Value<int?>("DaysAgo") ?? 0));

        private JObject CreateSite(JObject create, string user)
        {
            if (string.IsNullOrEmpty(create.Value<string>("SiteName"))) throw new ApiError(400, "SiteName is required");
            var site = new JObject
            {
                ["SiteId"] = Guid.NewGuid().ToString(), ["SiteName"] = create["SiteName"],
                ["KeyCode"] = Guid.NewGuid().ToString("N").Substring(0, 20).ToUpperInvariant(), ["Deactivated"] = false,
                ["BillingCycle"] = create["BillingCycle"], ["BillingDate"] = create["BillingDate"], ["PolicyId"] = create["PolicyId"],
                ["GlobalPolicies"] = create["GlobalPolicies"], ["GlobalOverrides"] = create["GlobalOverrides"],
                ["Modules"] = new JArray(new JObject { ["Type"] = "Endpoint", ["LicenseType"] = create.Value<bool>("Trial") ? "Trial" : "Full" }),
                ["Admins"] = new JArray(user)
            };
            ((JArray)_state["Sites"]).Add(site);
            return new JObject { ["SiteId"] = site["SiteId"], ["KeyCode"] = site["KeyCode"] };
        }

        private static void EditSite(JObject site, JObject edit)
        {
            foreach (var field in new[] { "SiteName", "BillingCycle", "BillingDate", "PolicyId", "GlobalPolicies", "GlobalOverrides", "Comments", "Seats", "Emails" })
            {
                if (edit[field] != null && edit[field].Type != JTokenType.Null) site[field] = edit[field];
            }
            foreach (var module in (edit["Modules"] as JArray) ?? new JArray())
            {
                var modules = Array(site, "Modules");
                modules.Where(m => m.Value<string>("Type") == module.Value<string>("Type")).ToList().ForEach(m => m.Remove());
                if (module.Value<bool>("Enable"))
                    modules.Add(new JObject { ["Type"] = module["Type"], ["LicenseType"] = module["LicenseType"], ["EndDate"] = DateTime.UtcNow.AddYears(1).ToString("yyyy-MM-dd") });
            }
        }

        private JObject SitesQuery(IEnumerable<JObject> sites, string user)
        {
            var list = new JArray(sites.Select(s =>
            {
                var copy = (JObject)s.DeepClone();
                foreach (var inner in new[] { "Admins", "Groups", "Policies", "Endpoints", "Statuses", "DnsStatuses", "DnsTraffic" }) copy.Remove(inner);
                copy["AccessLevel"] = HasAccess(s, user) ? 128 : 0;
                return copy;
            }));
            return new JObject { ["TotalCount"] = list.Count, ["ParentDescription"] = _state["ParentKeyCode"], ["Sites"] = list };
        }

        private IEnumerable<JObject> Endpoints(JObject site, string endpointsList)
        {
            var ids = (endpointsList ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (ids.Length == 0) throw new ApiError(400, "EndpointsList is empty");
            return ids.Select(id => (JObject)Array(site, "Endpoints").FirstOrDefault(e => e.Value<string>("EndpointId") == id)
                                    ?? throw new ApiError(404, "Unknown endpoint " + id)).ToList();
        }

        private IEnumerable<JObject> Sites() => _state["Sites"].Cast<JObject>();

        private JObject Site(string siteId) => Sites().FirstOrDefault(s => s.Value<string>("SiteId") == siteId) ?? throw new ApiError(404, "Unknown site " + siteId);

        private static bool HasAccess(JObject site, string user) => Array(site, "Admins").Any(a => a.Value<string>() == user);

        private static JArray Array(JObject owner, string name) => owner[name] as JArray ?? (JArray)(owner[name] = new JArray());

        private int Limit(int size) => Math.Max(1, Math.Min(size, _state.Value<int?>("PageLimit") ?? 1000));

        private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

        private static (int, string) Ok(JObject body) => (200, body.ToString(Formatting.None));

        private static string Error(int status, string description) =>
            new JObject { ["StatusCode"] = status.ToString(), ["ErrorDescription"] = description }.ToString(Formatting.None);

        private static DateTime? ParseDate(string value) =>
            DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) ? date : (DateTime?)null;

        private static string Get(Dictionary<string, string> values, string key) => values.TryGetValue(key, out var value) ? value : null;

        private static Dictionary<string, string> ParseQuery(string query)
        {
            return (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
        }

        private class ApiError : Exception
        {
            public ApiError(int status, string message) : base(message)
            {
                Status = status;
            }

            public int Status { get; }
        }
    }
}
