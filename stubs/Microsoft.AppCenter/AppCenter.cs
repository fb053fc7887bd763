// Stand-in for the Microsoft.AppCenter packages (AppCenter, Analytics, Crashes): events go to the phone's device log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Only Verbose is defined; the real enum also has the Debug through None levels.
    /// </summary>
    public enum LogLevel
    {
        Verbose
    }

    public static class AppCenter
    {
        private static Type[] _services = new Type[0];

        public static LogLevel LogLevel { get; set; }

        internal static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services) => _services = _services.Union(services).ToArray();

        public static void SetUserId(string userId) => UserId = userId;

        internal static bool IsStarted(Type service) => _services.Contains(service);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        private static bool _enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            // This setting is kept only in memory for this process, where the real setting
            // persists across app launches.
            _enabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!_enabled || !AppCenter.IsStarted(typeof(Analytics)))
            {
                return;
            }

            var line = name;
            if (properties != null && properties.Count > 0)
            {
                line += " {" + string.Join(", ", properties.Select(p => p.Key + ": " + p.Value)) + "}";
            }
            if (AppCenter.UserId != null)
            {
                line += " (user " + AppCenter.UserId + ")";
            }
            Phone.Log("Analytics", line);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    // Crash reporting: nothing crashes to report on the device stand-in beyond what its log already shows.
    public static class Crashes
    {
    }
}
