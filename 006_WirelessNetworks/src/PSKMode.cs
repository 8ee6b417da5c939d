/*
 * Which WPA version a preshared key serves, passed to SetWpaPsk.
 */
namespace WirelessNetworks
{
    public enum PSKMode
    {
        WPAPSK,
        WPA2PSK,
        WPAandWPA2PSK
    }
}
