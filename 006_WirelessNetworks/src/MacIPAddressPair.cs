namespace WirelessNetworks
{
    /// <summary>
    /// One DHCP client: host name, IP address and MAC address as strings (the drivers store the MAC
    /// as twelve hex digits without separators).
    /// </summary>
    public class MacIPAddressPair
    {
        private string hostName;
        private string ipAddress;
        private string macAddress;

        public string HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }

        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        public string MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }
    }
}
