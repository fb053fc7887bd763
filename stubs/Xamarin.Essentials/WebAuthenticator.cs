// Stand-in for Xamarin.Essentials WebAuthenticator: the phone's browser, real HTTP shown as a screen overlay, handing
// the callback URL to the activity registered for its scheme.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorOptions
    {
        public Uri Url { get; set; }
        public Uri CallbackUrl { get; set; }
        public bool PrefersEphemeralWebBrowserSession { get; set; }
    }

    public class WebAuthenticatorResult
    {
        // Takes the query and fragment values of the callback URL.
        internal WebAuthenticatorResult(string url)
        {
            var hash = url.IndexOf('#');
            var end = hash < 0 ? url.Length : hash;
            var question = url.IndexOf('?', 0, end);
            var values = (question < 0 ? "" : url.Substring(question + 1, end - question - 1)) + "&" + (hash < 0 ? "" : url.Substring(hash + 1));
            foreach (var pair in values.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                Properties[Decode(kv[0])] = kv.Length > 1 ? Decode(kv[1]) : "";
            }
        }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        private static string Decode(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));
    }

    public static class WebAuthenticator
    {
        private static BrowserSession _session;

        // Every session is ephemeral: it starts with no cookies.
        public static Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options)
        {
            _session?.Cancel();
            var session = _session = new BrowserSession(options.CallbackUrl.Scheme);
            // Fetches the pages with its own HttpClient and draws them as an overlay, rather than
            // opening the system browser or a custom tab as Xamarin.Essentials does on Android.
            session.Load(HttpMethod.Get, options.Url, null);
            return session.Result.Task;
        }

        internal static void OnCallback(string url)
        {
            var session = _session;
            _session = null;
            session?.Result.TrySetResult(new WebAuthenticatorResult(url));
        }
    }

    public class WebAuthenticatorCallbackActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            WebAuthenticator.OnCallback(Intent.Data.ToString());
            Finish();
        }
    }

    internal class BrowserSession
    {
        private const RegexOptions Html = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
        private readonly string _callbackScheme;
        private Overlay _page;
        private bool _cancelled;

        public BrowserSession(string callbackScheme) => _callbackScheme = callbackScheme;

        public TaskCompletionSource<WebAuthenticatorResult> Result { get; } =
            new TaskCompletionSource<WebAuthenticatorResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Requests the URL and follows redirects by hand until a page arrives or one reaches the app's callback scheme.
        public async void Load(HttpMethod method, Uri url, HttpContent content)
        {
            try
            {
                while (true)
                {
                    if (!Phone.NetworkOn)
                    {
                        throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
                    }

                    using (var response = await _client.SendAsync(new HttpRequestMessage(method, url) { Content = content }))
                    {
                        var location = response.Headers.Location;
                        if ((int)response.StatusCode / 100 != 3 || location == null)
                        {
                            Show(url, await response.Content.ReadAsStringAsync());
                            return;
                        }
                        url = location.IsAbsoluteUri ? location : new Uri(url, location);
                    }
                    (method, content) = (HttpMethod.Get, null);
                    if (url.Scheme == _callbackScheme)
                    {
                        Close();
                        Phone.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url.OriginalString)));
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Show(url, "<title>Webpage not available</title><p>" + WebUtility.HtmlEncode(url + ": " + e.Message) + "</p>");
            }
        }

        public void Cancel()
        {
            _cancelled = true;
            Close();
            Result.TrySetCanceled();
        }

        private void Close()
        {
            if (_page != null)
            {
                Phone.Close(_page);
            }
        }

        // Shows the page's title, its texts, the form's visible inputs (by placeholder) and its buttons.
        private void Show(Uri url, string html)
        {
            if (_cancelled)
            {
                return;
            }

            var page = new Overlay { Kind = "browser", Title = Text(Regex.Match(html, "<title>(.*?)</title>", Html).Groups[1].Value), Back = Cancel };
            page.Texts.AddRange(Regex.Matches(html, @"<(h1|p|label)\b[^>]*>(.*?)</\1>", Html).Cast<Match>().Select(m => Text(m.Groups[2].Value)).Where(t => t != ""));
            var form = Regex.Match(html, @"<form\b([^>]*)>(.*?)</form>", Html);
            if (form.Success)
            {
                var attributes = Attributes(form.Groups[1].Value);
                var method = attributes.TryGetValue("method", out var m) && m.ToLowerInvariant() == "post" ? HttpMethod.Post : HttpMethod.Get;
                var action = new Uri(url, attributes.TryGetValue("action", out var a) ? a : "");
                var fields = new List<Func<KeyValuePair<string, string>>>();
                foreach (Match match in Regex.Matches(form.Groups[2].Value, @"<input\b([^>]*)>", Html))
                {
                    var input = Attributes(match.Groups[1].Value);
                    var name = input.TryGetValue("name", out var n) ? n : "";
                    var box = new OverlayInput { Label = input.TryGetValue("placeholder", out var p) ? p : name, Text = input.TryGetValue("value", out var v) ? v : "" };
                    if (!input.TryGetValue("type", out var type) || type != "hidden")
                    {
                        page.Inputs.Add(box);
                    }
                    fields.Add(() => new KeyValuePair<string, string>(name, box.Text));
                }
                foreach (Match match in Regex.Matches(form.Groups[2].Value, @"<button\b[^>]*>(.*?)</button>", Html))
                {
                    page.Buttons.Add(new OverlayButton { Text = Text(match.Groups[1].Value), Tap = () => Submit(method, action, fields.Select(f => f()).ToList()) });
                }
            }
            Close();
            _page = page;
            Phone.Open(page);
        }

        private void Submit(HttpMethod method, Uri action, List<KeyValuePair<string, string>> values)
        {
            var form = new FormUrlEncodedContent(values);
            if (method == HttpMethod.Post)
            {
                Load(method, action, form);
            }
            else
            {
                Load(method, new Uri(action.GetLeftPart(UriPartial.Path) + "?" + form.ReadAsStringAsync().Result), null);
            }
        }

        private static Dictionary<string, string> Attributes(string tag) =>
            Regex.Matches(tag, @"([\w-]+)\s*=\s*(?:""([^""]*)""|'([^']*)')").Cast<Match>()
                .GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
                .ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value + g.First().Groups[3].Value));

        private static string Text(string html) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")), @"\s+", " ").Trim();
    }
}
