/*
 * Lists the authentication kinds a BSS reports through AuthType; OpenSystem is the zero default.
 */
namespace WirelessNetworks
{
    public enum AuthenticationType
    {
        OpenSystem,
        SharedKey,
        OneX,
        WPAPSK,
        WPA2PSK,
        WPA,
        WPA2,
        WPAorWPA2,
        WPAPSKorWPA2PSK,
        NotSpecified,
    }
}
