using System.Net;
using System.Net.Sockets;

namespace Serenity.Tests
{
    internal static class Loopback
    {
        /// <summary>An HTTP prefix on a free port of this machine.</summary>
        public static string FreePrefix()
        {
            TcpListener listener = new(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }
    }
}
