/*
 * Completes an SSO sign-in. After the browser login returns tokens, the access token's subject and
 * its default_group claim identify the user and the organization. The local user record is then
 * created or updated with the new tokens, and the GraphQL client headers are set. When offline
 * changes are queued and the user or organization signing in differs from the last one, the user
 * is asked whether to continue. Declining signs out of SSO and restarts the app.
 */
using Bramenex.GraphQL.Client;
using Microsoft.IdentityModel.JsonWebTokens;
using System;
using System.Linq;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using System.IdentityModel.Tokens.Jwt;
using Thread.Mobile.Core.Database;
using Thread.Mobile.Core.Models;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using IDialogHelper = Thread.Xamarin.Interfaces.IDialogHelper;
using Thread.Xamarin.Resources;
using Thread.Xamarin.Services;
using FreshMvvm;

namespace Thread.Xamarin.Managers
{
    public class AuthenticationManager:IAuthenticationManager
    {
        private readonly IUserManager _userManager;
        private readonly SsoService _ssoService;
        private readonly ICRGraphQLClient _crGraphQlClient;

        public AuthenticationManager(IUserManager userManager, SsoService ssoService, ICRGraphQLClient crGraphQlClient)
        {
            _userManager = userManager;
            _ssoService = ssoService;
            _crGraphQlClient = crGraphQlClient;
        }

        public async Task<bool> AuthenticateViaSsoAsync()
        {
            var result = await _ssoService.LoginAsync();

            // A null result from the SSO service ends the attempt without touching stored data.
            if (result == null)
            {
                return false;
            }

            return await ProcessLoginResult(result);
        }

        private async Task<bool> ProcessLoginResult(LoginResult result)
        {
            var db = await LazyDatabaseProxy.Instance;
            var kvCache = FreshIOC.Container.Resolve<KeyValueCacheManager>();
            var handler = new JwtSecurityTokenHandler();
            var accessToken = handler.ReadJwtToken(result.AccessToken);
            var userHasMutationsQueued = await kvCache.UserHasMutationsQueued();
            var userId = accessToken.Subject;
            var user = await db.FirstOrDefaultAsync<UserModel>(u => u.Id == userId);
            // The code below reads this claim's Value, so the access token must carry a
            // default_group claim.
            var orgId = accessToken.Claims.FirstOrDefault(c => c.Type == "default_group");
            var proceedWithLogin = true;
            // Stays false unless queued mutations were checked against the last user, so a login
            // with nothing queued always takes the logout-and-clear path below.
            var sameUserAndOrg = false;

            if (userHasMutationsQueued)
            {
                var lastUser = await _userManager.GetLastLoggedInUser();
                sameUserAndOrg = lastUser != null && lastUser.Id == userId && lastUser.OrganizationId == orgId.Value;

                if (!sameUserAndOrg)
                {
                    var dialogHelper = FreshIOC.Container.Resolve<IDialogHelper>();
                    proceedWithLogin = await dialogHelper.PromptWithResponse(new Acr.UserDialogs.ConfirmConfig()
                    {
                        Title = Resource.Warning,
                        Message = Resource.AnotherUserHasUnsyncedData,
                        OkText = Resource.Yes,
                        CancelText = Resource.No
                    });
                }
            }

            if (!proceedWithLogin)
            {
                await _ssoService.LogoutAsync(result.IdentityToken);
                RestartAppHelper.RestartApplication();
                return false;
            }

            // Any login not matched to the previous user and organization first signs the current
            // user out and wipes the other cached data. Cached data is therefore kept only when
            // the same user and organization sign back in.
            if (!sameUserAndOrg)
            {
                await _userManager.LogoutCurrentUser(clearUserData: true);
            }

            if (user == null)
            {
                // The record was looked up before the logout above, so a returning user keeps
                // their existing record, while a new subject gets a fresh one.
                user = new UserModel() { Id = userId }; 
            }

            user.IsLoggedIn = true;
            user.LastLogin = DateTime.UtcNow;
            user.AccessToken = result.AccessToken;
            user.IdentityToken = result.IdentityToken;
            user.RefreshToken = result.RefreshToken;
            user.OrganizationId = orgId.Value;
            _crGraphQlClient.SetupHeaders(user.AccessToken, user.OrganizationId);

            await db.SaveAsync(user);
            return true;
        }
    }
}
