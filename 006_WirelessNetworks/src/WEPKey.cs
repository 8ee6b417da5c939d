namespace WirelessNetworks
{
    /// <summary>
    /// A WEP key. The drivers only declare it as a type; none reads or sets a WEP key.
    /// </summary>
    public class WEPKey
    {
    }
}
