/*
 * Event payload that pairs a token's validity and parsed expiry data with the refresh service's
 * stored status.
 */
using Thread.Mobile.Core.Models;

namespace Thread.Xamarin.Services
{
    public class AccessTokenStatusChangedEventArgs
    {
        public bool IsValid { get; set; }
        public AccessTokenInfo AccessTokenInfo { get; set; }
        public AccessTokenStatus Status { get; set; }
    }
}
