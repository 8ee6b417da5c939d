/*
 * Collects network devices under an optional subnet name in an untyped list.
 */
using System.Collections;

namespace WirelessNetworks
{
    public class CSubNetworks
    {

        ArrayList accessPoints;
        string subnetName;

        public CSubNetworks()
        {

            accessPoints = new ArrayList();
        }

        public CSubNetworks(string name)
        {

            accessPoints = new ArrayList();
            subnetName = name;
        }

        public bool addAccessPoint(CNetworkDevice nd1)
        {
      
            // ArrayList.Add returns the new element's index, which is never negative, so success
            // is reported.
            if (accessPoints.Add((CNetworkDevice)nd1) >= 0)
                return true;
            else return false;
        }
    }
}
