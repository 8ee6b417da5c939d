using System.Collections;

namespace WirelessNetworks
{
    /// <summary>
    ///     hold clients connected to the AP via the associated Bss.
    /// </summary>
    public interface IAssociation
    {
        /// <summary>
        /// get all associated via current Bss.
        /// </summary>
        ArrayList GetAssociationMacAddresses();
    }
}
