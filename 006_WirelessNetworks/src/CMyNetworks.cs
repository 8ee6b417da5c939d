namespace WirelessNetworks
{
    /// <summary>
    /// Marks the root node of the console's network tree.
    /// </summary>
    public class CMyNetworks
    {
    }
}
