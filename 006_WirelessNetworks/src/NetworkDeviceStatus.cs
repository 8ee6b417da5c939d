namespace WirelessNetworks
{
    public enum NetworkDeviceStatus
    {
        /// <summary>
        /// Order runs from untested through reachability to HTTP access.
        /// </summary>
        NotInitialized, // not tested
        // The drivers' names for not opened, the state that Close() and the constructors set.
        Closed = NotInitialized,
        NotOpened = NotInitialized,
        Null = NotInitialized,
        Undefined = NotInitialized,
        Uninitialized = NotInitialized,
        CommunicationClosed = NotInitialized,
        OffLine,
        OnLine, // http not accessible, pingable 
        HttpAccessible
    }
}
