// Stand-in for the Plugin.Connectivity package: the Android device stand-in's network switch and real TCP probes.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.App;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new PhoneConnectivity();
    }

    internal class PhoneConnectivity : IConnectivity
    {
        public PhoneConnectivity() => Phone.NetworkChanged += on => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(on));

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public bool IsConnected => Phone.NetworkOn;

        public async Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout)
        {
            if (!Phone.NetworkOn)
            {
                return false;
            }

            using (var client = new TcpClient())
            {
                var connect = client.ConnectAsync(uri.Host, uri.Port);
                await Task.WhenAny(connect, Task.Delay(timeout));
                _ = connect.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                return connect.Status == TaskStatus.RanToCompletion;
            }
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout);
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(bool isConnected) => IsConnected = isConnected;

        public bool IsConnected { get; }
    }
}
