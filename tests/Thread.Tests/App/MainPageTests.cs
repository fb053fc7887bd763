/*
 * Checks the main page's web view: the fallback to the default web app when the chosen environment
 * fails offline, the reload after a document page, and the back button's exit prompt on root
 * paths. Navigate and back commands are scripted, and the tests compare screens and
 * get-xamarin-info answers.
 */
using System.Linq;
using Xunit;

namespace Thread.Tests.App
{
    public class MainPageTests
    {
        private static string Navigate(string url) => DeviceRun.Js($$"""{"action":"navigate","url":"{{url}}"}""");

        /// <summary>
        /// The get-xamarin-info answer for a version text; in the local environment that text
        /// carries the environment's name in brackets.
        /// </summary>
        private static string Info(string version) =>
            DeviceRun.Dispatched("get-xamarin-info", $$"""{"build":"0","version":"{{version}}","platform":"Android"}""");

        [Fact]
        public void Main_page_falls_back_once_to_the_default_web_app_when_offline_and_reloads_its_environment_after_a_document()
        {
            var info = DeviceRun.Js("""{"action":"get-xamarin-info"}""");
            // With the network off, both the local URL and the default one fail; turning the
            // network back on must reload neither.
            var output = new DeviceRun().Run(
                DeviceRun.ChooseEnvironment("Local Development (http://localhost:3001/)") +
                DeviceRun.SignIn() + DeviceRun.SetUpPin() +
                "network off\ntap Skip for now\nwait failed to load https://app.example/\nnetwork on\nwait (cookies: 1) 5\nshow\n" + info +
                // Back from the document page, the main page loads its environment's web app again.
                DeviceRun.Js("""{"action":"view-document","url":"https://app.example/docs/sample.pdf","description":"Sample","authorization":"Bearer t","organization":"o"}""") +
                "wait page: DocViewerPage 30\nback\nwait web: http://localhost:3001/ (cookies: 1) 30\nshow\n" + info +
                Navigate("http://localhost:3001/settings") + "back\nshow\n" +
                Navigate("https://app.example/data/X") + "back\nshow\n");
            var shows = DeviceRun.Shows(output);

            Assert.Contains("failed to load http://localhost:3001/: net::ERR_INTERNET_DISCONNECTED", output);
            Assert.Contains("failed to load https://app.example/: net::ERR_INTERNET_DISCONNECTED", output);
            // The failed default URL is not loaded again, not even once the network is back.
            Assert.Contains("wait: timed out after 5 s waiting for \"(cookies: 1)\"", output);
            Assert.Contains("web: https://app.example/ (cookies: 0)", shows[0]);
            Assert.Contains(Info("1.0.0"), output);
            Assert.Contains(Info("1.0.0 (LOCALHOST)"), output);
            // The default app answers first; only after the document page is the local
            // environment's app loaded and answering.
            Assert.True(output.IndexOf(Info("1.0.0")) < output.IndexOf(Info("1.0.0 (LOCALHOST)")));
            Assert.Contains("web: http://localhost:3001/ (cookies: 1)", shows[1]);
            Assert.Contains("web: http://localhost:3001/ (cookies: 1)", shows[2]);
            // /settings is not a root path, so back on it raises no dialog.
            Assert.DoesNotContain("overlay", shows[2]);
            Assert.Contains("overlay dialog: Confirm Exit", shows[3]);
        }

        [Fact]
        public void Back_button_asks_to_exit_on_the_root_paths_only()
        {
            // Root paths, one of them a data item; deeper or shorter paths give no prompt.
            string[] exitPaths = { "/people", "/login", "/account/login", "/signin-callback.html", "/data/X" };
            string[] otherPaths = { "/", "/people/1", "/data", "/data/X/Y" };
            var output = new DeviceRun().Run(DeviceRun.ToMainPage() +
                string.Concat(exitPaths.Select(path => Navigate("https://app.example" + path) + "back\nshow\ntap No\n")) +
                string.Concat(otherPaths.Select(path => Navigate("https://app.example" + path) + "back\nshow\n")) +
                Navigate("https://app.example/people") + "back\ntap Yes\nwait the app to close 10\nshow\n");
            var shows = DeviceRun.Shows(output);

            // Yes ends the app, so the last show finds nothing to print.
            Assert.DoesNotContain("waiting for \"the app to close\"", output);
            // Five exit prompts plus four plain screens; the tenth show prints nothing.
            Assert.Equal(9, shows.Length);
            Assert.All(shows.Take(5), screen => Assert.Contains("overlay dialog: Confirm Exit\n  text: Are you sure you want to exit Thread?", screen));
            Assert.All(shows.Skip(5), screen => Assert.DoesNotContain("overlay", screen));
        }
    }
}
