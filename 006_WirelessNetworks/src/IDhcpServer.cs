using System;
using System.Collections;

namespace WirelessNetworks
{
    /// <summary>
    /// Setting IsDhcpServerOn switches the server itself, not just a cached flag.
    /// </summary>
    public interface IDhcpServer
    {
        /// <summary>
        ///      Switch DHCP server on/off.
        /// </summary>
        Boolean IsDhcpServerOn { get; set; }

        /// <summary>
        ///     enumerate all clients caught by dhcp.
        /// </summary>
        ArrayList GetDhcpClients();
    }
}
