namespace WirelessNetworks
{
    /// <summary>
    /// The RADIUS server a device is set to use, as read from its page.
    /// </summary>
    public class RadiusServer
    {
        private string ipAddress;
        private int port;
        private string secretKey;

        public string IPAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public string SecretKey
        {
            get { return secretKey; }
            set { secretKey = value; }
        }
    }
}
