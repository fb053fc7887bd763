/*
 * Opens the cache viewer before and after two kvcache entries are stored, and checks its JSON
 * text, count label, copy and share. The second run uses Start so that the test can look at the
 * phone's files while the share is still open.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Thread.Tests.App
{
    public class CacheViewerTests
    {
        [Fact]
        public void Cache_viewer_shows_every_entry_as_json_with_its_count_and_copies_and_shares_it()
        {
            var phone = new DeviceRun();
            // The viewer is first opened before any entry is put, so it shows a count of 0 and the
            // empty text.
            var empty = DeviceRun.Shows(phone.Run(
                DeviceRun.ChooseEnvironment("Local Development (http://localhost:3001/)") +
                DeviceRun.SignIn() + "wait Cache Data 30\ntap Cache Data\nwait No data in cache\nshow\nback\n" + DeviceRun.SetUpPin() +
                "tap Skip for now\nwait web: 30\n" +
                "js jsBridge.invokeAction {\"action\":\"kvcache-put\",\"messageId\":\"1\",\"key\":\"k\",\"value\":\"v\"}\n" +
                "js jsBridge.invokeAction {\"action\":\"kvcache-put\",\"messageId\":\"2\",\"key\":\"list\",\"value\":\"[1,2]\"}\n"))[0];
            Assert.StartsWith("page: CacheViewerPage", empty);
            Assert.Contains("label: 0\neditor: No data in cache", empty);

            var running = phone.Start("wait Cache Data 30\ntap Cache Data\nwait \"Value\": \"[1,2]\"\nshow\n" +
                "tap Copy\nwait [Clipboard]\ntap Share\nwait [Share]\nwait the page to close 3\ntap Refresh\nshow\n");
            // The shared file stays for the share target while the page is shown, and goes with the page.
            Assert.True(running.WaitFor("[Share]"));
            Assert.Single(Directory.GetFiles(phone.Home, "cacheFile.json", SearchOption.AllDirectories));
            var output = running.Finish();
            Assert.Empty(Directory.GetFiles(phone.Home, "cacheFile.json", SearchOption.AllDirectories));
            var shows = DeviceRun.Shows(output);
            var lines = shows[0].Split('\n');
            // Cuts the JSON out of the printed editor line and turns its escaped newlines back
            // into real ones, so that lengths and clipboard text compare as stored.
            var json = lines.Single(l => l.StartsWith("editor: ["))[8..^11].Replace("\\n", "\n");
            Assert.Contains("\"Id\": \"k\",\n    \"Value\": \"v\"", json);
            Assert.Contains("\"Id\": \"list\",\n    \"Value\": \"[1,2]\"", json);
            // The label that follows the one reading ": " holds the character count of that JSON.
            Assert.Equal("label: " + json.Length, lines[Array.IndexOf(lines, "label: : ") + 1]);
            Assert.Contains("[Clipboard] " + json, output);
            Assert.Contains("[Share] Share Cache File: cacheFile.json " + json, output);
            // Refresh reloads the same entries, so the editor text stays the same.
            Assert.Contains(lines.Single(l => l.StartsWith("editor: [")), shows[1]);
        }
    }
}
