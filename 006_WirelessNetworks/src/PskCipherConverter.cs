/*
 * Turns text names of WPA pre-shared-key modes and ciphers into PSKMode and CipherMode values,
 * matching case-insensitively under the current culture and falling back to the combined value for
 * unrecognised text.
 */
using System;

namespace WirelessNetworks
{
    public static class PskCipherConverter
    {
        #region StrToPskMode
        public static PSKMode StrToPskMode(string str)
        {
            if (str.Equals("wpapsk", StringComparison.CurrentCultureIgnoreCase))
            {
                return PSKMode.WPAPSK;
            }
            else if (str.Equals("wpa2psk", StringComparison.CurrentCultureIgnoreCase))
            {
                return PSKMode.WPA2PSK;
            }

            // Any other text, including an empty string, gives the combined mode, while a null str
            // throws at the Equals call.
            return PSKMode.WPAandWPA2PSK;
        }
        #endregion

        #region StrToCipherMode
        public static CipherMode StrToCipherMode(string str)
        {
            if (str.Equals("TKIP", StringComparison.CurrentCultureIgnoreCase))
            {
                return CipherMode.TKIP;
            }
            else if (str.Equals("AES", StringComparison.CurrentCultureIgnoreCase))
            {
                return CipherMode.AES;
            }

            // For example, "ccmp" lands here as AESandTKIP.
            return CipherMode.AESandTKIP;
        }
        #endregion
    }
}
