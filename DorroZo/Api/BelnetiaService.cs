/*
 * Synchronous client for a remote console REST API. It keeps two HttpClient instances on the same
 * base URL: one sends data requests with a bearer token, the other posts to /auth/token for
 * tokens. The token, refresh token and expiry timestamp live in the PartnerSettings row with id 1.
 * SetHeaders reloads that row into Global.Instance.ApiSettings before data requests and refreshes
 * the token when it is close to expiry. Get, Post and Put block on the async calls and retry once
 * after a 401. Most higher-level methods first check ApiErrorContext.CanAuth(), build a path under
 * the parent key code, deserialize the JSON reply into model types, and pass failures to
 * SetApiError so they are recorded.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelraFenFramework.Extensions;
using System.Net;
using System.Linq;
using System.Net.Http.Headers;
using System.Diagnostics;
using System.Reflection;
using DorroZo.Api.Models;
using DorroZo.Core;
using DorroZo.Database.Models;
using DorroZo.Properties;
using WelraFenFramework;
using JsonConverter = WelraFenFramework.Extensions.JsonConverter;
using Settings = DorroZo.Database.Models.Settings;

namespace DorroZo.Api
{
    /// <summary>
    /// Each public call runs synchronously on the calling thread. Both clients' default headers are
    /// cleared and rewritten on many calls, so a request carries whatever the most recent
    /// SetHeaders or token call left on its client.
    /// </summary>
    public class BelnetiaService
    {
        /// <summary>
        /// Client for all data endpoints. Its Accept, Authorization and User-Agent defaults are
        /// replaced by SetHeaders before Get, Post and Put send anything.
        /// </summary>
        readonly HttpClient _httpClient;
        /// <summary>
        /// Kept apart from _httpClient so the Basic client-credentials header used for token
        /// requests never replaces the bearer header on data requests.
        /// </summary>
        readonly HttpClient _authClient;
        /// <summary>
        /// Safety margin in seconds. SetHeaders refreshes once fewer than this many seconds remain:
        /// a token 45 s from expiry gives 45 &lt; 60 and is refreshed, while one 300 s away is
        /// kept.
        /// </summary>
        private readonly double tokenRefreshSeconds = 60;

        public BelnetiaService()
        {
            // Done before the clients are created, once per instance.
            ResolveAssemblies.SetupAssemblyResolveOnCurrentAppDomain();

            // Relative paths such as "service/api/..." resolve against this base address, keeping
            // its path. "/auth/token" starts with a slash, so by standard Uri rules it resolves
            // from the host root instead.
            _httpClient = Global.Instance.HttpManager.Client(Resources.BelnetiaBaseUrl); //BelnetiaBaseUrl
            _authClient = Global.Instance.HttpManager.Client(Resources.BelnetiaBaseUrl); //BelnetiaBaseUrl
        }

        /// <summary>
        /// Returns the response whatever its status; callers read Content and IsSuccessStatusCode
        /// themselves. Exceptions from sending are not caught here and reach the caller. A null
        /// endpoint becomes "", which requests the base address itself.
        /// </summary>
        public HttpResponseMessage Get(string endpoint)
        {
            // May refresh the token first if it expires within tokenRefreshSeconds, so the first
            // attempt usually carries a fresh token.
            SetHeaders();
            var response = _httpClient.GetAsync(endpoint ?? "").ConfigureAwait(false).GetAwaiter().GetResult();

            if (response.IsSuccessStatusCode)
                Global.Instance.Logger.Info("Endpoint " + endpoint + " returned response.StatusCode = " +
                                            response.StatusCode + ", ReasonPhrase = " + response.ReasonPhrase);
            else
                Global.Instance.Logger.Error(
                    new Exception("Endpoint " + endpoint + " returned response.StatusCode = " + response.StatusCode +
                                  ", ReasonPhrase = " + response.ReasonPhrase), null);

            // The 401 has already been logged as an error above. Only one retry is made, and the
            // retried response is returned without the status logging.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                Global.Instance.Logger.Error(new Exception("401 encountered - refreshing token."), null);
                // The refresh writes the new token into ApiSettings and the database. SetHeaders
                // then reloads the row and rewrites Authorization. Without it, the retry would go
                // out with the old header.
                RefreshAccessToken();
                SetHeaders();
                response = _httpClient.GetAsync(endpoint ?? "").ConfigureAwait(false).GetAwaiter().GetResult();
            }


            return response;
                       
        }

        /// <summary>
        /// Returns the response body as text for any status, so callers look for error markers in
        /// it. Null comes back only when an exception was caught and logged. A token refresh is
        /// requested before sending, whatever the token's remaining lifetime.
        /// </summary>
        public string Post(string endpoint, HttpContent body)
        {
            try
            {
                // SetHeaders may refresh again right after this if the stored timestamp is still
                // within the margin or cannot be parsed.
                RefreshAccessToken();
                SetHeaders();
                // Sending disposes the content, so the retry sends a copy made beforehand.
                var retryBody = new ByteArrayContent(body.ReadAsByteArrayAsync().ConfigureAwait(false).GetAwaiter().GetResult());
                // Carries the media type over, e.g. application/json with utf-8 charset from
                // StringContent, so the retry is sent the same way as the first attempt.
                retryBody.Headers.ContentType = body.Headers.ContentType;
                var response = _httpClient.PostAsync(endpoint ?? "", body).ConfigureAwait(false).GetAwaiter().GetResult();
                // The body is read before the 401 check because the logging below and the return
                // value both use it.
                var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                Global.Instance.Logger.Debug("Returned response.StatusCode = " + response.StatusCode + ", description = " + response.ReasonPhrase);
                Global.Instance.Logger.Debug("Returned content " + responseBody);
                // A 401 on the first attempt gets a second refresh and one retry with the copied
                // body. Whatever that retry returns ends the call.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    RefreshAccessToken();
                    SetHeaders();
                    response = _httpClient.PostAsync(endpoint ?? "", retryBody).ConfigureAwait(false).GetAwaiter().GetResult();
                    responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    // Any non-success retry status is logged. Only a repeated 401 is also recorded
                    // through the global error context, with the body parsed as ErrorResponse.
                    if (!response.IsSuccessStatusCode)
                    {
                        Global.Instance.Logger.Error(new Exception("Belnetia Api request failed with " + response.ReasonPhrase + "."), responseBody);
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));
                        }
                        return responseBody;
                    }
                    return responseBody;
                }
                
                // Failures other than 401 on the first attempt are logged but return their body
                // just like a success. Telling them apart is left to the caller.
                if (!response.IsSuccessStatusCode)
                {
                    Global.Instance.Logger.Error(new Exception("Belnetia Api request failed with " + response.ReasonPhrase + "."), responseBody);
                    return responseBody;
                }
                return responseBody;
                

            }
            catch (WebException ex)
            {
                Global.Instance.Logger.Error(ex);
            }
            catch (Exception ex)
            {
                
                Global.Instance.Logger.Error(ex);
            }
            // Reached only through one of the catch blocks above.
            return null;
        }

        /// <summary>
        /// Works like Post, with two differences after a retry. Only 200 or 204 count as success
        /// there; any other retry status returns null instead of the body. A second 401 is stored
        /// through this class's own SetApiError. For example, a retry answered 201 yields null,
        /// while a first attempt answered 201 returns its body.
        /// </summary>
        public string Put(string endpoint, HttpContent body)
        {
            try
            {
                RefreshAccessToken();
                SetHeaders();
                // Sending disposes the content, so the retry sends a copy made beforehand.
                var retryBody = new ByteArrayContent(body.ReadAsByteArrayAsync().ConfigureAwait(false).GetAwaiter().GetResult());
                // Copies the content type so the retried PUT has the same media type as the
                // original body.
                retryBody.Headers.ContentType = body.Headers.ContentType;
                var response = _httpClient.PutAsync(endpoint ?? "", body).ConfigureAwait(false).GetAwaiter().GetResult();
                var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                Global.Instance.Logger.Debug("Returned response.StatusCode = " + response.StatusCode + ", description = " + response.ReasonPhrase);
                Global.Instance.Logger.Debug("Returned content " + responseBody);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    RefreshAccessToken();
                    SetHeaders();
                    response = _httpClient.PutAsync(endpoint ?? "", retryBody).ConfigureAwait(false).GetAwaiter().GetResult();
                    responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    // Stricter than the first-attempt check below, which accepts the whole 2xx
                    // range.
                    if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NoContent)
                    {
                        Global.Instance.Logger.Error(new Exception("Belnetia Api request failed with " + response.ReasonPhrase + "."), responseBody);
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // Uses the SetApiError defined in this class, which writes the error
                            // list into the Settings table. Post uses the one on
                            // Global.Instance.ApiErrorContext.
                            SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));
                        }
                        return null;
                    }
                    return responseBody;
                }
                
                // First-attempt failures other than 401 are logged and their body is returned, as
                // in Post.
                if (!response.IsSuccessStatusCode)
                {
                    Global.Instance.Logger.Error(new Exception("Belnetia Api request failed with " + response.ReasonPhrase + "."), responseBody);
                    return responseBody;
                }
                return responseBody;
                

            } catch (WebException ex) {
                Global.Instance.Logger.Error(ex);
            } catch (Exception ex)
            {
                Global.Instance.Logger.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Reloads the stored partner settings on every call, so tokens saved by a refresh or by
        /// Authenticate are picked up. It refreshes when the token is near expiry, then rebuilds
        /// the data client's default headers.
        /// </summary>
        public void SetHeaders()
        {
            // Automate
            Global.Instance.ApiSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings))
                .SelectOne(1, "id");

            DateTime accessTokenDateTime;
            // The timestamp is written by RefreshAccessToken with DateTime.ToString() and read
            // back here with TryParse, both in the current culture. A value that cannot be parsed,
            // such as an empty one, counts as "now". That gives about 0 seconds left, below the
            // margin, so a refresh follows.
            if (!DateTime.TryParse(Global.Instance.ApiSettings.AccessTokenTimestamp, out accessTokenDateTime))
                accessTokenDateTime = DateTime.Now;

            // Negative once the expiry time has passed. For example, an expiry 2 minutes ago gives
            // about -120, which triggers a refresh.
            double secondsUntilExpiry = accessTokenDateTime.Subtract(DateTime.Now).TotalSeconds;
            if (secondsUntilExpiry >= tokenRefreshSeconds)
            {
                Global.Instance.Logger.Info("Token expiration in " + secondsUntilExpiry + " seconds");
            }
            else
            {   
                Global.Instance.Logger.Info("Token expired");

            }
            // RefreshAccessToken updates Global.Instance.ApiSettings in memory. If it falls back
            // to Authenticate, that method reloads the row. Either way the header below reads the
            // current token.
            if (secondsUntilExpiry < tokenRefreshSeconds)
                RefreshAccessToken();

            // Clearing first matters because AddUserAgentHeader appends. Without the clear, every
            // call would add another User-Agent product entry.
            _httpClient.DefaultRequestHeaders.Clear();
            _httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            // The token is held as a secure string and converted to plain text only when the
            // header is built.
            _httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + Global.Instance.ApiSettings.AccessToken.ToPlainString());
            // Automate
            AddUserAgentHeader(_httpClient);
        }

        // Automate
        private void AddUserAgentHeader(HttpClient httpClient)
        {
            // Uses the file version of the executing assembly, so the header reads "CWPlugin/"
            // followed by that version, e.g. CWPlugin/1.2.3.4.
            var assemblyInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            var userAgent = new ProductInfoHeaderValue("CWPlugin", assemblyInfo.FileVersion);
            // Appends to the existing User-Agent list. Both callers clear the default headers
            // before calling this.
            httpClient.DefaultRequestHeaders.UserAgent.Add(userAgent);
        }
        
        /// <summary>
        /// Appends one error record to the list stored as JSON in the ApiErrorContext column of
        /// Settings row 1 and saves it. Any exception, such as a missing RequestMessage or a stored
        /// value that cannot be deserialized, is logged and the error is not recorded.
        /// </summary>
        public void SetApiError(HttpResponseMessage httpResponseMessage, ErrorResponse errorResponse) {
            try {
                // The list is read from the database row, but the result is written into the
                // in-memory ApplicationSettings object below. Anything else pending on that object
                // is saved with it.
                var existingApiErrorContext = JsonConvert.DeserializeObject<ApiErrorContext>(Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id").ApiErrorContext);

                var apiError = new ApiError();
                apiError.ErrorCode = httpResponseMessage.StatusCode.ToString();
                apiError.Url = httpResponseMessage.RequestMessage.RequestUri.OriginalString;
                apiError.Response = errorResponse;
                // Marks errors that mean the credentials no longer work: every 401, and any reply
                // whose description contains the permission phrase.
                apiError.InvalidationSignal = IsInvalidationSignal(httpResponseMessage, errorResponse);

                existingApiErrorContext.ApiErrors.Add(apiError);
                Global.Instance.ApplicationSettings.ApiErrorContext = JsonConvert.SerializeObject(existingApiErrorContext);

                var responseBody = httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                Global.Instance.Logger.Error(new Exception("Api Error: " + JsonConvert.SerializeObject(apiError)));
                // Saves the whole ApplicationSettings object with the updated error list
                // serialized into it.
                Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).Insert(Global.Instance.ApplicationSettings, true);
                
            } catch (Exception ex) {
                Global.Instance.Logger.Error(ex);
            }
        }

        /// <summary>
        /// The || short-circuits, so a 401 never reads errorResponse. For any other status,
        /// ErrorDescription is dereferenced. A null response or description then throws, which ends
        /// in SetApiError's catch block.
        /// </summary>
        bool IsInvalidationSignal(HttpResponseMessage httpResponseMessage, ErrorResponse errorResponse) {
            return httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized || errorResponse.ErrorDescription.Contains("User does not have");
        }
        
        /// <summary>
        /// Authenticates the service and sets the access token for API calls
        /// </summary>
        /// <param name="apiModel">API model with credentials</param>
        public bool Authenticate(PartnerSettings apiModel = null)
        {

            // With no model given, the stored row 1 supplies the credentials, and the results are
            // written back to that same row.
            if (apiModel == null)
            {
                apiModel = Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings))
                    .SelectOne(1, "id");
            }

            Global.Instance.Logger.Debug("Authenticate Api: auth/token");
            // Clears earlier Basic headers so only one Authorization value is sent. The User-Agent
            // is re-added after the clear.
            _authClient.DefaultRequestHeaders.Clear();
            // Automate
            AddUserAgentHeader(_authClient);
            // HTTP Basic credentials: client id and secret joined by a colon, UTF-8 encoded, then
            // Base64. For example, "a" and "b" give "YTpi".
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(apiModel.ClientId + ":" + apiModel.ClientSecret.ToPlainString()));
            _authClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

            // Password grant with the stored user email and password, asking for scope "*". The
            // form is URL-encoded by FormUrlEncodedContent.
            var request = new HttpRequestMessage(HttpMethod.Post, "/auth/token")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"grant_type", "password"},
                    {"username", apiModel.UserEmail},
                    {"password", apiModel.Password.ToPlainString()},
                    {"scope", "*"}
                })
            };

            var httpResponseMessage = _authClient.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();

            var responseStr = httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();


            // On success both token fields must be present in the JSON. A missing key makes the
            // indexer return null, and the ToString call then throws out of this method, since
            // nothing here catches.
            if (httpResponseMessage.IsSuccessStatusCode)
            {
                var jObject = JToken.Parse(responseStr);
                // AccessTokenTimestamp is not set on this path. The next SetHeaders judges expiry
                // from whatever timestamp the row already held, and refreshes at once if that time
                // has passed.
                apiModel.AccessToken = jObject["access_token"].ToString().ToSecureString();
                apiModel.RefreshToken = jObject["refresh_token"].ToString().ToSecureString();
                if (!string.IsNullOrEmpty(apiModel.AccessToken.ToPlainString()) &&
                    !string.IsNullOrEmpty(apiModel.RefreshToken.ToPlainString()))
                {
                    //Automate
                    Global.Instance.Logger.Debug("RefreshAccessToken Api: auth/token");
                    // These log the values in Global.Instance.ApiSettings, not in apiModel. They
                    // can differ when a caller passes its own model.
                    Global.Instance.Logger.Debug("ClientId: " + Global.Instance.ApiSettings.ClientId);
                    Global.Instance.Logger.Debug("ParentGsmKeyCode: " + Global.Instance.ApiSettings.ParentGsmKeyCode);
                    Global.Instance.Logger.Debug("UserEmail: " + Global.Instance.ApiSettings.UserEmail);
                    // Saves the new tokens, then reloads row 1 into the global settings so
                    // in-memory state matches what was stored.
                    Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).Insert(apiModel, true);
                    Global.Instance.ApiSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings))
                        .SelectOne(1, "id");
                    return true;
                }
                else
                {
                    // A 2xx reply with an empty token is treated as a failure and recorded through
                    // the global error context.
                    Global.Instance.Logger.Error(new Exception("Error granting auth token."), responseStr);
                    Global.Instance.ApiErrorContext.SetApiError(httpResponseMessage, JsonConvert.DeserializeObject<ErrorResponse>(responseStr, JsonConverter.Settings));
                    return false;
                }
            }

            // Only a 400 is recorded as an API error. Other failure statuses are logged and return
            // false without being recorded.
            if (httpResponseMessage.StatusCode == HttpStatusCode.BadRequest)
            {
                Global.Instance.Logger.Error(new Exception("Authentication Failed"), responseStr);
                Global.Instance.ApiErrorContext.SetApiError(httpResponseMessage, JsonConvert.DeserializeObject<ErrorResponse>(responseStr, JsonConverter.Settings));
            }
            else
            {
                Global.Instance.Logger.Error(new Exception("Authentication Failed"), responseStr);
            }

            return false;
        }
        
        /// <summary>
        /// Does nothing unless CredsAvailable() is true. Returns nothing; success shows only
        /// through the saved tokens and timestamp. Network, JSON and number-conversion exceptions
        /// are not caught here and reach the caller.
        /// </summary>
        public void RefreshAccessToken()
        { 
            if (Global.Instance.CredsAvailable())
            {
                // Reloads row 1 so the refresh token used is the latest saved one, not a stale
                // copy in memory.
                Global.Instance.ApiSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings))
                    .SelectOne(1, "id");
                Global.Instance.Logger.Debug("RefreshAccessToken Api: auth/token");
                Global.Instance.Logger.Debug("ClientId: " + Global.Instance.ApiSettings.ClientId);
                Global.Instance.Logger.Debug("ParentGsmKeyCode: " + Global.Instance.ApiSettings.ParentGsmKeyCode);
                Global.Instance.Logger.Debug("UserEmail: " + Global.Instance.ApiSettings.UserEmail);
                Global.Instance.Logger.Info("Refreshing Access Token");
                // Same Basic header as Authenticate, built from the stored client id and secret
                // rather than from a passed model.
                _authClient.DefaultRequestHeaders.Clear();
                // Automate
                AddUserAgentHeader(_authClient);
                var credentials = Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(Global.Instance.ApiSettings.ClientId + ":" +
                                           Global.Instance.ApiSettings.ClientSecret.ToPlainString()));
                _authClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", credentials);

                var request = new HttpRequestMessage(HttpMethod.Post, "/auth/token");
                // Refresh grant: the stored refresh token is exchanged for a new access token and,
                // per the reply parsed below, a new refresh token.
                request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"grant_type", "refresh_token"},
                    {"refresh_token", Global.Instance.ApiSettings.RefreshToken.ToPlainString()},
                    {"scope", "*"}
                });

                var httpResponseMessage = _authClient.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();

                var responseStr = httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();


                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var jObject = JToken.Parse(responseStr);
                    Global.Instance.ApiSettings.AccessToken = jObject["access_token"].ToString().ToSecureString();
                    Global.Instance.ApiSettings.RefreshToken = jObject["refresh_token"].ToString().ToSecureString();

                    // expires_in is read as whole seconds. A non-numeric value makes
                    // Convert.ToInt32 throw.
                    int expiresIn = Convert.ToInt32(jObject["expires_in"].ToString());
                    // Expiry is kept as local time plus the lifetime. For example, a refresh at
                    // 10:00:00 with expires_in 3600 stores 11:00:00, and SetHeaders refreshes
                    // again once fewer than 60 s remain, after 10:59:00.
                    Global.Instance.ApiSettings.AccessTokenTimestamp = DateTime.Now.AddSeconds(expiresIn).ToString();

                    Global.Instance.Logger.Info("Setting AccessTokenTimestamp to " +
                                                Global.Instance.ApiSettings.AccessTokenTimestamp);

                    // Saved only when both tokens are non-empty. Otherwise the new values stay in
                    // memory without being stored, and the method ends without a log entry.
                    if (!string.IsNullOrEmpty(Global.Instance.ApiSettings.AccessToken.ToPlainString()) &&
                        !string.IsNullOrEmpty(Global.Instance.ApiSettings.RefreshToken.ToPlainString()))
                    {
                        Global.Instance.Logger.Info("Saving token to database");
                        Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).Insert(Global.Instance.ApiSettings, true);
                        return;
                    }

                }
                else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A rejected refresh token leads to a full password-grant login, but only
                    // while the error context still allows authentication.
                    Global.Instance.Logger.Info("Refresh token expired");
                    Global.Instance.Logger.Debug("Refresh token expired");
                    Global.Instance.Logger.Debug(responseStr??"");
                    if (Global.Instance.ApiErrorContext.CanAuth())
                    {
                        Global.Instance.Logger.Info("Re-authenticating");
                        Authenticate();
                        return;
                    }
                } else {
                    // Other failures are recorded, with the reply parsed as an ErrorResponse, and
                    // then logged with the numeric status.
                    Global.Instance.ApiErrorContext.SetApiError(httpResponseMessage, JsonConvert.DeserializeObject<ErrorResponse>(responseStr, JsonConverter.Settings));
                    Global.Instance.Logger.Error(new Exception("Auth failed: " + (int) httpResponseMessage.StatusCode + " " +
                                                  httpResponseMessage.ReasonPhrase));
                }

            }
            

        }

        /// <summary>
        /// Returns the new site id on success. On failure it returns the error description or a
        /// fixed message, so callers get either an id or readable text in the same string.
        /// </summary>
        public string CreateBelnetiaGsmSite(BelnetiaGsmCreateSite site)
        {
            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                var wrSite = JsonConvert.SerializeObject(site);
                var pageContent = new StringContent(wrSite, Encoding.UTF8, "application/json");
                Global.Instance.Logger.Debug(
                    "Creating Belnetia GSM Site Name: " + site.SiteName);
                Global.Instance.Logger.Debug("Content : " + wrSite);
                // Post returns null when an exception is caught; that is already logged.
                var jsonString = Post("service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites", pageContent);
                if (jsonString == null)
                {
                    return "Request failed!  Cannot create new Site.";
                }
                // The body is lowercased and searched for the error code configured in resources.
                // A match is read as an ErrorResponse instead of a site.
                if (jsonString.ToLower().Contains(Resources.BelnetiaErrorMessageResponseCode))
                {

                    var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(jsonString, JsonConverter.Settings);
                    return errorResponse.ErrorDescription;
                }
                // A success body is expected to hold a SiteId property. If it is missing, the
                // indexer returns null and ToString throws.
                var json = JObject.Parse(jsonString);
                return json["SiteId"].ToString();
            }
            return "Credentials disconnected!  Cannot create new Site.";
            
        }

        /// <summary>
        /// Without a site id it lists every site under the parent key code; with one it asks for
        /// that site alone. Both replies are read as GsmSitesQuery, so a single site is returned
        /// through the same Sites list. An empty list means no credentials or a failed request.
        /// </summary>
        public IList<BelnetiaGsmSite> GetBelnetiaSites(string siteId = null)
        {
            string endpoint = string.Empty;
            List<BelnetiaGsmSite> sites = new List<BelnetiaGsmSite>();
            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                Global.Instance.Logger.Info("making sites request");


                if (string.IsNullOrEmpty(siteId))
                {
                    endpoint = "service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites";
                }
                else
                {
                    endpoint = "service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites/" + siteId;
                }
                var response = Get(endpoint);
                var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    // Failures are recorded and yield the empty list, so callers cannot tell "no
                    // sites" from "request failed" by the return value.
                    Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));
                    return sites;
                }
                Global.Instance.Logger.Debug("response " + responseBody);
                var siteQuery = JsonConvert.DeserializeObject<GsmSitesQuery>(responseBody, JsonConverter.Settings);
                sites.AddRange(siteQuery.Sites);
                return sites;
            }
            return sites;
        }

        public IList<BelnetiaGsmGroup> GetBelnetiaGroups(string siteId)
        {

            List<BelnetiaGsmGroup> wrGroups = new List<BelnetiaGsmGroup>();
            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                // An empty list comes back when authentication is not allowed or the request
                // fails; failures are also recorded.
                var response = Get("service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites/" + siteId + "/groups");
                var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));

                    return wrGroups;
                }
                // Reads the content a second time. HttpClient buffers the response by default, so
                // the same text comes back.
                var groupQuery =
                    JsonConvert.DeserializeObject<GsmGroupsQuery>(
                        response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult(), JsonConverter.Settings);
                wrGroups.AddRange(groupQuery.Groups);
                return wrGroups;
            }
            return wrGroups;
        }

        //Computers
        public IList<ComputerDataSkyStatus> GetBelnetiaSkyStatusEndpointsForSite(string siteKeyCode, DateTime modifiedSince)
        {


            // Fetches status entries changed since the given time in batches of 1000. The first
            // request sends no continuation token; each later one passes the token from the
            // previous reply. The loop stops when a reply carries a null token.
            var skyStatusEndpoints = new List<ComputerDataSkyStatus>();
            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                var skyStatusEndpointsQuery = new SkyStatusEndpointsQuery();

                var loop = true;
                while (loop)
                {
                    // The Z is copied literally by the custom format, and the value is not
                    // converted. A time of 14:05:09.25 is sent as ...T14:05:09.250Z.
                    var mSince = modifiedSince.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                    var query = "";
                    if (string.IsNullOrEmpty(skyStatusEndpointsQuery.ContinuationToken))
                    {
                        query = "service/api/status/site/" + siteKeyCode + "?batchSize=1000&modifiedSince=" + mSince + "";
                    }
                    else
                    {
                        query = "service/api/status/site/" + siteKeyCode + "?batchSize=1000&Continuation=" +
                                skyStatusEndpointsQuery.ContinuationToken + "&modifiedSince=" + mSince + "";
                    }
                    Global.Instance.Logger.Debug("GetBelnetiaSkyStatusSites: " + query);
                    var response = Get(query);
                    var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        // A failure partway through is recorded and returns the batches already
                        // collected, not an empty list.
                        Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));
                        return skyStatusEndpoints;
                    }
                    skyStatusEndpointsQuery = JsonConvert.DeserializeObject<SkyStatusEndpointsQuery>(response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult(), JsonConverter.Settings);
                    if (skyStatusEndpointsQuery.ContinuationToken == null)
                    {
                        loop = false;
                    }
                    // The last batch is added after the stop flag is set, so the final page's
                    // results are kept.
                    skyStatusEndpoints.AddRange(skyStatusEndpointsQuery.QueryResults);
                }
            }

            return skyStatusEndpoints;
        }
        
        public IList<BelnetiaPolicy> GetPolicies()
        {


            // Lists the policies defined under the parent key code. Returns an empty list when
            // authentication is not allowed or the request fails.
            List<BelnetiaPolicy> wrPolicies = new List<BelnetiaPolicy>();
            if (Global.Instance.ApiErrorContext.CanAuth())
            {

                Global.Instance.Logger.Debug("Policies: service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/policies");
                var response = Get("service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/policies");
                var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));

                    return wrPolicies;
                }


                var policyQuery =
                    JsonConvert.DeserializeObject<SitePoliciesQuery>(
                        response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult(), JsonConverter.Settings);
                wrPolicies.AddRange(policyQuery.Policies);
                return wrPolicies;
            }
            return wrPolicies;
        }

        /// <summary>
        /// Returns "" on success and also when authentication is not allowed. On an error body it
        /// returns the status code and description. It throws when Put returned null, which happens
        /// after a caught exception or a retried PUT whose status was neither 200 nor 204.
        /// </summary>
        public string SetComputerPolicy(string siteId, string policyId, string endpointsList)
        {
            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                // endpointsList is passed through as one string; the list overload below builds it
                // with commas.
                var belnetiaGsmSetPolicy = new BelnetiaSetPolicy
                {
                    EndpointsList = endpointsList,
                    PolicyId = policyId
                };


                var wrSetPolicy = JsonConvert.SerializeObject(belnetiaGsmSetPolicy);
                var pageContent = new StringContent(wrSetPolicy, Encoding.UTF8, "application/json");
                Global.Instance.Logger.Debug("SetComputerPolicy: service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode +
                    "/sites/" + siteId + "/endpoints/policy");
                Global.Instance.Logger.Debug("SetComputerPolicy: " + wrSetPolicy);
                var jsonString = Put("service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites/" + siteId + "/endpoints/policy", pageContent);

                // The null check comes first because ToLower on a null result would throw before
                // the explicit null case below is reached.
                if (jsonString != null && jsonString.ToLower().Contains(Resources.BelnetiaErrorMessageResponseCode))
                {
                    var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(jsonString, JsonConverter.Settings);
                    return errorResponse.StatusCode + " " + errorResponse.ErrorDescription;
                }
                if (jsonString == null)
                {

                    throw new Exception("Setting Belnetia policy " + policyId + " to site: " + siteId +
                        " failed!");
                }
                Global.Instance.Logger.Debug("Response: " + jsonString);
            }
            return "";
        }

        /// <summary>
        /// Same shape as GetPolicies but scoped to one site's path. An empty list covers both no
        /// credentials and a failed request.
        /// </summary>
        public IList<BelnetiaPolicy> GetSitePolicies(string siteID)
        {
            List<BelnetiaPolicy> wrSitePolicies = new List<BelnetiaPolicy>();
            if (Global.Instance.ApiErrorContext.CanAuth())
            {

                var response = Get("service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites/" + siteID + "/policies");
                var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));

                    return wrSitePolicies;
                }

                var policyQuery = JsonConvert.DeserializeObject<SitePoliciesQuery>(
                        response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult(), JsonConverter.Settings);

                wrSitePolicies.AddRange(policyQuery.Policies);
                return wrSitePolicies;

            }
            return wrSitePolicies;
        }

        /// <summary>
        /// Returns nothing: errors found in the body are only logged, and a null result from Post
        /// is ignored. Endpoint ids are joined with commas, e.g. ["a","b"] becomes "a,b"; an empty
        /// list gives "".
        /// </summary>
        public void DeactivateEndpoint(List<string> endpoints, string siteId)
        {
            if (Global.Instance.ApiErrorContext.CanAuth())
            {

                var belnetiaGsmDeactivateEndpoint = new BelnetiaGsmDeactivateEndpointList(string.Join(",", endpoints));


                var wrDeactivateEndpoints = JsonConvert.SerializeObject(belnetiaGsmDeactivateEndpoint);
                var pageContent = new StringContent(wrDeactivateEndpoints, Encoding.UTF8, "application/json");
                // Sent through Post, so the token is refreshed first and a 401 gets one retry.
                var jsonString = Post("service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites/" + siteId + "/endpoints/deactivate", pageContent);
                // A null body means Post caught and logged an exception.
                if (jsonString != null && jsonString.ToLower().Contains(Resources.BelnetiaErrorMessageResponseCode))
                {

                    var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(jsonString, JsonConverter.Settings);
                    Global.Instance.Logger.Error(
                        new Exception("Error deactivating endpoints: " + wrDeactivateEndpoints + " for site ID:" + siteId),
                        errorResponse.ErrorDescription);
                }
            }
        }
        
        /// <summary>
        /// Pages through a site's endpoints 500 at a time. Paging stops when the server's total is
        /// covered, a page comes back empty, or a request fails. A failure is recorded and the
        /// endpoints gathered so far are returned. An empty site id returns an empty list without
        /// any request.
        /// </summary>
        public IList<ComputerDataGsm> GetBelnetiaConsoleGsmEndpointsForSite(string siteId)
        {


            List<ComputerDataGsm> computers = new List<ComputerDataGsm>();
            if (Global.Instance.ApiErrorContext.CanAuth())
            {

                if (!string.IsNullOrEmpty(siteId)) {
                //loop through the pages
                    int pageNumber = 0;
                    int pageSize = 500;
                    int numProcessed = 0;
                    // Starts at 0 * 500 + 1 = 1 so the loop condition is true and the first page
                    // is requested. After that the server's TotalAvailable takes over.
                    int totalAvailable = pageNumber * pageSize + 1;
                    // Pages are 1-based because pageNumber is incremented before each request.
                    // With 1200 available: after page 1, 1200 > 500 continues; after page 2, 1200
                    // > 1000 continues; after page 3, 1200 > 1500 stops.
                    while (totalAvailable > (pageNumber) * pageSize)
                    {
                        Global.Instance.Logger.Debug($"pageSize={pageSize}");
                        pageNumber++;
                        Global.Instance.Logger.Info($"API Call: service/api/console/gsm/{Global.Instance.ApiSettings.ParentGsmKeyCode}/sites/{siteId}/endpoints?pageNr={pageNumber}&pageSize={pageSize}");
                        var response = Get($"service/api/console/gsm/{Global.Instance.ApiSettings.ParentGsmKeyCode}/sites/{siteId}/endpoints?pageNr={pageNumber}&pageSize={pageSize}");
                        var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                        // Interpolating the response object logs its status line and headers, not
                        // the body.
                        Global.Instance.Logger.Debug($"GSM Endpoints: {response}");
                        if (response.IsSuccessStatusCode)
                        {
                            var endpointsQuery =
                            JsonConvert.DeserializeObject<ConsoleGsmEndpointsQuery>(
                                response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult(), JsonConverter.Settings);
                            // An empty page ends the loop even if TotalAvailable claims more,
                            // which stops repeated requests past the end.
                            if (endpointsQuery.Endpoints.Count == 0) { break; }
                            computers.AddRange(endpointsQuery.Endpoints);
                            totalAvailable = endpointsQuery.TotalAvailable;
                            numProcessed += endpointsQuery.Endpoints.Count();
                            Global.Instance.Logger.Debug($"Total Available: {totalAvailable}  Total Processed: {numProcessed}  Page Number: {endpointsQuery.PageNr}  PageSize: {endpointsQuery.PageSize}  Number returned in request: {endpointsQuery.Endpoints.Count}");
                        } else {
                            Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));
                            break;
                        }

                    }
                }
                return computers;

            }
            return computers;
        }

        /// <summary>
        /// Returns the first matching endpoint, or null on a failed request or an empty Endpoints
        /// list. When authentication is not allowed it returns a new empty object instead of null.
        /// </summary>
        public ComputerDataGsm GetBelnetiaConsoleGsmEndpoint(string siteId, string machineId)
        {


            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                var url = "service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode +
                          "/sites/" + siteId + "/endpoints?machineId=" + machineId;
                Global.Instance.Logger.Info(url);
                var response = Get(url);
                var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));
                    return null;
                }
                Global.Instance.Logger.Debug($"GSM Endpoint: {response}");
                var endpointsQuery =
                JsonConvert.DeserializeObject<GsmEndpointQuery>(
                response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult(), JsonConverter.Settings);

                if (endpointsQuery?.Endpoints?.Count == 0) { return null; }
                return endpointsQuery.Endpoints.FirstOrDefault();

            }
            return new ComputerDataGsm();
        }

        /// <summary>
        /// Looks up one machine's status entry. Null means a failed request or a query Count of 0.
        /// A new empty object is returned when authentication is not allowed.
        /// </summary>
        public ComputerDataSkyStatus GetBelnetiaSkyStatusEndpoint(string siteKeycode, string machineId)
        {


            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                var response = Get("service/api/status/site/" + siteKeycode +
                          "?machineId=" + machineId);
                var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));
                    return null;
                }
                var endpointsQuery =
                JsonConvert.DeserializeObject<SkyStatusEndpointsQuery>(
                response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult(), JsonConverter.Settings);

                // Checks the query object's own Count property, not the length of QueryResults.
                if (endpointsQuery?.Count == 0) { return null; }
                return endpointsQuery.QueryResults.FirstOrDefault();

            }
            return new ComputerDataSkyStatus();
        }
        
        /// <summary>
        /// Applies a policy to the site as a whole. Only PolicyId is set on the body. Exceptions
        /// from sending are not caught.
        /// </summary>
        public bool SetClientPolicy(string siteId, string policyId)
        {
            if (Global.Instance.ApiErrorContext.CanAuth())
            {

                var belnetiaGsmSetPolicy = new BelnetiaSetPolicy();

                belnetiaGsmSetPolicy.PolicyId = policyId;

                var wrSetPolicy = JsonConvert.SerializeObject(belnetiaGsmSetPolicy);

                // This request uses the data client's current default headers as they stand. No
                // refresh or 401 retry is made; the result is whether the console accepted it.
                var request = new HttpRequestMessage(HttpMethod.Put, "service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode +
                    "/sites/" + siteId);
                request.Content = new StringContent(wrSetPolicy, Encoding.UTF8, "application/json");

                return _httpClient.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult().IsSuccessStatusCode;
            }
            return false;
        }

        public void SetComputerPolicy(string siteId, string policyId, IList<string> endpointIdsList)
        {
            // Joins the ids with commas and discards the string the main overload returns. For
            // example, ["a","b"] is sent as "a,b".
            SetComputerPolicy(siteId, policyId, string.Join(",", endpointIdsList));
        }

        /// <summary>
        /// The path holds only the parent key code; no site id is sent. Returns the admin list on
        /// success, and null after a failure or when authentication is not allowed.
        /// </summary>
        public IList<BelnetiaSiteAdmin> GetAdminsForSite()
        {
            if (Global.Instance.ApiErrorContext.CanAuth())
            {

                var response = Get("service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/admins");
                var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                Global.Instance.Logger.Info($"Site Admins {response}");
                if (response.IsSuccessStatusCode)
                {
                    // Only the Admins list is returned; TotalCount from the reply is dropped.
                    return JsonConvert.DeserializeObject<BelnetiaSiteAdminResponse>(responseBody, JsonConverter.Settings).Admins;
                }
                else
                {
                    Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Makes no CanAuth check and returns Put's result as is: the reply body, or null after a
        /// caught exception or a rejected retry. A null user id is sent as "".
        /// </summary>
        public string GrantUserAdminAccess(string siteId, string userId)
        {
            BelnetiaGrantAdminAccess grantAdminAccess = new BelnetiaGrantAdminAccess();
            grantAdminAccess.Admins = new List<
                BelnetiaSiteAdmin>() { new BelnetiaSiteAdmin { UserId = userId ?? "", AccessLevel = "128" } };

            // Serialized with the default JsonConvert settings, so every BelnetiaSiteAdmin
            // property is written, null ones included, not just UserId and AccessLevel.
            var grantAdminAccessJson = JsonConvert.SerializeObject(grantAdminAccess);
            var pageContent = new StringContent(grantAdminAccessJson, Encoding.UTF8, "application/json");
            Global.Instance.Logger.Debug(
                "Granting access: service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites/" + siteId + "/admins");
            Global.Instance.Logger.Debug(
                "Body: " + grantAdminAccessJson);
            var jsonString = Put("service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites/" + siteId + "/admins",
                pageContent);
            Global.Instance.Logger.Debug("API response: " + jsonString);
            return jsonString;
        }

        /// <summary>
        /// Request body for the grant call: a list of admin entries under an "Admins" property.
        /// </summary>
        public class BelnetiaGrantAdminAccess
        {
            public List<BelnetiaSiteAdmin> Admins { get; set; }
        }
        

        /// <summary>
        /// Admin entry used both for reading the admins reply and for building grant requests.
        /// Every field is kept as a string, access level included.
        /// </summary>
        public class BelnetiaSiteAdmin
        {
            public string UserId { get; set; }
            public string Email { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string DisplayName { get; set; }
            public string MobileTel { get; set; }
            public string OfficeTel { get; set; }
            public string UserState { get; set; }
            public string AccessLevel { get; set; }
            public string MSPUser { get; set; }
            public string Confirmed { get; set; }
        }

        /// <summary>
        /// Reply shape for the admins list: a count plus the entries.
        /// </summary>
        public class BelnetiaSiteAdminResponse
        {
            public int TotalCount { get; set; }
            public IList<BelnetiaSiteAdmin> Admins { get; set; }
        }

        /// <summary>
        /// Pages through DNS status entries in batches of 1000 using continuation tokens, like the
        /// sky-status method. A failure is recorded and returns the entries gathered so far.
        /// </summary>
        public IList<DnsEndpointStatus> GetBelnetiaDnsEndpointsStatus(string siteKeyCode, DateTime modifiedSince)
        {
            List<DnsEndpointStatus> dnsEndpointStatuses = new List<DnsEndpointStatus>();
            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                var queryLimit = 1000;
                var dnsStatusQuery = new GetDnsStatusResponse();

                var loop = true;
                while (loop)
                {
                    // The window is moved back one day. A call with modifiedSince at noon on one
                    // day asks for changes since noon the day before, so entries near the boundary
                    // are fetched again.
                    var mSince = modifiedSince.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                    var query = "";
                    if (string.IsNullOrEmpty(dnsStatusQuery.ContinuationToken))
                    {
                        query = "service/api/status/gsm/dnsp/" + siteKeyCode + "?batchSize=" + queryLimit + "&modifiedSince=" + mSince + "";
                    }
                    else
                    {
                        query = "service/api/status/gsm/dnsp/" + siteKeyCode + "?batchSize=" + queryLimit + "&Continuation=" +
                                dnsStatusQuery.ContinuationToken + "&modifiedSince=" + mSince + "";
                    }
                    Global.Instance.Logger.Debug("GetBelnetiaDnsStatus: " + query);
                    var response = Get(query);
                    var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        Global.Instance.ApiErrorContext.SetApiError(response, JsonConvert.DeserializeObject<ErrorResponse>(responseBody, JsonConverter.Settings));
                        return dnsEndpointStatuses;
                    }

                    dnsStatusQuery = JsonConvert.DeserializeObject<GetDnsStatusResponse>(responseBody, JsonConverter.Settings);
                    if (dnsStatusQuery.ContinuationToken == null)
                    {
                        loop = false;
                    }

                    // Added after the stop flag is set, so the last batch is kept.
                    dnsEndpointStatuses.AddRange(dnsStatusQuery.QueryResults);
                }

            }
            return dnsEndpointStatuses;
        }

        /// <summary>
        /// Sends startDate, and endDate only when one is given. Returns the summary's Sites list on
        /// success and null otherwise. Failures are not passed to SetApiError here.
        /// </summary>
        public IList<DnsSiteSummary> GetBelnetiaDnsSummarySites(DateTime start, DateTime? end = null) {
            if (Global.Instance.ApiErrorContext.CanAuth()) {
                // Both dates use the same literal-Z format as the status queries, with no
                // conversion of the values.
                string endpoint = end == null? 
                                    "service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/dnsp/trafficsummary?startDate=" + start.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") :
                                    "service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/dnsp/trafficsummary?startDate=" + start.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") +
                                    "&endDate=" + ((DateTime)end).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                Global.Instance.Logger.Debug("GetBelnetiaDnsStatus: " + endpoint);
                var response = Get(endpoint);
                if (response.IsSuccessStatusCode) {
                    var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    var summaryResponse = JsonConvert.DeserializeObject<GetDnsSummaryResponse>(responseBody, JsonConverter.Settings);
                    return summaryResponse.Sites;
                }

            }
            return null;

        }

        /// <summary>
        /// Same request as GetBelnetiaDnsSummarySites, but returns the whole summary object. Null
        /// means a failed request or no authentication.
        /// </summary>
        public GetDnsSummaryResponse GetBelnetiaDnsSummary(DateTime start, DateTime? end = null) {
            if (Global.Instance.ApiErrorContext.CanAuth()) {
                string endpoint = end == null? 
                                    "service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/dnsp/trafficsummary?startDate=" + start.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") :
                                    "service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/dnsp/trafficsummary?startDate=" + start.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") +
                                    "&endDate=" + ((DateTime)end).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                Global.Instance.Logger.Debug("GetBelnetiaDnsStatus: " + endpoint);
                var response = Get(endpoint);
                if (response.IsSuccessStatusCode) {
                    var responseBody = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    var summaryResponse = JsonConvert.DeserializeObject<GetDnsSummaryResponse>(responseBody, JsonConverter.Settings);
                    return summaryResponse;
                }

            }
            return null;

        }
        
        /// <summary>
        /// Turns DNS protection on or off for a site by PUTting an edited copy of the current site
        /// settings. It returns "" in every non-throwing case, including when the site is not found
        /// or authentication is not allowed.
        /// </summary>
        public string EnableDisableDns(string siteId, bool dnsEnable)
        {
            var endpoint = "service/api/console/gsm/" + Global.Instance.ApiSettings.ParentGsmKeyCode + "/sites/" + siteId;
            
            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                // Reads the site first so its name, policies, overrides and billing fields are
                // sent back unchanged with the edit.
                var wrSite = GetBelnetiaSites(siteId).FirstOrDefault();
                if (wrSite != null)
                {
                    // Modules starts empty, so the request carries only the DNS module built
                    // below.
                    var editSiteContent = new EditGsmSiteContent()
                    {
                        Modules = new List<EditModule>(),
                        SiteName = wrSite.SiteName,                           
                        GlobalOverrides = wrSite.GlobalOverrides,
                        GlobalPolicies = wrSite.GlobalPolicies,
                        BillingCycle = wrSite.BillingCycle,
                        BillingDate = wrSite.BillingDate,
                        PolicyId = wrSite.PolicyId,
                    };

                    // Sent with license type "Trial" whatever the site currently has.
                    var dnsModule = new EditModule
                    {
                        Enable = dnsEnable,
                        LicenseType = "Trial",
                        Type = "DNSP"
                    };
                    editSiteContent.Modules.Add(dnsModule);
                    
                    var commandContent = JsonConvert.SerializeObject(editSiteContent);
                    var pageContent = new StringContent(commandContent, Encoding.UTF8, "application/json");

                    Global.Instance.Logger.Debug("EnableDisableDns: " + endpoint);
                    Global.Instance.Logger.Debug("EnableDisableDns: " + commandContent);
                    var jsonString = Put(endpoint ?? "", pageContent);
                    // Success here means Put returned exactly the empty string. A non-empty body,
                    // or null from Put, leads to the exception below, with the body as the inner
                    // message.
                    if (jsonString == string.Empty)
                    {
                        // Fetches the site again so the locally stored copy reflects the server's
                        // state after the edit, rather than the values sent.
                        wrSite = GetBelnetiaSites(siteId).FirstOrDefault();
                        Global.Instance.AutomateDatabaseContext.Table(typeof(BelnetiaGsmSite))
                            .Insert(wrSite, true);
                    }
                    else
                    {
                        throw new Exception("Setting Dns Protection failed for site: " + wrSite.SiteName, new Exception(jsonString));
                    }
                }
            }
            return "";
        }
    }
}
