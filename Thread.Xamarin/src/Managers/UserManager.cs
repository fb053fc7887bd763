/*
 * Manages the local user records and the session built on them. The current user is the logged-in
 * record with the latest login time, and LoadConfiguration copies its tokens into the shared
 * configuration; logout and token refresh call LoadConfiguration first. Logout ends the SSO
 * session, blanks the stored tokens, can wipe all other cached entity tables and stops the
 * background refresh service. Refresh exchanges the stored refresh token for new tokens, saves
 * them on success and updates the GraphQL client headers. PIN attempts and avatar images are also
 * kept on the user record.
 */
using Acr.UserDialogs;
using Bramenex.GraphQL.Client;
using IdentityModel.OidcClient.Results;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Thread.Mobile.Core.Database;
using Thread.Mobile.Core.Interfaces;
using Thread.Mobile.Core.Models;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using Thread.Xamarin.Services;
using Thread.Xamarin.Resources;
using System.IO;
using System.Threading;
using FreshMvvm;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Thread.Xamarin.Managers
{
    public class UserManager : IUserManager
    {
        private readonly IConfiguration _configuration;
        private readonly SsoService _ssoService;
        private readonly BackgroundAuthenticationRefreshService _backgroundAuthenticationRefreshService;
        private readonly ICRGraphQLClient _crGraphQLClient;

        public UserManager(IConfiguration configuration, SsoService ssoService,
            BackgroundAuthenticationRefreshService backgroundAuthenticationRefreshService,
            ICRGraphQLClient crGraphQlClient)
        {
            _configuration = configuration;
            _ssoService = ssoService;
            _backgroundAuthenticationRefreshService = backgroundAuthenticationRefreshService;
            _crGraphQLClient = crGraphQlClient;
        }

        /// <summary>
        /// Unlike GetCurrentUser, this ignores IsLoggedIn, so it returns the most recent user even
        /// after logout. It returns null only when no user is stored.
        /// </summary>
        public async Task<UserModel> GetLastLoggedInUser()
        {
            var db = await LazyDatabaseProxy.Instance;
            var users = await db.GetAllAsync<UserModel>();
            return users.OrderByDescending(i => i.LastLogin).FirstOrDefault();
        }

        /// <summary>
        /// If several records are marked logged in, the one with the latest LastLogin wins; null
        /// when none is marked.
        /// </summary>
        public async Task<UserModel> GetCurrentUser()
        {
            var db = await LazyDatabaseProxy.Instance;
            var users = await db.WhereAsync<UserModel>(u => u.IsLoggedIn);
            return users.OrderByDescending(i => i.LastLogin).FirstOrDefault();
        }

        public async Task<IConfiguration> GetConfiguration()
        {
            await LoadConfiguration();
            return _configuration;
        }

        /// <summary>
        /// Precondition: a logged-in user exists, since the result of GetCurrentUser is used
        /// directly. The counter goes back to zero through ResetIncorrectPinAttempt or logout.
        /// </summary>
        public async Task IncrementIncorrectPinAttempt()
        {
            var user = await GetCurrentUser();
            user.PinCodeAttempts++;
            var db = await LazyDatabaseProxy.Instance;
            await db.SaveAsync(user);
        }

        public async Task ResetIncorrectPinAttempt()
        {
            var user = await GetCurrentUser();

            if (user != null)
            {
                user.PinCodeAttempts = 0;
                var db = await LazyDatabaseProxy.Instance;
                await db.SaveAsync(user);
            }
        }

        /// <summary>
        /// Same precondition as above. The result is always true once the save completes.
        /// </summary>
        public async Task<bool> SaveCurrentUserPinCode(string pin)
        {
            var user = await GetCurrentUser();
            user.PinCode = pin;
            var db = await LazyDatabaseProxy.Instance;
            await db.SaveAsync(user);
            return true;
        }

        public async Task LoadConfiguration()
        {
            // The stored base URL overrides the configuration's own value, which serves as the
            // default when nothing is stored.
            _configuration.BaseUrl = Preferences.Get(Constants.BASE_URL_KEY, _configuration.BaseUrl);

            var user = await GetCurrentUser();

            if (user == null)
            {
                // With no logged-in user, the token fields of the configuration are left as they
                // were.
                return;
            }

            Analytics.TrackEvent("Load Configuration", new System.Collections.Generic.Dictionary<string, string>
            {
                {"OrganizationId", user.OrganizationId}
            });

            _configuration.SessionId = user.SessionId;
            _configuration.RefreshToken = user.RefreshToken;
            _configuration.AccessToken = user.AccessToken;
            _configuration.IdentityToken = user.IdentityToken;
        }

        public async Task<bool> CurrentUserHasValidSession()
        {
            // A session counts as valid when the current user has a PIN set or biometric login is
            // enabled. The biometric preference alone is enough, even with no logged-in user.
            return !string.IsNullOrEmpty((await GetCurrentUser())?.PinCode) || Preferences.Get(Constants.BIOMETRIC_AUTH_ENABLED, false); 
        }

        public async Task LoginCurrentUser()
        {
            await LoadConfiguration();
        }

        public async Task LogoutCurrentUser(bool clearUserData)
        {
            // Biometric login is turned off first. After logout there is no current user and the
            // preference is false, so CurrentUserHasValidSession returns false until someone logs
            // in again.
            Preferences.Set(Constants.BIOMETRIC_AUTH_ENABLED, false);
            await LoadConfiguration();
            var user = await GetCurrentUser();

            if (user != null)
            {
                // The identity token is passed to the SSO logout before it is blanked below; the
                // PIN itself is not cleared.
                if (user.IsLoggedIn)
                {
                    await _ssoService.LogoutAsync(user.IdentityToken);
                }
                user.IsLoggedIn = false;
                user.AccessToken = string.Empty;
                user.RefreshToken = string.Empty;
                user.SessionId = string.Empty;
                user.IdentityToken = string.Empty;
                user.PinCodeAttempts = 0;
                var db = await LazyDatabaseProxy.Instance;
                await db.SaveAsync(user);
                Analytics.TrackEvent("Logout", new System.Collections.Generic.Dictionary<string, string>
                {
                    {"userId", user.Id}
                });
            }

            if (clearUserData)
            {
                await ClearUserData();
            }

            // The refresh service is stopped even when no user was logged in.
            _backgroundAuthenticationRefreshService.StopService();
        }

        /// <summary>
        /// Precondition: a logged-in user exists. Its access token and this manager are handed to
        /// the background service.
        /// </summary>
        public async Task StartRefreshTokenService()
        {
            var user = await GetCurrentUser();
            _backgroundAuthenticationRefreshService.StartService(user.AccessToken, this);
        }

        /// <summary>
        /// Deletes every table whose entity type comes from GetAllDerivedTypes on DatabaseEntity,
        /// except users. For each type it builds DeleteAllAsync&lt;T&gt; through reflection and
        /// awaits the returned task, handling the types one after another.
        /// </summary>
        private async Task ClearUserData()
        {
            var excludedTypes = new Type[] { typeof(UserModel) };
            var allDerivedTypes = typeof(DatabaseEntity).GetAllDerivedTypes().Where(t => !excludedTypes.Contains(t));
            var deleteAllMethod = typeof(LazyDatabaseProxy).GetMethod(nameof(LazyDatabaseProxy.DeleteAllAsync));

            foreach (var type in allDerivedTypes)
            {
                var mi = deleteAllMethod.MakeGenericMethod(type);
                var db = await LazyDatabaseProxy.Instance;
                await Task.Run(() => (Task)mi.Invoke(db, null));
            }
        }

        public AccessTokenInfo GetAccessTokenInfo(string accessToken)
        {
            return _backgroundAuthenticationRefreshService.GetAccessTokenInfo(accessToken);
        }

        public async Task<RefreshTokenResult> AttemptTokenRefresh()
        {
            await LoadConfiguration();

            // Null means no refresh was attempted: either no refresh token is stored, or the SSO
            // service returned nothing.
            if (string.IsNullOrWhiteSpace(_configuration.RefreshToken))
            {
                return null;
            }

            Analytics.TrackEvent("Before Attempt Token Refresh");

            var newAccessToken = await _ssoService.GetNewAccessToken();
            if (newAccessToken == null)
            {
                return null;
            }

            // An error result is logged and returned as is, leaving the stored tokens untouched.
            if (newAccessToken.IsError)
            {
                Analytics.TrackEvent("Failed Attempt Token Refresh", new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Error", newAccessToken.Error},
                    {"ErrorDescription", newAccessToken.ErrorDescription}
                });
            }
            else
            {
                var currentUser = await GetCurrentUser();
                currentUser.AccessToken = newAccessToken.AccessToken;
                currentUser.IdentityToken = newAccessToken.IdentityToken;
                currentUser.RefreshToken = newAccessToken.RefreshToken;

                Analytics.TrackEvent("Successful Token Refresh", new System.Collections.Generic.Dictionary<string, string>
                {
                    {"OrganizationId", currentUser.OrganizationId}
                });

                var db = await LazyDatabaseProxy.Instance;
                await db.SaveAsync(currentUser);
                // Headers are reset after saving so later GraphQL calls carry the new access
                // token.
                _crGraphQLClient.SetupHeaders(currentUser.AccessToken, currentUser.OrganizationId);
            }

            return newAccessToken;
        }

        /// <summary>
        /// Falls back to the bundled SVG when no avatar bytes are stored or anything throws. That
        /// includes a null user, whose property access throws and is caught below.
        /// </summary>
        public ImageSource GetUserAvatar(UserModel user)
        {
            try
            {
                if (user.DownloadedAvatarBlob == null)
                {
                    return ImageSource.FromFile("resource://Thread.Xamarin.Resources.user_circle_white.svg");
                }
                // Cache the array, not the image source so each call to GetUserAvatar gets a different stream  
                var imageByteArray = user.DownloadedAvatarBlob;
                return ImageSource.FromStream(() => new MemoryStream(imageByteArray));
            }
            catch (Exception)
            {
                return ImageSource.FromFile("resource://Thread.Xamarin.Resources.user_circle_white.svg");
            }
        }

        public async Task SaveUserAvatarBlob(UserModel user, Byte[] imageByteArray)
        {
            user.DownloadedAvatarBlob = imageByteArray;
            var db = await LazyDatabaseProxy.Instance;
            await db.SaveAsync(user);
        }
    }
}
