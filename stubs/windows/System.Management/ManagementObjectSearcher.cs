// Stand-in for Windows Management Instrumentation (System.Management; Mono's Get() throws NotImplementedException),
// for the one query the code makes: "Select * from Win32_NetworkAdapterConfiguration". Each of this machine's
// network interfaces (loopback aside) is one adapter, followed by the wireless interface of stubs/wlanapi
// ($WINHOST_STATE/wlan.txt, format at the top of stubs/wlanapi/wlanapi.c). Properties: Description, MACAddress
// (Windows form, "00:1B:2C:3D:4E:5F"; null without one) and IPAddress (IPv4 addresses, then IPv6 without zone; null
// when the adapter has none). The wireless interface carries the loopback address 127.0.0.1 while wlan.txt holds a
// connection (the stand-in networks are played on loopback), none otherwise.
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using WinHost;

namespace System.Management
{
    public class ManagementObjectSearcher : Component
    {
        // The query is always the one above.
        public ManagementObjectSearcher(string queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            var adapters = new List<ManagementBaseObject>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                var ips = new List<string>();
                foreach (AddressFamily family in new[] { AddressFamily.InterNetwork, AddressFamily.InterNetworkV6 })
                    foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses)
                        if (a.Address.AddressFamily == family)
                            ips.Add(a.Address.ToString().Split('%')[0]);
                adapters.Add(Adapter(ni.Description, MacAddress(ni.GetPhysicalAddress().GetAddressBytes()),
                    ips.Count > 0 ? ips.ToArray() : null));
            }
            adapters.Add(WirelessAdapter());
            return new ManagementObjectCollection(adapters);
        }

        private static ManagementBaseObject Adapter(string description, string mac, string[] ips)
        {
            var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            properties["Description"] = description;
            properties["MACAddress"] = mac;
            properties["IPAddress"] = ips;
            return new ManagementObject(properties);
        }

        private static string MacAddress(byte[] bytes)
        {
            if (bytes.Length == 0)
                return null;
            var sb = new StringBuilder();
            foreach (byte b in bytes)
                sb.Append(sb.Length == 0 ? "" : ":").Append(b.ToString("X2"));
            return sb.ToString();
        }

        // The interface line and, while connected, the connection line of the wlanapi stand-in's state.
        private static ManagementBaseObject WirelessAdapter()
        {
            string[] lines = HostState.WlanLines();
            string[] intf = lines[0].Split('\t');
            bool connected = false;
            foreach (string line in lines)
                if (line.StartsWith("connection\t"))
                    connected = true;
            return Adapter(intf[3], intf[2], connected ? new[] { "127.0.0.1" } : null);
        }
    }

    // foreach is all the callers do with the result
    public class ManagementObjectCollection
    {
        private List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects);
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private List<ManagementBaseObject> objects;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementBaseObject> objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return objects[index]; }
            }

            public bool MoveNext()
            {
                return ++index < objects.Count;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementBaseObject : Component
    {
        private Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties)
        {
        }
    }
}
