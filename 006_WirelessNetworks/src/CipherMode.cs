/*
 * Lists the ciphers SetWpaPsk accepts for a preshared-key setup.
 */
namespace WirelessNetworks
{
    public enum CipherMode
    {
        TKIP,
        AES,
        AESandTKIP,
        WEP40,
        WEP128,
    }
}
