/*
 * Hosts a web view that loads a configured base URL and links it with a MainViewModel. On
 * appearing, the page picks the base URL, falling back to the default when there is none. It loads
 * that URL unless the view already shows it or about:blank, sets the model's environment label,
 * and attaches the web-view and size handlers. OnBindingContextChanged wires the model so it can
 * push DOM custom events into the page, redirect it to about:blank and report its URL. _currentUrl
 * is updated from both the web view and the model, and the back button reads it to choose between
 * an exit prompt and web-view back navigation.
 */
using Acr.UserDialogs;

using Newtonsoft.Json;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Thread.Xamarin.Helpers;
using Thread.Xamarin.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Thread.Xamarin.Pages
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// The URL the web view is meant to show, set in OnAppearing and on failed-load fallback;
        /// comparing it with the current source avoids needless reloads.
        /// </summary>
        private string _appUrl;
        /// <summary>
        /// Last known page URL from web-view navigation, the model's Navigating event or a blank
        /// redirect; null until one of these runs, and read only by the back button.
        /// </summary>
        private string _currentUrl;

        public MainPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void WebViewElement_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Any failed load but the default URL's own falls back to the default URL (reloading a
            // failed default URL would fail again, endlessly), and the environment label is looked
            // up from the matching configured URL, null when none matches.
            if (e.Result != WebNavigationResult.Success && e.Url != ConfigUrlHelper.DefaultUrl)
            {
                // Source and the bound Environment label are changed inside a main-thread callback
                // rather than directly in the event handler.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _appUrl = ConfigUrlHelper.DefaultUrl;

                    webViewElement.Source = _appUrl;
                    (BindingContext as MainViewModel).Environment = ConfigUrlHelper.PwaUrls
                                                                    .Where(u => u.Url == _appUrl)
                                                                    .Select(u => u.Label)
                                                                    .FirstOrDefault();
                });
            }
        }

        private void WebViewElement_Navigating(object sender, WebNavigatingEventArgs e)
        {
            _currentUrl = e.Url;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Precondition: the binding context must be a MainViewModel, since the cast gives null
            // for anything else and the next line dereferences it.
            var model = BindingContext as MainViewModel;

            model.Dispatch += MainPage_Dispatch;
            // A plain delegate, not an event, so assigning it replaces whatever redirect action
            // the model held before.
            model.RedirectToAboutBlank = RedirectToAboutBlank;
            model.Navigating += Model_Navigating;
        }

        private void Model_Navigating(object sender, NavigatingEventArgs e)
        {
            _currentUrl = e.CurrentUrl;
        }

        private async void SizeChangedHandler(object sender, EventArgs eventArgs)
        {
            // Waits 250 ms, without blocking the calling (main) thread, before the web view is
            // resized to the page's new size.
            await Task.Delay(250);
            Device.BeginInvokeOnMainThread(() =>
            {
                webViewElement.HeightRequest = Height;
                webViewElement.WidthRequest = Width;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _appUrl = ConfigUrlHelper.GetBaseUrl();
            if (_appUrl == null)
            {
                _appUrl = ConfigUrlHelper.DefaultUrl;
            }

            var urlSource = webViewElement.Source as UrlWebViewSource;

            // With source "about:blank", left by RedirectToAboutBlank, nothing reloads, so a
            // redirect survives the page reappearing; a source equal to _appUrl is likewise kept.
            if (urlSource == null || (urlSource.Url != _appUrl && urlSource.Url != "about:blank"))
            {
                webViewElement.Source = _appUrl;
                (BindingContext as MainViewModel).Environment = ConfigUrlHelper.PwaUrls
                                                                .Where(u => u.Url == _appUrl)
                                                                .Select(u => u.Label)
                                                                .FirstOrDefault();
            }

            // Handlers are added on every appearance, each removed first, so repeated appearances
            // attach them once.
            SizeChanged -= SizeChangedHandler;
            SizeChanged += SizeChangedHandler;
            webViewElement.Navigating -= WebViewElement_Navigating;
            webViewElement.Navigating += WebViewElement_Navigating;
            webViewElement.Navigated -= WebViewElement_Navigated;
            webViewElement.Navigated += WebViewElement_Navigated;
        }

        private void MainPage_Dispatch(object sender, DispatchEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Serializing the event type yields a quoted JavaScript string literal, and the
                // detail becomes an object literal; e.g. type "refresh" with detail {Id = 1} gives
                // window.dispatchEvent(new CustomEvent("refresh", { detail: {"Id":1}})).
                var methodName = JsonConvert.SerializeObject(e.EventType);
                var json = JsonConvert.SerializeObject(e.Detail);

                webViewElement?.Eval($"window.dispatchEvent(new CustomEvent({methodName}, {{ detail: {json}}}))");
            });
        }

        private void RedirectToAboutBlank()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var source = new Uri("about:blank");
                if (webViewElement != null)
                {
                    // Set here directly, so the back button sees about:blank even before any
                    // Navigating event reports it.
                    _currentUrl = source.AbsoluteUri;
                    webViewElement.Source = source;
                }
            });
        }

        /// <summary>
        /// Overrides the native back button: on the sign-in, login, home (/people) and data pages
        /// it asks whether to exit the app, elsewhere it goes back in the web view.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var uri = new Uri(_currentUrl ?? "/");
            // "/data/42" splits into "", "data", "42", three parts that match; "/data" gives two
            // and "/data/42/edit" four, so neither matches.
            var pathSegments = uri.AbsolutePath.Split('/');

            if ((uri.AbsolutePath == "/signin-callback.html")
                || (uri.AbsolutePath == "/people")
                || (uri.AbsolutePath == "/account/login")
                || (uri.AbsolutePath == "/login")
                || (pathSegments.Length == 3 && pathSegments[0] == "" && pathSegments[1] == "data"))
            {
                var config = new ConfirmConfig();
                config.SetMessage("Are you sure you want to exit Thread?");
                config.SetTitle("Confirm Exit");
                config.SetOkText("Yes");
                config.SetCancelText("No");
                config.SetAction(OkToCloseAction);

                UserDialogs.Instance.Confirm(config);
                // Returning true suppresses the default back handling; the dialog runs on its own
                // and only its confirmation, through OkToCloseAction, ends the app.
                return true;
            }
            else
            {
                webViewElement.GoBack();
                return true;
            }
        }

        /// <summary>
        /// Detaches the handlers added in OnAppearing and OnBindingContextChanged; the model part
        /// is skipped when the binding context is not a MainViewModel.
        /// </summary>
        private void Dispose()
        {
            webViewElement.Navigating -= WebViewElement_Navigating;
            webViewElement.Navigated -= WebViewElement_Navigated;
            SizeChanged -= this.SizeChangedHandler;

            if(!(BindingContext is MainViewModel model))
            {
                return;
            }

            model.Dispatch -= MainPage_Dispatch;
            model.Navigating -= Model_Navigating;
        }

        private void OkToCloseAction(bool confirmed)
        {
            if (confirmed)
            {
                // Killing the process ends it immediately, without the normal page or application
                // shutdown callbacks.
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
