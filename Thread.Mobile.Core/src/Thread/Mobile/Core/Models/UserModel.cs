/*
 * Stored user record with a name, a PIN code and a PinCodeAttempts counter, login state and time,
 * avatar bytes, session and token strings, and an organization id. It derives from DatabaseEntity,
 * so DbId is its primary key.
 */
using System;
using Thread.Mobile.Core.Database;

namespace Thread.Mobile.Core.Models
{
    public class UserModel : DatabaseEntity
    {
        public string FullName { get; set; }
        public string PinCode { get; set; }
        public bool IsLoggedIn { get; set; }
        public DateTime LastLogin { get; set; }
        public byte[] DownloadedAvatarBlob { get; set; }
        public string SessionId { get; set; }
        public string AccessToken { get; set; }
        public string IdentityToken { get; set; }
        public string RefreshToken { get; set; }
        public int PinCodeAttempts { get; set; }
        public string OrganizationId { get; set; }
    }
}
