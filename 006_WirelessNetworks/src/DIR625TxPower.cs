/*
 * Three transmit power levels, High to Low, with values 0 to 2.
 */
namespace WirelessNetworks
{
    public enum DIR625TxPower { High, Medium, Low }
}
