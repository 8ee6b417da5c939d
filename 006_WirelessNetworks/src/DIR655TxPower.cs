/*
 * Same three levels as DIR625TxPower, but a separate type needing a cast.
 */
namespace WirelessNetworks
{
    public enum DIR655TxPower { High, Medium, Low }
}
