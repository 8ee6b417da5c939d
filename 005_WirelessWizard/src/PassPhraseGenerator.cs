using System;
using System.Security.Cryptography;
using System.Text;

namespace WirelessWizard
{
    /// <summary>
    /// Makes the random WPA passphrases and SSIDs of the automatic setting updates. A passphrase
    /// has the length given for it; an SSID starts with SSIDHeader and is filled with random
    /// characters up to the SSID length given (a longer header is cut to that length).
    /// </summary>
    public class PassPhraseGenerator
    {
        // letters and digits only: the values travel in router forms, XML and the stations' messages
        private const string CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        private RandomNumberGenerator rng = new RNGCryptoServiceProvider();
        private int pskLength;
        private int ssidLength;
        private string psk = string.Empty;
        private string ssid = string.Empty;
        private string ssidHeader = string.Empty;

        public PassPhraseGenerator(int pskLength, int ssidLength)
        {
            this.pskLength = pskLength;
            this.ssidLength = ssidLength;
        }

        public string PSK
        {
            get { return psk; }
        }

        public string SSID
        {
            get { return ssid; }
        }

        public string SSIDHeader
        {
            get { return ssidHeader; }
            set { ssidHeader = value == null ? string.Empty : value; }
        }

        public void CreateRandomPassword()
        {
            psk = RandomString(pskLength);
        }

        public void CreateRandomSSID()
        {
            string header = ssidHeader.Length > ssidLength ? ssidHeader.Substring(0, ssidLength) : ssidHeader;
            ssid = header + RandomString(ssidLength - header.Length);
        }

        private string RandomString(int length)
        {
            // bytes from the top, incomplete round of the alphabet are drawn again, so that every
            // character is equally likely
            int limit = 256 - 256 % CHARACTERS.Length;
            byte[] random = new byte[1];
            StringBuilder sb = new StringBuilder(length);
            while (sb.Length < length)
            {
                rng.GetBytes(random);
                if (random[0] < limit)
                    sb.Append(CHARACTERS[random[0] % CHARACTERS.Length]);
            }
            return sb.ToString();
        }
    }
}
