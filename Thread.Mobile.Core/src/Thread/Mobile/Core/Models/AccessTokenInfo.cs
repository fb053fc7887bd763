/*
 * Holds an ExpiresIn integer and an organization id string.
 */
namespace Thread.Mobile.Core.Models
{
    public class AccessTokenInfo
    {
        public int ExpiresIn { get; set; }
        public string OrganizationId { get; set; }
    }
}
