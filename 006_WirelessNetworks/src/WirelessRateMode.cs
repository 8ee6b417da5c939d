namespace WirelessNetworks
{
    /// <summary>
    /// represents most kinds of rate modes supported by routers and network cards.
    /// </summary>
    public enum WirelessRateMode
    {
        /// <summary>
        /// Names give rates in Mbps, R5point5 standing for 5.5; RAuto means automatic selection.
        /// </summary>
        R1,
        R2,
        R5point5,
        R6,
        R9,
        R11,
        R12,
        R18,
        R22,
        R24,
        R36,
        R48,
        R54,
        R108,
        RAuto
    }
}
