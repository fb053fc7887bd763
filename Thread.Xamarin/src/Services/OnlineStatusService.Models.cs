/*
 * Snapshot of device connectivity, server reachability and token status that is sent to
 * online-status listeners.
 */
namespace Thread.Xamarin.Services
{
    public class OnlineStatus
    {
        public bool IsOnline { get; set; }
        public bool IsConnected { get; set; }
        public AccessTokenStatus TokenStatus { get; set; }
    }
}
