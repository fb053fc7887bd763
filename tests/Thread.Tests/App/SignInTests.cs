/*
 * Sign-in flows driven end to end through DeviceRun scripts, one command per line, where each show
 * records a snapshot of the screen that DeviceRun.Shows splits out in order. They cover cancelling
 * and then failing a sign-in, restarting with a stored session, online and offline, and the
 * password-gated hidden environment config. Several Run calls on one DeviceRun act as successive
 * launches of the same phone, so state saved in one run is seen by the next.
 */
using Xunit;

namespace Thread.Tests.App
{
    public class SignInTests
    {
        [Fact]
        public void Sign_in_cancels_refuses_a_wrong_password_then_saves_the_user_and_sets_up_a_pin()
        {
            // The script presses back to cancel the sign-in page, then fails once with a wrong
            // password, then types the right password into the same still-open page.
            var output = new DeviceRun().Run(
                "tap Log in\nwait Sign in to Thread\nback\nshow\n" +
                DeviceRun.SignIn("alice", "wrong") + "wait Invalid username\nshow\n" +
                "type Password alice-pass-1\ntap Sign in\nwait Please setup a pincode.\nshow\n");
            var shows = DeviceRun.Shows(output);

            Assert.StartsWith("page: LandingScreenPage", shows[0]);
            Assert.DoesNotContain("overlay browser", shows[0]);
            Assert.Contains("overlay browser", shows[1]);
            Assert.Contains("text: Invalid username or password", shows[1]);
            Assert.StartsWith("page: PinCodePage", shows[2]);
            // The avatar the Thread API names was downloaded instead of the placeholder art.
            Assert.Contains("image: stream", shows[2]);
            // After the user is saved, the configuration is loaded for the organization read from
            // that user's token.
            Assert.Contains("Load Configuration {OrganizationId: a6d0e4f2-1b3c-4d5e-8f70-9a1b2c3d4e51}", output);
        }

        /// <summary>
        /// Each run starts its own servers, as the README's start command does, so the README's test command runs
        /// this in a pass of its own, without servers up.
        /// </summary>
        [Fact]
        [Trait("Servers", "own")]
        public void Restart_refreshes_a_signed_in_users_token_and_asks_for_the_pin_unless_offline()
        {
            var phone = new DeviceRun();
            // The first launch signs in and reaches the web app, which leaves a stored session for
            // the next launch.
            Assert.Contains("wait: \"web:\" seen", phone.Run(DeviceRun.ToMainPage(), ownServers: true));

            // The network is switched off only after the show, so the refresh in this run happens
            // online and the next launch starts offline.
            var restart = phone.Run("wait Welcome Back\nshow\nnetwork off\n", ownServers: true);
            Assert.Contains("Successful Token Refresh", restart);
            Assert.StartsWith("page: PinCodePage", DeviceRun.Shows(restart)[0]);

            // Offline, the app asks no server.
            var offline = phone.Run("wait No Network Access\nshow\n");
            var screen = DeviceRun.Shows(offline)[0];
            Assert.StartsWith("page: LandingScreenPage", screen);
            Assert.Contains("overlay dialog: There has been a network error.", screen);
            // Even the attempt at a refresh is absent from the log, not just its success.
            Assert.DoesNotContain("Token Refresh", offline);
        }

        [Fact]
        public void Hidden_config_needs_the_password_and_saves_the_environment_then_restarts()
        {
            var phone = new DeviceRun();
            // The first attempt uses a wrong password and must leave the landing page with no
            // overlay. The second opens the config, selects QA and saves.
            var output = phone.Run(
                DeviceRun.OpenHiddenConfig("1") + "show\n" +
                DeviceRun.OpenHiddenConfig(DeviceRun.ConfigPassword) + "wait Environment Configuration\nselect QA\nshow\n" +
                "tap Save\nwait page: LandingScreenPage\nshow\n");
            var shows = DeviceRun.Shows(output);

            Assert.StartsWith("page: LandingScreenPage", shows[0]);
            Assert.DoesNotContain("overlay", shows[0]);
            Assert.Contains("entry: \"PWA URL:\" = \"https://qa-app.example/\"", shows[1]);
            Assert.StartsWith("page: LandingScreenPage", shows[2]);

            // A fresh launch shows the QA URL again, so the choice persisted.
            var reopened = phone.Run(DeviceRun.OpenHiddenConfig(DeviceRun.ConfigPassword) + "wait Environment Configuration\nshow\n");
            Assert.Contains("entry: \"PWA URL:\" = \"https://qa-app.example/\"", DeviceRun.Shows(reopened)[0]);
        }
    }
}
