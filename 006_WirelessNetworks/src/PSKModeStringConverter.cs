/*
 * Provides one shared static array of the three PSK mode names, in fixed order.
 */
using System.Windows.Forms;

namespace WirelessNetworks
{
    public class PSKModeStringConverter
    {
        public PSKModeStringConverter()
        {
        }
        public static string[] PSKModeString = { "WPAPSK", "WPA2PSK", "WPAWPA2PSK" };
    }
}
