/*
 * Launches the Xamarin.Forms app on Android. OnCreate publishes itself in a static field,
 * initializes the platform plugins, loads the shared App, then sets up Intercom and soft keyboard
 * resizing. Runtime permission results are passed to Xamarin.Essentials before the base handler
 * sees them.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Acr.UserDialogs;
using FFImageLoading.Forms.Platform;
using Plugin.Fingerprint;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

using App = Thread.Xamarin.App;
using Thread.Xamarin.Helpers;

namespace Thread.Xamarin.Droid {
  [Activity(Label = "Thread", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
  public class MainActivity : FormsAppCompatActivity {
    public static Activity CurrentActivity;

    protected override void OnCreate(Bundle savedInstanceState) {
      // Assigned before anything else, so the field is already set while the later Init calls run.
      CurrentActivity = this;

      base.OnCreate(savedInstanceState);

      CrossFingerprint.SetCurrentActivityResolver(() => this);
      global::Xamarin.Essentials.Platform.Init(this, savedInstanceState);
      global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
      UserDialogs.Init(this);

      // The environment string chooses Intercom's credentials below: an empty value selects the
      // first key and app id, and any other value selects the second pair.
      string env = ConfigUrlHelper.GetCurrentEnvironment();
      CachedImageRenderer.Init(true);
      // Forms.Init must run before this, and constructing App sets Application.Current, which the
      // keyboard setting below reads.
      LoadApplication(new App());
      Binding.Intercom.Android.Intercom.Initialize(Application, env == "" ? "android_sdk-PLACEHOLDER_PRODUCTION_API_KEY" : "android_sdk-PLACEHOLDER_TEST_API_KEY", env == "" ? "PLACEHOLDER_PRODUCTION_APP_ID" : "PLACEHOLDER_TEST_APP_ID");

      global::Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(global::Xamarin.Forms.Application.Current.On<global::Xamarin.Forms.PlatformConfiguration.Android>(), global::Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
    }

    /// <summary>
    /// Xamarin.Essentials needs these results to complete the permission requests it made.
    /// </summary>
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) {
      global::Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
      base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }
  }
}
