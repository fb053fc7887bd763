using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Results;
using Thread.Mobile.Core.Interfaces;
using Thread.Mobile.Core.Models;
using Xamarin.Forms;

namespace Thread.Xamarin.Interfaces
{
    public interface IUserManager
    {
        Task<UserModel> GetLastLoggedInUser();

        Task<UserModel> GetCurrentUser();

        /// <summary>
        /// Uses the stored refresh token; the result reports failure instead of the previous token.
        /// </summary>
        Task<RefreshTokenResult> AttemptTokenRefresh();

        Task<bool> SaveCurrentUserPinCode(string pin);

        Task LoginCurrentUser();

        /// <summary>
        /// When clearUserData is false, local data is kept so the same user can sign back in.
        /// </summary>
        Task LogoutCurrentUser(bool clearUserData);

        Task StartRefreshTokenService();

        Task LoadConfiguration();

        Task<IConfiguration> GetConfiguration();

        /// <summary>
        /// Counts a wrong PIN entry; pair with ResetIncorrectPinAttempt after a correct one.
        /// </summary>
        Task IncrementIncorrectPinAttempt();

        Task ResetIncorrectPinAttempt();

        /// <summary>
        /// Get the users avatar
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        ImageSource GetUserAvatar(UserModel user);

        /// <summary>
        /// Saves an image as the user's avatar
        /// </summary>
        /// <param name="user"></param>
        /// <param name="imageByteArray"></param>
        /// <returns></returns>
        Task SaveUserAvatarBlob(UserModel user, byte[] imageByteArray);
    }
}
