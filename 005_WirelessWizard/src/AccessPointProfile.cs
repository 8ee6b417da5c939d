/*
 * Holds serializable settings for an access point and for one SSID. The SSID settings are the SSID
 * text, authentication and encryption choices, flags for broadcasting, MAC filtering and which key
 * kinds are in use, and an optional WPA-PSK key object. Both classes only store values and do no
 * validation. The SSID profile's Clear puts back the constructor defaults without touching the
 * SSID string.
 */
using WirelessNetworks;

namespace WirelessWizard
{
    [System.Serializable]
    public class APProfile
    {
        private string name;
        
        public APProfile()
        {
            // Starts as an empty string rather than null, so Name can be read and compared before
            // anything is assigned.
            name = "";
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }

    [System.Serializable]
    public class SSIDProfile
    {
        /// <summary>
        /// Not set by the constructor or by Clear, so it stays null until the SSID property is
        /// assigned.
        /// </summary>
        private string ssid;

        private AuthenticationType authentication;
        private EncryptionType encryption;

        private bool ssidBroadcasting;
        private bool usingMACFiltering;
        private bool usingMACFForwarding;

        private bool usingWEPKey;
        private bool usingWPA_TKIPKey;
        private bool usingWPA_AESKey;
        /// <summary>
        /// Null means no WPA-PSK key object has been attached.
        /// </summary>
        private WPAPSKKey pskKey;

        public SSIDProfile()
        {
            authentication = AuthenticationType.OpenSystem;
            // Defaults are open-system authentication, WEP encryption, every flag off and no PSK
            // key.
            encryption = EncryptionType.WEP40or128;

            ssidBroadcasting = false;
            usingMACFForwarding = false;
            usingMACFiltering = false;

            usingWEPKey = false;
            usingWPA_AESKey = false;
            usingWPA_TKIPKey = false;
            pskKey = null;
        }

        public string SSID
        {
            get { return ssid; }
            set { ssid = value; }
        }

        public AuthenticationType AuthType
        {
            get { return authentication; }
            set { authentication = value; }
        }

        public EncryptionType EncType
        {
            get { return encryption; }
            set { encryption = value; }
        }

        public bool IsBroadcastingSSID
        {
            get { return ssidBroadcasting; }
            set { ssidBroadcasting = value; }
        }

        public bool IsMacFilteringEnabled
        {
            get { return usingMACFiltering; }
            set { usingMACFiltering = value; }
        }

        public bool UseWEP
        {
            get { return usingWEPKey; }
            set { usingWEPKey = value; }
        }

        public bool UseWPA_PSK_TKIP
        {
            get { return usingWPA_TKIPKey; }
            set { usingWPA_TKIPKey = value; }
        }

        public bool UseWPA_PSK_AES
        {
            get { return usingWPA_AESKey; }
            set { usingWPA_AESKey = value; }
        }

        public WPAPSKKey WPA_PSK_Key
        {
            get { return pskKey; }
            set { pskKey = value; }
        }

        /// <summary>
        /// Restores exactly the constructor's values; ssid is left as it was, so a cleared profile
        /// keeps its SSID.
        /// </summary>
        public void Clear()
        {
            authentication = AuthenticationType.OpenSystem;
            encryption = EncryptionType.WEP40or128;

            ssidBroadcasting = false;
            usingMACFForwarding = false;
            usingMACFiltering = false;

            usingWEPKey = false;
            usingWPA_AESKey = false;
            usingWPA_TKIPKey = false;
            pskKey = null;
        }
    }
}
