// Stand-in for Xamarin.Essentials' Connectivity: Internet access until a caller switches it with SetNetworkAccess.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess networkAccess)
        {
            NetworkAccess = networkAccess;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Switches the network (the screen stand-in's "network on|off", tests) and raises ConnectivityChanged
        /// when the access changes.
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (NetworkAccess == access)
                return;

            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
