/*
 * EAP choices; Disabled is value zero, so it is the default.
 */
namespace WirelessNetworks
{
    public enum EAPTypes
    {
        Disabled,
        EAPMd5,
        EAPTls
    }
}
