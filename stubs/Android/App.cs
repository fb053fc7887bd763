// Stand-in for Mono.Android's application model: contexts, activities and their lifecycle, intents, bundles, and
// the attributes the app declares its activities with.
using System;
using System.Linq;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        /// <summary>
        /// An intent that no activity here handles is only logged and dropped; Android throws
        /// ActivityNotFoundException when nothing on the device can handle it.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Android.App.Phone.StartActivity(intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

        public Intent(Context packageContext, Type type) => Component = type;

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Type Component { get; set; }

        public override string ToString() =>
            "Intent { " + string.Join(" ", new[]
            {
                Action == null ? null : "act=" + Action,
                Data == null ? null : "dat=" + Data,
                Component == null ? null : "cmp=" + Component.FullName
            }.Where(s => s != null)) + " }";
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) => _text = text;

        public static Uri Parse(string text) => new Uri(text);

        public string Scheme => _text.Contains(":") ? _text.Substring(0, _text.IndexOf(':')) : null;

        public override string ToString() => _text;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionSettings = "android.settings.SETTINGS";
        public const string ActionBiometricEnroll = "android.settings.BIOMETRIC_ENROLL";
    }
}

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Runtime;

    public class Application : Context
    {
        public static Application Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Application Application => Application.Context;
        public Intent Intent { get; set; }
        private bool _finishing;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void Finish()
        {
            if (_finishing)
            {
                return;
            }

            _finishing = true;
            Phone.Finished(this);
        }

        internal void PerformStart(Bundle savedInstanceState)
        {
            // Only OnCreate and OnStart run here, always with a null bundle from Phone; Android
            // also calls OnResume after them.
            OnCreate(savedInstanceState);
            OnStart();
        }

        internal void PerformStop()
        {
            // Android calls OnPause before these two; this stub has no pause or resume step.
            OnStop();
            OnDestroy();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }
}
