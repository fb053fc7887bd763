/*
 * Keeps a fixed table of environments, each pairing an app URL with its SSO URL, its GraphQL API
 * URL and a label. It resolves the current environment from the base URL stored in preferences.
 * Every public getter goes through one lookup. That lookup falls back to the entry whose label is
 * an empty string, and stores it, whenever the stored URL is missing, contains "legacy" or matches
 * no entry exactly.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace Thread.Xamarin.Helpers
{
    /// <summary>
    /// One selectable environment. Url is the key the stored base URL is matched against, and Label
    /// is what GetCurrentEnvironment reports.
    /// </summary>
    public class PwaUrl
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string SsoUrl { get; set; }

        public string ApiUrl { get; set; }

        public string Label { get; set; }
    }

    public static class ConfigUrlHelper
    {
        public static List<PwaUrl> PwaUrls { get; private set; }
        /// <summary>
        /// The default environment is the one whose Label is the empty string, which is the last
        /// entry in the table.
        /// </summary>
        public static string DefaultUrl => PwaUrls.Where(u => u.Label == "").Select(u => u.Url).FirstOrDefault();

        static ConfigUrlHelper()
        {
            PwaUrls = new List<PwaUrl>
            {
                new PwaUrl()
                {
                    Name = "Local Development (http://localhost:3001/)",
                    Url = "http://localhost:3001/",
                    SsoUrl = "https://dev-sso.example/",
                    ApiUrl = "https://dev-api.example/Api/GraphQL",
                    Label = "LOCALHOST"
                },
                new PwaUrl()
                {
                    Name = "Local Development (http://10.0.2.2:3001)",
                    Url = "http://10.0.2.2:3001",
                    SsoUrl = "https://dev-sso.example/",
                    ApiUrl = "https://dev-api.example/Api/GraphQL",
                    Label = "LOCALHOST-ANDROID"
                },
                new PwaUrl()
                {
                    Name = "Development",
                    Url = "https://dev-app.example/",
                    SsoUrl = "https://dev-sso.example/",
                    ApiUrl = "https://dev-api.example/Api/GraphQL",
                    Label = "DEV"
                },
                new PwaUrl()
                {
                    Name = "QA",
                    Url = "https://qa-app.example/",
                    SsoUrl = "https://qa-sso.example/",
                    ApiUrl = "https://qa-api.example/Api/GraphQL",
                    Label = "QA"
                },
                new PwaUrl()
                {
                    Name = "Release Candidate",
                    Url = "https://rca-app.example/",
                    SsoUrl = "https://rca-sso.example/",
                    ApiUrl = "https://rca-api.example/Api/GraphQL",
                    Label = "RCA"
                },
                new PwaUrl()
                {
                    Name = "Hotfix Release Candidate",
                    Url = "https://rch-app.example/",
                    SsoUrl = "https://rch-sso.example/",
                    ApiUrl = "https://rch-api.example/Api/GraphQL",
                    Label = "RCH"
                },
                new PwaUrl()
                {
                    Name = "Production",
                    Url = "https://app.example/",
                    SsoUrl = "https://sso.example/",
                    ApiUrl = "https://api.example/Api/GraphQL",
                    Label = ""
                },
            };
        }

        public static string GetCurrentSsoUrl()
        {
            return GetCurrentPwaUrl().SsoUrl;
        }

        public static string GetCurrentApiUrl()
        {
            return GetCurrentPwaUrl().ApiUrl;
        }

        public static string GetCurrentEnvironment()
        {
            return GetCurrentPwaUrl().Label;
        }

        public static string GetBaseUrl()
        {
            return GetCurrentPwaUrl().Url;
        }

        private static PwaUrl GetCurrentPwaUrl()
        {
            var appUrl = Preferences.Get(Constants.BASE_URL_KEY, DefaultUrl);
            // A legacy URL, or one typed on the hidden page that no entry knows, goes back to the
            // default, since every caller needs the entry's URLs.
            if (appUrl.Contains("legacy") || PwaUrls.All(u => u.Url != appUrl))
            {
                Preferences.Set(Constants.BASE_URL_KEY, DefaultUrl);
                // Read back from preferences rather than reusing DefaultUrl, so the value returned
                // matches what is now stored.
                appUrl = Preferences.Get(Constants.BASE_URL_KEY, DefaultUrl);
            }
            // After the check above an entry with this URL exists, so callers can dereference the
            // result.
            return PwaUrls.FirstOrDefault(u => u.Url == appUrl);
        }
    }
}
