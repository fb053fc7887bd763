using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;

namespace Thread.Xamarin.Helpers
{
    public static class ImageHelper
    {
        private static readonly HttpClient _client = new HttpClient();

        public static async Task<byte[]> DownloadImage(string token, string imageUrl)
        {
            // Null or empty URLs yield null rather than throwing.
            if (string.IsNullOrEmpty(imageUrl))
            {
                return null;
            }

            // Only HTTPS URLs are fetched; anything else is reported to analytics with its URL and
            // yields null.
            if (!imageUrl.Trim().StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                var data = new Dictionary<string, string> {{"url", imageUrl}};
                Analytics.TrackEvent("Non-Https ImageURL Error", data);

                return null;
            }

            try
            {
                // The client is shared, so this header changes every request on it, including ones
                // already in flight from other calls.
                _client.DefaultRequestHeaders.Authorization =  new AuthenticationHeaderValue("Bearer", token);

                return await _client.GetByteArrayAsync(imageUrl);
            }
            catch (Exception)
            {
                // Any network or HTTP failure yields null, the same as a rejected URL.
                return null;
            }
        }
    }
}
