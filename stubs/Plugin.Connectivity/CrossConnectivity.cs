// Stand-in for Xam.Plugin.Connectivity, which is not served here: only the members that the app
// calls, with the state and its changes taken from System.Net.NetworkInformation.
using System;
using System.Net.NetworkInformation;
using System.Threading;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }

        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly Lazy<IConnectivity> current = new Lazy<IConnectivity>(() => new NetworkConnectivity());

        public static IConnectivity Current => current.Value;

        class NetworkConnectivity : IConnectivity
        {
            public NetworkConnectivity()
            {
                // Changes are reported on the thread that first asked for Current (the app's main thread).
                var context = SynchronizationContext.Current;
                NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
                {
                    void Raise(object state) => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs());
                    if (context == null) Raise(null); else context.Post(Raise, null);
                };
            }

            public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        }
    }
}
