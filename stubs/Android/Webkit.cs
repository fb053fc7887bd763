// Stand-in for Mono.Android's Android.Webkit: the phone's web view (real HTTP, no script engine), its cookie store and
// its web storage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Java.Interop;

namespace Android.Webkit
{
    public sealed class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>The cookies the web view got from the servers it loaded pages from.</summary>
        public CookieContainer Cookies { get; private set; } = new CookieContainer();

        public int Count => Cookies.Count;

        public void RemoveAllCookie() => Cookies = new CookieContainer();
    }

    public sealed class WebStorage : Java.Lang.Object
    {
        public static WebStorage Instance { get; } = new WebStorage();

        // Pages keep nothing in web storage here (the web view runs no scripts), so there is nothing to delete.
        public void DeleteAllData()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    /// <summary>What the web view tells its client; called on the main thread.</summary>
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        /// <summary>
        /// Android's matching callback also takes an integer error code; here only a description
        /// arrives, which is either a network error text or an HTTP status line.
        /// </summary>
        public virtual void OnReceivedError(WebView view, string description, string failingUrl)
        {
        }
    }

    public class WebView : Java.Lang.Object
    {
        private static readonly object _javaBridge = new object();
        private readonly List<string> _history = new List<string>();
        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        private int _index = -1;
        private int _load;
        private string _lastFailure;

        public WebViewClient WebViewClient { get; set; }

        public string Url { get; private set; }

        public bool CanGoBack() => _index > 0;

        public void LoadUrl(string url) => Load(url, true);

        public void GoBack()
        {
            if (CanGoBack())
            {
                Load(_history[--_index], false);
            }
        }

        public void StopLoading() => Interlocked.Increment(ref _load);

        private void Load(string url, bool newEntry)
        {
            var load = Interlocked.Increment(ref _load);
            Url = url;
            Phone.Post(() => WebViewClient?.OnPageStarted(this, url));
            Task.Run(async () =>
            {
                string error = null;
                var finalUrl = url;
                if (url != "about:blank" && !Phone.NetworkOn)
                {
                    error = "net::ERR_INTERNET_DISCONNECTED";
                }
                else if (url != "about:blank")
                {
                    try
                    {
                        using (var handler = new HttpClientHandler { CookieContainer = CookieManager.Instance.Cookies })
                        using (var client = new HttpClient(handler))
                        using (var response = await client.GetAsync(url))
                        {
                            finalUrl = response.RequestMessage.RequestUri.ToString();
                            error = response.IsSuccessStatusCode ? null : $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
                        }
                    }
                    catch (Exception e)
                    {
                        error = e.GetBaseException().Message;
                    }
                }

                Phone.Post(() =>
                {
                    if (load != Volatile.Read(ref _load))
                    {
                        return;
                    }

                    Url = finalUrl;
                    // A failure repeating the one just before is logged once (logcat collapses identical lines too).
                    var failure = error == null ? null : $"failed to load {url}: {error}";
                    if (failure != null && failure != _lastFailure)
                    {
                        Phone.Log("WebView", failure);
                    }
                    _lastFailure = failure;
                    if (error != null)
                    {
                        // An HTTP error status also ends up here, and the page still gets
                        // OnPageFinished; Android sends HTTP error responses to
                        // onReceivedHttpError instead of onReceivedError.
                        WebViewClient?.OnReceivedError(this, error, url);
                    }
                    else if (newEntry)
                    {
                        _history.RemoveRange(_index + 1, _history.Count - _index - 1);
                        _history.Add(finalUrl);
                        _index = _history.Count - 1;
                    }
                    WebViewClient?.OnPageFinished(this, finalUrl);
                });
            });
        }

        /// <summary>Records the script in the device log; there is no script engine to run it.</summary>
        public void EvaluateJavascript(string script) => Phone.Log("WebView", "evaluateJavascript: " + script);

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            lock (_interfaces)
            {
                // Here the page can reach the object at once; Android injects an added interface
                // into the page only on the next page load.
                _interfaces[interfaceName] = obj;
            }
        }

        public void RemoveJavascriptInterface(string interfaceName)
        {
            lock (_interfaces)
            {
                // Here the object becomes unreachable at once; on Android a removed interface
                // stays available to the page until it next loads.
                _interfaces.Remove(interfaceName);
            }
        }

        /// <summary>
        /// What the page's script does when it calls OBJECT.METHOD(argument): the exported method of the object added
        /// under that name runs on the JavaBridge thread, as on Android.
        /// </summary>
        public Task CallJavascriptInterface(string objectName, string methodName, string argument)
        {
            Java.Lang.Object target;
            lock (_interfaces)
            {
                _interfaces.TryGetValue(objectName, out target);
            }
            var method = target?.GetType().GetMethods().FirstOrDefault(m =>
                m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null && m.GetCustomAttribute<ExportAttribute>()?.Name == methodName);
            if (method == null)
            {
                Phone.Log("chromium", target == null
                    ? $"Uncaught ReferenceError: {objectName} is not defined"
                    : $"Uncaught TypeError: {objectName}.{methodName} is not a function");
                return Task.CompletedTask;
            }

            return Task.Factory.StartNew(() =>
            {
                lock (_javaBridge)
                {
                    try
                    {
                        method.Invoke(target, new object[] { argument });
                    }
                    catch (TargetInvocationException e)
                    {
                        Phone.Log("AndroidRuntime", "FATAL EXCEPTION: JavaBridge " + e.InnerException);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }
    }
}
