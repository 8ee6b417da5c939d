/*
 * Controls a wireless router through its web pages. Settings are read by fetching an .asp page
 * over HTTP with the stored credentials and pulling values out of the returned HTML and script
 * text at fixed string markers. Settings are written by posting form fields to apply.cgi or to the
 * MAC filter page. Every posting method runs the same sequence: build the request, call
 * PreparePost, put the body in the shared postString field, start BeginGetRequestStream so
 * generic_Callback writes it, wait on allDone, reset it, then read and discard the response and
 * pause. Public setters read the current value, post only when it differs, read again, and throw
 * CDeviceCfgException if the device did not take it. Parsers store results in instance fields, and
 * posts share postString and allDone, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Collections;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Threading;
using System.Data;
using System.Text.RegularExpressions;

namespace WirelessNetworks
{
    /// <summary>
    /// One object plays every role: access point, its single BSS, its radio, MAC filter,
    /// association source and DHCP server. That is why GetTheOnlyBss and GetBssBySsid hand back
    /// this same instance.
    /// </summary>
    public class LinksysWRT610N : CNetworkDeviceExclusive, IAccessPoint, IApBss, IRadio, IMacFilter, IAssociation, ISetByWireless, IDhcpServer
    {
        // Class contains implementation for WRT610N wireless router

        int frequency;
        /// <summary>
        /// Last channel parsed from Wireless_Basic.asp. A value of 0 is what GetChannelNumber
        /// treats as automatic channel selection.
        /// </summary>
        int channelNumber;
        /// <summary>
        /// No method in this class reassigns band, so BandInUse always reports this initial value.
        /// </summary>
        WirelessBand band = WirelessBand.Band2GHz;
        /// <summary>
        /// Only GetSecuritySettings assigns encryptionState and authenticationState. They are
        /// cached results; the public properties re-fetch WL_WPATable.asp before returning them.
        /// </summary>
        EncryptionType encryptionState;
        AuthenticationType   authenticationState;
        /// <summary>
        /// No method in this class assigns wepKey, so WepKeyValue returns whatever it holds by
        /// default.
        /// </summary>
        WEPKey wepKey;
        /// <summary>
        /// GetPskInfo creates this object on the first successful key parse, then reuses it and
        /// overwrites its PSKKey on each later parse.
        /// </summary>
        WPAPSKKey wpaPskKey;
        bool useMACFiltering = false;                             // either blacklist or whitelist
        bool useMACFilterForwarding = false;                      // if true then whitelist, else blacklist
        /// <summary>
        /// Capacity passed to MACList. The device page itself is read and written as 24 rule slots,
        /// numbered 0 through 23, by GetMACList and UpdateMACForwardListOnDevice.
        /// </summary>
        const int MAXMACADDRESSES = 32;
        int[] macTable = new int[MAXMACADDRESSES];
        string[] macAddressTable = new string[MAXMACADDRESSES];
        bool canDoMACFilterBlock = true;                          // some older versions don't have Block
        bool canDoMACFilterForward = true;                        // some older versions don't have Forward
        bool canDoWirelessPowerSwitch = true;                     // some older versions don't have this function
        PowerStatus wirelessPowerStatus = PowerStatus.Unknown;     
        /// <summary>
        /// No method here reassigns the capability flags below. The Can... properties return them
        /// unchanged.
        /// </summary>
        bool canDo8021xReauthentication = false;
        bool canDoSSIDHiding = true;
        bool ssidBroadcasting = false;
        bool canDoRadiusSettings = true;
        bool use8021x = false;
        bool canDoWPA = true;
        bool useChannelAutoSelect = false;
        /// <summary>
        /// One list serves BlockList, ForwardList and the add and drop methods. GetMACFilteringInfo
        /// clears and refills it from the device, so local additions that were never pushed are
        /// lost by any read of the filter state.
        /// </summary>
        MACList macList = new MACList(MAXMACADDRESSES);
        ArrayList mySSIDs;
        ArrayList myRadios;
        ArrayList myRadiusServers;
        ArrayList myAssociatedStas;
        private ArrayList myDhcpClients;

        /// <summary>
        /// PreparePost stamps lastLoginTime with the local time just before each post.
        /// </summary>
        DateTime lastLoginTime = DateTime.MinValue;
        double LOGINEXPIRETIMEPERIODINSECONDS = 60;

        /// <summary>
        /// Last SSID parsed by GetSSID. GetAssociationMacAddresses tags its entries with this
        /// cached value without re-reading the page.
        /// </summary>
        string ssid;

        /// <summary>
        /// newSSID, newChannel and the new PSK fields carry a requested value from a public method
        /// into the private posting method that builds the form body. Each must be assigned before
        /// that posting method runs.
        /// </summary>
        string newSSID;
        int newChannel;
        /// <summary>
        /// The index equals the channel number: entry 0 is auto and entry n is channel n at 2412 +
        /// 5 × (n − 1) MHz. For example, channel 6 gives 2412 + 25 = 2437.
        /// </summary>
        string[] mySupportedChannels = 
        { 
            "auto",
            "Channel 1 (2412 MHz)",
            "Channel 2 (2417 MHz)",
            "Channel 3 (2422 MHz)",
            "Channel 4 (2427 MHz)",
            "Channel 5 (2432 MHz)",
            "Channel 6 (2437 MHz)",
            "Channel 7 (2442 MHz)",
            "Channel 8 (2447 MHz)",
            "Channel 9 (2452 MHz)",
            "Channel 10 (2457 MHz)",
            "Channel 11 (2462 MHz)" 
        };
        WPAPSKKey newPskKey;
        PSKMode newPskMode;
        CipherMode newCipherMode;

        /// <summary>
        /// Set by GetDHCPSettings. It is false when the setup call is marked static and true when
        /// it is marked dhcp.
        /// </summary>
        bool bUseDhcp;

        /// <summary>
        /// generic_Callback reads both processName and postString on a pool thread. postString must
        /// hold the finished body before BeginGetRequestStream starts, because the callback encodes
        /// whatever it holds at that moment.
        /// </summary>
        public string processName;
        private string postString;
        
        /// <summary>
        /// Stores credentials and defaults only. No request is made here, and status is not touched
        /// until CheckDeviceHttpAccess or GetFirmwareInfo runs.
        /// </summary>
        public LinksysWRT610N(string ip, string user, string pass)
            : base(ip)
        {
            username = user;
            password = pass;
            vendorName = "Cisco-Linksys";
            modelName = "WRT610N";

            CustomBasic tmp = new CustomBasic();

            // This one credential object is used for every page read through GetMyContent and is
            // also set on every POST.
            netCredential = new NetworkCredential( username, password, "WRT610N" );
            // Starts unsignaled, so the first WaitOne in a posting method blocks until
            // generic_Callback calls Set.
            allDone = new ManualResetEvent(false);   
            defaultTimeout = 30000; // the wireless router could take a long time to reply! 
        }

        // Use this method to get page content from Linksys WRT610N        
        public string GetMyContent(string url)
        {
            return GetContent(url, netCredential);
        }

        //
        // Checks if device is valid, sets status
        //
        public override void CheckDeviceHttpAccess()
        {
            // The model name must appear after position 0 of the status page. If it is missing,
            // status is left as it was rather than lowered, so an earlier HttpAccessible stays in
            // place.
            string content = GetMyContent("http://" + ipAddress + "/Status_Router.asp");
            int index = content.IndexOf("WRT610N");
            if (index > 0)
            {
                status = NetworkDeviceStatus.HttpAccessible;
            }
        }

        /// <summary>
        /// Reads the firmware string that follows the 42-character label. Example: with the label
        /// at index 100 the value starts at 142, and if the next "&amp;nbsp;" is at 150,
        /// firmwareVersion is the 8 characters from 142. When the label is absent, neither
        /// firmwareVersion nor status changes.
        /// </summary>
        void GetFirmwareInfo()
        {
            bool bFound = false;
            string content = GetMyContent("http://" + ipAddress + "/Status_Router.asp");
            int startIndex = 0;
            int length = content.Length;
            int searchLength = length - startIndex;
            string myPattern = "Capture(share.firmwarever)</script>:&nbsp;";
            while (!bFound)
            {
                int index = content.IndexOf(myPattern, startIndex, searchLength);
                int myPatternLength = myPattern.Length;

                if (index > -1)
                {
                    status = NetworkDeviceStatus.HttpAccessible;
                    bFound = true;
                    // The firmware string runs up to the next "&nbsp;" after the label. The loop
                    // runs at most once.
                    int endIndex = content.IndexOf("&nbsp;", index + myPatternLength);
                    if (endIndex > index)
                    {
                        firmwareVersion = content.Substring(index+myPatternLength, endIndex - index - myPatternLength);
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Finds the init() script, then looks for the dhcp_enable_disable call within the next
        /// 1500 characters and inspects only the 20 characters after the call's name. "static"
        /// gives false, otherwise "dhcp" gives true, and anything else throws. Because "static" is
        /// tested first, a window holding both words counts as static.
        /// </summary>
        void GetDHCPSettings(string str)
        {
            int startIndex = 0;
            int length = str.Length;
            int searchLength = length - startIndex;
            int index = str.IndexOf("function init()", startIndex, searchLength);
            if (index > -1)
            {
                int indx = str.IndexOf("dhcp_enable_disable(document.setup", index, 1500);
                if (indx > 0)
                {
                    if (str.IndexOf("static", indx + "dhcp_enable_disable(document.setup".Length, 20) > indx)
                    {
                        bUseDhcp = false;
                        return;     
                    }
                    else
                    {
                        if (str.IndexOf("dhcp", indx + "dhcp_enable_disable(document.setup".Length, 20) > indx)
                        {
                            bUseDhcp = true;
                            return;
                        }
                        else
                        {
                            bUseDhcp = false;
                            throw new Exception("Error parsing for DHCP server setting information!");
                        }
                    }
                }
                else
                {
                    throw new Exception("Error parsing for DHCP server setting information, no DHCP checkbox!");
                }
            }
            else
            {
                throw new Exception("Error parsing for DHCP server setting information, no such variable found!");
            }
        }
        
        //
        // Get device info
        // 
        public override void GetDeviceInfo()
        {
            GetFirmwareInfo();
        }

        public bool CanSwitchOnOffWirelessPower
        {
            get
            {
                return canDoWirelessPowerSwitch;
            }
        }

        public bool CanDoSSIDHiding
        {
            get
            {
                return canDoSSIDHiding;
            }
        }

        public bool CanDoWPA
        {
            get
            {
                return canDoWPA;
            }
        }

        public bool CanDoMACBlock
        {
            get
            {
                return canDoMACFilterBlock;
            }
        }

        public bool CanDoMACForward
        {
            get
            {
                return canDoMACFilterForward;
            }
        }

        public bool CanDoRadiusSettings
        {
            get
            {
                return canDoRadiusSettings;
            }
        }

        public bool CanDoReauthenticatePeriod
        {
            get
            {
                return canDo8021xReauthentication;
            }
        }

        /// <summary>
        /// Only one SSID is handled; GetTheOnlyBss and GetBssBySsid both answer with this object.
        /// </summary>
        public bool CanDoMultipleSsid
        {
            get
            {
                return false;
            }
        }

        public bool CapableOfVlan
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A channel value of 0 read from the device is recorded by GetChannelNumber as automatic
        /// selection.
        /// </summary>
        public bool CanAutoSwitchChannel
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The SSID and the PSK are sent in separate posts, as SetWpaPskWithSSID shows by calling
        /// SetSSID and then SetWpaPsk.
        /// </summary>
        public bool SetSSIDandPSKSeparately
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each read fetches Wireless_Basic.asp afresh. The guard used by all the device properties
        /// applies here: NotOpened throws CDeviceInvalidAccessException, and OffLine or OnLine
        /// throw CDeviceWebAccessException. Only other states, such as HttpAccessible, reach the
        /// device.
        /// </summary>
        public string SSID
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");

                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSID(content);

                return ssid;
            }
            // Read, compare, post, read again. An equal SSID (ordinal Equals) returns with no
            // post. After the post, a read-back that differs throws CDeviceCfgException naming
            // both values.
            set
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("SSID can not be set: Device not accessible.");

                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSID(content);

                if (!ssid.Equals(value))
                {
                    SetSSID(value);
                }
                else
                    return;

                content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSID(content);

                if (!ssid.Equals(value))
                {
                    throw new CDeviceCfgException("Could not set SSID to " + value + ", the current SSID is " + ssid);
                }
            }
        }

        /// <summary>
        /// Posts wl0_ssid to apply.cgi with the value URL-escaped, so spaces or '&amp;' in the SSID
        /// arrive intact. It returns true once the response has been read; an HTTP failure comes
        /// out as an exception from GetResponse, not as false.
        /// </summary>
        bool SetSSID(string id)
        {
            newSSID = id;

            HttpWebRequest request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");
            request.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";
            request.Method = "POST";

            // PreparePost must run before the body is sent. It re-reads the status page and pauses
            // one second.
            PreparePost();

            request.Credentials = netCredential;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            request.ContentType = "application/x-www-form-urlencoded";


            RequestState myRequestState = new RequestState();
            myRequestState.request = request;
            processName = "Linksys WRT610N set SSID";
            postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&change_action=&next_page=&commit=1&wl0_ssid=" +
                            Uri.EscapeDataString(newSSID);

            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

            // Blocks until generic_Callback has written and closed the request stream. Reset then
            // re-arms the event so the next post waits instead of passing straight through.
            allDone.WaitOne();

            allDone.Reset();
            
            // Get the response
            HttpWebResponse result = (HttpWebResponse)request.GetResponse();
            // The body is drained and discarded. Whether the change took effect is judged by the
            // caller reading the page again.
            Stream resStream = result.GetResponseStream();
            StreamReader read = new StreamReader(resStream);

            read.ReadToEnd();

            resStream.Close();
            read.Close();
            result.Close();

            // Gives the router time to apply the change before the caller reads the page back.
            Thread.Sleep(1000);

            return true;
        }

        /// <summary>
        /// Returns the array instance itself, so a caller that writes into it changes what later
        /// calls see.
        /// </summary>
        public string[] SupportedChannels
        {
            get
            {
                return mySupportedChannels;
            }
        }

        /// <summary>
        /// Returns the frequency computed by the latest GetChannelNumber. When the channel reads 0,
        /// that is the value from an earlier fixed-channel read, or 0 if there has been none.
        /// </summary>
        public int Frequency
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Frequency not updated: Device not accessible.");

                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetChannelNumber(content);

                return frequency;
            }
            set
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Frequency can not be set: Device not accessible.");

                // The frequency is converted to a channel number and handed to the ChannelNumber
                // setter. That setter repeats the state checks and does the post-and-verify.
                int tmp = ChannelFrequencyConverter.FreqToChannelNumber(value);

                ChannelNumber = tmp;
            }
        }

        public int ChannelNumber
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");

                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetChannelNumber(content);

                return channelNumber;
            }
            set
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Channel can not be set: Device not accessible.");
                
                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetChannelNumber(content);

                // A matching channel returns without posting. Otherwise the read-back after
                // SetChannel must equal value exactly, or CDeviceCfgException is thrown.
                if (channelNumber != value)
                {
                    SetChannel(value);
                }
                else
                    return;

                content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetChannelNumber(content);

                if (channelNumber != value)
                {
                    throw new CDeviceCfgException("Could not set channel to " + value + ", the current channel is " + channelNumber);
                }
            }
        }

        /// <summary>
        /// Posts wl0_channel with the number in plain decimal; for example, 6 ends the body with
        /// &amp;wl0_channel=6.
        /// </summary>
        void SetChannel(int chan)
        {
            HttpWebRequest request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");
            
            newChannel = chan;

            request.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";
            request.Method = "POST";

            PreparePost();

            request.Credentials = netCredential;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            request.ContentType = "application/x-www-form-urlencoded";


            RequestState myRequestState = new RequestState();
            myRequestState.request = request;
            processName = "Linksys WRT610N set SSID";
            postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&change_action=&next_page=&commit=1&wl0_channel=" +
                            newChannel;

            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

            allDone.WaitOne();

            allDone.Reset();

            // Get the response
            HttpWebResponse result = (HttpWebResponse)request.GetResponse();
            Stream resStream = result.GetResponseStream();
            StreamReader read = new StreamReader(resStream);

            read.ReadToEnd( );

            resStream.Close( );
            read.Close( );
            result.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Fetches WL_WPATable.asp and runs GetSecuritySettings again, which also refreshes
        /// authenticationState, use8021x and, for the PSK modes, wpaPskKey.
        /// </summary>
        public EncryptionType EncryptionState
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to Encryption State: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Encryption State not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

                GetSecuritySettings(str);

                return encryptionState;
            }
        }

        public AuthenticationType AuthType
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to Authentication State: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Authentication State not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

                GetSecuritySettings(str);

                return authenticationState;
            }
        }

        public WEPKey WepKeyValue    // never implemented
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to wep keys: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Wep keys not updated: Device not accessible.");

                return wepKey;
            }
        }

        public WPAPSKKey WpaPskKeyValue
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to WPA PSK keys: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("WPA PSK keys not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

                GetSecuritySettings(str);

                return wpaPskKey;
            }
        }

        /// <summary>
        /// If neither wl0_closed radio button is found checked, the previous ssidBroadcasting is
        /// returned, which is false before any successful read.
        /// </summary>
        public bool IsSSIDBroadcasting
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSIDBroadcasting(str);
                
                return ssidBroadcasting;
            }
            set
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting status can not be set: Device not accessible.");
                
                string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSIDBroadcasting(str);

                if (!ssidBroadcasting.Equals(value))
                {
                    SetSSIDBroadcastingStatus(value);
                }
                else
                    return;

                // Waits one more second, on top of the pause inside SetSSIDBroadcastingStatus,
                // before reading the page back.
                Thread.Sleep(1000);

                str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSIDBroadcasting(str);

                if (!ssidBroadcasting.Equals(value))
                {
                    throw new CDeviceCfgException("Could not set SSID broadcasting status to " + value.ToString() + ", the current SSID broadcasting status is " + ssidBroadcasting.ToString());
                }
            }
        }

        /// <summary>
        /// The posted wl0_closed is the inverse of the flag: true posts 0 and false posts 1,
        /// matching how GetSSIDBroadcasting reads the checked button. Inside this method the
        /// parameter hides the device status field.
        /// </summary>
        void SetSSIDBroadcastingStatus(bool status)
        {
            HttpWebRequest request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");

            request.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";
            request.Method = "POST";

            PreparePost();

            request.Credentials = netCredential;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            request.ContentType = "application/x-www-form-urlencoded";


            RequestState myRequestState = new RequestState();
            myRequestState.request = request;
            processName = "Linksys WRT610N set SSID Broadcasting";
            postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&change_action=&next_page=&commit=1&wl0_closed=" +
                            (status ? "0" : "1");

            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

            allDone.WaitOne();

            allDone.Reset();

            // Get the response
            HttpWebResponse result = (HttpWebResponse)request.GetResponse();
            Stream resStream = result.GetResponseStream();
            StreamReader read = new StreamReader(resStream);

            read.ReadToEnd();

            resStream.Close();
            read.Close();
            result.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// True for the wpa_enterprise, wpa2_enterprise and radius security modes, as decided in
        /// GetSecuritySettings.
        /// </summary>
        public bool Is8021XEnabled
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to 8021x status: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("8021x status not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

                GetSecuritySettings(str);

                return use8021x;
            }
        }

        public PowerStatus WirelessPower
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");

                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetWirelessPowerStatus(content);

                return wirelessPowerStatus;
            }
            set
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");

                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetWirelessPowerStatus(content);

                // FlipPowerStatus picks the posted mode from wirelessPowerStatus, so the
                // GetWirelessPowerStatus call just above must stay before it.
                if (wirelessPowerStatus != value)
                {
                    FlipPowerStatus();
                }
                else
                    return;

                content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetWirelessPowerStatus(content);

                if (wirelessPowerStatus != value)
                {
                    throw new CDeviceCfgException("Error, can not set the wireless power state to " + value.ToString());
                }
            }
        }

        /// <summary>
        /// Searches for wl_net_mode only after the 2.4G section heading, and takes the value up to
        /// "';" within 20 characters. Any mode containing "disabled" means Off and every other mode
        /// means On; for example, var wl_net_mode = 'mixed'; gives On. A missing heading or
        /// variable throws.
        /// </summary>
        public void GetWirelessPowerStatus(string str)
        {
            int length = str.Length;
            string myPattern1 = "2.4G wireless setting";
            int indx = str.IndexOf(myPattern1, 0, length);
            if (indx > 0)
            {
                string myPattern2 = "var wl_net_mode = '";
                int savedPattern2Length = myPattern2.Length;
                int indx1 = str.IndexOf(myPattern2, indx, length - indx);
                if (indx1 > indx)
                {
                    int endIndx = str.IndexOf("';", indx1 + savedPattern2Length, 20);
                    if (endIndx > indx1)
                    {
                        string wirelessMode = str.Substring(indx1 + savedPattern2Length, endIndx - indx1 - savedPattern2Length);
                        if (wirelessMode.Contains("disabled"))
                        {
                            wirelessPowerStatus = PowerStatus.Off;
                            return;
                        }
                        else
                        {
                            wirelessPowerStatus = PowerStatus.On;
                            return;
                        }
                    }
                    else
                    {
                        throw new Exception("Error parsing settings to find wireless network mode.");
                    }
                }
                else
                {
                    throw new Exception("Error parsing settings to find wireless network mode.");
                }
            }
            else
            {
                throw new Exception("Error parsing for the settings for 2.4 GHz, nothing found or content has changed with firmware upgrade!");
            }
        }

        // POST request for switching the wireless power on or off
        private void FlipPowerStatus()
        {
            HttpWebRequest request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");

            request.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";
            request.Method = "POST";

            PreparePost();

            request.Credentials = netCredential;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            request.ContentType = "application/x-www-form-urlencoded";


            RequestState myRequestState = new RequestState();
            myRequestState.request = request;
            processName = "Linksys WRT610N set wireless power on off";
            // A current state of On posts disabled. Off or Unknown posts mixed, which
            // GetWirelessPowerStatus reads back as On.
            postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&change_action=&next_page=&commit=1&wl0_net_mode=" +
                (wirelessPowerStatus == PowerStatus.On ? "disabled" : "mixed");

            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

            allDone.WaitOne();

            allDone.Reset();

            // Get the response
            HttpWebResponse result = (HttpWebResponse)request.GetResponse();
            Stream resStream = result.GetResponseStream();
            StreamReader read = new StreamReader(resStream);

            read.ReadToEnd();

            resStream.Close();
            read.Close();
            result.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Sets the common connection options. The posting methods set most of them again after
        /// PreparePost, and the MAC filter posts switch KeepAlive off and use HTTP 1.0.
        /// </summary>
        HttpWebRequest LinkSysCreateWebRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;

            return request;
        }

        // Returns the radios used by this access point
        public ArrayList RadiosUsed
        {
            get
            {
                return myRadios;
            }
        }

        // Returns the radio type supported by the vendor/model
        public RadioTypes TypeOfRadio
        {
            get
            {
                return RadioTypes.GRadio;
            }
            set
            {

            }
        }

        public ArrayList AllSsids
        {
            get
            {
                return mySSIDs;
            }
        }

        public ArrayList AllRadios
        {
            get
            {
                return myRadios;
            }
        }

        public WirelessBand BandInUse
        {
            get
            {
                return band;
            }
        }

        /// <summary>
        /// Re-reads the filter page on each access, which also clears and refills macList.
        /// </summary>
        public bool IsUsingMACFiltering
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");

                GetMACFilteringInfo();

                return useMACFiltering;
            }
        }

        public bool IsUsingMACFilterForwarding
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");

                GetMACFilteringInfo();

                return useMACFilterForwarding;
            }
        }

        /// <summary>
        /// Posts filtering off with allow/deny 0 and mode 0, then closes the response unread. The
        /// local macList is left as it is, and the state is not read back here.
        /// </summary>
        public void DisableMacFForwarding()
        {
            HttpWebRequest request = LinkSysCreateWebRequest("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");

            request.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
            request.Method = "POST";

            PreparePost();

            request.Credentials = netCredential;
            request.ContentType = "application/x-www-form-urlencoded";
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = false;
            request.ProtocolVersion = HttpVersion.Version10;

            RequestState myRequestState = new RequestState();
            myRequestState.request = request;
            processName = "D-link DIR655 disable MAC filtering";
            postString = "config.mac_filter_enabled=false&config.mac_allow_deny=0&mode=0";
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

            allDone.WaitOne();

            allDone.Reset();

            // the answer is fetched and let go; a refused post throws here
            request.GetResponse().Close();

            Thread.Sleep(1000);
        }

        // Any address in the MAC list
        //   if forward, whitelist
        //   if not forward, black list
        //   none if not using and filtering
        public MACList BlockList  
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");

                GetMACFilteringInfo();

                // Null means a whitelist is active.
                if (useMACFilterForwarding)
                    return null;
                
                // When filtering is off, GetMACList is skipped, so this returns the emptied list
                // rather than null.
                return macList;
            }
        }

        public MACList ForwardList
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");

                GetMACFilteringInfo();

                // Null only while a blacklist is active. With filtering off, the empty list is
                // returned, as BlockList does.
                if (!useMACFilterForwarding && useMACFiltering)
                    return null;

                return macList;
            }
        }

        public bool IsDhcpServerOn
        {
            get
            {
                if (status == NetworkDeviceStatus.NotOpened)
                    throw new CDeviceInvalidAccessException("Invalid access to DHCP server settings: Device not opened.");

                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("DHCP server settings not updated: Device not accessible.");

                // The DHCP flag is read from index.asp, because GetDHCPSettings looks for the
                // dhcp_enable_disable call inside that page's init() script.
                string str = GetMyContent("http://" + ipAddress + "/index.asp");

                GetDHCPSettings(str);

                return bUseDhcp;
            }
            set
            {
            }
        }

        /// <summary>
        /// Called by every post before its body goes out. It re-checks the status page, which can
        /// raise status to HttpAccessible but never lowers it, records lastLoginTime and waits one
        /// second. With the closing pause, each post therefore takes at least two seconds beyond
        /// the network time.
        /// </summary>
        void PreparePost()
        {
            CheckDeviceHttpAccess();

            lastLoginTime = DateTime.Now;

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Refreshes every cached wireless field in one call: SSID, channel, security mode and key,
        /// then the MAC filter state and list. It uses the same state guard as the properties.
        /// </summary>
        public void GetWirelessParameters()
        {
            if (status == NetworkDeviceStatus.NotOpened)
                throw new CDeviceInvalidAccessException("Invalid access to get wireless parameters: Device not opened.");

            if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                throw new CDeviceWebAccessException("wireless parameters not updated: Device not accessible.");

            GetWirelessBasicPage();
            GetMACFilteringInfo();
        }

        /// <summary>
        /// Uses two pages: Wireless_Basic.asp for SSID and channel, and WL_WPATable.asp for
        /// security. str is replaced before GetSecuritySettings runs, so the key is looked up in
        /// the security page.
        /// </summary>
        void GetWirelessBasicPage()
        {
            string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
            
            GetSSID(str);
            GetChannelNumber(str);
            
            str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

            GetSecuritySettings(str);
            
            if (authenticationState.Equals(AuthenticationType.WPAPSK))
            {
                GetPskInfo(str);
            }
        }

        /// <summary>
        /// Finds the wl0_ssid input, then searches only the 50 characters before it for value='.
        /// The name must therefore start at least 50 characters into the page, with its value
        /// attribute inside that window. The SSID runs up to the next single quote: value='home'
        /// name="wl0_ssid" yields home. Any miss throws CDeviceCfgException and leaves ssid
        /// unchanged.
        /// </summary>
        void GetSSID(string str)
        {
            int startIndex = 0;
            int length = str.Length;
            int searchLength = length - startIndex;
            bool bFound = false;
            string lookfor1 = "name=\"wl0_ssid\"";
            int lookfor1ContentLength = lookfor1.Length;
            int index = str.IndexOf(lookfor1, startIndex, searchLength);

            if (index > 0)
            {
                string temp = str.Substring(index - 50, 50);
                string lookfor2 = "value='";
                int lookfor2ContentLength = lookfor2.Length;
                int index2 = temp.IndexOf(lookfor2);
                if (index2 >= 0)
                {
                        int endindex = temp.IndexOf("'", index2 + 8);
                        if (endindex > index2)
                        {
                            ssid = temp.Substring(index2 + lookfor2ContentLength, endindex - index2 - lookfor2ContentLength);
                            bFound = true;
                        }
                }
            }

            if (!bFound)
            {
                throw new CDeviceCfgException("problem in searching for wireless ESSID");
            }
        }

        /// <summary>
        /// A checked wl0_closed button with value 0 means the SSID is broadcast; a checked button
        /// with value 1 means it is hidden. When neither is found, the field keeps its last value
        /// and nothing is thrown.
        /// </summary>
        void GetSSIDBroadcasting(string str)
        {
            int startIndex = 0;
            int length = str.Length;
            int searchLength = length - startIndex;
            int index = str.IndexOf("value=0 name=wl0_closed checked", startIndex, searchLength);

            if (index > 0)
            {
                ssidBroadcasting = true;
            }
            else
            {
                index = str.IndexOf("value=1 name=wl0_closed checked", startIndex, searchLength);
                if (index > 0)
                {
                    ssidBroadcasting = false;
                }
            }
        }

        /// <summary>
        /// Reads the script variable ch. For var ch = '11', the value starts 10 characters after
        /// the marker's start and the closing quote is searched within the next 10, giving
        /// channelNumber 11 and its frequency. Int32.Parse throws FormatException if the text
        /// between the quotes is not a number.
        /// </summary>
        void GetChannelNumber(string str)
        {
            int startIndex = 0;
            int length = str.Length;
            int searchLength = length - startIndex;
            string lookfor = "var ch = '";
            int index = str.IndexOf(lookfor, startIndex, searchLength);

            if (index > 0)
            {
                int endIndex = str.IndexOf("'", index + lookfor.Length, 10);

                if (endIndex > index)
                {
                    channelNumber = System.Int32.Parse(str.Substring(index + lookfor.Length, endIndex - index - lookfor.Length));
                }
                else
                {
                    throw new CDeviceCfgException("wrong searching pattern in finding channel number");
                }
            }
            else   // AUTO channel choose is 0 above; no channel variable at all is a page that did not parse
            {
                // Reported as the other parse failures are, so that channelNumber is never a stale
                // value that the getter returns or the ChannelNumber setter compares against.
                throw new CDeviceCfgException("Did not find auto channel setting information on Linksys WRT610N!");
            }

            // 0 sets the automatic-selection flag and skips the frequency conversion, so frequency
            // keeps its earlier value.
            if (channelNumber == 0)
            {
                useChannelAutoSelect = true;
            }
            else
            {
                frequency = ChannelFrequencyConverter.ChannelToFreqMHz(channelNumber);
            }
        }

        /// <summary>
        /// Makes two passes over WL_WPATable.asp. The security_mode variable, within 500 characters
        /// after the wl0_security_mode select, decides authentication; the enc variable, within 100
        /// characters after wl0_crypto, decides the cipher. Example: 'wpa2_personal' with
        /// 'tkip+aes' gives WPA2PSK, then TKIPOrAESCCMP, then the combined WPAPSKorWPA2PSK, and the
        /// key is read. A mode such as disabled, or no mode variable at all, gives OpenSystem with
        /// NoEncryption.
        /// </summary>
        void GetSecuritySettings(string str)
        {
            int startIndex = 0;
            int length = str.Length;
            int searchLength = length - startIndex;
            bool tmpUselegacy, tmpUsePersonal;
            string sm = string.Empty;

            // use8021x is cleared on every parse so an earlier enterprise reading cannot carry
            // over.
            tmpUselegacy = tmpUsePersonal = use8021x = false;

            int index = str.IndexOf("name=wl0_security_mode", startIndex, searchLength);
            int index1 = -1;
            if (index > 0)
            {
                index1 = str.IndexOf("var security_mode = '", index, 500);
            }
            if (index1 > index)
            {
                int sa2tlength = "var security_mode = '".Length;
                int endIndex1 = str.IndexOf("'", index1 + sa2tlength, 20);
                if (endIndex1 > index1)
                {
                    sm = str.Substring(index1 + sa2tlength, endIndex1 - index1 - sa2tlength);
                    if (sm.Equals("wep", StringComparison.CurrentCultureIgnoreCase))
                    {
                        tmpUselegacy = true;
                    }
                    else if (sm.Equals("wpa_personal", StringComparison.CurrentCultureIgnoreCase) ||
                        sm.Equals("wpa2_personal", StringComparison.CurrentCultureIgnoreCase))
                    {
                        tmpUsePersonal = true;
                    }
                    else if (sm.Equals("wpa_enterprise", StringComparison.CurrentCultureIgnoreCase) ||
                        sm.Equals("wpa2_enterprise", StringComparison.CurrentCultureIgnoreCase) ||
                        sm.Equals("radius", StringComparison.CurrentCultureIgnoreCase))
                    {
                        use8021x = true;
                    }
                }
            }

            // Encryption is set here only for the open and WEP cases. For WPA and RADIUS modes it
            // comes only from the enc variable below.
            if (!(tmpUselegacy ||  tmpUsePersonal || use8021x))
            {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.NoEncryption;
            }
            else if ( tmpUselegacy && !use8021x && ! tmpUsePersonal)
            {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.WEP40or128;
            }

            // Each WPA mode string maps to one authentication type; the open and WEP cases were
            // settled above.
            if (sm.Equals("wpa_personal", StringComparison.CurrentCultureIgnoreCase))
            {
                authenticationState = AuthenticationType.WPAPSK;
            }
            else if (sm.Equals("wpa2_personal", StringComparison.CurrentCultureIgnoreCase))
            {
                authenticationState = AuthenticationType.WPA2PSK;
            }
            else if (sm.Equals("wpa_enterprise", StringComparison.CurrentCultureIgnoreCase))
            {
                authenticationState = AuthenticationType.WPA; 
            }
            else if (sm.Equals("wpa2_enterprise", StringComparison.CurrentCultureIgnoreCase))
            {
                authenticationState = AuthenticationType.WPA2;
            }
            else if (sm.Equals("radius", StringComparison.CurrentCultureIgnoreCase))
            {
                authenticationState = AuthenticationType.OneX;
            }

            index = str.IndexOf("name=wl0_crypto", startIndex, searchLength);
            index1 = -1;
            if (index > 0)
            {
                index1 = str.IndexOf("var enc = '", index, 100);
            }
            string tmp = string.Empty;
            // An enc value outside these four leaves encryptionState as it was. A missing enc
            // variable sets NoEncryption whatever the mode, WEP included.
            if (index1 > 0)
            {
                int savedIndex1Length = "var enc = '".Length;
                int endIndex1 = str.IndexOf("'", index1 + savedIndex1Length, 20);
                if (endIndex1 > index1)
                {
                    tmp = str.Substring(index1 + savedIndex1Length, endIndex1 - index1 - savedIndex1Length);
                    if (tmp.Equals("wep", StringComparison.CurrentCultureIgnoreCase))
                    {
                        encryptionState = EncryptionType.WEP40or128;
                    }
                    else if (tmp.Equals("tkip", StringComparison.CurrentCultureIgnoreCase))
                    {
                        encryptionState = EncryptionType.TKIPOnly;
                    }
                    else if (tmp.Equals("aes", StringComparison.CurrentCultureIgnoreCase))
                    {
                        encryptionState = EncryptionType.AESCCMP;
                    }
                    else if (tmp.Equals("tkip+aes",StringComparison.CurrentCultureIgnoreCase))
                    {
                        encryptionState = EncryptionType.TKIPOrAESCCMP;
                    }
                }
            }
            else   // no enc = xxx field!!!
            {
                encryptionState = EncryptionType.NoEncryption;
            }

            // WPA2 personal with the mixed cipher is reported as the combined PSK type. SetWpaPsk
            // treats that type as the state that needs no post.
            if (authenticationState.Equals( AuthenticationType.WPA2PSK) && 
                encryptionState.Equals( EncryptionType.TKIPOrAESCCMP))
            {
                authenticationState = AuthenticationType.WPAPSKorWPA2PSK;
            }

            // The key is parsed only for the three PSK types; for every other mode, wpaPskKey
            // keeps its last value.
            if (authenticationState.Equals(AuthenticationType.WPA2PSK) ||
                authenticationState.Equals(AuthenticationType.WPAPSK) ||
                authenticationState.Equals(AuthenticationType.WPAPSKorWPA2PSK))
            {
                GetPskInfo(str);
            }

        }

        /// <summary>
        /// Takes the key from after value=' up to the next single quote, which must lie within 70
        /// characters. If no quote is found in that window, or the field is missing,
        /// CDeviceCfgException is thrown and the stored key is left unchanged.
        /// </summary>
        void GetPskInfo(string str)
        {
            int startIndex = 0;
            int length = str.Length;
            int searchLength = length - startIndex;

            string lookfor = "name=wl0_wpa_psk value='";
            int index = str.IndexOf(lookfor, startIndex, searchLength);
            if (index > 0)
            {
                int lookforLength = lookfor.Length;
                int endIndex = str.IndexOf("'", index + lookforLength, 70);
                
                if (endIndex > index)
                {
                    string tmpWPAPSK = str.Substring(index + lookforLength, endIndex - index - lookforLength);
                    if (wpaPskKey == null)
                    {
                        wpaPskKey = new WPAPSKKey();
                    }
                    wpaPskKey.PSKKey = tmpWPAPSK;
                    return;
                }
                else
                {
                    throw new CDeviceCfgException("Incorrect searching for PSK key level 3");
                }
            }
            else
            {
                throw new CDeviceCfgException("Incorrect searching for PSK key  level 2");
            }
        }

        /// <summary>
        /// This function parses the mac filtering status, and mac filtering entries from the device html.
        /// </summary>
        private void GetMACFilteringInfo()
        {
            // The list is emptied before the fetch, so if parsing throws below, macList is left
            // empty rather than holding old entries.
            if (macList == null)
            {
                macList = new MACList(MAXMACADDRESSES);
            }
            else
            {
                macList.Clear();
            }

            // Status and rules come from the same page, so one fetch serves both. The rule list is
            // parsed only while filtering is on.
            string str = GetMyContent("http://" + ipAddress + "/sdfads.asp");
            GetMACFilterStatus(str);
            if (useMACFiltering)
            {
                GetMACList(str);
            }
        }

        /// <summary>
        /// This function extracts the mac filtering status
        /// </summary>
        /// <param name="str"></param>
        private void GetMACFilterStatus(String str)
        {
            int index;
            int startIndex = 0;
            int length = str.Length;
            int searchLength = length - startIndex;

            // Within 100 characters after mac_filter_enabled, value "false" turns both flags off;
            // it is tested first, so it wins if both words appear. "true" means filtering is on,
            // and then mac_allow_deny decides: value 0 is forward (whitelist) and value 1 is block
            // (blacklist). If mac_allow_deny is not found, useMACFilterForwarding keeps its
            // earlier value.
            index = str.IndexOf("id=\"mac_filter_enabled\"", startIndex, searchLength);

            if (index > -1)
            {
                int tmpIndex;
                tmpIndex = str.IndexOf("value=\"false\"", index, 100);
                if (tmpIndex > index)
                {
                    useMACFiltering = false;
                    useMACFilterForwarding = false;
                    return;
                }
                else
                {
                    tmpIndex = str.IndexOf("value=\"true\"", index, 100);

                    if (tmpIndex > index)
                    {
                        useMACFiltering = true;
                    }
                    else
                    {
                        throw new CDeviceCfgException("Incorrect searching MAC filtering not enable nor disabled!");
                    }

                    int index1 = str.IndexOf("id=\"mac_allow_deny\"", tmpIndex, length - tmpIndex);

                    if (index1 > tmpIndex)
                    {
                        int tmpIndex1 = str.IndexOf("value=\"0\"", index1, 100);
                        if (tmpIndex1 > index1)
                        {
                            useMACFilterForwarding = true;
                        }
                        else
                        {
                            tmpIndex1 = str.IndexOf("value=\"1\"", index1, 100);

                            if (tmpIndex1 > index1)
                            {
                                useMACFilterForwarding = false;
                            }
                            else
                            {
                                throw new CDeviceCfgException("Incorrect searching for mac filtering status");
                            }
                        }
                    }
                }
            }
            else
            {
                throw new CDeviceCfgException("could not find related information for mac filtering status");
            }
        }

        /// <summary>
        /// Walks rule slots 0 through 23. A slot counts only if its enabled_i element carries value
        /// "true" within 80 characters; then the 17 characters after that slot's mac_addr value are
        /// taken, the length of aa:bb:cc:dd:ee:ff. Slots that are not found are skipped. startIndex
        /// moves to each found slot so later searches go forward, and an enabled slot with no
        /// address throws.
        /// </summary>
        void GetMACList(String str)
        {
            int index;
            int startIndex = 0;
            int length = str.Length;

            string mystr = "id=\"enabled_";
            string mystr1 = "name=\"config.mac_filter_rules[";
            string mystr2 = "].mac_addr\" value=\"";

            macList.Clear();

            for (int i = 0; i <= 23; i++)
            {
                index = str.IndexOf(mystr + i.ToString(), startIndex, length - startIndex);
                if (index > 0)
                {
                    startIndex = index;
                    int tmpIndex = str.IndexOf("value=\"true\"", index, 80);
                    if (tmpIndex > 0)
                    {
                        string tmpstr = mystr1 + i.ToString() + mystr2;
                        int tmpstrLength = tmpstr.Length;
                        int tmpindex = str.IndexOf(tmpstr, startIndex, length - startIndex);
                        if (tmpindex > startIndex)
                        {
                            string mac = str.Substring(tmpindex + tmpstrLength, 17);
                            macList.Add(new MACAddress(mac));
                        }
                        else
                        {
                            throw new CDeviceCfgException("Could not find the expected MAC address!");
                        }
                    }
                }
            } // for loop
        }

        public void UseRadio(IRadio radio)
        {

        }

        public void RemoveRadio(IRadio radio)
        {

        }

        /// <summary>
        /// Returns true at once when the page already shows open with no encryption. Otherwise it
        /// posts security mode disabled and returns whether the read-back shows that state,
        /// reporting failure as false rather than throwing. It performs no state guard first.
        /// </summary>
        public bool SetNoEncryption()
        {
            string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

            GetSecuritySettings(str);

            if (authenticationState.Equals(AuthenticationType.OpenSystem) && encryptionState.Equals(EncryptionType.NoEncryption))
            {
                return true;
            }
            else
            {
                OpenNoEncryption();
            }

            str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

            GetSecuritySettings(str);

            if (!authenticationState.Equals(AuthenticationType.OpenSystem) || 
                !encryptionState.Equals(EncryptionType.NoEncryption))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Posts wl0_security_mode=disabled, which GetSecuritySettings reads back as OpenSystem
        /// with NoEncryption.
        /// </summary>
        void OpenNoEncryption()
        {
            HttpWebRequest request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");

            request.Referer = "http://" + ipAddress + "/WL_WPATable.asp";
            request.Method = "POST";

            PreparePost();

            request.Credentials = netCredential;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            request.ContentType = "application/x-www-form-urlencoded";


            RequestState myRequestState = new RequestState();
            myRequestState.request = request;
            processName = "Linksys WRT610N set wireless open and no encryption";
            postString = "submit_button=WL_WPATable&change_action=&submit_type=&action=Apply&security_mode_last=&wl_wep_last=&wait_time=3&wl0_security_mode=disabled";
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

            allDone.WaitOne();

            allDone.Reset();

            // Get the response
            HttpWebResponse result = (HttpWebResponse)request.GetResponse();
            Stream resStream = result.GetResponseStream();
            StreamReader read = new StreamReader(resStream);

            read.ReadToEnd();

            resStream.Close();
            read.Close();
            result.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// SetSSID is called directly, so the SSID is posted even when it already matches and is
        /// not read back. As shown, SetSSID returns true whenever it does not throw, so the PSK
        /// step follows every completed SSID post. The ssid parameter hides the ssid field here.
        /// </summary>
        public bool SetWpaPskWithSSID(string ssid, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            bool status;
            status = SetSSID(ssid);

            if (status == false)
                return false;

            return SetWpaPsk(psk, psk_mode, cipher);
        }

        /// <summary>
        /// This runs on a thread-pool thread. It reads the shared postString and processName
        /// fields, so only one post may be in flight per instance. The caller blocks on allDone
        /// until this signals, which it does also when the request fails (device unreachable,
        /// connection dropped); the caller's own GetResponse then throws that WebException.
        /// </summary>
        private void generic_Callback(IAsyncResult asynchronousResult)
        {
            try
            {
                RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;
                HttpWebRequest myHttpWebRequest2 = myRequestState.request;

                Stream newStream = myHttpWebRequest2.EndGetRequestStream(asynchronousResult);

                // Encode the data using ASCII encoding.
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                // After URL escaping the bodies are plain ASCII, one byte per character, so the
                // byte count equals the postString.Length passed to Write.
                byte[] byte1 = encoding.GetBytes(postString);

                // Write our encoded data to the datastream.
                newStream.Write(byte1, 0, postString.Length);

                newStream.Close();
            }
            catch (WebException)
            {
            }
            finally
            {
                allDone.Set();
            }
        }

        /// <summary>
        /// Skips the post only when the device is already in the combined WPA/WPA2 PSK state with
        /// an equal key. Any other state, plain WPA2PSK with the same key included, triggers
        /// SetPSK. After posting, success requires the read-back authentication name to equal the
        /// requested PSK mode's name and the read-back key to match.
        /// </summary>
        public bool SetWpaPsk(WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

            GetSecuritySettings(str);

            if (authenticationState.Equals(AuthenticationType.WPAPSKorWPA2PSK) && wpaPskKey.Equals(psk))
            {
                return true;
            }
            else
            {
                // The request travels through fields, so SetPSK must run right after these three
                // assignments.
                newPskKey = psk;
                newCipherMode = cipher;
                newPskMode = psk_mode;
                SetPSK();
            }

            str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

            GetSecuritySettings(str);

            // Compares names from the two converter tables, indexed by the enum values, rather
            // than the enums themselves. A mismatch there returns false even when the device took
            // the post.
            if (AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authenticationState].CompareTo(PSKModeStringConverter.PSKModeString[(int)psk_mode]) != 0)
            {
                return false;
            }

            if (wpaPskKey.PSKKey.CompareTo(psk.PSKKey) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The cipher maps to the crypto field: AES to aes, TKIP to tkip, and AESandTKIP to
        /// tkip%2Baes, the escaped form of tkip+aes that GetSecuritySettings reads back; any other
        /// cipher sends an empty value. PSKMode.WPAPSK selects wpa_personal and every other mode
        /// selects wpa2_personal.
        /// </summary>
        private void SetPSK()
        {
            string cm = string.Empty;

            HttpWebRequest request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");

            request.Referer = "http://" + ipAddress + "/WL_WPATable.asp";
            request.Method = "POST";

            PreparePost();

            request.Credentials = netCredential;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            request.ContentType = "application/x-www-form-urlencoded";

            RequestState myRequestState = new RequestState();
            myRequestState.request = request;

            if (newCipherMode == CipherMode.AES)
            {
                cm = "aes";
            }
            else if (newCipherMode == CipherMode.TKIP)
            {
                cm = "tkip";
            }
            else if (newCipherMode == CipherMode.AESandTKIP)
            {
                cm = "tkip%2Baes";
            }
            processName = "Linksys WRT610N set WPA PSK";
            // The key is URL-encoded, so characters such as '&', '+' or '=' in a passphrase reach
            // the device as given. It is sent twice, as wsc_nwkey0 and as wl0_wpa_psk.
            postString = "submit_button=WL_WPATable&change_action=&submit_type=&action=Apply&security_mode_last=&wl_wep_last=&wait_time=3&wsc_nwkey0=" +
                Uri.EscapeDataString(newPskKey.PSKKey) + "&wl0_security_mode=" + (newPskMode == PSKMode.WPAPSK ? "wpa_personal" : "wpa2_personal") + "&wl0_crypto="
                + cm + "&wl0_wpa_psk=" + Uri.EscapeDataString(newPskKey.PSKKey) + "&wl0_wpa_gtk_rekey=3600";
		    
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

            allDone.WaitOne();

            allDone.Reset();

          // Get the response
            HttpWebResponse result = (HttpWebResponse)request.GetResponse();
            Stream resStream = result.GetResponseStream();
            StreamReader read = new StreamReader(resStream);

            read.ReadToEnd( );

            resStream.Close( );
            read.Close( );
            result.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// The address is added only to the local list, which must be pushed with
        /// UpdateMacFilterForwarding. The device list is read first only while the local list is
        /// empty, so earlier additions that have not been pushed yet are kept.
        /// </summary>
        public bool AddMacFilterForwardToList(MACAddress macAddress)
        {
            if (macList.count == 0)
                GetMACFilteringInfo();  // updates both useMACFiltering and useMACFilterForwarding

            if (macList.Contains(macAddress))
                return true;
            // A duplicate returns true without adding a second entry. A list whose count has
            // reached maxCount returns false and is left unchanged.
            if (macList.count == macList.maxCount)
                return false;
            macList.Add(macAddress);
            return true;
        }

        /// <summary>
        /// Pushes the whole local list as a whitelist. Every slot on the device is rewritten, so
        /// the device's earlier rules are replaced, not merged.
        /// </summary>
        public void UpdateMacFilterForwarding()
        {
            if (status == NetworkDeviceStatus.NotOpened)
                throw new CDeviceInvalidAccessException("Invalid access to set MAC filters: Device not opened.");

            if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                throw new CDeviceWebAccessException("MAC filter settings can not be changed: Device not accessible.");

            if (macList == null)
                throw new CDeviceCfgException("MAC List not created, how can this happen?");

            UpdateMACForwardListOnDevice();
        }

        // Use POST to set new MAC filters
        private void UpdateMACForwardListOnDevice()
        {
            HttpWebRequest request = LinkSysCreateWebRequest("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");
            
            request.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
            request.Method = "POST";

            PreparePost();

            request.Credentials = netCredential;
            request.ContentType = "application/x-www-form-urlencoded";
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = false;
            request.ProtocolVersion = HttpVersion.Version10;


            RequestState myRequestState = new RequestState();
            myRequestState.request = request;

            // Always turns filtering on in allow mode; mac_allow_deny 0 is what GetMACFilterStatus
            // reads back as forwarding.
            string myPostString = "config.mac_filter_enabled=true&config.mac_allow_deny=0&mode=1";

            int i = 0;
                // Each address becomes a used, enabled slot, with brackets sent as %5B and %5D.
                // The six parts split from ToStringWithFiveColons are rejoined with %3A, so
                // aa:bb:cc:dd:ee:ff in slot 0 is sent as mac_addr=aa%3Abb%3Acc%3Add%3Aee%3Aff.
                for (i = 0; i < macList.count; i++)
                {
                    MACAddress mac = (MACAddress)macList[i];
                    string[] colon_mac = mac.ToStringWithFiveColons().Split(':');
                    myPostString += '&' + "config.mac_filter_rules%5B" + i.ToString() + "%5D.used=1&config.mac_filter_rules%5B" + i.ToString() +
                        "%5D.enabled=true&config.mac_filter_rules%5B" + i.ToString() + "%5D.mac_addr=" + colon_mac[0] + "%3A" +
                        colon_mac[1] + "%3A" + colon_mac[2] + "%3A" + colon_mac[3] + "%3A" + colon_mac[4]
                        + "%3A" + colon_mac[5];
                 }
            // The remaining slots up to 23 are written as unused with an empty address, so entries
            // dropped locally are cleared on the device. With 2 addresses, slots 2 through 23 are
            // cleared.
            while (i < 24)
            {
                myPostString += '&' + "config.mac_filter_rules%5B" + i.ToString() +
                        "%5D.used=0&config.mac_filter_rules%5B" + i.ToString() +
                        "%5D.enabled=false&config.mac_filter_rules%5B" + i.ToString() +
                        "%5D.mac_addr=";

                i++;
            }

            postString = myPostString;
            processName = "Update MAC Filtering list on Linksys WRT610N";
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

            allDone.WaitOne();

            allDone.Reset();

            // Get the response
            HttpWebResponse result = (HttpWebResponse)request.GetResponse();
            Stream resStream = result.GetResponseStream();
            StreamReader read = new StreamReader(resStream);

            read.ReadToEnd();

            resStream.Close();
            read.Close();
            result.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Edits only the local list; the device changes when UpdateMacFilterForwarding pushes it.
        /// Returns true in every case, including an empty list or an address that is not present.
        /// </summary>
        public bool DropMacFilterForwardFromList(MACAddress macAddress)
        {
            if (macList.count == 0)
                return true;
            if (!macList.Contains(macAddress))
                return true;
            macList.Delete(macAddress);
            return true;
        }

        // Only a single BSS is supported
        public IApBss GetTheOnlyBss()
        {
            return this;
        }

        /// <summary>
        /// Refreshes SSID, channel and security before comparing. string.CompareTo is
        /// culture-sensitive, and any difference returns null.
        /// </summary>
        public IApBss GetBssBySsid(string ssid)
        {
            GetWirelessBasicPage();

            if (ssid.CompareTo(this.ssid) == 0)
            {
                return this;
            }
            else
                return null;
        }

        public void AddApBss(IApBss bss)
        {

        }

        public void RemoveBssByName(string ssid)
        {
        }

        /// <summary>
        /// Builds the list from the DHCP client table page, one entry for each new AAA(...) script
        /// call, and tags each with the cached ssid without re-reading it. The substring starts 8
        /// characters after the call, at its first quote, and of the five quoted groups the second
        /// is the IP and the third the MAC. The same ArrayList instance is cleared, refilled and
        /// returned on each call.
        /// </summary>
        public ArrayList GetAssociationMacAddresses()
        {
            string str = GetMyContent("http://" + ipAddress + "/DHCPTable.asp");

            int length = str.Length;
            int startIndex = 0;

            string ip = string.Empty;
            string mac = string.Empty;
            if (myAssociatedStas == null)
            {
                myAssociatedStas = new ArrayList();
            }
            if (myAssociatedStas.Count > 0)
            {
                myAssociatedStas.Clear();
            }

            int index = str.IndexOf("new AAA('", startIndex, length - startIndex);
            // IndexOf returns -1 once no call is left, which ends the loop because startIndex is
            // never negative.
            while (index >= startIndex)
            {
                // A call with no closing ");" throws. Otherwise the next search starts 5
                // characters past the ");".
                int endIndex = str.IndexOf(");", index, length - index);
                if (endIndex < index)
                {
                    throw new Exception("no matching \");\" for association info");
                }
                // The five greedy groups each hold one field as long as no field itself contains
                // the ',' separator.
                Regex r = new Regex(@"'(.*)','(.*)','(.*)','(.*)','(.*)'");

                string tmpstr = str.Substring(index + 8, endIndex - index - 8);

                Match m = r.Match(tmpstr);
                // If the pattern does not match, ip and mac keep the values from the previous
                // entry, or stay empty for the first.
                if (m.Success)
                {
                    ip = m.Groups[2].Value;
                    mac = m.Groups[3].Value;
                }
                AssociationInformation ai = new AssociationInformation();
                ai.IP = ip;
                ai.MAC = new MACAddress(mac);
                ai.SSID = ssid;
                myAssociatedStas.Add(ai);

                startIndex = endIndex + 5;
                index = str.IndexOf("new AAA('", startIndex, length - startIndex);
            }

            return myAssociatedStas;
        }

        /// <summary>
        /// Uses the same page and parsing as GetAssociationMacAddresses, adds the host name from
        /// the first group, and stores the MAC without colons. For example, aa:bb:cc:dd:ee:ff
        /// becomes aabbccddeeff.
        /// </summary>
        public ArrayList GetDhcpClients()
        {
            string str = GetMyContent("http://" + ipAddress + "/DHCPTable.asp");

            int length = str.Length;
            int startIndex = 0;

            string ip = string.Empty;
            string mac = string.Empty;
            string name = string.Empty;
            if (myDhcpClients == null)
            {
                myDhcpClients = new ArrayList();
            }
            if (myDhcpClients.Count > 0)
            {
                myDhcpClients.Clear();
            }

            int index = str.IndexOf("new AAA('", startIndex, length - startIndex);
            while (index >= startIndex)
            {
                int endIndex = str.IndexOf(");", index, length - index);
                if (endIndex < index)
                {
                    throw new Exception("no matching \");\" for association info");
                }
                Regex r = new Regex(@"'(.*)','(.*)','(.*)','(.*)','(.*)'");

                string tmpstr = str.Substring(index + 8, endIndex - index - 8);

                Match m = r.Match(tmpstr);
                // A failed match keeps name, ip and mac from the previous entry, or empty for the
                // first, just as the association list does.
                if (m.Success)
                {
                    name = m.Groups[1].Value;
                    ip = m.Groups[2].Value;
                    mac = m.Groups[3].Value;
                }

                string[] mac1 = mac.Split(':');
                string tmpMac = string.Empty;
                foreach (string x in mac1)
                {
                    tmpMac = tmpMac + x;
                }
                MacIPAddressPair maip = new MacIPAddressPair();
                maip.HostName = name;
                maip.IpAddress = ip;
                maip.MacAddress = tmpMac;
                myDhcpClients.Add(maip);

                startIndex = endIndex + 5;
                index = str.IndexOf("new AAA('", startIndex, length - startIndex);
            }

            return myDhcpClients;
        }
    }
}
