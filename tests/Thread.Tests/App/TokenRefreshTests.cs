using Xunit;

namespace Thread.Tests.App
{
    /// <summary>
    /// These need tokens that live seconds, not an hour: the README's test command runs them in a second pass with
    /// the servers' TOKEN_LIFETIME_SECONDS set to 40, so the background refresh comes 20 s after sign-in.
    /// </summary>
    [Trait("Tokens", "short")]
    public class TokenRefreshTests
    {
        [Fact]
        public void Background_refresh_renews_the_token_and_hands_it_to_the_web_app()
        {
            var output = new DeviceRun().Run(DeviceRun.ToMainPage() + "wait refresh-xamarin-auth-token 60\n");

            Assert.Contains("[Analytics] Background Token Refresh - Successful Attempt.", output);
            // Listeners see the token go to Refreshing and back to Valid, so the web app is told the online state at each.
            var refresh = output.Substring(output.LastIndexOf("[Analytics] Starting Background Token Refresh"));
            Assert.Equal(2, refresh.Split("CustomEvent(\"xamarin-online\"").Length - 1);
            Assert.Contains("evaluateJavascript: window.dispatchEvent(new CustomEvent(\"refresh-xamarin-auth-token\", { detail: \"{\\\"access_token\\\":\\\"ey", output);
        }

        [Fact]
        public void A_refused_background_refresh_abandons_the_token_and_restarts_the_app()
        {
            var phone = new DeviceRun();
            var app = phone.Start(DeviceRun.ToMainPage() + "wait Authentication Error 60\nwait page: LandingScreenPage\nshow\n");
            Assert.True(app.WaitFor("wait: \"web:\" seen"));

            // The same account restored on another phone uses the refresh token up before this app's timer does.
            Assert.Contains("Successful Token Refresh", phone.Copy().Run("wait Welcome Back\n"));

            var output = app.Finish();
            Assert.Contains("[Analytics] Background Token Refresh - Authentication Error", output);
            Assert.StartsWith("page: LandingScreenPage", DeviceRun.Shows(output)[0]);
        }
    }
}
