/*
 * Checks the sign-in rules the app builds on: how refresh errors are classed, what is read from an
 * access token, how the saved base URL picks the environment, that the log-in command drops
 * repeated taps, and that the config password prompt refuses a wrong password or a cancel. Most
 * tests call the app's helpers directly, but the password test drives the prompt through
 * AndroidDevice.Device.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Results;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Services;
using Xamarin.Essentials;
using Xunit;

namespace Thread.Tests.App
{
    public class SignInRuleTests
    {
        [Theory]
        [InlineData(null, false, false)]
        [InlineData("invalid_grant", false, true)]
        [InlineData("server_error", true, false)]
        public void Refresh_errors_are_either_network_errors_or_authentication_errors(string error, bool network, bool authentication)
        {
            // Only Error is set, so each case is classed by its error code alone, and a null code
            // counts as neither kind.
            var result = new RefreshTokenResult { Error = error };

            Assert.Equal(network, result.IsNetworkError());
            Assert.Equal(authentication, result.IsAuthenticationError());
        }

        [Fact]
        public void Access_token_info_gives_the_time_left_and_the_organization()
        {
            var service = new BackgroundAuthenticationRefreshService();
            // notBefore is set two hours before expiry so that it stays earlier than expires even
            // for the expired token, which JwtSecurityToken requires.
            string Token(DateTime expires, params Claim[] claims) =>
                new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims, notBefore: expires.AddHours(-2), expires: expires));

            var valid = service.GetAccessTokenInfo(Token(DateTime.UtcNow.AddMinutes(10), new Claim("default_group", "org-1")));
            // ExpiresIn is in milliseconds: ten minutes is 600,000, and the lower bound leaves ten
            // seconds for the time between making the token and reading it.
            Assert.InRange(valid.ExpiresIn, 590_000, 600_000);
            Assert.Equal("org-1", valid.OrganizationId);

            // A token ten minutes past expiry gives zero rather than a negative time, and a token
            // with no default_group claim gives a null organization.
            var expired = service.GetAccessTokenInfo(Token(DateTime.UtcNow.AddMinutes(-10)));
            Assert.Equal(0, expired.ExpiresIn);
            Assert.Null(expired.OrganizationId);
        }

        [Fact]
        public void Environment_follows_the_saved_url_and_a_legacy_or_unknown_url_resets_to_production()
        {
            try
            {
                // The saved QA app URL selects QA, which also sets the SSO and GraphQL API URLs.
                Preferences.Set("BASE_URL_KEY", "https://qa-app.example/");
                Assert.Equal("QA", ConfigUrlHelper.GetCurrentEnvironment());
                Assert.Equal("https://qa-sso.example/", ConfigUrlHelper.GetCurrentSsoUrl());
                Assert.Equal("https://qa-api.example/Api/GraphQL", ConfigUrlHelper.GetCurrentApiUrl());

                // A legacy URL and an unknown URL both give an empty environment name, and both
                // overwrite the saved URL with the production one.
                foreach (var url in new[] { "https://legacy.example/", "https://my-pwa.example/" })
                {
                    Preferences.Set("BASE_URL_KEY", url);
                    Assert.Equal("", ConfigUrlHelper.GetCurrentEnvironment());
                    Assert.Equal("https://app.example/", Preferences.Get("BASE_URL_KEY", null));
                }
            }
            finally
            {
                // Restores the default so that later tests in this process start from production.
                Preferences.Set("BASE_URL_KEY", ConfigUrlHelper.DefaultUrl);
            }
        }

        [Fact]
        public void Taps_on_log_in_while_a_sign_in_is_running_are_dropped()
        {
            var signIn = new TaskCompletionSource<bool>();
            var runs = 0;
            var logIn = new CanExecuteCommand(async () =>
            {
                runs++;
                // The first run stays suspended here until SetResult is called, so the second and
                // third Execute calls arrive while it is still running.
                await signIn.Task;
            });

            logIn.Execute(null);
            logIn.Execute(null);
            logIn.Execute(null);
            signIn.SetResult(true);
            Assert.Equal(1, runs);
        }

        [Theory]
        [InlineData(false, "OK", false)]
        [InlineData(true, "Cancel", false)]
        public async Task Config_password_prompt_refuses_a_wrong_password_and_a_cancel(bool right, string button, bool opens)
        {
            // The prompt is started but not awaited, so it is already waiting on the dialog when
            // the device types and taps.
            var check = ConfigPasswordHelper.CheckPassword();

            AndroidDevice.Device.Type("Input", right ? DeviceRun.ConfigPassword : "x");
            AndroidDevice.Device.Tap(button);

            Assert.Equal(opens, await check);
        }
    }
}
