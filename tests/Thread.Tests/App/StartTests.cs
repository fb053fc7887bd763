/*
 * Launches the app with a stale web-view cookie in place and checks that the start ends on the
 * landing screen with the cookie jar emptied.
 */
using System;
using System.Net;
using Android.Webkit;
using AndroidDevice;
using Xunit;

namespace Thread.Tests.App
{
    public class StartTests
    {
        [Fact]
        public void Start_reaches_the_landing_screen_and_clears_the_web_view_cookies()
        {
            CookieManager.Instance.Cookies.Add(new Uri("https://app.example/"), new Cookie("session", "old"));

            Device.Launch();
            try
            {
                var screen = Device.Screen();
                Assert.Contains("page: LandingScreenPage", screen);
                Assert.Contains("label: Log in", screen);
                Assert.Equal(0, CookieManager.Instance.Count);
            }
            finally
            {
                // Stops the device even when an assertion fails, so the next test can launch it
                // again.
                Device.Stop();
            }
        }
    }
}
