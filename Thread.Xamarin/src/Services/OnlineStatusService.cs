/*
 * Combines three signals into one online status: token events from the refresh service, device
 * connectivity changes from the plugin, and a once-a-minute reachability probe of the base URL.
 * Each signal is cached in its own field. A handler publishes only when its value changes, sending
 * the CurrentStatus snapshot through MessagingCenter. StartService unsubscribes first, subscribes
 * all sources, seeds validity, reachability and connectivity, then publishes once; StopService
 * detaches the same handlers and stops the timer.
 */
using System;
using System.Threading.Tasks;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Thread.Xamarin.Services
{
    public class OnlineStatusService : IOnlineStatusService
    {
        private BackgroundAuthenticationRefreshService _backgroundAuthenticationRefreshService;
        private System.Timers.Timer _checkConnectionTimer = new System.Timers.Timer();

        private bool _isTokenValid;
        private bool _isInternetReachable;
        private bool _isDeviceConnected;
        /// <summary>
        /// Set only by token events, so it keeps its default value until the refresh service raises
        /// one.
        /// </summary>
        private AccessTokenStatus _tokenStatus;

        public OnlineStatusService()
        {
            _backgroundAuthenticationRefreshService = FreshMvvm.FreshIOC.Container.Resolve<BackgroundAuthenticationRefreshService>();
        }

        public OnlineStatus CurrentStatus
        {
            get
            {
                // IsOnline also needs a valid token, while IsConnected does not. Example:
                // connected and reachable with an expired token gives IsOnline false and
                // IsConnected true.
                var isOnline = _isTokenValid && _isDeviceConnected && _isInternetReachable;
                var isConnected = _isDeviceConnected && _isInternetReachable;

                return new OnlineStatus{IsOnline = isOnline, IsConnected = isConnected, TokenStatus = _tokenStatus};
            }
        }

        public async Task StartService()
        {
            StopService();

            //Check if Base URL was customized
            var baseUri = new Uri(ConfigUrlHelper.GetBaseUrl());

            _backgroundAuthenticationRefreshService.AccessTokenStatusChanged += OnAccessTokenStatusChanged;
            CrossConnectivity.Current.ConnectivityChanged += OnCurrentOnConnectivityChanged;

            _checkConnectionTimer.Elapsed += OnCheckConnectionTimerElapsed;
            // 60000 ms makes the reachability probe run once a minute.
            _checkConnectionTimer.Interval = 60000;
            _checkConnectionTimer.Start();

            _isTokenValid = _backgroundAuthenticationRefreshService.IsCurrentAccessTokenValid();
            // The first status is not published until this check finishes, which can take up to
            // ten seconds.
            _isInternetReachable = await CrossConnectivity.Current.IsRemoteReachable(baseUri, TimeSpan.FromSeconds(10));
            _isDeviceConnected = CrossConnectivity.Current.IsConnected;

            OnStatusChanged();
        }

        public void StopService()
        {
            _backgroundAuthenticationRefreshService.AccessTokenStatusChanged -= OnAccessTokenStatusChanged;
            CrossConnectivity.Current.ConnectivityChanged -= OnCurrentOnConnectivityChanged;
            _checkConnectionTimer.Stop();
            _checkConnectionTimer.Elapsed -= OnCheckConnectionTimerElapsed;
        }

        /// <summary>
        /// Publishes only when validity or status differs from the cached pair, so repeated
        /// identical token events are not resent.
        /// </summary>
        private void OnAccessTokenStatusChanged(object sender, AccessTokenStatusChangedEventArgs e)
        {
            if (e.IsValid != _isTokenValid || e.Status != _tokenStatus)
            {
                _isTokenValid = e.IsValid;
                _tokenStatus = e.Status;
                OnStatusChanged();
            }
        }

        private async void OnCheckConnectionTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The base URL is read from preferences on every tick, with the default URL as
            // fallback, so a changed setting is probed from the next tick on.
            var baseUri = new Uri(Preferences.Get(Constants.BASE_URL_KEY, ConfigUrlHelper.DefaultUrl));
            var isBaseUriReachable =
                await CrossConnectivity.Current.IsRemoteReachable(baseUri, TimeSpan.FromSeconds(10));
            if (isBaseUriReachable != _isInternetReachable)
            {
                _isInternetReachable = isBaseUriReachable;
                OnStatusChanged();
            }
        }

        private void OnCurrentOnConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs args)
        {
            // Only a change in device connectivity is published.
            if (args.IsConnected != _isDeviceConnected)
            {
                _isDeviceConnected = args.IsConnected;
                OnStatusChanged();
            }
        }

        private void OnStatusChanged()
        {
            // Each message carries a freshly built snapshot, with this service as the sender.
            MessagingCenter.Send(this, Constants.ONLINE_STATUS_CHANGE_MESSAGE, CurrentStatus);
        }
    }
}
