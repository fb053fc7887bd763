/*
 * Checks the web app bridge: scripts call jsBridge.invokeAction with JSON messages, and the tests
 * look for the CustomEvent scripts the app evaluates in answer, for stored files and for screens.
 * Helpers build kvcache messages, their plain replies and the text the device printed for one
 * command.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Thread.Tests.App
{
    public class BridgeTests
    {
        /// <summary>
        /// Builds a kvcache-put, -get, -remove or -clear message; the value field is left out
        /// entirely when value is null, since get, remove and clear send none.
        /// </summary>
        private static string Kv(string action, string messageId, string key = "k", string value = null) =>
            DeviceRun.Js($$"""{"action":"kvcache-{{action}}","messageId":"{{messageId}}","key":"{{key}}"{{(value == null ? "" : $",\"value\":\"{value}\"")}}}""");

        /// <summary>
        /// The reply that carries no Value: what put, remove and clear answer, and what get answers
        /// for a missing key.
        /// </summary>
        private static string KvAnswer(string messageId) => DeviceRun.Dispatched("kvcache-response", $$"""{"MessageId":"{{messageId}}","Action":null}""");

        /// <summary>What the device program printed while it ran the command.</summary>
        private static string Printed(string output, string command) =>
            output.Split("\n> ").First(part => part == command || part.StartsWith(command + "\n")).Substring(command.Length).Trim();

        [Fact]
        public void Bridge_actions_answer_the_web_app_and_unknown_ones_are_ignored()
        {
            var phone = new DeviceRun();
            var output = phone.Run(DeviceRun.ToMainPage() + "wait (cookies: 1) 30\n" +
                DeviceRun.Js("""{"action":"pwa-info","version":"2.5.1"}""") +
                DeviceRun.Js("""{"action":"get-xamarin-info"}""") + DeviceRun.Js("""{"action":"get-xamarin-user"}""") +
                DeviceRun.Js("""{"action":"user-info","userName":"Alice A","userId":"u-7","email":"alice@example.com","orgId":"o-1","orgName":"Org One","orgType":"school","role":"admin"}""") +
                DeviceRun.Js("""{"action":"support-chat"}""") + "show\nback\n" +
                Kv("put", "m1", value: "v1") + Kv("get", "m2") + Kv("remove", "m3") + Kv("get", "m4") +
                Kv("put", "m5", "k2", "v2") + Kv("clear", "m6") + Kv("get", "m7", "k2") +
                DeviceRun.Js("""{"action":"no-such-action"}""") + "js jsBridge.invokeAction undefined\n" +
                DeviceRun.Js("""{"action":"clear-session"}""") + "show\n" +
                DeviceRun.Js("""{"action":"logout"}""") + "wait page: LandingScreenPage 30\nshow\n");
            var shows = DeviceRun.Shows(output);

            Assert.Contains("\"PWA_VERSION_KEY\":\"2.5.1\"", File.ReadAllText(Path.Combine(phone.Home, ".android-device/secure-storage.json")));
            Assert.Contains(DeviceRun.Dispatched("get-xamarin-info", """{"build":"0","version":"1.0.0","platform":"Android"}"""), output);
            Assert.Contains("new CustomEvent(\"get-xamarin-user\", { detail: \"{\\\"access_token\\\":\\\"eyJ", output);
            // support-chat opens the messenger with the fields from the earlier user-info message.
            Assert.Contains("overlay messenger: Messenger (PLACEHOLDER_PRODUCTION_APP_ID)\n  text: registered user: u-7\n  text: user_id: u-7\n  text: name: Alice A\n" +
                "  text: email: alice@example.com\n  text: company: Org One (o-1)\n  text: org_type: school\n  text: role: admin", shows[0]);
            Assert.Contains(KvAnswer("m1"), output);
            Assert.Contains(DeviceRun.Dispatched("kvcache-response", """{"MessageId":"m2","Chunk":0,"Chunks":1,"Value":"v1","Action":null}"""), output);
            // m4 follows the remove and m7 follows the clear, so both gets find no value and
            // answer just like a put.
            Assert.All(new[] { "m3", "m4", "m5", "m6", "m7" }, id => Assert.Contains(KvAnswer(id), output));
            // An unknown action and an undefined message both print nothing.
            Assert.Equal("", Printed(output, "js jsBridge.invokeAction {\"action\":\"no-such-action\"}"));
            Assert.Equal("", Printed(output, "js jsBridge.invokeAction undefined"));
            // clear-session keeps the web app loaded but leaves it with no cookies.
            Assert.Contains("web: https://app.example/ (cookies: 0)", shows[1]);
            Assert.StartsWith("page: LandingScreenPage", shows[2]);
            Assert.DoesNotContain("overlay dialog", shows[2]);
        }

        [Fact]
        public void Kvcache_get_sends_values_longer_than_1048576_characters_in_chunks()
        {
            var output = new DeviceRun().Run(DeviceRun.ToMainPage() +
                Kv("put", "p1", "exact", new string('a', 1048576)) + Kv("get", "g1", "exact") +
                Kv("put", "p2", "big", new string('b', 2500000)) + Kv("get", "g2", "big") + "wait \\\"Chunk\\\":2 30\n");
            // Keeps only the kvcache replies that carry a Value; the puts' replies have none, so
            // these are the two gets' chunks.
            var answers = output.Split('\n').Where(line => line.Contains("\"kvcache-response\"") && line.Contains("\\\"Value\\\"")).ToArray();

            // One chunk for the value of exactly 1,048,576 characters and three for 2,500,000,
            // split as 1,048,576 + 1,048,576 + 402,848.
            Assert.Equal(4, answers.Length);
            Assert.Contains("{\\\"MessageId\\\":\\\"g1\\\",\\\"Chunk\\\":0,\\\"Chunks\\\":1,\\\"Value\\\":\\\"aaa", answers[0]);
            for (var i = 0; i < 3; i++)
            {
                Assert.Contains($"{{\\\"MessageId\\\":\\\"g2\\\",\\\"Chunk\\\":{i},\\\"Chunks\\\":3,\\\"Value\\\":\\\"bbb", answers[i + 1]);
            }
            // The device program prints each long script's length: the last chunk holds 2,500,000 - 2 x 1,048,576 characters.
            int Length(string line) => int.Parse(line.Substring(line.LastIndexOf('(') + 1).Split(' ')[0]);
            // Full chunks give scripts of equal length, because the ids g1 and g2 and the
            // one-digit chunk numbers are also the same length.
            Assert.Equal(Length(answers[0]), Length(answers[1]));
            Assert.Equal(Length(answers[1]), Length(answers[2]));
            // Only the value length differs in the last script: 1,048,576 - 402,848 = 645,728
            // fewer characters.
            Assert.Equal(1048576 - 402848, Length(answers[2]) - Length(answers[3]));
        }

        [Fact]
        public void Network_changes_send_xamarin_online_to_the_web_app()
        {
            var output = new DeviceRun().Run(DeviceRun.ToMainPage() + "wait (cookies: 1) 30\n" +
                "network off\nwait \\\"online\\\":false\nnetwork on\nwait \\\"online\\\":true\n");
            // The echo of each command starts with "> ", so each event must come after that echo
            // to count as caused by it.
            var offline = output.IndexOf(DeviceRun.Dispatched("xamarin-online", """{"online":false,"Action":null}"""));

            Assert.True(offline > output.IndexOf("> network off"));
            Assert.True(output.IndexOf(DeviceRun.Dispatched("xamarin-online", """{"online":true,"Action":null}""")) > output.IndexOf("> network on"));
        }
    }
}
