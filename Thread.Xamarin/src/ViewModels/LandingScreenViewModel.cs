/*
 * Drives the landing screen: on load it resumes a saved session when it can, and otherwise waits
 * for the user to sign in through SSO. Init starts the online-status service. When a stored user
 * with an access token exists and the device is online, Init refreshes the token and moves to the
 * PIN page. Login checks connectivity, runs SSO, marks the user logged in, starts token refresh,
 * stores the avatar when it can, and routes to the PIN page or the main page depending on whether
 * a PIN is stored. A hidden tap counter opens the password-protected config page.
 */
using FreshMvvm;
using IdentityModel.OidcClient.Results;
using Microsoft.AppCenter;
using Plugin.Fingerprint;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Thread.DataAccess.Proxies;
using Thread.Mobile.Core.Database;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using Thread.Xamarin.Resources;

namespace Thread.Xamarin.ViewModels
{
    /// <summary>
    ///     PageModel responsible for the landing screen
    /// </summary>
    public class LandingScreenViewModel : FreshBasePageModel
    {
        public LandingScreenViewModel(
            IAuthenticationManager authenticationManager,
            DialogHelper dialogHelper,
            IUserManager userManager,
            IOnlineStatusService onlineService,
            UserProxy userProxy
        )
        {
            _authenticationManager = authenticationManager;
            _dialogHelper = dialogHelper;
            _userManager = userManager;
            _onlineService = onlineService;
            _userProxy = userProxy;
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public ICommand GoToLoginScreen
        {
            get
            {
                // A new command is created on each get; the tap binding reads it once, and that
                // command drops taps while a login it started is still running.
                return new CanExecuteCommand(async () =>
                {
                    await Login();
                });
            }
        }

        /// <summary>
        /// _numberOfTaps lives in the view model, not the command, so the count carries across the
        /// fresh command returned by each read.
        /// </summary>
        public ICommand GoToHiddenConfig
        {
            get
            {
                return new CanExecuteCommand(async () => {
                    _numberOfTaps++;
                    // Example: taps one and two raise the count to 1 and 2. The third reaches 3,
                    // resets it to 0 and asks for the password. The reset comes before the check,
                    // so after a wrong password the user must tap three more times.
                    if (_numberOfTaps >= 3)
                    {
                        _numberOfTaps = 0;
                        if (await ConfigPasswordHelper.CheckPassword())
                        {
                            await CoreMethods.PushPageModel<HiddenConfigViewModel>(true);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Declared async void as a lifecycle override, so the awaits below run after Init returns
        /// to its caller and exceptions are not returned to that caller.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            _dialogHelper.ShowDialog(Resource.Initializing);

            // The service is started before the connectivity check below reads CurrentStatus.
            await _onlineService.StartService();
            var user = await _userManager.GetCurrentUser();

            _dialogHelper.HideDialog();

            // If there is no logged in user then continue loading the page
            if (user == null || string.IsNullOrEmpty(user.AccessToken)) return;

            // Check for network access
            if (!_onlineService.CurrentStatus.IsConnected)
            {
                await CoreMethods.DisplayAlert(Resource.NetworkError,
                    Resource.NoNetworkAccess, Resource.Ok);
                return;
            }

            _dialogHelper.ShowDialog(Resource.LoggingIn);

            // A null result and an error result both count as failure and leave the user on this
            // page.
            var tokenResult = await _userManager.AttemptTokenRefresh();

            if (tokenResult != null && !tokenResult.IsError)
            {
                await _userManager.StartRefreshTokenService();

                _dialogHelper.HideDialog();

                // This does all of the login steps if the timeout hasn't expired yet
                await CoreMethods.PushPageModel<PinCodeViewModel>(true);
                return;
            }

            _dialogHelper.HideDialog();

            // Login failed, session token is still null so the login screen will be loaded instead
        }

        private async Task Login()
        {
            // Check for network access
            if (!_onlineService.CurrentStatus.IsConnected)
            {
                await CoreMethods.DisplayAlert(Resource.NetworkError,
                    Resource.NoNetworkAccess, Resource.Ok);
                return;
            }

            try
            {
                _dialogHelper.ShowDialog(Resource.LoggingIn);

                var authSuccess = false;

                _dialogHelper.HideDialog();

                try
                {
                    authSuccess = await _authenticationManager.AuthenticateViaSsoAsync();
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }

                // A false result and a caught exception both end here and return without logging
                // the user in.
                if (!authSuccess)
                {
                    ErrorMessage = Resource.InvalidUsernameOrPassword;
                    return;
                }

                // Every step from here up to the routing runs inside the outer try, so a failure
                // in any of them reaches the logout handler below.
                await _userManager.LoginCurrentUser();

                _dialogHelper.ShowDialog(Resource.DownloadingData);

                var user = await _userManager.GetLastLoggedInUser();

                // Tags later App Center telemetry with this user's id.
                AppCenter.SetUserId(user.Id);

                await _userManager.StartRefreshTokenService();

                try
                {
                    var userResponse = await _userProxy.GetUser();
                    if (userResponse?.User != null)
                    {
                        // The avatar is fetched with the stored user's access token and saved
                        // against that user record.
                        var avatarBlob = await ImageHelper.DownloadImage(user.AccessToken, userResponse.User.AvatarUrl);
                        await _userManager.SaveUserAvatarBlob(user, avatarBlob);
                    }
                }
                /* We can ignore all exceptions because
                 * this is not an essential part of the
                 * functionality
                 */
                catch (Exception)
                {
                    // ignored
                }

                _dialogHelper.HideDialog();

                // A user with no stored PinCode is sent to the PIN page; a user with one goes
                // straight to the main page.
                if (string.IsNullOrEmpty(user.PinCode))
                {
                    await CoreMethods.PushPageModel<PinCodeViewModel>(true);
                }
                else
                {
                    await CoreMethods.PushPageModel<MainViewModel>(true);
                }
            }
            catch (Exception ex)
            {
                // Any failure after SSO succeeds hides the progress dialog and logs the user out
                // again so no half-signed-in session remains.
                _dialogHelper.HideDialog();
                await _userManager.LogoutCurrentUser(false);
                await CoreMethods.DisplayAlert(Resource.Error, string.Format(Resource.LoginFailedWithException, ex), Resource.Ok);
            }
        }

        private string _errorMessage;
        private readonly IAuthenticationManager _authenticationManager;
        private readonly DialogHelper _dialogHelper;
        private readonly IUserManager _userManager;
        private readonly IOnlineStatusService _onlineService;
        private readonly UserProxy _userProxy;
        /// <summary>
        /// Counts taps on the hidden-config trigger and is reset to 0 each time it reaches three.
        /// </summary>
        private int _numberOfTaps;
    }
}
