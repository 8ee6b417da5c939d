using System;
using WirelessNetworks;

namespace WirelessWizard
{
    /// <summary>
    /// The access point models the console can manage: the drivers that implement every
    /// interface the console's jobs cast to (IApBss, IRadio, IMacFilter, IAssociation,
    /// ISetByWireless, IDhcpServer). A value is the index of its driver in
    /// AccessPointTypesArray.APTypesArray; NONE (no model chosen) lies past the end of the array.
    /// </summary>
    public enum AccessPointTypes
    {
        LinksysWRT54GL,
        LinksysWRT54G2,
        LinksysWRT300N,
        LinksysWRT310N,
        LinksysWRT610N,
        DLinkDIR625,
        NetgearWGT624,
        NetgearWPN824,
        NONE
    }

    public class AccessPointTypesArray
    {
        /// <summary>
        /// The driver type of each AccessPointTypes value, in the enum's order.
        /// </summary>
        public static Type[] APTypesArray = new Type[]
        {
            typeof(LinksysWRT54GL),
            typeof(LinksysWRT54G2),
            typeof(LinksysWRT300N),
            typeof(LinksysWRT310N),
            typeof(LinksysWRT610N),
            typeof(DLinkDIR625),
            typeof(NetgearWGT624),
            typeof(NetgearWPN824)
        };
    }
}
