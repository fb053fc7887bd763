/*
 * Single sign-on login contract, where the bool reports whether authentication succeeded.
 */
using System.Threading.Tasks;

namespace Thread.Xamarin.Interfaces
{
    public interface IAuthenticationManager
    {
        Task<bool> AuthenticateViaSsoAsync();
    }
}
