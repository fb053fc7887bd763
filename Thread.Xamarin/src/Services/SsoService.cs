/*
 * Wraps an OpenID Connect client for sign-in, sign-out and access-token refresh, and records each
 * attempt and each failure as an App Center Analytics event. Each public method builds its own
 * client through GetOidcClient, so no client state is shared between calls. The authority is read
 * from the current SSO URL each time a client is built. Exceptions from the client are caught,
 * logged and turned into a null result, so callers must check for null as well as for any error
 * carried inside a returned result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using FreshMvvm;

using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;

using Microsoft.AppCenter.Analytics;

using Thread.Mobile.Core.Interfaces;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;

namespace Thread.Xamarin.Services
{
    public class SsoService
    {
        public async Task<LoginResult> LoginAsync()
        {
            var client = GetOidcClient();
            try
            {
                // Logged before the request, so an attempt is counted whether it then succeeds,
                // returns an error result or throws.
                Analytics.TrackEvent("SSO Service Login Attempt");
                return await client.LoginAsync(new LoginRequest());
            }
            catch (InvalidOperationException e)
            {
                // The specific exception types are caught before the general Exception so each
                // gets its own event name; InnerException is recorded as null when there is none,
                // and only the catch-all also records the stack trace.
                Analytics.TrackEvent("SSO Service Login InvalidOperationException", new Dictionary<string, string>()
                {
                    { "Error", e.Message },
                    { "InnerException", e.InnerException?.Message }
                });
                
                // A null result means an exception occurred, which is distinct from a non-null
                // LoginResult that reports an error.
                return null;
            }
            catch (OperationCanceledException e)
            {
                Analytics.TrackEvent("SSO Service Login OperationCanceledException", new Dictionary<string, string>()
                {
                    { "Error", e.Message },
                    { "InnerException", e.InnerException?.Message }
                });
                
                return null;
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("SSO Service Login Catch-All Exception", new Dictionary<string, string>()
                {
                    { "Error", e.Message },
                    { "InnerException", e.InnerException?.Message },
                    { "StackTrace", e.StackTrace }
                });
                
                return null;
            }
        }

        /// <summary>
        /// The identity token is sent as the ID token hint on the logout request so the provider
        /// can tell which session to end.
        /// </summary>
        public async Task<LogoutResult> LogoutAsync(string identityToken)
        {
            var client = GetOidcClient();
            try
            {
                Analytics.TrackEvent("SSO Service Logout Attempt");
                return await client.LogoutAsync(new LogoutRequest
                {
                    IdTokenHint = identityToken
                });
            }
            catch (InvalidOperationException e)
            {
                Analytics.TrackEvent("SSO Service Logout InvalidOperationException", new Dictionary<string, string>()
                {
                    { "Error", e.Message },
                    { "InnerException", e.InnerException?.Message }
                });
                
                return null;
            }
            catch (OperationCanceledException e)
            {
                Analytics.TrackEvent("SSO Service Logout OperationCanceledException", new Dictionary<string, string>()
                {
                    { "Error", e.Message },
                    { "InnerException", e.InnerException?.Message }
                });
                
                return null;
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("SSO Service Logout Catch-All Exception", new Dictionary<string, string>()
                {
                    { "Error", e.Message },
                    { "InnerException", e.InnerException?.Message },
                    { "StackTrace", e.StackTrace }
                });
                
                return null;
            }
        }

        /// <summary>
        /// Called each time a client is built, so a change to the configured SSO URL applies from
        /// the next call onward.
        /// </summary>
        private string GetSsoUrl() => ConfigUrlHelper.GetCurrentSsoUrl();

        public async Task<RefreshTokenResult> GetNewAccessToken()
        {
            // This lookup runs outside the try block, so a failure while resolving or awaiting the
            // configuration reaches the caller instead of becoming null.
            IConfiguration config = await FreshIOC.Container.Resolve<IUserManager>().GetConfiguration();

            var client = GetOidcClient();
            try
            {
                Analytics.TrackEvent("SSO Service Token Refresh Attempt");
                // If the configuration is null, reading RefreshToken throws inside the try, and
                // the catch-all turns that into a null result. The refreshed tokens are returned
                // without being stored here.
                return await client.RefreshTokenAsync(config.RefreshToken);
            }
            catch (InvalidOperationException e)
            {
                Analytics.TrackEvent("SSO Service Token Refresh InvalidOperationException", new Dictionary<string, string>()
                {
                    { "Error", e.Message },
                    { "InnerException", e.InnerException?.Message }
                });
                
                return null;
            }
            catch (OperationCanceledException e)
            {
                Analytics.TrackEvent("SSO Service Token Refresh OperationCanceledException", new Dictionary<string, string>()
                {
                    { "Error", e.Message },
                    { "InnerException", e.InnerException?.Message }
                });
                
                return null;
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("SSO Service Token Refresh Catch-All Exception", new Dictionary<string, string>()
                {
                    { "Error", e.Message },
                    { "InnerException", e.InnerException?.Message },
                    { "StackTrace", e.StackTrace }
                });
                
                return null;
            }
        }

        /// <summary>
        /// Builds a new client from constants and the current SSO URL. The redirect and post-logout
        /// URIs are the callbacks that the Browser implementation returns to after the sign-in and
        /// sign-out flows.
        /// </summary>
        private OidcClient GetOidcClient()
        {
            return new OidcClient(new OidcClientOptions()
            {
                Authority = GetSsoUrl(),
                Browser = new Browser(),
                ClientId = Constants.SSO_CLIENT_ID,
                IdentityTokenValidator = new JwtHandlerIdentityTokenValidator(),
                PostLogoutRedirectUri = Constants.SSO_LOGOUT_CALLBACK_URL,
                RedirectUri = Constants.SSO_CALLBACK_URL,
                Scope = Constants.SSO_SCOPE
            });
        }
    }
}
