/*
 * Contract for a service that starts asynchronously, stops synchronously and exposes the current
 * OnlineStatus.
 */
using System.Threading.Tasks;
using Thread.Xamarin.Services;

namespace Thread.Xamarin.Interfaces
{
    public interface IOnlineStatusService
    {
        Task StartService();
        void StopService();
        OnlineStatus CurrentStatus { get; }
    }
}
