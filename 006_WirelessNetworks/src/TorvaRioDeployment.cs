using System;
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace WirelessNetworks
{
    /// <summary>
    /// Helper Class to translate the static array value for EncryptionType into
    /// its corresponding string Value.
    /// </summary>
    public class EncryptionTypeStringConverter
    {
        /// <summary>
        /// Translate EncryptionType to String.
        /// </summary>
        static public string[] EncryptionTypeInString = { "NoEncryption", "WEP40Only", 
             "WEP128Only", "WEP40orTKIP", "WEP128orTKIP", "TKIP", "AES", "AESTKIP", "WEP40WEP128", "NotSpecified" };
    }
    /// <summary>
    /// Helper Class to translate the static array value for Windows Wireless Zero Config 
    /// EncryptionType into
    /// its corresponding string Value.
    /// </summary>
    public class WZCEncryptionTypeString
    {
        /// <summary>
        /// Translate EncryptionType to String.
        /// </summary>
        static public string[] EncryptionTypeInString = { "none", "WEP", "WEP", "WEP", 
                                                            "TKIP", "TKIP", "AES", "AES", "WEP", "none" };
    }

    /// <summary>
    /// Helper Class to translate the static array value for Windows Wi-Fi Auto Configuration Service AuthenticationType into
    /// its corresponding string Value.
    /// </summary>
    public class AuthenticationTypeStringConverter
    {
        /// <summary>
        /// Translate Windows Wi-Fi Auto Configuration Service Authentication To String.
        /// </summary>
        static public string[] AuthenticationTypeString = { "Open", "SharedKey", "OneX", "WPAPSK", "WPA2PSK",
                                                              "WPA", "WPA2", "WPA-WPA2", "WPAWPA2PSK", "NotSpecified" };
    }

    /// <summary>
    /// Helper Class to translate the static array value for Windows Wireless ZeroConfig Authentication TYPE into
    /// its corresponding string Value.
    /// </summary>
    public class WZCAuthenticationTypeString
    {
        /// <summary>
        /// Translate Windows Wireless ZeroConfig Authentication To String.
        /// </summary>
        static public string[] AuthenticationTypeString = { "open", "shared", "WPA", "WPAPSK", "WPA2PSK",
                                                              "WPA", "WPA2", "WPA2", "WPA2PSK", "open" };
    }

    /// <summary>
    /// Holds a VLAN ID and a list of radio interface names. The list stays null until the first
    /// AddRadio call, so RadioInterfaces may return null.
    /// </summary>
    public class VLAN
    {

        private int vlanid;
        private System.Collections.ArrayList Radios;

        public VLAN()
        {
            // -1 marks a VLAN whose ID has not been set. The setter accepts any int with no range
            // check.
            vlanid = -1;
            Radios = null;
        }

        public int VlanID
        {
            get { return vlanid; }
            set { vlanid = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy. Callers that add to it directly bypass the duplicate
        /// check in AddRadio.
        /// </summary>
        public System.Collections.ArrayList RadioInterfaces
        {
            get { return Radios; }
        }
        /// <summary>
        /// Adds rf only if no equal name is already present, so each name appears at most once.
        /// </summary>
        public void AddRadio(string rf)
        {
            if (Radios == null)
            {
                // The list is created lazily here, and the first name needs no duplicate scan.
                Radios = new ArrayList();
                Radios.Add(rf);
                return;
            }
            foreach (string r1 in Radios)
            {
                // CompareTo is ordinal-insensitive culture comparison; a null rf compares greater
                // than nothing here and is added once like any other value.
                if (r1.CompareTo(rf) == 0)
                {
                    return;
                }

            }
            Radios.Add(rf);
        }
        /// <summary>
        /// Does nothing when the list has never been created or rf is not present.
        /// </summary>
        public void RemoveRadio(string rf)
        {
            if (Radios == null)
            {
                return;
            }
            // The scan only decides whether to call Remove. ArrayList.Remove itself deletes just
            // the first element equal to rf.
            bool match = false;

            foreach (string r1 in Radios)
            {
                if (r1.CompareTo(rf) == 0)
                {
                    match = true;
                }
            }
            if (match)
            {
                // Removing after the foreach ends avoids changing the list while it is being
                // enumerated, which would throw InvalidOperationException.
                Radios.Remove(rf);
            }
        }
    }
    /// <summary>
    /// This is a helpr class that Converts WLAN Channel number to Frequency in MegaHertz
    /// </summary>
    public class ChannelFrequencyConverter
    {
        /// <summary>
        /// Converts Frequency in MegaHertz to WLAN Channel number
        /// </summary>
        /// <param name="freqMHz">Frequency in Mega Hertz</param>
        /// <returns>Returns channel number</returns>
        static public int FreqToChannelNumber(int freqMHz)
        {
            // 2.4 GHz channels 1 to 11 step 5 MHz from 2412, e.g. channel 6 = 2407 + 5*6 = 2437. 5
            // GHz channels step 20 MHz, e.g. channel 36 = 5000 + 5*36 = 5180.
            switch (freqMHz)
            {
                case 2412: return 1;
                case 2417: return 2;
                case 2422: return 3;
                case 2427: return 4;
                case 2432: return 5;
                case 2437: return 6;
                case 2442: return 7;
                case 2447: return 8;
                case 2452: return 9;
                case 2457: return 10;
                case 2462: return 11;
                case 5180: return 36;
                case 5200: return 40;
                case 5220: return 44;
                case 5240: return 48;
                case 5260: return 52;
                case 5280: return 56;
                case 5300: return 60;
                case 5320: return 64;

                // Any frequency outside this table, including other valid channels, yields -1.
                default: return -1;
            }
        }
        /// <summary>
        /// Converts WLAN Channel number to Frequency in MegaHertz
        /// </summary>
        /// <param name="channel">Channel Number</param>
        /// <returns>Returns Frequency value in MegaHertz</returns>
        static public int ChannelToFreqMHz(int channel)
        {
            // Must stay the exact inverse of FreqToChannelNumber so a round trip returns the
            // input.
            switch (channel)
            {
                case 1: return 2412;
                case 2: return 2417;
                case 3: return 2422;
                case 4: return 2427;
                case 5: return 2432;
                case 6: return 2437;
                case 7: return 2442;
                case 8: return 2447;
                case 9: return 2452;
                case 10: return 2457;
                case 11: return 2462;
                case 36: return 5180;
                case 40: return 5200;
                case 44: return 5220;
                case 48: return 5240;
                case 52: return 5260;
                case 56: return 5280;
                case 60: return 5300;
                case 64: return 5320;

                // Unlisted channel numbers return -1, not a frequency.
                default: return -1;
            }
        }
    }
}
