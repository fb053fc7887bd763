// Stand-in for Xamarin.Essentials SecureStorage: secrets kept in a file in the device data folder.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly DeviceStorage Storage = new DeviceStorage("secure-storage.json");

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(Storage.Get(key));
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            Storage.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
