/*
 * Single-method contract that clears cookies, taking and returning nothing.
 */
namespace Thread.Xamarin.Interfaces
{
    public interface IClearCookies
    {
        void Clear();
    }
}
