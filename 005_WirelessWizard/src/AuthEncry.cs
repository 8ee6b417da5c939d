namespace WirelessWizard
{
    /// <summary>
    /// The authentication/encryption choice a dialog hands back. The first twelve are the choices of
    /// AuthenticationEncryptionTypeInfoForm (CauthenticationEncryption), the last eight those of
    /// CreateSSIDProfile (WWCreateProfile). None (the default value) and NONE mean nothing was chosen.
    /// </summary>
    public enum AuthEncry
    {
        None,
        Open,
        Wep,
        SharedKey,
        DynamicWep,
        OpenRadius,
        TkipMixedTkip,
        TkipPskTkip,
        TkipPskAes,
        TkipEnterTkip,
        TkipEnterAes,
        AesRadius,

        OPENWeb,
        WEP64,
        WEP128,
        WEP64ASCII,
        WEPHEX,
        WPAPSK,
        WPA2PSK,
        NONE
    }
}
