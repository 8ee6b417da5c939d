/*
 * Power state for IRadio.WirelessPower; On is value zero, the default.
 */
namespace WirelessNetworks
{
    public enum PowerStatus { On, Off, Unknown }
}
