using System;

namespace WirelessNetworks
{
    /// <summary>
    /// Hold the ap's basic information.
    /// Name, IpAddress, Firmware, SSID, AuthType, EncrType, BroadcastSsid, Channel
    /// </summary>
    public struct APBasicInfo
    {
        /// <summary>
        /// Every field is a plain string, so values are kept as text and the default struct has all
        /// fields null.
        /// </summary>
        public String apName;
        public String ipAddress;
        public String firmware;
        public String ssid;
        public String authType;
        public String encrType;
        public String broadcastSsid;
        public String channel;
    }
}
