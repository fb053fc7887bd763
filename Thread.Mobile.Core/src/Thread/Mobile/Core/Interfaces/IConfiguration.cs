/*
 * Exposes a base URL, a read-only client source, and settable session and token strings.
 */
namespace Thread.Mobile.Core.Interfaces
{
    public interface IConfiguration
    {
        string BaseUrl { get; set; }
        string SessionId { get; set; }
        string ClientSource { get; }
        string RefreshToken { get; set; }
        string AccessToken { get; set; }
        string IdentityToken { get; set; }
    }
}
