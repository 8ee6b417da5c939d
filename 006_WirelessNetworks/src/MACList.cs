using System.Collections;

namespace WirelessNetworks
{
    /// <summary>
    /// The MAC addresses of a filter list; maxCount is the number of slots the device page has (the
    /// drivers check it before adding). Contains and Delete match by value.
    /// </summary>
    public class MACList
    {
        private ArrayList list;
        private int capacity;

        public MACList(int capacity)
        {
            this.capacity = capacity;
            list = new ArrayList(capacity);
        }

        public int count
        {
            get { return list.Count; }
        }

        public int Count
        {
            get { return list.Count; }
        }

        public int maxCount
        {
            get { return capacity; }
        }

        /// <summary>
        /// The addresses themselves, in list order.
        /// </summary>
        public ArrayList macs
        {
            get { return list; }
        }

        public MACAddress this[int index]
        {
            get { return (MACAddress)list[index]; }
        }

        public void Add(MACAddress macAddress)
        {
            list.Add(macAddress);
        }

        public void Delete(MACAddress macAddress)
        {
            list.Remove(macAddress);
        }

        public bool Contains(MACAddress macAddress)
        {
            return list.Contains(macAddress);
        }

        public void Clear()
        {
            list.Clear();
        }
    }
}
