/*
 * Wraps WLAN configuration for Windows XP and Vista. The constructor picks the OS from the major
 * version and allocates the native buffers that later calls use. The service methods then stop,
 * start or check the matching auto-configuration service. Profile lookups read m_numberOfProfiles
 * and m_profileStrs, so those must be filled before GetProfileNumberInList can find anything. When
 * the major version is neither 5 nor 6, both OS flags stay false, the two service-control methods
 * do nothing, and IsAutoConfigRunning returns false.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace VistaApi
{
    public partial class WlanCfgApi : IDisposable
    {
        
        int m_hRes; //hresult return
	    UInt32 m_dwError; //dword_ptr return
	    int m_numberOfApsInList;

        unsafe _WLAN_BSS_LIST* m_ssidList;
        unsafe int* m_numberOfDevices;
        unsafe WLAN_STATISTICS* m_pStatistics;
        unsafe _GUID* m_guid;

        string m_profileName;
        string m_ssid;
        private string[] m_DevDesc;
        private unsafe _GUID*[] m_Guids;
        _DOT11_BSS_TYPE m_bssType;

        _DOT11_AUTH_ALGORITHM m_auth;
	    _DOT11_CIPHER_ALGORITHM m_ciper;
	    string m_key;
	    int m_keyId;
	    bool m_keyAuto;

        bool m_winXP, m_Vista;
        _WLAN_INTERFACE_STATE m_intfState;
        unsafe int* m_numberOfProfiles;
        string[] m_profileStrs;

        //initialize the wlan API attributes
        public unsafe WlanCfgApi()
        {
            m_hRes = 0;
            // Starts at -1, a value no real list count can take.
            m_numberOfApsInList = -1;

            m_ssidList = null;
            // Raw blocks sized in bytes: 368 for the statistics structure, 4 for each int counter
            // and 16 for a GUID. malloc does not zero memory, so only the profile count is set to
            // 0 below.
            m_pStatistics =(WLAN_STATISTICS*) Module1.malloc(368);
            m_numberOfDevices = (int*)Module1.malloc(4);
            m_guid =(_GUID*) Module1.malloc(16);
            m_numberOfProfiles =(int*) Module1.malloc(4);
            *m_numberOfProfiles = 0;
            m_profileStrs = null;
            m_Guids = null;
            m_DevDesc = null;

            // Version 5.x is treated as XP and 6.x as Vista; any other major version leaves both
            // flags false.
            if (Environment.OSVersion.Version.Major == 5)
            {
                this.m_winXP = true;this.m_Vista = false;
            }
            else if (Environment.OSVersion.Version.Major == 6)
            {
                this.m_Vista = true;this.m_winXP = false;
            }
        }

        /// <summary>
        /// Converts a DOT11 SSID into a null-terminated wide string in buf. The first 4 bytes of
        /// pSsid hold the length, and the SSID bytes start at offset 4. At most count-1 characters
        /// are copied so the terminator fits: count 33 with a 40-byte SSID copies 32 characters and
        /// ends at buf[32], while a 5-byte SSID copies 5 and ends at buf[5].
        /// </summary>
        public unsafe char* SsidToStringW(char* buf, uint count, _DOT11_SSID* pSsid)
        {
            uint smallone;
            
            if ((uint)(*(int*)pSsid) > (count-1))
                smallone = count - 1;
            else
                smallone = (uint)(*(int*)pSsid);
            for (uint i = 0; i < smallone; i++)
            {
                // Each byte is converted on its own with a length limit of 1, so one SSID byte
                // always yields one wide character.
                Module1.mbtowc((buf + i), (sbyte*)((byte*)pSsid + 4 + i), 1);
            }
            *(short*)(buf + smallone) = 0;
            return buf;
        }

        /// <summary>
        /// Stops the OS's auto-configuration service (WZCSVC on XP, Wlansvc on Vista) only if it is
        /// Running, then waits up to 5 seconds for Stopped. WaitForStatus throws a TimeoutException
        /// if that state is not reached in time. A service in any other state is left as it is, and
        /// the controller is closed afterwards.
        /// </summary>
        public void DisableAutoConfig()
        {
            ServiceController wsc = null;
            ServiceController wlans = null;

            if (this.m_winXP)
            {
                wsc = new ServiceController("WZCSVC", ".");
                if (wsc == null)
                {
                    throw new Exception("Can not find wireless zero config service on the system! This program rely on wireless zero config, please install!");
                }
                if (wsc.Status == ServiceControllerStatus.Running)
                {
                    wsc.Stop();
                    TimeSpan tout = TimeSpan.FromMilliseconds(5000);
                    wsc.WaitForStatus(ServiceControllerStatus.Stopped, tout);
                }
                wsc.Close();
            }
            else if (this.m_Vista)
            {
                wlans = new ServiceController("Wlansvc", ".");
                if (wlans == null)
                {
                    throw new Exception("Can not find wireless WLAN Autoconfig service on the system! This program rely on WLAN autoconfig, please install!");
                }
                if (wlans.Status == ServiceControllerStatus.Running)
                {
                    wlans.Stop();
                    TimeSpan tout = TimeSpan.FromMilliseconds(5000);
                    wlans.WaitForStatus(ServiceControllerStatus.Stopped, tout);
                }
                wlans.Close();
            }
            return;
        }

        /// <summary>
        /// First stops each running service whose name matches the list below, waiting up to 5
        /// seconds for each. It then starts the auto-configuration service only when its status is
        /// exactly Stopped, so a paused or pending service is left untouched. A start that does not
        /// reach Running within 5 seconds makes WaitForStatus throw.
        /// </summary>
        public void EnableAutoConfig()
        {
            ServiceController sc;
            ServiceController[] scList;
            ServiceController wsc = null;
            ServiceController[] scList1;
            ServiceController wlans = null;

            if (this.m_winXP)
            {
                scList = ServiceController.GetServices();
                foreach (ServiceController scTemp in scList)
                {
                    sc = scTemp;
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        // The first name is a prefix test; the other two need exact,
                        // case-sensitive equality.
                        if ((sc.ServiceName.StartsWith("Aegis SecureConnect"))
                            || (sc.ServiceName.Equals("odclientservice"))
                            || (sc.ServiceName.Equals("wltrysvc"))
                            )
                        {
                            sc.Stop();
                            TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        }
                    }
                }
                //start wireless zero config service
                wsc = new ServiceController("WZCSVC", ".");
                if (wsc == null)
                {
                    throw new Exception("Can not find wireless zero config service on the system! This program rely on wireless zero config, please install!");
                }

                if (wsc.Status == ServiceControllerStatus.Stopped)
                {
                    wsc.Start();
                    TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                    wsc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
            }
            else if (this.m_Vista)
            {
                //stop other services

                scList1 = ServiceController.GetServices();
                foreach (ServiceController sctemp in scList1)
                {
                    sc = sctemp;
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        if ((sc.ServiceName.StartsWith("Aegis SecureConnect"))
                            || (sc.ServiceName.Equals("odclientservice"))
                            || (sc.ServiceName.Equals("wltrysvc"))
                            )
                        {
                            sc.Stop();
                            TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        }
                    }
                }
                //start WLAN autoconfig service
                wlans = new ServiceController("Wlansvc", ".");
                if (wlans == null)
                {
                    throw new Exception("Can not find WLAN Autoconfig service on the system! This program rely on Wlan Autoconfig, please install!");
                }

                if (wlans.Status == ServiceControllerStatus.Stopped)
                {
                    wlans.Start();
                    TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                    wlans.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
            }
            return;
        }

        /// <summary>
        /// get the index of a ssid name in the profile name list
        /// Input: the name of a profile
        /// Output: the index of the profile in the list, -1 if not found
        /// </summary>
        public unsafe int GetProfileNumberInList(string ssidName)
        {
            
            int index;
            int outp = -1;
            string tempStr = null;

            // Returning early also avoids indexing m_profileStrs, which the constructor leaves
            // null.
            if (*m_numberOfProfiles == 0)
                return outp;

            // Linear search that returns the first match and needs m_profileStrs to hold at least
            // *m_numberOfProfiles entries. CompareTo is culture-sensitive, and a null ssidName
            // throws NullReferenceException.
            for (index = 0; index < (*m_numberOfProfiles); index++)
            {
                tempStr = m_profileStrs[index];
                if (ssidName.CompareTo(tempStr) == 0)
                {
                    outp = index;
                    break;
                }
            }
            return outp;
        }

        /// <summary>
        /// U1 marshals the result as a one-byte boolean for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsInterfaceConnected()
        {
            // Runs QueryInterfaceState first, so m_intfState is compared after a refresh rather
            // than from an earlier call.
            GetInterfaceConnectionState();
            return (m_intfState == _WLAN_INTERFACE_STATE.wlan_interface_state_connected);
        }

        public void GetInterfaceConnectionState()
        {
            QueryInterfaceState();
        }

        public unsafe int NumberOfDevices { get
        {
            // A null pointer yields 0 instead of being dereferenced.
            return ((m_numberOfDevices == null) ? 0 : (*m_numberOfDevices));
        } }

        public unsafe int GetNumberOfProfiles()
        {
            return (*m_numberOfProfiles);
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsAutoConfigRunning()
        {
            // Scans every installed service for an exact, case-sensitive match on the OS's
            // auto-configuration service name, and returns true only if that service is Running.
            // If neither OS flag is set, it returns false without scanning.
            bool flag = false;
            ServiceController[] scList;
            ServiceController[] scList1;
            ServiceController[] scList2 = null;
            ServiceController[] scList3 = null;
            ServiceController sc1 = null;
            ServiceController sc2 = null;

            if (this.m_winXP)
            {
                scList2 = ServiceController.GetServices();
                scList = scList2;
                foreach (ServiceController tsc1 in scList)
                {
                    sc1 = tsc1;
                    if ((sc1.ServiceName.CompareTo("WZCSVC") == 0)
                        && (sc1.Status == ServiceControllerStatus.Running) 
                        )
                    {
                        flag = true;
                        break;
                    }
                }
            }
            else if (this.m_Vista)
            {
                scList3 = ServiceController.GetServices();
                scList1 = scList3;
                foreach (ServiceController tsc2 in scList1)
                {
                    sc2 = tsc2;
                    if ((sc2.ServiceName.CompareTo("Wlansvc") == 0)
                        && (sc2.Status == ServiceControllerStatus.Running ) 
                        )
                    {
                        flag = true;
                        break;
                    }
                }
            }
            return flag;
        }


        public string[] DeviceDesc { get
        {
            return m_DevDesc;
        } }

        public string AssociatedSsid { get
        {
            // Every read calls GetInterfaceConnectionAttributes before returning m_ssid, so the
            // property does work on each access.
            GetInterfaceConnectionAttributes();
            return this.m_ssid;
        } }

        /// <summary>
        /// Dispose pattern: b is true when reached through Dispose(), which runs the managed
        /// cleanup; with false nothing happens.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            if (b)
            {
                ReleaseManagedResources();
            }
        }

        private void ReleaseManagedResources()
        {

        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

    }

   
}
