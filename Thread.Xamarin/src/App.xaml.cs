/*
 * Sets up the Xamarin.Forms app. The constructor loads XAML, fills the FreshMvvm IoC container,
 * gives the GraphQL client its API URL, starts version tracking and shows the landing screen
 * inside a navigation container. OnStart then starts App Center analytics and crash reporting and
 * clears cookies. Order matters: the GraphQL client and the page model resolver are both resolved
 * from the container, so registration must come first.
 */
using System.Net.Http;
using System.Threading;
using Bramenex.GraphQL.Client;
using FreshMvvm;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Thread.DataAccess.Proxies;
using Thread.Mobile.Core.Database;
using Thread.Mobile.Core.Interfaces;
using Thread.Mobile.Core.Utilities;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using IDialogHelper = Thread.Xamarin.Interfaces.IDialogHelper;
using Thread.Xamarin.Managers;
using Thread.Xamarin.Services;
using Thread.Xamarin.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.Licensing;
using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;

namespace Thread.Xamarin
{
    public partial class App : Application
	{
        public App()
        {
            // The component license is registered before InitializeComponent loads any XAML.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();
            // This must run before ConfigureGraphQLClient and the resolve call below, since both
            // read from the container.
            RegisterIoCContainer();
            ConfigureGraphQLClient();
            VersionTracking.Track();
            // The registered resolver builds the landing page together with its view model, and
            // null means no init data.
            var page = FreshIOC.Container.Resolve<IFreshPageModelResolver>().ResolvePageModel(typeof(LandingScreenViewModel), null);
            NavigationPage.SetHasNavigationBar(page, false);
            MainPage = new FreshNavigationContainer(page);
        }

        protected override void OnStart()
        {
            AppCenter.Start("ios=YOUR_IOS_APP_SECRET;"+
                  "android=YOUR_ANDROID_APP_SECRET",
                typeof(Analytics), typeof(Crashes));

            AppCenter.LogLevel = LogLevel.Verbose;
            Analytics.SetEnabledAsync(true);

            // The platform-specific cookie cleaner comes from DependencyService and runs on every
            // start.
            DependencyService.Get<IClearCookies>().Clear();   
        }

        public void RegisterIoCContainer()
		{
            FreshIOC.Container.Register<IFreshPageModelResolver, PageModelResolver>().AsSingleton();
            FreshIOC.Container.Register<ICRGraphQLClient, CrGraphQLClient>().AsSingleton();
            FreshIOC.Container.Register<IConnectivity, ConnectivityImplementation>();
            FreshIOC.Container.Register<IConfiguration, Configuration>().AsSingleton();
            FreshIOC.Container.Register<IDialogHelper, DialogHelper>().AsSingleton();
            FreshIOC.Container.Register<IUserManager, UserManager>().AsSingleton();
            // The concrete service type is registered as itself, so callers resolve it by class,
            // not by interface.
            FreshIOC.Container.Register<BackgroundAuthenticationRefreshService,
                BackgroundAuthenticationRefreshService>().AsSingleton();
            FreshIOC.Container.Register<IDatabaseProxy, LazyDatabaseProxy>().AsSingleton();
            FreshIOC.Container.Register<IAuthenticationManager, AuthenticationManager>().AsSingleton();
           
            FreshIOC.Container.Register<IKeyValueCacheManager, KeyValueCacheManager>().AsSingleton();
            FreshIOC.Container.Register<IOnlineStatusService, OnlineStatusService>().AsSingleton();
            FreshIOC.Container.Register<UserProxy, UserProxy>().AsSingleton();
        }

        private void ConfigureGraphQLClient()
        {
            // The URL is read once, while the app is being constructed.
            FreshIOC.Container.Resolve<ICRGraphQLClient>().SetApiUrl(ConfigUrlHelper.GetCurrentApiUrl());
        }
    }
}
