/*
 * Access token states, where None is listed first and so is the default value.
 */
namespace Thread.Xamarin.Services
{
    public enum AccessTokenStatus
    {
        None,
        Valid,
        Invalid,
        Refreshing,
        Abandoned
    }
}
