/*
 * Radio standard modes; MixedBG is value zero, so it is the default.
 */
namespace WirelessNetworks
{
    public enum WirelessMode
    {
        MixedBG,
        LongRangeMixedBG,
        BOnly,
        GOnly,
        AOnly,
        ABGN,
        NOnly
    }
}
