/*
 * Adapts Xamarin.Essentials' WebAuthenticator to the IdentityModel OidcClient browser contract.
 * The sign-in page opens in an ephemeral browser session. The parameters that come back are
 * rebuilt into a callback URL whose fragment carries them, and that URL is the response the OIDC
 * client then parses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;
using Xamarin.Essentials;

namespace Thread.Xamarin.Helpers
{
    public class Browser : IBrowser
    {
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            var url = options.StartUrl ?? "";
            var authResult = await WebAuthenticator.AuthenticateAsync(new WebAuthenticatorOptions
            {
                Url = new Uri(url),
                CallbackUrl = new Uri(Constants.SSO_CALLBACK_URL),
                PrefersEphemeralWebBrowserSession = true
            });

            var authorizeResponse = ParseAuthenticatorResult(authResult);

            return new BrowserResult
            {
                Response = authorizeResponse
            };
        }

        /// <summary>
        /// Keys that are missing stay as empty strings, so the result always names all four
        /// parameters. For example, code=abc and state=xyz alone give the callback URL followed by
        /// "#code=abc&amp;scope=&amp;state=xyz&amp;session_state=". Values are inserted exactly as
        /// received.
        /// </summary>
        private string ParseAuthenticatorResult(WebAuthenticatorResult result)
        {
            var code = "";
            var scope = "";
            var state = "";
            var sessionState = "";

            if (result?.Properties != null)
            {
                if (result.Properties.ContainsKey("code"))
                {
                    code = result?.Properties["code"];
                }
                if (result.Properties.ContainsKey("scope"))
                {
                    scope = result?.Properties["scope"];
                }
                if (result.Properties.ContainsKey("state"))
                {
                    state = result?.Properties["state"];
                }
                if (result.Properties.ContainsKey("session_state"))
                {
                    sessionState = result?.Properties["session_state"];
                }
            }
            return Constants.SSO_CALLBACK_URL + "#" + $"code={code}&scope={scope}&state={state}&session_state={sessionState}";
        }
    }
}
