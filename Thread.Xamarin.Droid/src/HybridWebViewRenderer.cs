/*
 * Connects a HybridWebView's native Android web view to the page's script. When the renderer gets
 * an element, it registers a JsBridge under the name jsBridge. Each call the page makes to
 * jsBridge.invokeAction is then passed as a string to the element's InvokeAction.
 */
using Android.Content;
using Android.Webkit;
using Java.Interop;
using Thread.Xamarin.Controls;
using Thread.Xamarin.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Xamarin.Forms.WebView;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]

namespace Thread.Xamarin.Droid {
  public class HybridWebViewRenderer : WebViewRenderer {
    private const string JavascriptInterfaceName = "jsBridge";

    public HybridWebViewRenderer(Context context) : base(context) {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<WebView> e) {
      base.OnElementChanged(e);

      if (e.OldElement != null) {
        // Removes the name when an element is detached, so the page can no longer call into it; if
        // a new element follows, the next step registers a fresh bridge.
        Control.RemoveJavascriptInterface(JavascriptInterfaceName);
      }

      // The web app calls jsBridge.invokeAction(json); the call reaches the element's bound command.
      if (e.NewElement != null) {
        Control.AddJavascriptInterface(new JsBridge(this), JavascriptInterfaceName);
      }
    }

    public class JsBridge : Java.Lang.Object {
      private readonly HybridWebViewRenderer _renderer;

      public JsBridge(HybridWebViewRenderer renderer) {
        _renderer = renderer;
      }

      // Runs on the web view's JavaBridge thread, not the main thread.
      [JavascriptInterface]
      [Export("invokeAction")]
      public void InvokeAction(string data) {
        ((HybridWebView)_renderer.Element)?.InvokeAction(data);
      }
    }
  }
}
