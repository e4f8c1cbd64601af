// Stand-in for Plugin.Connectivity: CrossConnectivity, the device's network state.
// It starts from the setting PRIVARO_CONNECTED (`false`: offline; otherwise connected) and a test can set it.
using System;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        private static readonly Lazy<ConnectivityImplementation> current =
            new Lazy<ConnectivityImplementation>(() => new ConnectivityImplementation());

        public static ConnectivityImplementation Current
        {
            get { return current.Value; }
        }
    }

    public class ConnectivityImplementation
    {
        public ConnectivityImplementation()
        {
            string setting = Environment.GetEnvironmentVariable("PRIVARO_CONNECTED");
            IsConnected = !string.Equals(setting?.Trim(), "false", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether the device has a network connection.
        /// </summary>
        public bool IsConnected { get; set; }
    }
}
