using System;
using System.Collections.Generic;
using DorroZo.Api.Models;
using DorroZo.Core;
using DorroZo.Database.Models;
using WelraFenFramework.Extensions;
using Xunit;

namespace DorroZo.Tests
{
    /// <summary>Tokens and API errors of BelnetiaService and ApiErrorContext, through Global.</summary>
    [Collection("database")]
    public class ApiTests
    {
        /// <summary>
        /// Reads the partner settings row whose id column is 1.
        /// </summary>
        private static PartnerSettings Stored() => Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).SelectOne(1, "id");

        /// <summary>
        /// Tokens are stored as secure strings; a null expiry is stored as an empty timestamp,
        /// otherwise as DateTime.ToString in the current culture, which the first test reads back
        /// with DateTime.Parse.
        /// </summary>
        private static void StoreTokens(string access, string refresh, DateTime? expires)
        {
            var settings = Stored();
            settings.AccessToken = access.ToSecureString();
            settings.RefreshToken = refresh.ToSecureString();
            settings.AccessTokenTimestamp = expires?.ToString() ?? "";
            Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).Insert(settings, true);
        }

        [Fact]
        public void TokenWithinItsMarginIsRefreshedBeforeTheCall()
        {
            Lab.Reset(schema: true);
            Lab.SaveCredentials();
            using (Lab.Console())
            {
                Assert.True(Global.Instance.BelnetiaService.Authenticate());
                var token = Stored().AccessToken.ToPlainString();
                // An expiry 30 seconds ahead counts as within the refresh margin, so the next call
                // must refresh first.
                StoreTokens(token, Stored().RefreshToken.ToPlainString(), DateTime.Now.AddSeconds(30));

                Assert.Equal(3, Global.Instance.BelnetiaService.GetBelnetiaSites().Count);
                Assert.NotEqual(token, Stored().AccessToken.ToPlainString());
                // The new expiry lies more than 50 minutes ahead.
                Assert.True(DateTime.Parse(Stored().AccessTokenTimestamp) > DateTime.Now.AddMinutes(50));
            }
        }

        [Fact]
        public void RejectedTokenIsRefreshedAndTheCallRetriedOnce()
        {
            Lab.Reset(schema: true);
            Lab.SaveCredentials();
            using (Lab.Console())
            {
                Assert.True(Global.Instance.BelnetiaService.Authenticate());
                // The timestamp says the token is good for an hour, so only the console's
                // rejection can trigger the refresh; the call still returns all 3 sites after one
                // retry.
                StoreTokens("revoked", Stored().RefreshToken.ToPlainString(), DateTime.Now.AddHours(1));

                Assert.Equal(3, Global.Instance.BelnetiaService.GetBelnetiaSites().Count);
                Assert.NotEqual("revoked", Stored().AccessToken.ToPlainString());
            }
        }

        [Fact]
        public void ExpiredRefreshTokenSignsInAgainWithTheStoredPassword()
        {
            Lab.Reset(schema: true);
            Lab.SaveCredentials();
            using (Lab.Console())
            {
                // Both tokens are stale and unknown to the console, so refreshing falls back to a
                // sign-in with the saved password.
                StoreTokens("old-access", "old-refresh", DateTime.Now.AddHours(-1));
                Global.Instance.BelnetiaService.RefreshAccessToken();

                Assert.NotEqual("old-refresh", Stored().RefreshToken.ToPlainString());
                Assert.Equal("Alpha Corp", Global.Instance.BelnetiaService.GetBelnetiaSites("site-alpha")[0].SiteName);
            }
        }

        [Fact]
        public void WritesToAnUnreachableConsoleFailWithoutACrash()
        {
            // No console is started here, so the write returns its failure text and
            // DeactivateEndpoint must return without throwing.
            Lab.SignedIn();
            Assert.Equal("Request failed!  Cannot create new Site.", Global.Instance.BelnetiaService.CreateBelnetiaGsmSite(new BelnetiaGsmCreateSite { SiteName = "Delta" }));
            Global.Instance.BelnetiaService.DeactivateEndpoint(new List<string> { "ep-a1" }, "site-alpha");
        }

        [Fact]
        public void FourInvalidationSignalsRemoveTheStoredCredentials()
        {
            var host = Lab.Reset(schema: true);
            // A wrong saved password makes every sign-in fail, and the old tokens are rejected as
            // well.
            Lab.SaveCredentials("wrong-password");
            using (Lab.Console())
            {
                StoreTokens("old-access", "old-refresh", null);
                for (var i = 0; i < 4; i++)
                {
                    // Each failed call yields an empty site list instead of an exception.
                    Assert.Empty(Global.Instance.BelnetiaService.GetBelnetiaSites());
                }
                Assert.Equal(4, Global.Instance.ApiErrorContext.InvalidAuthAttempts());
                // Failed sign-ins (400) are recorded too, but only the 401s count and are kept.
                Global.Instance.ApiErrorContext.ReconcileErrors();
                Assert.Equal(4, Newtonsoft.Json.JsonConvert.DeserializeObject<Api.Models.ApiErrorContext>(
                    host.Scalar("SELECT ApiErrorContext FROM plugin_belnetia_sa_pls_basic")).ApiErrors.Count);

                // After the fourth signal the credentials are cleared: no further sign-in is
                // allowed, ClientId is null and the invalid-credentials flag is 1.
                Assert.False(Global.Instance.ApiErrorContext.CanAuth());
                Assert.Null(Stored().ClientId);
                Assert.Equal("1", host.Scalar("SELECT LastApiErrorInvalidCredsDetected FROM plugin_belnetia_sa_pls_basic"));
            }
        }
    }
}
