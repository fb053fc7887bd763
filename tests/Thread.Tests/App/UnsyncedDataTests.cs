/*
 * Checks the warnings the app gives when data queued offline by the web app, stored under
 * offlineLinkAttemptIds, would be lost or would belong to another user. QueueLink is a script
 * fragment that stores a one-item queue through the web app's key-value cache. Each test appends
 * it after reaching the main page and then drives a logout or a different user's sign-in.
 */
using Xunit;

namespace Thread.Tests.App
{
    /// <summary>Queued offline links (the web app's `offlineLinkAttemptIds` cache entry) are data not yet synced.</summary>
    public class UnsyncedDataTests
    {
        /// <summary>
        /// Waiting for one cookie first means the web app is up and able to receive the cache
        /// write.
        /// </summary>
        private static readonly string QueueLink =
            "wait (cookies: 1) 30\n" + DeviceRun.Js("""{"action":"kvcache-put","messageId":"q","key":"offlineLinkAttemptIds","value":"[1]"}""");

        [Fact]
        public void Another_user_signing_in_is_warned_of_the_unsynced_data_that_a_forced_login_keeps()
        {
            var output = new DeviceRun().Run(DeviceRun.ToMainPage() + QueueLink +
                DeviceRun.Js("""{"action":"login-xamarin-user"}""") + "wait page: LandingScreenPage 30\n" +
                DeviceRun.SignIn("bob", "bob-pass-2") + "wait Another user has unsynced data 30\nshow\n" +
                "tap No\nwait oauthpostlogout 30\nshow\n" +
                DeviceRun.SignIn("bob", "bob-pass-2") + "wait Another user has unsynced data 30\ntap Yes\n" +
                DeviceRun.SetUpPin() + "tap Skip for now\nwait web:\n" +
                DeviceRun.Js("""{"action":"kvcache-get","messageId":"after","key":"offlineLinkAttemptIds"}"""));
            var shows = DeviceRun.Shows(output);

            Assert.Contains("overlay dialog: Warning\n  text: Another user has unsynced data.\\nSign them back in to continue.\n  button: Yes\n  button: No", shows[0]);
            // The slice between this tap and the next show ties the SSO logout to the No answer
            // rather than to any other step in the run.
            var no = output.IndexOf("> tap No");
            Assert.Contains("SSO Service Logout Attempt", output.Substring(no, output.IndexOf("> show", no) - no));
            // Refusing the warning signs the new user out and goes back to the landing page with
            // no dialog left open.
            Assert.StartsWith("page: LandingScreenPage", shows[1]);
            Assert.DoesNotContain("overlay dialog", shows[1]);
            // Bob went on: his own PIN was set up and the queued links were cleared.
            Assert.Contains(DeviceRun.Dispatched("kvcache-response", """{"MessageId":"after","Action":null}"""), output);
        }

        [Fact]
        public void Logout_asks_before_dropping_unsynced_data()
        {
            // The same web message is sent twice: once to be refused and once to be accepted.
            var logout = DeviceRun.Js("""{"action":"logout"}""");
            var output = new DeviceRun().Run(DeviceRun.ToMainPage() + QueueLink +
                logout + "wait You have unsynced data 30\nshow\ntap No\nshow\n" +
                logout + "wait You have unsynced data 30\ntap Yes\nwait page: LandingScreenPage 30\n" +
                DeviceRun.SignIn("bob", "bob-pass-2") + "wait Please setup a pincode. 30\nshow\n");
            var shows = DeviceRun.Shows(output);

            Assert.Contains("overlay dialog: Warning\n  text: You have unsynced data on your device. Please continue to sync your data.", shows[0]);
            // Answering No keeps the user on the main page with the data still queued.
            Assert.StartsWith("page: MainPage", shows[1]);
            Assert.DoesNotContain("overlay", shows[1]);
            // The data went with the logout, so no warning stops the next user before the PIN setup.
            Assert.StartsWith("page: PinCodePage", shows[2]);
            Assert.DoesNotContain("overlay dialog", shows[2]);
        }
    }
}
