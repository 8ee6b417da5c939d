namespace WirelessWizard
{
    /// <summary>
    /// What ConfigureForm lets the user pick to configure (ConfigItems, ConfigOfAP).
    /// Miscellaneous is the choice that starts no job.
    /// </summary>
    public enum ConfigItemIds
    {
        ssid,
        channel,
        authenc,
        broadcasting,
        enable8021x,
        radiopower,
        radiusserver,
        disableMAC,
        addmac,
        dropmac,
        vlan,
        Miscellaneous
    }
}
