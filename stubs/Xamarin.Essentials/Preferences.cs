// Stand-in for Xamarin.Essentials Preferences: app settings kept in a file in the device data folder.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly DeviceStorage Storage = new DeviceStorage("preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return Storage.Get(key) ?? defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            return bool.TryParse(Storage.Get(key), out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            Storage.Set(key, value);
        }

        public static void Set(string key, bool value)
        {
            Storage.Set(key, value.ToString());
        }
    }
}
