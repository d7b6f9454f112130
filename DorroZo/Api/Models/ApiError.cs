/*
 * Records failed API responses as a JSON list kept in the Settings row with id 1, and uses that
 * list to decide when stored credentials must be wiped. SetApiError appends each failure and flags
 * 401 replies and a permission message as invalidation signals. InvalidAuthAttempts counts the
 * flagged entries, and CanAuth wipes the credentials and the list once that count exceeds three.
 * ReconcileErrors prunes entries that are old or unflagged. Each method except RemoveCreds reloads
 * the Settings row into Global.Instance before working and writes it back with Insert; RemoveCreds
 * does the same with the PartnerSettings row.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DorroZo.Core;
using DorroZo.Database.Models;

namespace DorroZo.Api.Models
{
    public class ApiError
    {
        public ErrorResponse Response { get; set; }

        public string Url { get; set; }

        public string ErrorCode { get; set; }

        /// <summary>
        /// Stored as text from DateTime.UtcNow.ToString() and read back with DateTime.Parse in
        /// ReconcileErrors, so both sides depend on the current culture's date format.
        /// </summary>
        public string OccuredUtc { get; set; }

        /// <summary>
        /// True when the reply was 401 or its description held the permission message; only these
        /// entries count toward credential removal.
        /// </summary>
        public bool InvalidationSignal { get; set; }
    }

    public class ApiErrorContext
    {
        /// <summary>
        /// Getter-only, so the constructor must create the list for Json.NET to fill when a stored
        /// context is deserialized.
        /// </summary>
        public List<ApiError> ApiErrors { get; }

        public Action LogoutSettingsPage { get; set; }

        public ApiErrorContext()
        {
            ApiErrors = new List<ApiError>();
        }

        /// <summary>
        /// Leaves this instance's own list untouched: it loads the stored list, appends one entry
        /// and saves it back. Any exception, including one from a null request message or a null
        /// error description, is logged and swallowed, so callers never see a failure. If the
        /// exception comes after the context string is assigned but before Insert, the in-memory
        /// settings hold the new entry while the stored row does not.
        /// </summary>
        public void SetApiError(HttpResponseMessage httpResponseMessage, ErrorResponse errorResponse)
        {
            try
            {
                Global.Instance.ApplicationSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id");

                var apiErrorContext = new ApiErrorContext();

                if (!string.IsNullOrEmpty(Global.Instance.ApplicationSettings.ApiErrorContext))
                {
                    // A blank stored string leaves the fresh empty context in place, so the first
                    // error starts a new list.
                    apiErrorContext = JsonConvert.DeserializeObject<ApiErrorContext>(Global.Instance.ApplicationSettings.ApiErrorContext);
                }

                var apiErrorModel = new ApiError()
                {
                    ErrorCode = httpResponseMessage.StatusCode.ToString(),
                    Url = httpResponseMessage.RequestMessage.RequestUri.OriginalString,
                    Response = errorResponse,
                    InvalidationSignal = IsInvalidationSignal(httpResponseMessage, errorResponse),
                    OccuredUtc = DateTime.UtcNow.ToString()
                };

                apiErrorContext.ApiErrors.Add(apiErrorModel);

                Global.Instance.ApplicationSettings.ApiErrorContext = JsonConvert.SerializeObject(apiErrorContext);

                // Blocks on the body read so the method stays synchronous; the body is only logged
                // and is not kept in the entry.
                var rawString = httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                Global.Instance.Logger.Debug("Api Error: " + rawString);

                Global.Instance.Logger.Debug("Api Url: " + httpResponseMessage.RequestMessage.RequestUri.AbsolutePath);

                Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).Insert(Global.Instance.ApplicationSettings);
            }
            catch(Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Returns 0 when no list is stored. Otherwise it counts flagged entries whatever their
        /// age, so old ones stop counting only after ReconcileErrors has removed them.
        /// </summary>
        public int InvalidAuthAttempts()
        {
            Global.Instance.ApplicationSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id");

            if (!string.IsNullOrEmpty(Global.Instance.ApplicationSettings.ApiErrorContext))
            {
                var apiErrorContext = JsonConvert.DeserializeObject<ApiErrorContext>(Global.Instance.ApplicationSettings.ApiErrorContext);

                return apiErrorContext.ApiErrors.Where(e => e.InvalidationSignal).Count();
            }

            return 0;
        }

        public bool CanAuth()
        {
            // More than three means four or more flagged entries; with exactly three, 3 > 3 is
            // false and the method goes on to the credential check.
            if (InvalidAuthAttempts() > 3)
            {
                RemoveCreds();

                ClearApiError();

                Global.Instance.Logger.Info("Four invalid authentications occured, removing credentials...");

                // Reloads after ClearApiError, which sets LastApiErrorInvalidCredsDetected to
                // false and saves; the flag must be set to true after that, or the clear would
                // overwrite it.
                Global.Instance.ApplicationSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id");

                Global.Instance.ApplicationSettings.LastApiErrorInvalidCredsDetected = true;

                Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).Insert(Global.Instance.ApplicationSettings);

                return false;
            }

            // Below the limit, the result depends only on whether credentials are present.
            return Global.Instance.CredsAvailable();
        }

        /// <summary>
        /// Keeps only flagged entries younger than afterMinutes. With the default 60, a flagged
        /// error stamped 10:00 UTC is still kept at exactly 11:00, because the &lt; test is strict,
        /// and is dropped once the time passes 11:00. An unflagged entry is dropped at once,
        /// whatever its age. A stamp that DateTime.Parse cannot read throws here, because this
        /// method has no catch.
        /// </summary>
        public void ReconcileErrors(int afterMinutes = 60)
        {
            Global.Instance.ApplicationSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id");

            if (string.IsNullOrEmpty(Global.Instance.ApplicationSettings.ApiErrorContext))
            {
                return;
            }

            var apiErrorContext = JsonConvert.DeserializeObject<ApiErrorContext>(Global.Instance.ApplicationSettings.ApiErrorContext);

            apiErrorContext.ApiErrors.RemoveAll(e =>
            {
                return DateTime.Parse(e.OccuredUtc).AddMinutes(afterMinutes) < DateTime.UtcNow || !e.InvalidationSignal;
            });

            Global.Instance.ApplicationSettings.ApiErrorContext = JsonConvert.SerializeObject(apiErrorContext);

            Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).Insert(Global.Instance.ApplicationSettings);
        }

        public void ClearApiError()
        {
            try
            {
                Global.Instance.ApplicationSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id");

                // An empty string marks that no list is stored; the IsNullOrEmpty checks in the
                // other methods treat it the same as null.
                Global.Instance.ApplicationSettings.ApiErrorContext = "";

                Global.Instance.ApplicationSettings.LastApiErrorInvalidCredsDetected = false;

                Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).Insert(Global.Instance.ApplicationSettings);
            }
            catch(Exception ex)
            {
                Global.Instance.Logger.Error(ex);
            }
        }

        public void RemoveCreds()
        {
            // Works on PartnerSettings row 1 rather than Settings; if that row is missing, nothing
            // is changed.
            Global.Instance.ApiSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).SelectOne(1, "id");

            if (Global.Instance.ApiSettings != null)
            {
                Global.Instance.ApiSettings.AccessToken = null;

                Global.Instance.ApiSettings.RefreshToken = null;

                Global.Instance.ApiSettings.ClientId = null;

                Global.Instance.ApiSettings.ParentGsmKeyCode = null;

                Global.Instance.ApiSettings.UserEmail = null;

                Global.Instance.ApiSettings.Password = null;

                Global.Instance.ApiSettings.ClientSecret = null;

                Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).Insert(Global.Instance.ApiSettings);
            }
        }

        /// <summary>
        /// The text match is case-sensitive. A null errorResponse or ErrorDescription throws here,
        /// and SetApiError's catch then logs the exception without saving an entry.
        /// </summary>
        private bool IsInvalidationSignal(HttpResponseMessage httpResponseMessage, ErrorResponse errorResponse)
        {
            return httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized
                || errorResponse.ErrorDescription.Contains("User does not have");
        }
    }
}
