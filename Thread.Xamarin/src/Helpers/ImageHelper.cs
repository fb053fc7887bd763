/*
 * Downloads an image as bytes with a bearer token. It returns null instead of throwing when the
 * URL is empty, is not HTTPS, or the request fails. Non-HTTPS URLs are logged to App Center
 * Analytics before they are refused.
 */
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
            if (string.IsNullOrEmpty(imageUrl))
            {
                return null;
            }

            if (!imageUrl.Trim().StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                var data = new Dictionary<string, string> {{"url", imageUrl}};
                Analytics.TrackEvent("Non-Https ImageURL Error", data);

                return null;
            }

            try
            {
                // The client is shared, so the token goes on this request alone, not on the client's
                // default headers that other calls' requests read too.
                using var request = new HttpRequestMessage(HttpMethod.Get, imageUrl);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                using var response = await _client.SendAsync(request);

                // A non-success status throws here, and the catch below turns it into null.
                return await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
