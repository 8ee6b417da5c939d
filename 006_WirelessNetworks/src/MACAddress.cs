using System;
using System.Globalization;

namespace WirelessNetworks
{
    /// <summary>
    /// One MAC address of six octets. The constructor takes the colon form "00:11:22:33:44:55" or
    /// the twelve hex digits "001122334455", in either case; anything else throws FormatException.
    /// ToString gives the twelve digits without separators and ToStringWithFiveColons the colon
    /// form, both in upper case. Two addresses are equal when their octets are.
    /// </summary>
    public class MACAddress
    {
        private byte[] octets = new byte[6];

        public MACAddress(string address)
        {
            string digits = address;
            if (address.Length == 17)
            {
                digits = string.Empty;
                for (int i = 0; i < 6; i++)
                {
                    if (i < 5 && address[i * 3 + 2] != ':')
                    {
                        throw new FormatException("Not a MAC address: " + address);
                    }
                    digits += address.Substring(i * 3, 2);
                }
            }
            if (digits.Length != 12)
            {
                throw new FormatException("Not a MAC address: " + address);
            }
            for (int i = 0; i < 6; i++)
            {
                if (!Byte.TryParse(digits.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out octets[i]))
                {
                    throw new FormatException("Not a MAC address: " + address);
                }
            }
        }

        public override string ToString()
        {
            string str = string.Empty;
            foreach (byte b in octets)
            {
                str += b.ToString("X2");
            }
            return str;
        }

        public string ToStringWithFiveColons()
        {
            string str = octets[0].ToString("X2");
            for (int i = 1; i < 6; i++)
            {
                str += ":" + octets[i].ToString("X2");
            }
            return str;
        }

        /// <summary>
        /// Orders by the octets from the first to the last; any address follows null.
        /// </summary>
        public int CompareTo(MACAddress other)
        {
            if (other == null)
            {
                return 1;
            }
            for (int i = 0; i < 6; i++)
            {
                if (octets[i] != other.octets[i])
                {
                    return octets[i].CompareTo(other.octets[i]);
                }
            }
            return 0;
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj as MACAddress) == 0;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
