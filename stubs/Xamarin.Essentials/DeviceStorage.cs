// Stand-in for Xamarin.Essentials: the device data folder where Preferences and SecureStorage keep their files.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    // A string map kept in one JSON file in the phone's data folder, read and written whole on each call.
    internal class DeviceStorage
    {
        private readonly string _fileName;
        private readonly object _lock = new object();

        public DeviceStorage(string fileName)
        {
            _fileName = fileName;
        }

        public static string DataFolder => Android.App.Phone.DataDirectory;

        private string FilePath => Path.Combine(DataFolder, _fileName);

        public string Get(string key)
        {
            lock (_lock)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(DataFolder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        private Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }
    }
}
