/*
 * Opens Android's system settings screen or its biometric enrollment screen by starting the
 * matching settings intent from the current activity, and is registered as the Xamarin.Forms
 * dependency for ISettingsService.
 */
using Android.Content;
using Android.Provider;
using Thread.Xamarin.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(Thread.Xamarin.Droid.AndroidSettingsService))]

namespace Thread.Xamarin.Droid {
  public class AndroidSettingsService : ISettingsService {
    public void OpenDeviceSettings() {
      MainActivity.CurrentActivity.StartActivity(new Intent(Settings.ActionSettings));
    }

    public void OpenBiometricEnrollment() {
      MainActivity.CurrentActivity.StartActivity(new Intent(Settings.ActionBiometricEnroll));
    }
  }
}
