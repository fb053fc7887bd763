/*
 * Default IConfiguration. BaseUrl starts at a fixed value, ClientSource always returns "Thread",
 * and the session and token values stay null until set.
 */
using Thread.Mobile.Core.Interfaces;

namespace Thread.Mobile.Core.Utilities
{
    public class Configuration : IConfiguration
    {
        public string BaseUrl { get; set; } = "https://threadid.example/";
        public string SessionId { get; set; }
        public string ClientSource => "Thread";
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public string IdentityToken { get; set; }
    }
}
