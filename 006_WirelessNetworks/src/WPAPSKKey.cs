using System;

namespace WirelessNetworks
{
    /// <summary>
    /// A WPA pre-shared key as the device pages and the posts carry it. Serializable, because the
    /// console keeps it inside a saved profile. Two keys are equal when their PSKKey strings are.
    /// </summary>
    [Serializable]
    public class WPAPSKKey
    {
        private string pskKey;

        public WPAPSKKey()
        {
        }

        public WPAPSKKey(bool passPhrase, string key)
        {
            this.pskKey = key;
        }

        public string PSKKey
        {
            get { return pskKey; }
            set { pskKey = value; }
        }

        public override bool Equals(object obj)
        {
            WPAPSKKey other = obj as WPAPSKKey;
            return other != null && string.Equals(pskKey, other.pskKey);
        }

        public override int GetHashCode()
        {
            return pskKey == null ? 0 : pskKey.GetHashCode();
        }
    }
}
