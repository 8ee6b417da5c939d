/*
 * Encryption states a BSS reports through EncryptionState; NoEncryption is value zero, the
 * default.
 */
namespace WirelessNetworks
{
    public enum EncryptionType
    {
        NoEncryption,
        WEP40Only,
        WEP128Only,
        WEP40OrTKIP,
        WEP128OrTKIP,
        TKIPOnly,
        AESCCMP, // aes-ccmp
        TKIPOrAESCCMP,
        WEP40or128,
        NotSpecified,
    }
}
