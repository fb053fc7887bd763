/*
 * Shows the Intercom messenger and registers the user with organisation and role details.
 */
namespace Thread.Xamarin.Interfaces
{
    public interface IIntercom
    {
        void Show();
        void RegisterUser(string userName, string userId, string email, string orgId, string orgName, string orgType, string role);
    }
}
