/*
 * Keeps VLANs, added as objects and found or removed by integer id.
 */
using System.Collections;

namespace WirelessNetworks
{
    public interface IVlan
    {
        ArrayList DefinedVlans { get; }

        VLAN GetVlanById(int id);
        void AddVlan(VLAN v1);
        void RemoveVlanById(int v2);
    }
}
