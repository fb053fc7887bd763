/*
 * Keeps an access token current by refreshing it on a repeating timer whose period is half the
 * token's remaining lifetime. StartService stores the token and user manager, arms the timer and
 * publishes an initial status. Each tick checks connectivity and the last logged-in user, asks the
 * user manager for a refresh, and stores the new token and interval. Status moves between Valid,
 * Invalid, Refreshing and Abandoned through the shared _status field, and changes are announced
 * through AccessTokenStatusChanged. Refresh outcomes are also broadcast on MessagingCenter with a
 * success flag.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using IdentityModel;
using IdentityModel.OidcClient.Results;
using Microsoft.AppCenter.Analytics;
using Microsoft.IdentityModel.JsonWebTokens;
using Thread.Mobile.Core.Models;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace Thread.Xamarin.Services
{
    public class BackgroundAuthenticationRefreshService
    {
        public delegate void AccessTokenStatusChangedEventHandler(object sender, AccessTokenStatusChangedEventArgs e);

        public event AccessTokenStatusChangedEventHandler AccessTokenStatusChanged;

        private IUserManager _userManager;
        private IConnectivity _connectivity;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread and keeps repeating until it
        /// is disabled, so AttemptTokenRefresh starts off the UI thread.
        /// </summary>
        private readonly Timer _timer = new Timer();
        /// <summary>
        /// Set while a refresh is awaiting the user manager, so a tick that arrives mid-refresh
        /// returns at once instead of sending a second request; it is cleared again on each return
        /// path after being set.
        /// </summary>
        private bool _isRunning;
        private string _accessToken;
        private readonly JsonWebTokenHandler _jwtHandler;
        /// <summary>
        /// Last status decided by this service and copied into every event's Status, so listeners
        /// can see Refreshing or Abandoned while IsValid reflects only the token's expiry.
        /// </summary>
        private AccessTokenStatus _status;

        public BackgroundAuthenticationRefreshService()
        {
            _jwtHandler = new JsonWebTokenHandler();
        }

        /// <summary>
        /// Removing the Elapsed handler lets StartService add it again without a duplicate
        /// subscription; removing a handler that was never added does nothing.
        /// </summary>
        public void StopService()
        {
            _timer.Enabled = false;
            _timer.Elapsed -= AttemptTokenRefresh;
        }

        /// <summary>
        /// StopService runs first, so a restart replaces the token and interval instead of stacking
        /// handlers.
        /// </summary>
        public void StartService(string accessToken, IUserManager userManager)
        {
            StopService();

            _userManager = userManager;
            _accessToken = accessToken;
            _timer.Interval = GetTimerIntervalFromAccessToken(accessToken);
            _timer.Elapsed += AttemptTokenRefresh;
            _timer.Enabled = true;

            var status = GetStatus();
            _status = status.IsValid ? AccessTokenStatus.Valid : AccessTokenStatus.Invalid;
            OnAccessTokenStatusChanged(status);
        }

        public bool IsCurrentAccessTokenValid()
        {
            return GetStatus().IsValid;
        }

        /// <summary>
        /// Callers that have just changed _status pass nothing, so fresh args are built that carry
        /// the new status.
        /// </summary>
        private void OnAccessTokenStatusChanged(AccessTokenStatusChangedEventArgs status = null)
        {
            if (status == null)
            {
                status = GetStatus();
            }

            AccessTokenStatusChanged?.Invoke(this, status);
        }

        /// <summary>
        /// A token counts as valid only with more than 1000 ms left, and a null token gives null
        /// info and IsValid false; for example, 800 ms left gives false even though the token has
        /// not yet expired.
        /// </summary>
        private AccessTokenStatusChangedEventArgs GetStatus()
        {
            AccessTokenInfo accessTokenInfo = _accessToken == null ? null : GetAccessTokenInfo(_accessToken);
            return new AccessTokenStatusChangedEventArgs
            {
                IsValid = accessTokenInfo != null && accessTokenInfo.ExpiresIn > 1000,
                AccessTokenInfo = accessTokenInfo,
                Status = _status
            };
        }

        /// <summary>
        /// The outcome of each attempt sets the next period: 15 s after going offline or a network
        /// failure, half the new token's lifetime after success, and none after an authentication
        /// error, because that path stops the timer.
        /// </summary>
        private async void AttemptTokenRefresh(object sender, System.Timers.ElapsedEventArgs e)
        {
            Analytics.TrackEvent("Starting Background Token Refresh");
            if (_isRunning)
            {
                return;
            }

            // An expired token is marked Invalid here; a successful refresh further down sets the
            // status back to Valid.
            AccessTokenStatusChangedEventArgs status = GetStatus();
            if (!status.IsValid)
            {
                _status = AccessTokenStatus.Invalid;
            }

            // Connectivity is resolved from the container on the first tick and reused after that.
            _connectivity ??= FreshMvvm.FreshIOC.Container.Resolve<IConnectivity>();
            if (_connectivity.NetworkAccess != global::Xamarin.Essentials.NetworkAccess.Internet)
            {
                Analytics.TrackEvent("Background Token Refresh - Exiting, user offline");
                //Not connected to Internet, don't proceed and low time interval
                _timer.Interval = 1000 * 15; //15s
                // This path leaves _isRunning unset and reports the status sampled above.
                OnAccessTokenStatusChanged(status);
                return;
            }

            _isRunning = true;

            // With no last user there is no one to refresh for, so the token is dropped and the
            // status becomes Abandoned; the timer keeps running.
            UserModel lastLoggedInUser = await _userManager.GetLastLoggedInUser();
            if (lastLoggedInUser == null)
            {
                Analytics.TrackEvent("Background Token Refresh - Exiting, no current user");
                _isRunning = false;
                AbandonToken();
                return;
            }

            // Listeners see Refreshing for as long as the refresh request is outstanding.
            _status = AccessTokenStatus.Refreshing;
            OnAccessTokenStatusChanged();
            RefreshTokenResult refreshTokenResult = await _userManager.AttemptTokenRefresh();
            // A null result is handled like a network error: a retry in 15 s, with the stored
            // token and status left unchanged.
            if (refreshTokenResult == null || refreshTokenResult.IsNetworkError())
            {
                Analytics.TrackEvent("Background Token Refresh - Network Error");
                //Network error, don't proceed and low time interval
                _timer.Interval = 1000 * 15; //15s
                _isRunning = false;
                return;
            }

            // An authentication failure ends the cycle: the timer stops, the token is cleared with
            // status Abandoned, and REFRESH_TOKEN_MESSAGE subscribers receive false.
            if (refreshTokenResult.IsAuthenticationError())
            {
                Analytics.TrackEvent("Background Token Refresh - Authentication Error");
                StopService();
                AbandonToken();
                MessagingCenter.Send(this, Constants.REFRESH_TOKEN_MESSAGE,
                    false);
                _isRunning = false;
                return;
            }

            Analytics.TrackEvent("Background Token Refresh - Successful Attempt.");
            // The new token is stored before the event, so GetStatus reports on the refreshed
            // token.
            _accessToken = refreshTokenResult.AccessToken;
            _timer.Interval = GetTimerIntervalFromAccessToken(refreshTokenResult.AccessToken);
            _status = AccessTokenStatus.Valid;
            OnAccessTokenStatusChanged();

            MessagingCenter.Send(this, Constants.REFRESH_TOKEN_MESSAGE, true);
            _isRunning = false;
        }

        private void AbandonToken()
        {
            _status = AccessTokenStatus.Abandoned;
            _accessToken = null;
            OnAccessTokenStatusChanged();
        }

        /// <summary>
        /// Returns half the remaining lifetime, with a floor of 500 ms. Example: 3,600,000 ms left
        /// gives 1,800,000 ms; an expired token gives 0, which is raised to 500 so the refresh runs
        /// almost at once.
        /// </summary>
        private int GetTimerIntervalFromAccessToken(string accessToken)
        {
            var value = GetAccessTokenInfo(accessToken).ExpiresIn / 2;

            if (value < 500) //Do not trigger in less than 500 ms.
            {
                value = 500;
            }

            return value;
        }

        /// <summary>
        /// Decodes the JWT's claims and computes the milliseconds until expiry, clamped at zero. It
        /// takes the default_group claim as the organization id, which is null when that claim is
        /// absent.
        /// </summary>
        public AccessTokenInfo GetAccessTokenInfo(string accessToken)
        {
            var token = _jwtHandler.ReadJsonWebToken(accessToken);
            var tokenPayload = new JwtPayload(token.Claims);

            //Get time until token expiration
            var timeToExpiration = (int) tokenPayload.ValidTo.Subtract(DateTime.UtcNow).TotalMilliseconds;

            //In case the Access Token is already expired (E.g.: After a long period of inactivity), lets make this Renew run instantly
            if (timeToExpiration < 0) timeToExpiration = 0;

            tokenPayload.TryGetValue("default_group", out var organizationId);
            
            return new AccessTokenInfo {ExpiresIn = timeToExpiration, OrganizationId = organizationId?.ToString()};
        }
    }
}
