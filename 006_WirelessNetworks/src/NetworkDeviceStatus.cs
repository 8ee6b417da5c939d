namespace WirelessNetworks
{
    public enum NetworkDeviceStatus
    {
        /// <summary>
        /// Order runs from untested through reachability to HTTP access.
        /// </summary>
        NotInitialized, // not tested
        OffLine,
        OnLine, // http not accessible, pingable 
        HttpAccessible
    }
}
