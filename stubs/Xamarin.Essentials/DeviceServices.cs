// Stand-in for Xamarin.Essentials: the phone's main thread, app version, clipboard, share sheet, device info and network.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Phone.IsMainThread)
            {
                action();
            }
            else
            {
                Phone.Post(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }

    // The installed app's version: that of the assembly holding the running activity.
    public static class VersionTracking
    {
        private static string _version;
        private static string _build;

        public static string CurrentVersion
        {
            get
            {
                Track();
                return _version;
            }
        }

        public static string CurrentBuild
        {
            get
            {
                Track();
                return _build;
            }
        }

        public static void Track()
        {
            if (_version == null)
            {
                // Only reads the version from the running activity's assembly, unlike
                // Xamarin.Essentials, whose Track also records the version history in preferences.
                var app = Phone.Activities.Select(a => a.GetType().Assembly).FirstOrDefault() ?? Assembly.GetEntryAssembly();
                var version = app.GetName().Version;
                _build = version.Revision.ToString();
                _version = app.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? version.ToString(3);
            }
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            // Only logs the text, unlike Xamarin.Essentials, which puts it on the system
            // clipboard.
            Phone.Log("Clipboard", text);
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
        public Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        // The share sheet takes the file's content before the call returns.
        public static Task RequestAsync(ShareFileRequest request)
        {
            // Reads the file and logs it, instead of opening the system share sheet as
            // Xamarin.Essentials does.
            var content = File.ReadAllText(request.File.FullPath);
            Phone.Log("Share", $"{request.Title}: {Path.GetFileName(request.File.FullPath)} {content}");
            return Task.CompletedTask;
        }
    }

    // One instance per platform and idiom, so == compares them.
    public sealed class DevicePlatform
    {
        private DevicePlatform()
        {
        }

        public static DevicePlatform Android { get; } = new DevicePlatform();
        public static DevicePlatform iOS { get; } = new DevicePlatform();
    }

    public sealed class DeviceIdiom
    {
        private DeviceIdiom()
        {
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom();
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom();
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// These values are fixed here, unlike Xamarin.Essentials, which reports the platform and
        /// idiom of the running device.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public enum NetworkAccess
    {
        None = 1,
        Internet = 4
    }

    public static class Platform
    {
        // Nothing to set up on the device stand-in: its services reach the phone directly.
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        // The device stand-in never asks for runtime permissions, so no request is pending.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Xamarin.Essentials.Interfaces
{
    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
    }
}

namespace Xamarin.Essentials.Implementation
{
    public class ConnectivityImplementation : Interfaces.IConnectivity
    {
        public NetworkAccess NetworkAccess => Android.App.Phone.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;
    }
}
