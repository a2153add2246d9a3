/*
 * Resolves a host to its first IPv4 address and falls back to the local machine's host name when
 * the given host yields none; an empty string means neither had one.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SelroTro.MotoDB.Online
{
    public class IPv4Provider : IInternetProtocolProvider
    {
        public string GetAddress(string hostIPAddress)
        {
            var address = this.GetAddressBy(hostIPAddress);
            // Only an empty result triggers the fallback; exceptions thrown by
            // Dns.GetHostAddresses propagate to the caller.
            if (String.IsNullOrEmpty(address))
            {
                address = this.GetAddressBy(Dns.GetHostName());
            }
            return address;
        }

        private string GetAddressBy(string hostName)
        {
            var hostEntry = Dns.GetHostAddresses(hostName);

            var ipAddress =
                hostEntry?.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);

            return ipAddress?.ToString() ?? String.Empty;
        }
    }
}
