using System.Collections;

namespace WirelessNetworks
{
    /// <summary>
    /// The MAC addresses of a filter list, at most maxCount of them (the number of slots the device
    /// page has). Add refuses an address once the list is full. Contains and Delete match by value.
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

        /// <summary>
        /// Returns false, leaving the list as it is, when it already holds maxCount addresses.
        /// </summary>
        public bool Add(MACAddress macAddress)
        {
            if (list.Count >= capacity)
            {
                return false;
            }
            list.Add(macAddress);
            return true;
        }

        public bool Delete(MACAddress macAddress)
        {
            int index = list.IndexOf(macAddress);
            if (index < 0)
            {
                return false;
            }
            list.RemoveAt(index);
            return true;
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
