/*
 * Band a radio reports through IRadio.BandInUse; Band5GHz is the default.
 */
namespace WirelessNetworks
{
    public enum WirelessBand
    {
        Band5GHz,
        Band2GHz,
        DualBand
    }
}
