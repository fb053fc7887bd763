// Stand-in for Xamarin.Forms' Android platform: the activity that hosts the app, and what the platform does with the
// pages: which one is on screen (Appearing/Disappearing), renderers, alerts and the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Application _application;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Platform.Attach(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            _application?.SendStart();
        }

        protected override void OnStop()
        {
            _application?.SendSleep();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            Platform.Detach(this);
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            if (!Platform.HandleBackPressed())
            {
                base.OnBackPressed();
            }
        }
    }

    /// <summary>The app's pages on the phone's screen.</summary>
    public static class Platform
    {
        private static readonly object _alertSubscriber = new object();
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private static List<Page> _shown = new List<Page>();
        private static Activity _activity;
        private static Application _application;
        private static Page _mainPage;

        /// <summary>The page whose content is on screen: the top modal page or the main page, down through its containers.</summary>
        public static Page CurrentPage => _shown.LastOrDefault();

        /// <summary>Whether the page on screen belongs to a modal page.</summary>
        public static bool IsModal => Root != _application?.MainPage;

        // The top modal page, else the main page.
        private static Page Root => _application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? _application?.MainPage;

        public static IVisualElementRenderer GetRenderer(VisualElement element) => _renderers.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void Attach(Activity activity, Application application)
        {
            if (_activity == null)
            {
                Phone.MainThreadWorkDone += Refresh;
                // Only alerts are subscribed in this stub; Xamarin.Forms on Android also shows
                // action sheets and prompts as dialogs.
                MessagingCenter.Subscribe<Page, AlertArguments>(_alertSubscriber, Page.AlertSignalName, (page, args) => ShowAlert(args));
            }
            _activity = activity;
            _application = application;
        }

        internal static void Detach(Activity activity)
        {
            if (_activity != activity)
            {
                return;
            }

            foreach (var page in _shown)
            {
                page.SendDisappearing();
            }
            Phone.MainThreadWorkDone -= Refresh;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(_alertSubscriber, Page.AlertSignalName);
            _shown = new List<Page>();
            _mainPage = null;
            _activity = null;
            _application = null;
        }

        internal static bool HandleBackPressed() => Root?.SendBackButtonPressed() ?? false;

        /// <summary>
        /// Runs after every piece of main-thread work: finds the pages now on screen, gives their elements renderers,
        /// and tells the pages that left the screen and those that came onto it.
        /// </summary>
        private static void Refresh()
        {
            for (var round = 0; round < 10 && _application != null; round++)
            {
                // A new main page replaces everything on screen, modal pages included.
                if (_application.MainPage != _mainPage)
                {
                    _mainPage = _application.MainPage;
                    for (var n = _mainPage?.Navigation.ModalStack.Count ?? 0; n > 0; n--)
                    {
                        _mainPage.Navigation.PopModalAsync(false);
                    }
                }
                var shown = new List<Page>();
                for (var page = Root; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                {
                    shown.Add(page);
                    page.IsPlatformEnabled = true;
                }
                if (shown.Count > 0)
                {
                    CreateRenderers(shown.Last());
                }
                if (shown.SequenceEqual(_shown))
                {
                    return;
                }

                var gone = _shown.Except(shown).ToList();
                var come = shown.Except(_shown).ToList();
                _shown = shown;
                gone.ForEach(p => p.SendDisappearing());
                come.ForEach(p => p.SendAppearing());
            }
        }

        private static void CreateRenderers(Page page)
        {
            foreach (var element in ((IElementController)page).Descendants().OfType<VisualElement>())
            {
                var type = Registrar.Registered.GetHandlerType(element.GetType());
                // Only elements whose type has a registered renderer get one here, whereas
                // Xamarin.Forms on Android gives every visual element a renderer and falls back to
                // a default one.
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type) && !_renderers.TryGetValue(element, out _))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, _activity);
                    _renderers.Add(element, renderer);
                    renderer.SetElement(element);
                }
            }
        }

        private static void ShowAlert(AlertArguments args)
        {
            var overlay = new Overlay { Kind = "dialog", Title = args.Title };
            if (!string.IsNullOrEmpty(args.Message))
            {
                overlay.Texts.Add(args.Message);
            }

            void Answer(bool result)
            {
                Phone.Close(overlay);
                args.SetResult(result);
            }

            if (args.Cancel != null)
            {
                overlay.Buttons.Add(new OverlayButton { Text = args.Cancel, Tap = () => Answer(false) });
            }
            if (args.Accept != null)
            {
                overlay.Buttons.Add(new OverlayButton { Text = args.Accept, Tap = () => Answer(true) });
            }
            overlay.Back = () => Answer(false);
            Phone.Open(overlay);
        }
    }
}
