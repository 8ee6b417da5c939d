using System;
using System.Runtime.InteropServices;
using System.Security;

namespace VistaApi
{
    /// <summary>
    /// The half of WlanCfgApi that talks to the Windows Native Wifi API (wlanapi.dll). Each call
    /// opens a client handle, does its work on the interface chosen by UseDeviceByName and closes
    /// the handle again; the result code of the last call is kept in m_dwError.
    /// </summary>
    public partial class WlanCfgApi
    {
        const uint ERROR_NOT_FOUND = 1168;

        [DllImport("wlanapi.dll")]
        static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("wlanapi.dll")]
        static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        static extern unsafe uint WlanQueryInterface(IntPtr hClientHandle, _GUID* pInterfaceGuid, _WLAN_INTF_OPCODE OpCode, IntPtr pReserved, out uint pdwDataSize, out IntPtr ppData, out int pWlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        static extern unsafe uint WlanGetProfileList(IntPtr hClientHandle, _GUID* pInterfaceGuid, IntPtr pReserved, out IntPtr ppProfileList);

        [DllImport("wlanapi.dll")]
        static extern unsafe uint WlanSetProfile(IntPtr hClientHandle, _GUID* pInterfaceGuid, uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string strProfileXml, [MarshalAs(UnmanagedType.LPWStr)] string strAllUserProfileSecurity, int bOverwrite, IntPtr pReserved, out uint pdwReasonCode);

        [DllImport("wlanapi.dll")]
        static extern unsafe uint WlanSetProfilePosition(IntPtr hClientHandle, _GUID* pInterfaceGuid, [MarshalAs(UnmanagedType.LPWStr)] string strProfileName, uint dwPosition, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        static extern unsafe uint WlanDeleteProfile(IntPtr hClientHandle, _GUID* pInterfaceGuid, [MarshalAs(UnmanagedType.LPWStr)] string strProfileName, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        static extern unsafe uint WlanConnect(IntPtr hClientHandle, _GUID* pInterfaceGuid, _WLAN_CONNECTION_PARAMETERS* pConnectionParameters, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        static extern unsafe uint WlanScan(IntPtr hClientHandle, _GUID* pInterfaceGuid, IntPtr pDot11Ssid, IntPtr pIeData, IntPtr pReserved);

        // Client version 1 is the XP one, 2 the Vista one.
        private uint OpenHandle(out IntPtr hClient)
        {
            uint negotiatedVersion;
            return WlanOpenHandle(m_winXP ? 1u : 2u, IntPtr.Zero, out negotiatedVersion, out hClient);
        }

        /// <summary>
        /// Lists the wireless interfaces: their number, GUIDs and descriptions.
        /// </summary>
        public unsafe void EnumerateDevices()
        {
            IntPtr hClient, list;

            *m_numberOfDevices = 0;
            if ((m_dwError = OpenHandle(out hClient)) != 0)
                return;
            m_dwError = WlanEnumInterfaces(hClient, IntPtr.Zero, out list);
            if (m_dwError == 0)
            {
                _WLAN_INTERFACE_INFO_LIST* pList = (_WLAN_INTERFACE_INFO_LIST*)list;
                _WLAN_INTERFACE_INFO* pInfo = &pList->InterfaceInfo;
                int count = (int)pList->dwNumberOfItems;
                m_Guids = new _GUID*[count];
                m_DevDesc = new string[count];
                for (int i = 0; i < count; i++)
                {
                    m_Guids[i] = (_GUID*)Module1.malloc(16);
                    *m_Guids[i] = pInfo[i].InterfaceGuid;
                    m_DevDesc[i] = new string(pInfo[i].strInterfaceDescription);
                }
                *m_numberOfDevices = count;
                WlanFreeMemory(list);
            }
            WlanCloseHandle(hClient, IntPtr.Zero);
        }

        /// <summary>
        /// Selects the interface with the given description for the calls that follow.
        /// </summary>
        public unsafe void UseDeviceByName(string desc)
        {
            m_dwError = ERROR_NOT_FOUND;
            for (int i = 0; i < NumberOfDevices; i++)
            {
                if (m_DevDesc[i].CompareTo(desc) == 0)
                {
                    *m_guid = *m_Guids[i];
                    m_dwError = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the current connection of the interface: SSID, profile name, BSS type,
        /// authentication and cipher. The SSID is null when the interface is not connected.
        /// </summary>
        public unsafe void GetInterfaceConnectionAttributes()
        {
            IntPtr hClient, data;
            uint size;
            int valueType;

            m_ssid = null;
            m_profileName = null;
            if ((m_dwError = OpenHandle(out hClient)) != 0)
                return;
            m_dwError = WlanQueryInterface(hClient, m_guid, _WLAN_INTF_OPCODE.wlan_intf_opcode_current_connection, IntPtr.Zero, out size, out data, out valueType);
            if (m_dwError == 0)
            {
                _WLAN_CONNECTION_ATTRIBUTES* pAttr = (_WLAN_CONNECTION_ATTRIBUTES*)data;
                if (pAttr->isState == _WLAN_INTERFACE_STATE.wlan_interface_state_connected)
                {
                    char* buf = stackalloc char[33];
                    m_ssid = new string(SsidToStringW(buf, 33, &pAttr->wlanAssociationAttributes.dot11Ssid));
                    m_profileName = new string(pAttr->strProfileName);
                    m_bssType = pAttr->wlanAssociationAttributes.dot11BssType;
                    m_auth = pAttr->wlanSecurityAttributes.dot11AuthAlgorithm;
                    m_ciper = pAttr->wlanSecurityAttributes.dot11CipherAlgorithm;
                }
                WlanFreeMemory(data);
            }
            WlanCloseHandle(hClient, IntPtr.Zero);
        }

        /// <summary>
        /// Reads the interface's profile names in preference order.
        /// </summary>
        public unsafe void GetProfileList()
        {
            IntPtr hClient, list;

            *m_numberOfProfiles = 0;
            if ((m_dwError = OpenHandle(out hClient)) != 0)
                return;
            m_dwError = WlanGetProfileList(hClient, m_guid, IntPtr.Zero, out list);
            if (m_dwError == 0)
            {
                _WLAN_PROFILE_INFO_LIST* pList = (_WLAN_PROFILE_INFO_LIST*)list;
                _WLAN_PROFILE_INFO* pInfo = &pList->ProfileInfo;
                int count = (int)pList->dwNumberOfItems;
                m_profileStrs = new string[count];
                for (int i = 0; i < count; i++)
                {
                    m_profileStrs[i] = new string(pInfo[i].strProfileName);
                }
                *m_numberOfProfiles = count;
                WlanFreeMemory(list);
            }
            WlanCloseHandle(hClient, IntPtr.Zero);
        }

        /// <summary>
        /// Creates or replaces a profile and puts it at the given place (0 = first) of the
        /// interface's profile list. bssType is "ESS" or "IBSS"; auth is WPAPSK, WPA2PSK or
        /// WPAWPA2PSK (set as WPA2PSK, which a mixed-mode network accepts); cipher is TKIP, AES
        /// or AESTKIP (set as AES). keyAuto: the key is provided automatically, so the profile
        /// carries none; oneX: IEEE 802.1X authentication.
        /// </summary>
        public unsafe void SetWZC(string profileName, string ssid, string bssType, string auth, string cipher, string key, int keyIndex, bool keyAuto, bool oneX, int position)
        {
            IntPtr hClient;
            uint reason;

            m_key = key;
            m_keyId = keyIndex;
            m_keyAuto = keyAuto;
            auth = auth.ToUpperInvariant();
            cipher = cipher.ToUpperInvariant();
            if (auth == "WPAWPA2PSK")
                auth = "WPA2PSK";
            if (cipher == "AESTKIP")
                cipher = "AES";

            string xml = "<?xml version=\"1.0\"?>\r\n"
                + "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">"
                + "<name>" + SecurityElement.Escape(profileName) + "</name>"
                + "<SSIDConfig><SSID><name>" + SecurityElement.Escape(ssid) + "</name></SSID></SSIDConfig>"
                + "<connectionType>" + bssType + "</connectionType>"
                + "<connectionMode>" + (bssType == "IBSS" ? "manual" : "auto") + "</connectionMode>"
                + "<MSM><security><authEncryption>"
                + "<authentication>" + auth + "</authentication>"
                + "<encryption>" + cipher + "</encryption>"
                + "<useOneX>" + (oneX ? "true" : "false") + "</useOneX>"
                + "</authEncryption>"
                + (m_keyAuto ? "" : "<sharedKey><keyType>" + (m_key.Length == 64 ? "networkKey" : "passPhrase") + "</keyType>"
                    + "<protected>false</protected><keyMaterial>" + SecurityElement.Escape(m_key) + "</keyMaterial></sharedKey>")
                + (cipher == "WEP" ? "<keyIndex>" + m_keyId + "</keyIndex>" : "")
                + "</security></MSM></WLANProfile>";

            if ((m_dwError = OpenHandle(out hClient)) != 0)
                return;
            m_dwError = WlanSetProfile(hClient, m_guid, 0, xml, null, 1, IntPtr.Zero, out reason);
            if (m_dwError == 0)
            {
                m_dwError = WlanSetProfilePosition(hClient, m_guid, profileName, (uint)position, IntPtr.Zero);
            }
            WlanCloseHandle(hClient, IntPtr.Zero);
        }

        /// <summary>
        /// Connects the interface with the given profile to the given SSID.
        /// </summary>
        public unsafe void ConnectUseProfile(string profileName, string ssid)
        {
            IntPtr hClient;
            _DOT11_SSID dot11Ssid;
            _WLAN_CONNECTION_PARAMETERS param;

            // One byte per character, the reverse of SsidToStringW.
            dot11Ssid.uSSIDLength = (uint)Math.Min(ssid.Length, 32);
            for (int i = 0; i < dot11Ssid.uSSIDLength; i++)
            {
                dot11Ssid.ucSSID[i] = (byte)ssid[i];
            }
            if ((m_dwError = OpenHandle(out hClient)) != 0)
                return;
            fixed (char* pProfile = profileName)
            {
                param.wlanConnectionMode = _WLAN_CONNECTION_MODE.wlan_connection_mode_profile;
                param.strProfile = pProfile;
                param.pDot11Ssid = &dot11Ssid;
                param.pDesiredBssidList = null;
                param.dot11BssType = _DOT11_BSS_TYPE.dot11_BSS_type_infrastructure;
                param.dwFlags = 0;
                m_dwError = WlanConnect(hClient, m_guid, &param, IntPtr.Zero);
            }
            WlanCloseHandle(hClient, IntPtr.Zero);
        }

        /// <summary>
        /// Deletes the profile from the interface.
        /// </summary>
        public unsafe void RemoveProfile(string profileName)
        {
            IntPtr hClient;

            if ((m_dwError = OpenHandle(out hClient)) != 0)
                return;
            m_dwError = WlanDeleteProfile(hClient, m_guid, profileName, IntPtr.Zero);
            WlanCloseHandle(hClient, IntPtr.Zero);
        }

        /// <summary>
        /// Asks the interface to scan for networks.
        /// </summary>
        public unsafe void DoScan()
        {
            IntPtr hClient;

            if ((m_dwError = OpenHandle(out hClient)) != 0)
                return;
            m_dwError = WlanScan(hClient, m_guid, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            WlanCloseHandle(hClient, IntPtr.Zero);
        }

        // Reads the interface state into m_intfState; not_ready when it cannot be read.
        private unsafe void QueryInterfaceState()
        {
            IntPtr hClient, data;
            uint size;
            int valueType;

            m_intfState = _WLAN_INTERFACE_STATE.wlan_interface_state_not_ready;
            if ((m_dwError = OpenHandle(out hClient)) != 0)
                return;
            m_dwError = WlanQueryInterface(hClient, m_guid, _WLAN_INTF_OPCODE.wlan_intf_opcode_interface_state, IntPtr.Zero, out size, out data, out valueType);
            if (m_dwError == 0)
            {
                m_intfState = *(_WLAN_INTERFACE_STATE*)data;
                WlanFreeMemory(data);
            }
            WlanCloseHandle(hClient, IntPtr.Zero);
        }
    }
}
