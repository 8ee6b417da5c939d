/*
 * Describes an access point as a set of BSSs looked up by SSID, plus its radios; the capability
 * flags tell callers which calls to use.
 */
using System;
using System.Collections;

namespace WirelessNetworks
{
    public interface IAccessPoint
    {
        Boolean CanDoMultipleSsid { get; }
        Boolean CanDoRadiusSettings { get; }

        /// <summary>
        /// AP does not support multiple SSIDs
        /// </summary>
        IApBss GetTheOnlyBss();

        /// <summary>
        /// GetTheOnlyBss serves APs without multiple SSIDs; this serves the rest.
        /// </summary>
        IApBss GetBssBySsid(String ssid);

        ArrayList AllSsids { get; }
        ArrayList AllRadios { get; }

        void AddApBss(IApBss bss);
        void RemoveBssByName(String ssid);
    }
}
