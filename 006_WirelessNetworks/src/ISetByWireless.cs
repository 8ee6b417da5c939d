/*
 * Sets WPA-PSK security for a BSS named by SSID in one call.
 */
using System;

namespace WirelessNetworks
{
    public interface ISetByWireless
    {
        Boolean SetWpaPskWithSSID(String ssid, WPAPSKKey key, PSKMode pskmode, CipherMode cipher);
        Boolean SetSSIDandPSKSeparately { get; }
    }
}
