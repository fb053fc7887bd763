using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Thread.Xamarin.Droid {
  // The sign-in browser hands its redirect to the app's scheme to this activity, which completes the pending sign-in.
  [Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTop, Exported = true)]
  [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "com.telmevex")]
  public class WebAuthenticationCallbackActivity : global::Xamarin.Essentials.WebAuthenticatorCallbackActivity {
  }
}
