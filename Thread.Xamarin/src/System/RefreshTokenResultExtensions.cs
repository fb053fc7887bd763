/*
 * Sorts a failed token refresh by its error text: five listed codes mean an authentication error,
 * any other error means a network error, and a successful result is neither.
 */
using IdentityModel.OidcClient.Results;

namespace System
{
    public static class RefreshTokenResultExtensions
    {
        #region json error
        public static bool IsNetworkError(this RefreshTokenResult value)
        {
            if (value.IsError == false) return false;

            // A null or unlisted error string falls to default and counts as a network error.
            switch (value.Error)
            {
                case "invalid_request":
                case "invalid_client":
                case "invalid_grant":
                case "unauthorized_client":
                case "unsupported_grant_type":
                    {
                        return false;
                    }
                default:
                    {
                        return true;
                    }

            }
        }

        public static bool IsAuthenticationError(this RefreshTokenResult value)
        {
            // A successful result returns false here too, so both checks are false on success.
            return value.IsError ? !value.IsNetworkError() : false;
        }
        #endregion
    }
}
