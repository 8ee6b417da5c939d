/*
 * Holds one association record pairing a MAC address with an IP address kept as a string and an
 * SSID; each property reads or writes its field directly, with no checks.
 */
namespace WirelessNetworks
{
    public class AssociationInformation
    {
        private MACAddress maddress;
        private string iaddress;
        private string ssid;

        /// <summary>
        /// Leaves IP and SSID null until their setters run.
        /// </summary>
        public AssociationInformation()
        {
        }

        public MACAddress MAC
        {
            get
            {
                return maddress;
            }
            set
            {
                maddress = value;
            }
        }

        public string IP
        {
            get
            {
                return iaddress;
            }
            set
            {
                iaddress = value;
            }
        }

        public string SSID
        {
            get
            {
                return ssid;
            }
            set
            {
                ssid = value;
            }
        }
    }
}
