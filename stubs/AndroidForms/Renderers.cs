// Stand-in for Xamarin.Forms' Android platform: the renderer base and the web view renderer, which puts an
// Android.Webkit.WebView behind a Xamarin.Forms WebView.
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AWebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(WebView), typeof(WebViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : class
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = (TView)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        private WebNavigationEvent _event = WebNavigationEvent.NewPage;
        private bool _ignoreSourceChanges;

        /// <summary>
        /// The context is ignored in this stub; in Xamarin.Forms it is passed to the base renderer,
        /// which uses it to create native views.
        /// </summary>
        public WebViewRenderer(Context context)
        {
        }

        private IWebViewController Controller => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                SetNativeControl(new AWebView { WebViewClient = new FormsWebViewClient(this) });
            }
            if (e.OldElement != null)
            {
                ((IWebViewController)e.OldElement).EvalRequested -= OnEvalRequested;
                ((IWebViewController)e.OldElement).GoBackRequested -= OnGoBackRequested;
            }
            if (e.NewElement != null)
            {
                // Only eval and go-back requests are handled here; Xamarin.Forms also handles
                // go-forward, reload and JavaScript evaluation that returns a result.
                Controller.EvalRequested += OnEvalRequested;
                Controller.GoBackRequested += OnGoBackRequested;
                Load();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName && !_ignoreSourceChanges)
            {
                Load();
            }
        }

        private void Load()
        {
            // Only URL sources load in this stub, while Xamarin.Forms also loads HTML sources into
            // the web view.
            if (Element.Source is UrlWebViewSource source && source.Url != null)
            {
                _event = WebNavigationEvent.NewPage;
                Control.LoadUrl(source.Url);
            }
        }

        private void OnEvalRequested(object sender, Internals.EvalRequested e) => Control.EvaluateJavascript(e.Script);

        private void OnGoBackRequested(object sender, EventArgs e)
        {
            if (Control.CanGoBack())
            {
                _event = WebNavigationEvent.Back;
                Control.GoBack();
            }
            UpdateCanGoBack();
        }

        /// <summary>
        /// Xamarin.Forms also updates CanGoForward at this point; this stub sets CanGoBack only.
        /// </summary>
        private void UpdateCanGoBack() => Controller.CanGoBack = Control.CanGoBack();

        private class FormsWebViewClient : global::Android.Webkit.WebViewClient
        {
            private readonly WebViewRenderer _renderer;
            private bool _failed;

            public FormsWebViewClient(WebViewRenderer renderer) => _renderer = renderer;

            public override void OnPageStarted(AWebView view, string url)
            {
                _failed = false;
                if (_renderer.Element == null)
                {
                    return;
                }

                var args = new WebNavigatingEventArgs(_renderer._event, new UrlWebViewSource { Url = url }, url);
                _renderer.Controller.SendNavigating(args);
                if (args.Cancel)
                {
                    view.StopLoading();
                }
            }

            public override void OnReceivedError(AWebView view, string description, string failingUrl) => _failed = true;

            public override void OnPageFinished(AWebView view, string url)
            {
                if (_renderer.Element == null)
                {
                    return;
                }

                // The element's Source follows the page the web view shows, without loading it again.
                var source = new UrlWebViewSource { Url = url };
                _renderer._ignoreSourceChanges = true;
                ((IElementController)_renderer.Element).SetValueFromRenderer(WebView.SourceProperty, source);
                _renderer._ignoreSourceChanges = false;
                var result = _failed ? WebNavigationResult.Failure : WebNavigationResult.Success;
                _renderer.Controller.SendNavigated(new WebNavigatedEventArgs(_renderer._event, source, url, result));
                _renderer.UpdateCanGoBack();
            }
        }
    }
}
