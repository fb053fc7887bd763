/*
 * Stored user entity with avatar path, username, last login time, logged-in flag and PIN code,
 * keyed by the inherited DbId.
 */
using System;
using Thread.Mobile.Core.Database;

namespace Thread.Mobile.Core.Models
{
    public class UserIdentityModel : DatabaseEntity
    {
        public string AvatarPath { get; set; }
        public string Username { get; set; }
        public DateTime LastLogin { get; set; }
        public bool IsLoggedIn { get; set; }
        public string PinCode { get; set; }
    }
}
