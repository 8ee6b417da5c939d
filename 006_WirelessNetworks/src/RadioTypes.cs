namespace WirelessNetworks
{
    /// <summary>
    /// combination of talking standards
    /// </summary>
    public enum RadioTypes
    {
        /// <summary>
        /// Single standards come first, combinations after, NotSpecified last.
        /// </summary>
        BRadio,
        GRadio,
        ARadio,
        NRadio,

        BandGandNRadio,
        GandNRadio,
        AandBandGandNRadio,

        NotSpecified
    }
}
