/*
 * Android implementation of IClearCookies, registered with the Xamarin.Forms DependencyService,
 * which erases every WebView cookie and then all web storage data.
 */
using Android.Webkit;
using Thread.Xamarin.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(Thread.Xamarin.Droid.AndroidClearCookies))]

namespace Thread.Xamarin.Droid {
  public class AndroidClearCookies : IClearCookies {
    public void Clear() {
      CookieManager cookieManager = CookieManager.Instance;
      cookieManager.RemoveAllCookie();
      WebStorage.Instance.DeleteAllData();
    }
  }
}
