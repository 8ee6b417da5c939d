/*
 * Drives the web administration pages of a WRT54G2 router over HTTP. Readers fetch a page with the
 * stored credentials, pick one setting out of the HTML using fixed search tags and small character
 * windows, and cache it in a private field before returning it. Writers build a form-encoded body
 * in the shared postString field and hand it to generic_Callback through an asynchronous request
 * stream. They block on the allDone event until the body is written, then read and discard the
 * response and pause one second. postString, allDone and the cached fields belong to the instance,
 * so two operations running at once on one instance would overwrite each other's body and results.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WirelessNetworks
{
    /// <summary>
    /// Presents the router as a single 2.4 GHz BSS behind the access-point, radio, MAC-filter,
    /// association and DHCP-server interfaces. GetTheOnlyBss returns the instance itself, and
    /// multiple SSIDs, VLANs and automatic channel switching are reported as unsupported.
    /// </summary>
    public class LinksysWRT54G2 : CNetworkDeviceExclusive, IAccessPoint, IApBss, IRadio, IMacFilter, IAssociation, ISetByWireless, IDhcpServer
    {
        /// <summary>
        /// Capability flags that the Capability properties return as they are; nothing in this
        /// class assigns them after initialization.
        /// </summary>
        private bool canDoMACFilterBlock = true;
        private bool canDoMACFilterForward = true;
        private bool canDoWirelessPowerSwitch = true;
        /// <summary>
        /// Radio state cached by GetWirelessPowerStatus; it stays Unknown until the first read of
        /// wireless.htm.
        /// </summary>
        private PowerStatus wirelessPowerStatus = PowerStatus.Unknown;
        private bool canDoSSIDHiding = true;
        private bool canDo8021xReauthentication = true;
        private bool canDoRadiusSettings = true;
        private bool canDoWPA = true;
        /// <summary>
        /// Written by GetSecuritySettings on every parse of WSecurity.htm; the security getters
        /// re-read that page before returning these values.
        /// </summary>
        private EncryptionType encryptionState;
        private WirelessBand band = WirelessBand.Band2GHz;
        /// <summary>
        /// Derived from channelNumber by GetChannelNumber only when the parsed channel is non-zero,
        /// so it can hold a value from an earlier read.
        /// </summary>
        private int frequency;
        private int channelNumber;
        /// <summary>
        /// Staging value that SetChannel writes into the Freq field of its post body.
        /// </summary>
        private int newChannel;
        private WEPKey wepKey;
        /// <summary>
        /// Created on first use by GetPskInfo and then reused, so any reference obtained earlier
        /// sees later passphrases; null until a WPA personal mode has been read.
        /// </summary>
        private WPAPSKKey wpaPskKey;
        /// <summary>
        /// Staging values for SetPSK, assigned by SetWpaPsk just before it posts.
        /// </summary>
        private WPAPSKKey newPskKey;
        /// <summary>
        /// Filter flags parsed by GetMACFilterStatus: whether filtering is on, and whether the
        /// allow-deny selector is 0 (read as forwarding) or 1 (read as blocking).
        /// </summary>
        private bool useMACFiltering;
        private bool useMACFilterForwarding;
        private bool ssidBroadcasting;
        private bool use8021x;
        private bool useChannelAutoSelect;
        private AuthenticationType authenticationState;
        private ArrayList mySSIDs;
        private ArrayList myRadios;
        private ArrayList myRadiusServers;
        /// <summary>
        /// Result lists for GetAssociationMacAddresses and GetDhcpClients; each call clears and
        /// refills the same ArrayList, so a caller holding an earlier result sees it change.
        /// </summary>
        private ArrayList myAssociatedStas;
        private ArrayList myDhcpClients;
        /// <summary>
        /// Local MAC list with room for MAXMACADDRESSES entries; GetMACFilteringInfo clears and
        /// refills it from the device, and the add and drop methods edit it until
        /// UpdateMacFilterForwarding posts it.
        /// </summary>
        private MACList macList = new MACList(MAXMACADDRESSES);
        /// <summary>
        /// Stamped by PreparePost before every post.
        /// </summary>
        private DateTime lastLoginTime = DateTime.MinValue;
        private double LOGINEXPIRETIMEPERIODINSECONDS = 60.0;
        private const int MAXMACADDRESSES = 40;
        private int[] macTable = new int[MAXMACADDRESSES];
        private string[] macAddressTable = new string[MAXMACADDRESSES];
        private bool bUseDhcp;
        private string ssid;
        private string newSSID;
        private PSKMode newPskMode;
        private CipherMode newCipherMode;
        public string processName;
        /// <summary>
        /// Body of the post in progress; each post method assigns it before BeginGetRequestStream,
        /// and generic_Callback reads it on another thread.
        /// </summary>
        private string postString;

        /// <summary>
        /// Display labels for the eleven 2.4 GHz channels, spaced 5 MHz apart: channel n is listed
        /// at 2407 + 5n MHz, so channel 6 shows 2437 MHz and channel 11 shows 2462 MHz.
        /// </summary>
        string[] mySupportedChannels = {"Channel 1 (2412 MHz)",
            "Channel 2 (2417 MHz)",
            "Channel 3 (2422 MHz)",
            "Channel 4 (2427 MHz)",
            "Channel 5 (2432 MHz)",
            "Channel 6 (2437 MHz)",
            "Channel 7 (2442 MHz)",
            "Channel 8 (2447 MHz)",
            "Channel 9 (2452 MHz)",
            "Channel 10 (2457 MHz)",
            "Channel 11 (2462 MHz)"};

        /// <summary>
        /// Stores the login used by every page read and post, and the credential's domain is the
        /// model string. allDone starts unsignaled, so the first post waits until generic_Callback
        /// sets it.
        /// </summary>
        public LinksysWRT54G2(string ip, string user, string pass)
            : base(ip)
        {
            username = user;
            password = pass;
            vendorName = "Cisco-Linksys";
            modelName = "WRT54G2";
            CustomBasic b = new CustomBasic();
            netCredential = new NetworkCredential(username, password, "WRT54G2");
            allDone = new ManualResetEvent(false);
            defaultTimeout = 30000;
        }

        /// <summary>
        /// Every page read goes through here with the stored credential; the parsers below expect
        /// the whole page as one string.
        /// </summary>
        public string GetMyContent(string url)
        {
            return GetContent(url,netCredential);
        }

        /// <summary>
        /// Marks the device HttpAccessible when the status page contains the model string past
        /// index 0. Otherwise the status is left as it was, so a page without the string does not
        /// lower it.
        /// </summary>
        public override void CheckDeviceHttpAccess()
        {
            string result = GetMyContent("http://" + ipAddress + "/StaRouter.htm");
            int start = result.IndexOf("WRT54G2");
            if (start > 0)
                status = NetworkDeviceStatus.HttpAccessible;
        }

        /// <summary>
        /// Reads the firmware version from the status page. The loop sets done on its first pass in
        /// both branches, so it runs once.
        /// </summary>
        private void GetFirmwareInfo()
        {
            bool done = false;
            string result = GetMyContent("http://" + ipAddress + "/StaRouter.htm");
            int start = 0;
            int stop = result.Length;
            int max = stop - start;
            const string TAG_FIRMWARE = "Capture(share.firmwarever)";
            while (!done)
            {
                int fw = result.IndexOf(TAG_FIRMWARE, start, max);
                if (fw > -1)
                {
                    status = NetworkDeviceStatus.HttpAccessible;
                    done = true;
                    // Substring throws ArgumentOutOfRangeException when fewer than 60 characters
                    // follow the tag. Example: if that text holds "&nbsp;1.0.03 &nbsp", the
                    // pattern captures 1.0.03; text of any other shape leaves firmwareVersion
                    // unchanged.
                    string fv = result.Substring(fw + TAG_FIRMWARE.Length, 60);
                    Regex r = new Regex(".*&nbsp;(\\d\\.\\d\\d*\\.\\d+)\\s&nbsp.*");
                    Match m = r.Match(fv);
                    if (m.Success)
                    {
                        firmwareVersion = m.Groups[1].Captures[0].Value;
                    }
                }
                else
                {
                    done = true;
                }
            }
        }

        /// <summary>
        /// Finds the Disable radio button of the DHCP choice and looks for "checked" in the 20
        /// characters after it. A match means Disable is selected and bUseDhcp becomes false;
        /// anything else means the server is on. A page without the button throws a generic
        /// Exception.
        /// </summary>
        void GetDHCPSettings(string str)
        {
            int start = 0;
            int end = str.Length;
            int matchMax = end - start;
            const string DHCPDisable = "onclick=\"SelDHCP('Disable',this.form)\" type=radio";
            int dhcpPos = str.IndexOf(DHCPDisable, start, matchMax);
            if (dhcpPos > -1)
            {
                int offset = DHCPDisable.Length;
                // A miss returns -1, which is never greater than dhcpPos, so the comparison also
                // works as a found test.
                if (str.IndexOf("checked", dhcpPos + offset, 20) > dhcpPos)
                {
                    bUseDhcp = false;
                }
                else
                {
                    bUseDhcp = true;
                }
            }
            else
                //should never get anything other than an exception here, 
                //since there was a succeful initial connection to a reachable http server
                throw new Exception("Error parsing for DHCP server setting information, no such variable found!");
        }

        /// <summary>
        /// Device details are limited to the firmware version here; as a side effect, the read can
        /// set the status to HttpAccessible.
        /// </summary>
        public override void GetDeviceInfo()
        {
            GetFirmwareInfo();
        }

        #region Capability

        public bool CanSwitchOnOffWirelessPower
        {
            get { return canDoWirelessPowerSwitch; }
        }

        public bool CanDoSSIDHiding
        {
            get { return canDoSSIDHiding; }
        }

        public bool CanDoWPA
        {
            get { return canDoWPA; }
        }

        public bool CanDoMACBlock
        {
            get { return canDoMACFilterBlock; }
        }

        public bool CanDoMACForward
        {
            get { return canDoMACFilterForward; }
        }

        public bool CanDoRadiusSettings
        {
            get { return canDoRadiusSettings; }
        }

        public bool CanDoReauthenticatePeriod
        {
            get { return canDo8021xReauthentication; }
        }

        /// <summary>
        /// This model is reported with a single SSID, no VLANs and no automatic channel switching,
        /// whatever the device pages show.
        /// </summary>
        public bool CanDoMultipleSsid
        {
            get { return false; }
        }

        public bool CapableOfVlan
        {
            get { return false; }
        }

        public bool CanAutoSwitchChannel
        {
            get { return false; }
        }

        /// <summary>
        /// True because the SSID and the passphrase go to different form handlers;
        /// SetWpaPskWithSSID therefore makes two posts.
        /// </summary>
        public bool SetSSIDandPSKSeparately
        {
            get { return true; }
        }

        #endregion

        #region SSID
        public string SSID
        {
            get
            {
                // Every guarded member uses the same rule: Closed throws
                // CDeviceInvalidAccessException, OffLine or OnLine throws
                // CDeviceWebAccessException, and any other status is treated as reachable over
                // HTTP.
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");
                }
                else
                {
                    // wireless.htm carries the SSID, channel, broadcast flag and radio mode, so
                    // each of those properties fetches this same page.
                    string getSSIDStr = GetMyContent("http://" + ipAddress + "/wireless.htm");
                    GetSSID(getSSIDStr);
                    return ssid;
                }
            }

            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("SSID can not be set: Device not accessible.");
                }
                string str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                GetSSID(str);
                // No post when the device already holds the value, so an unchanged SSID costs a
                // single page read.
                if (ssid.Equals(value) == false)
                {
                    // we don't need to check return value, we can always read from device for return value
                    SetSSID(value);
                }
                else
                {
                    return;
                }
                // Read-back after the post. String.Equals is ordinal and case-sensitive, so any
                // difference in the stored name makes the setter throw.
                str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                GetSSID(str);
                if (ssid.Equals(value) == false) throw new CDeviceCfgException("Could not set SSID to " + value + ", the current SSID is " + ssid);
            }
        }

        /// <summary>
        /// Posts the SSID to the WBasic form handler, with the form's page as Referer. PreparePost
        /// runs first and adds a status-page read and a one-second pause before the body is sent.
        /// </summary>
        private bool SetSSID(string id)
        {
            newSSID = id;
            HttpWebRequest NewSSIDRequest = LinkSysCreateWebRequest("http://" + ipAddress + "/WBasic.tri");
            NewSSIDRequest.Referer = "http://" + ipAddress + "/wireless.htm";
            NewSSIDRequest.Method = "POST";
            PreparePost();
            NewSSIDRequest.Credentials = netCredential;
            NewSSIDRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            NewSSIDRequest.PreAuthenticate = true;
            NewSSIDRequest.KeepAlive = true;
            NewSSIDRequest.ProtocolVersion = HttpVersion.Version11;
            NewSSIDRequest.ContentType = "application/x-www-form-urlencoded";

            RequestState rs = new RequestState();
            rs.request = NewSSIDRequest;
            processName = "Linksys WRT54G2 set SSID";
            // The SSID is appended URL-encoded. Channel and mode fields are also sent
            // with fixed values in the same WBasic post.
            postString = "submit_type=&action=apply&wsc_smode=1&channelno=11&OldWirelessMode=3&Mode=3&SSID=" + Uri.EscapeDataString(newSSID) + "&layout=en";
            // BeginGetRequestStream hands the body to generic_Callback; WaitOne blocks until the
            // callback has written it or given up.
            NewSSIDRequest.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
            allDone.WaitOne();
            // when the async call returns, it will wait manual reset to false
            allDone.Reset();
            // GetResponse completes the request and throws WebException on a failed connection or
            // an error status, so failures surface here rather than in the callback.
            HttpWebResponse response = (HttpWebResponse)NewSSIDRequest.GetResponse();
            Stream readStream = response.GetResponseStream();
            StreamReader objReader = new StreamReader(readStream);

            string dataDriverReturned = objReader.ReadToEnd();
            readStream.Close();
            objReader.Close();
            response.Close();

            // The one-second pause puts at least a second between the post and the verification
            // read that the setters make next.
            Thread.Sleep(1000);
            // Always true when no exception was thrown; the response text is read but not
            // examined.
            return (true);
        }

        #endregion

        #region Channel
        /// <summary>
        /// Returns the label array itself, so a caller writing into it changes the labels for this
        /// instance.
        /// </summary>
        public string[] SupportedChannels
        {
            get { return mySupportedChannels; }
        }

        /// <summary>
        /// Get or set the wireless frequency in MHz
        /// </summary>
        public int Frequency
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Frequency not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                    GetChannelNumber(str);   // frequency is set there too
                    // If the page has no channel tag, GetChannelNumber shows a message box and
                    // returns, and this returns the previously cached frequency, which is 0 before
                    // any successful read.
                    return frequency;
                }
            }
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Frequency can not be set: Device not accessible.");
                }
                // Converts MHz to a channel with ChannelFrequencyConverter and reuses the
                // ChannelNumber setter, so the compare, post and verify steps are the same.
                int chan = ChannelFrequencyConverter.FreqToChannelNumber(value);
                ChannelNumber = chan;
            }
        }

        public int ChannelNumber
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                    GetChannelNumber(str);
                    return channelNumber;
                }
            }
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Channel can not be set: Device not accessible.");
                }
                string str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                GetChannelNumber(str);
                // No post when the device already reports the requested channel.
                if (channelNumber != value)
                {
                    SetChannel(value);
                }
                else
                {
                    return;
                }
                str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                GetChannelNumber(str);
                // Verification read; the exception names both the requested channel and the one
                // the router reports.
                if (channelNumber != value) throw new CDeviceCfgException("Could not set channel to " + value + ", the current channel is " + channelNumber.ToString());
            }
        }

        /// <summary>
        /// Sends the channel number in the form's Freq field, so channel 6 yields
        /// "...&amp;Freq=6&amp;layout=en". The other WBasic fields carry fixed values, including
        /// channelno=11.
        /// </summary>
        private void SetChannel(int chan)
        {
            HttpWebRequest NewChanRequest = LinkSysCreateWebRequest("http://" + ipAddress + "/WBasic.tri");
            newChannel = chan;
            NewChanRequest.Referer = "http://" + ipAddress + "/wireless.htm";
            NewChanRequest.Method = "POST";

            PreparePost();
            NewChanRequest.Credentials = this.netCredential;
            NewChanRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            NewChanRequest.PreAuthenticate = true;
            NewChanRequest.KeepAlive = true;
            NewChanRequest.ProtocolVersion = HttpVersion.Version11;
            NewChanRequest.ContentType = "application/x-www-form-urlencoded";

            RequestState rs = new RequestState();
            rs.request = NewChanRequest;
            processName = "Linksys WRT54G2 set SSID";
            postString = "submit_type=&action=apply&wsc_smode=1&OldWirelessMode=3&Mode=3&channelno=11&Freq=" + newChannel.ToString() + "&layout=en";
            NewChanRequest.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
            allDone.WaitOne();
            // when the async call returns, it will wait manual reset to false
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)NewChanRequest.GetResponse();
            Stream readStream = response.GetResponseStream();
            StreamReader objReader = new StreamReader(readStream);

            string dataDriverReturned = objReader.ReadToEnd();
            readStream.Close();
            objReader.Close();
            response.Close();

            Thread.Sleep(1000);
        }
        #endregion

        #region Security
        /// <summary>
        /// Refreshes from WSecurity.htm; GetSecuritySettings decides how the selected security mode
        /// and cipher map to this value.
        /// </summary>
        public EncryptionType EncryptionState
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Encryption State: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Encryption State not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent("http://" + ipAddress + "/WSecurity.htm");
                    GetSecuritySettings(str);
                    return encryptionState;
                }
            }
        }

        public AuthenticationType AuthType
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Authentication State: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Authentication State not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent("http://" + ipAddress + "/WSecurity.htm");
                    GetSecuritySettings(str);
                    return authenticationState;
                }
            }

        }

        /// <summary>
        /// Unlike the other security getters, this one returns the cached wepKey without reading
        /// the device.
        /// </summary>
        public WEPKey WepKeyValue
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to wep keys: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Wep keys not updated: Device not accessible.");
                }
                else
                {
                    return wepKey;
                }
            }
        }

        public WPAPSKKey WpaPskKeyValue
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to WPA PSK keys: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("WPA PSK keys not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent("http://" + ipAddress + "/WSecurity.htm");
                    // GetSecuritySettings calls GetPskInfo only for WPA personal modes, so in
                    // other modes this returns the key from an earlier read, or null if none was
                    // read.
                    GetSecuritySettings(str);
                    return wpaPskKey;
                }
            }
        }
        #endregion

        #region SSIDbroadcasting
        /// <summary>
        /// If neither broadcast radio fragment is on the page, GetSSIDBroadcasting keeps the
        /// previous value, so this returns the last value read, or false before the first read.
        /// </summary>
        public bool IsSSIDBroadcasting
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");
                }
                else
                {
                    String getStatusStr = GetMyContent("http://" + ipAddress + "/wireless.htm");
                    GetSSIDBroadcasting(getStatusStr);
                    return ssidBroadcasting;
                }
            }
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting status can not be set: Device not accessible.");
                }
                string str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                GetSSIDBroadcasting(str);
                // No post when the device already matches the requested flag.
                if (ssidBroadcasting.Equals(value) == false)
                {
                    // we don't need to check return value, we can always read from device for return value
                    SetSSIDBroadcastingStatus(value);
                }
                else
                {
                    return;
                }
                str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                GetSSIDBroadcasting(str);
                // Read-back after the post; a device that kept the old flag makes the setter throw
                // CDeviceCfgException.
                if (ssidBroadcasting.Equals(value) == false) throw new CDeviceCfgException("Could not set SSID broadcasting status to " + value.ToString() + ", the current SSID broadcasting status is " + ssidBroadcasting.ToString());
            }
        }

        /// <summary>
        /// The parameter hides the status field inside this method. true is posted as wl_closed=1
        /// and false as wl_closed=0, the same mapping GetSSIDBroadcasting uses when it reads the
        /// page.
        /// </summary>
        private void SetSSIDBroadcastingStatus(bool status)
        {
            HttpWebRequest NewSSIDBCStatusRequest = LinkSysCreateWebRequest("http://" + ipAddress + "/WBasic.tri");
            NewSSIDBCStatusRequest.Referer = "http://" + ipAddress + "/wireless.htm";
            NewSSIDBCStatusRequest.Method = "POST";
            PreparePost();
            NewSSIDBCStatusRequest.Credentials = netCredential;
            NewSSIDBCStatusRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            NewSSIDBCStatusRequest.PreAuthenticate = true;
            NewSSIDBCStatusRequest.KeepAlive = true;
            NewSSIDBCStatusRequest.ProtocolVersion = HttpVersion.Version11;
            NewSSIDBCStatusRequest.ContentType = "application/x-www-form-urlencoded";


            RequestState rs = new RequestState();
            rs.request = NewSSIDBCStatusRequest;
            processName = "Linksys WRT54G2 set SSID Broadcasting";
            postString = "submit_type=&action=apply&wsc_smode=1&channelno=11&OldWirelessMode=3&Mode=3&wl_closed=" + (status ? "1" : "0") + "&layout=en";
            NewSSIDBCStatusRequest.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
            allDone.WaitOne();
            // when the async call returns, it will wait manual reset to false
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)NewSSIDBCStatusRequest.GetResponse();
            Stream readStream = response.GetResponseStream();
            StreamReader objReader = new StreamReader(readStream);

            string dataDriverReturned = objReader.ReadToEnd();
            readStream.Close();
            objReader.Close();
            response.Close();

            Thread.Sleep(1000);
        }
        #endregion

        #region 8021x
        /// <summary>
        /// use8021x is set by GetSecuritySettings when the selected mode text names a RADIUS or
        /// enterprise entry. It is cleared at the start of each parse, so a page without a
        /// SecurityMode selector yields false.
        /// </summary>
        public bool Is8021XEnabled
        {
            get
            {

                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to 8021x status: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("8021x status not updated: Device not accessible.");
                }
                else
                {
                    String getStatusStr = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
                    GetSecuritySettings(getStatusStr);
                    return use8021x;
                }
            }
        }
        #endregion

        #region WirelessPower
        /// <summary>
        /// The setter flips the radio once with FlipPowerStatus and re-reads the page; it throws
        /// CDeviceCfgException if the state still differs from the target.
        /// </summary>
        public PowerStatus WirelessPower
        {

            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                    GetWirelessPowerStatus(str);
                    return wirelessPowerStatus;
                }
            }
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");
                }
                string str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                GetWirelessPowerStatus(str);
                // Equal states need no post.
                if (wirelessPowerStatus == value)
                {
                    return;
                }
                else
                {
                    FlipPowerStatus();
                    str = GetMyContent("http://" + ipAddress + "/wireless.htm");
                    GetWirelessPowerStatus(str);
                    if (wirelessPowerStatus != value) throw new CDeviceCfgException("Error, can not set the wireless power state to " + value.ToString());
                }
            }
        }

        /// <summary>
        /// Finds the OldWirelessMode input and checks whether "value='0'" starts within the 20
        /// characters after it: if so the radio is Off, otherwise On. The tag must appear past
        /// index 0 or a generic Exception is thrown; IndexOf also throws if the 20-character window
        /// runs past the end of the page.
        /// </summary>
        public void GetWirelessPowerStatus(string str)
        {
            int start = 0;
            int end = str.Length;
            string tag = "name='OldWirelessMode'";
            int tagLength = tag.Length;
            int powerPos = str.IndexOf(tag, start, end);
            if (powerPos > 0)
            {
                int setLoc = str.IndexOf("value='0'", powerPos + tagLength, 20);
                if (setLoc > powerPos)
                {
                    wirelessPowerStatus = PowerStatus.Off;
                }
                else
                {
                    wirelessPowerStatus = PowerStatus.On;
                }
            }
            else
                throw new Exception("Error parsing for the settings for wireless enable/disable, nothing found or content has changed with firmware upgrade!");
        }

        /// <summary>
        /// Builds the post from the state cached by the last GetWirelessPowerStatus call. The
        /// WirelessPower setter reads that state immediately before calling here, once it knows the
        /// state differs from the target.
        /// </summary>
        private void FlipPowerStatus()
        {
            HttpWebRequest NewWirelessStatusRequest = LinkSysCreateWebRequest("http://" + ipAddress + "/WBasic.tri");
            NewWirelessStatusRequest.Referer = "http://" + ipAddress + "/wireless.htm";
            NewWirelessStatusRequest.Method = "POST";
            PreparePost();
            NewWirelessStatusRequest.Credentials = netCredential;
            NewWirelessStatusRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            NewWirelessStatusRequest.PreAuthenticate = true;
            NewWirelessStatusRequest.KeepAlive = true;
            NewWirelessStatusRequest.ProtocolVersion = HttpVersion.Version11;
            NewWirelessStatusRequest.ContentType = "application/x-www-form-urlencoded";

            RequestState rs = new RequestState();
            rs.request = NewWirelessStatusRequest;
            processName = "Linksys WRT54G2 set wireless power on off";
            // Mode is 0 when the cached PowerStatus casts to 0 and 3 otherwise.
            postString = "submit_type=&action=apply&wsc_smode=1&Mode=" + ((int)wirelessPowerStatus == 0 ? "0" : "3") + "&layout=en";
            NewWirelessStatusRequest.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
            allDone.WaitOne();
            // when the async call returns, it will wait manual reset to false
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)NewWirelessStatusRequest.GetResponse();
            Stream readStream = response.GetResponseStream();
            StreamReader objReader = new StreamReader(readStream);

            string dataDriverReturned = objReader.ReadToEnd();
            readStream.Close();
            objReader.Close();
            response.Close();

            Thread.Sleep(1000);
        }
        #endregion

        #region radio

        /// <summary>
        /// Common request setup: mutual authentication requested, credentials sent with the first
        /// request, a persistent connection and HTTP/1.1. Callers set the same values again, and
        /// the MAC filter posts switch to a non-persistent HTTP/1.0 connection.
        /// </summary>
        private HttpWebRequest LinkSysCreateWebRequest(string url)
        {
            HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(url);
            myRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            myRequest.PreAuthenticate = true;
            myRequest.KeepAlive = true;
            myRequest.ProtocolVersion = HttpVersion.Version11;
            return myRequest;
        }

        /// <summary>
        /// get a list of radios that an access point uses
        /// </summary>
        public ArrayList RadiosUsed
        {
            get
            {
                return myRadios;
            }
        }


        /// <summary>
        /// Reports GRadio whatever value is assigned.
        /// </summary>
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

        public ArrayList AllSsids { get { return mySSIDs; } }

        public ArrayList AllRadios { get { return myRadios; } }

        /// <summary>
        /// band is fixed at 2.4 GHz by its initializer, and nothing in this class changes it.
        /// </summary>
        public WirelessBand BandInUse { get { return band; } }

        #endregion

        #region macfilter

        /// <summary>
        /// Query if MAC filter is on
        /// </summary>
        public bool IsUsingMACFiltering
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                }
                // Each read reloads the MAC filter page, which also clears and refills macList.
                GetMACFilteringInfo();
                return useMACFiltering;
            }
        }

        public bool IsUsingMACFilterForwarding
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                }
                GetMACFilteringInfo();
                return useMACFilterForwarding;
            }
        }

        /// <summary>
        /// Posts filter off and allow/deny 0 and reads the response; a failed post throws.
        /// </summary>
        public void DisableMacFForwarding()
        {
            HttpWebRequest MacAllowAllRequest = LinkSysCreateWebRequest("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");

            MacAllowAllRequest.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
            MacAllowAllRequest.Method = "POST";
            PreparePost();
            MacAllowAllRequest.Credentials = netCredential;
            MacAllowAllRequest.ContentType = "application/x-www-form-urlencoded";

            MacAllowAllRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            MacAllowAllRequest.PreAuthenticate = true;
            MacAllowAllRequest.KeepAlive = false;
            // Unlike the WBasic and Security posts, this request drops the persistent HTTP/1.1
            // defaults from LinkSysCreateWebRequest.
            MacAllowAllRequest.ProtocolVersion = HttpVersion.Version10;

            RequestState rs = new RequestState();
            rs.request = MacAllowAllRequest;
            processName = "D-link DIR655 disable MAC filtering";
            // Turns filtering off and sets allow-deny back to 0 in one body; the local macList is
            // left as it is.
            postString = "config.mac_filter_enabled=false&config.mac_allow_deny=0&mode=0";
            MacAllowAllRequest.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
            allDone.WaitOne();
            allDone.Reset();
            // the answer is fetched and let go; a refused post throws here
            MacAllowAllRequest.GetResponse().Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Does not reload: it relies on useMACFilterForwarding and macList from the last
        /// GetMACFilteringInfo, and returns null when that read showed forwarding mode.
        /// </summary>
        public MACList BlockList
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                }

                if (useMACFilterForwarding) return null;

                return macList;
            }
        }

        /// <summary>
        /// Reloads first, then returns null only when filtering is on in blocking mode; with
        /// filtering off it returns the cleared, empty list.
        /// </summary>
        public MACList ForwardList
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                }
                GetMACFilteringInfo();

                if (!useMACFilterForwarding && useMACFiltering) return null;

                return macList;
            }
        }
        #endregion

        #region dhcp

        /// <summary>
        /// Reads the DHCP choice from basic.htm through GetDHCPSettings; a page without the Disable
        /// radio button throws a generic Exception.
        /// </summary>
        public bool IsDhcpServerOn
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to DHCP server settings: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("DHCP server settings not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent("http://" + ipAddress + "/basic.htm");
                    GetDHCPSettings(str);
                    return bUseDhcp;
                }
            }
            set
            {

            }
        }

        #endregion

        /// <summary>
        /// Run by every post method before its body is sent: a status-page read that can set
        /// HttpAccessible, a timestamp in lastLoginTime, then a one-second pause.
        /// </summary>
        private void PreparePost()
        {
            CheckDeviceHttpAccess();
            lastLoginTime = System.DateTime.Now;
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Refreshes the cached fields in bulk: SSID and channel from wireless.htm, the security
        /// state and key from WSecurity.htm, then the MAC filter state and list. It returns
        /// nothing; results are read afterwards through the properties and fields.
        /// </summary>
        public void GetWirelessParameters()
        {
            if (status == NetworkDeviceStatus.Closed)
            {
                throw new CDeviceInvalidAccessException("Invalid access to get wireless parameters: Device not opened.");
            }
            else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
            {
                throw new CDeviceWebAccessException("wireless parameters not updated: Device not accessible.");
            }

            // get basic parameters
            GetWirelessBasicPage();

            GetMACFilteringInfo();
        }

        /// <summary>
        /// Reads two pages and fills ssid, channelNumber, frequency, the security fields and, in
        /// WPA personal mode, the passphrase.
        /// </summary>
        private void GetWirelessBasicPage()
        {
            string getStr = GetMyContent("http://" + ipAddress + "/wireless.htm");
            GetSSID(getStr);
            GetChannelNumber(getStr);
            getStr = GetMyContent("http://" + ipAddress + "/WSecurity.htm");
            GetSecuritySettings(getStr);
            // For WPAPSK, GetSecuritySettings has already called GetPskInfo on this same page, so
            // this call reads the same passphrase again.
            if (authenticationState.Equals(AuthenticationType.WPAPSK))
            {
                GetPskInfo(getStr);
            }
        }

        /// <summary>
        /// get device SSID info
        /// </summary>
        /// <param name="str"></param>
        private void GetSSID(string str)
        {
            int start = 0;
            int end = str.Length;
            bool bFound = false;
            // The SSID input is located by its validation fragment, and its value attribute is
            // searched for in a fixed-size window right after it.
            string tag = "valid_name(this,'SSID',this.defaultValue) maxLength=32";
            int tagLength = tag.Length;
            int matchMax = end - start;
            int ssidLoc = str.IndexOf(tag, start, matchMax);
            if (ssidLoc > 0)
            {
                // Takes the 50 characters after the tag; Substring throws if fewer remain, and a
                // name whose closing quote falls outside this window is reported as not found.
                string ssidStr = str.Substring(ssidLoc + tagLength, 50);
                int valueLoc = ssidStr.IndexOf("value='");
                if (valueLoc >= 0)
                {
                    // The value begins at valueLoc + 7, and the closing quote is searched for from
                    // one character into it. Example: if the window holds " value='home' …",
                    // valueLoc is 1, the value starts at 8, the quote is at 12, and the length 12
                    // − 1 − 7 gives "home".
                    int valueEnd = ssidStr.IndexOf("'", valueLoc + 8);
                    if (valueEnd > valueLoc)
                    {
                        ssid = ssidStr.Substring(valueLoc + 7, valueEnd - valueLoc - 7);
                        bFound = true;
                    }
                }
            }
            // Any miss along the way, at the tag, the value attribute or the closing quote, ends
            // in the same exception, and ssid keeps its earlier value.
            if (bFound == false) throw new CDeviceCfgException("problem in searching for wireless ESSID");
        }

        /// <summary>
        /// Compares against two exact radio-button fragments: the checked value=1 button means
        /// broadcasting and the checked value=0 button means hidden. A fragment must start past
        /// index 0 to count; when neither matches, ssidBroadcasting keeps its previous value and no
        /// error is raised.
        /// </summary>
        private void GetSSIDBroadcasting(string str)
        {
            int start = 0;
            int end = str.Length;
            int matchMax = end - start;
            string OnTag = "CHECKED value=1 name=wl_closed";
            string OffTag = "value=0 CHECKED name=wl_closed";
            if (str.IndexOf(OnTag, start, matchMax) > 0)
            {
                ssidBroadcasting = true;
            }
            else if (str.IndexOf(OffTag, start, matchMax) > 0)
            {
                ssidBroadcasting = false;
            }
            // else.... Don't know about this machine!
        }

        private void GetChannelNumber(string str)
        {
            int start = 0;
            int end = str.Length;

            string ChanInfo = "name='channel' value='";
            // The value must close within 6 characters of its start, so values of up to five
            // characters are accepted; for example "name='channel' value='6'" yields 6, and
            // int.Parse throws FormatException on non-digits.
            int chanfoLoc = str.IndexOf(ChanInfo, start, end);
            if (chanfoLoc > 0)
            {
                int chanInfoEnd = str.IndexOf("'", chanfoLoc + ChanInfo.Length, 6);
                if (chanInfoEnd > chanfoLoc)
                {
                    channelNumber = int.Parse(str.Substring(chanfoLoc + ChanInfo.Length, chanInfoEnd - chanfoLoc - ChanInfo.Length));
                }
                else
                    throw new CDeviceCfgException("wrong searching pattern in finding channel number");
            }
            else
            {
                // A missing tag is not treated as an error: a modal message box is shown on the
                // calling thread, and channelNumber and frequency keep their previous values.
                MessageBox.Show("Did not find auto channel setting information on Linksys WRT54G2!", "Alert", MessageBoxButtons.OK);
                return;
            }
            // Channel 0 leaves frequency as it was.
            if (channelNumber != 0)
            {
                frequency = ChannelFrequencyConverter.ChannelToFreqMHz(channelNumber);
            }
        }

        /// <summary>
        /// Parses WSecurity.htm into authenticationState and encryptionState in three passes: the
        /// selected SecurityMode option, then the selected CipherType option, then a rule that
        /// combines them. It ends by reading the passphrase for WPA personal modes.
        /// </summary>
        private void GetSecuritySettings(string str)
        {
            int start = 0;
            int end = str.Length;
            int matchMax = end - start;
            bool wepEnabled, wpapskEnabled;
            String securityMode = String.Empty;
            // The flags are cleared first so each parse starts fresh; use8021x is a field, so the
            // result stays available to Is8021XEnabled.
            wepEnabled = wpapskEnabled = use8021x = false;

            int SecModeLoc = str.IndexOf("name=SecurityMode>", start, matchMax);
            int currentMode = -1;
            if (SecModeLoc > 0)
            {
                // The selected option must begin within 700 characters of the selector, and the 30
                // characters after it are kept as the mode text.
                currentMode = str.IndexOf("selected>\"+", SecModeLoc, 700);
            }
            if (currentMode > SecModeLoc)
            {
                securityMode = str.Substring(currentMode + "selected>\"+".Length, 30);
                if (securityMode.IndexOf("wlansec.wep", 0) > -1)
                    wepEnabled = true;
                else if ((securityMode.IndexOf("wlansec.wpapersharekey", 0) > -1) || (securityMode.IndexOf("wlansec.wpa2personal", 0) > -1))
                    wpapskEnabled = true;
                else if ((securityMode.IndexOf("wlansec.wparadius", 0) > -1) || (securityMode.IndexOf("wlansec.wpa2enterprise", 0) > -1) || (securityMode.IndexOf("wlansec.radius", 0) > -1))
                    use8021x = true;

            }
            // Open and WEP states are set here, and the Contains checks below cover the WPA and
            // RADIUS states. When no selected mode is found, this sets OpenSystem with
            // NoEncryption, although the cipher pass can still change the encryption.
            if ((wepEnabled == false) && (use8021x == false) && (wpapskEnabled == false))
            {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.NoEncryption;
            }
            else if ((wepEnabled == true) && (use8021x == false) && (wpapskEnabled == false))
            {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.WEP40or128;
            }
            if (securityMode.Contains("wlansec.wpapersharekey"))
            {
                authenticationState = AuthenticationType.WPAPSK;
                encryptionState = EncryptionType.TKIPOnly;
            }
            else if (securityMode.Contains("wlansec.wpa2personal"))
            {
                authenticationState = AuthenticationType.WPA2PSK;
                encryptionState = EncryptionType.AESCCMP;
            }
            else if (securityMode.Contains("wlansec.wparadius"))
            {
                authenticationState = AuthenticationType.WPA;
                encryptionState = EncryptionType.TKIPOnly;
            }
            else if (securityMode.Contains("wlansec.wpa2enterprise"))
            {
                authenticationState = AuthenticationType.WPA2;
                encryptionState = EncryptionType.AESCCMP;
            }
            else if (securityMode.Contains("wlansec.radius"))
            {
                // RADIUS-only mode sets OneX and leaves encryptionState as an earlier parse left
                // it, because neither open branch above ran.
                authenticationState = AuthenticationType.OneX;
            }
            // search for cipher mode
            SecModeLoc = str.IndexOf("SELECT name=CipherType", start, matchMax);
            string cipher = String.Empty;
            if (SecModeLoc > 0)
            {
                int offset = "SELECT name=CipherType".Length;
                // The cipher text is the span between the CipherType selector and the next
                // </SELECT>, which must start within 200 characters. value=1 selected maps to
                // AESCCMP, value=2 selected to TKIPOrAESCCMP, and any other selection keeps the
                // mode-based value.
                int currentCipher = str.IndexOf("</SELECT>", SecModeLoc + offset, 200);
                if (currentCipher > SecModeLoc)
                {
                    cipher = str.Substring(SecModeLoc + offset, currentCipher - SecModeLoc - offset);

                    if (cipher.Contains("value=1 selected"))
                    {
                        encryptionState = EncryptionType.AESCCMP;
                    }
                    else if (cipher.Contains("value=2 selected"))
                    {
                        encryptionState = EncryptionType.TKIPOrAESCCMP;
                    }
                }
            }
            // Example: mode text with wlansec.wpa2personal and cipher value=2 gives WPA2PSK with
            // AESCCMP, then TKIPOrAESCCMP, and this rule turns it into WPAPSKorWPA2PSK;
            // wpapersharekey with value=2 stays WPAPSK.
            if ((authenticationState == AuthenticationType.WPA2PSK) && (encryptionState == EncryptionType.TKIPOrAESCCMP))
            {
                authenticationState = AuthenticationType.WPAPSKorWPA2PSK;
            }


            // Only personal modes read the passphrase, and GetPskInfo throws if the field is
            // missing from the page.
            if ((authenticationState == AuthenticationType.WPA2PSK) || (authenticationState == AuthenticationType.WPAPSK) || (authenticationState == AuthenticationType.WPAPSKorWPA2PSK))
            {
                GetPskInfo(str);
            }
        }

        private void GetPskInfo(string str)
        {
            int start = 0;
            int end = str.Length;
            int matchMax = end - start;
            string tagPsk = "name=PassPhrase value='";
            int keyLoc = str.IndexOf(tagPsk, start, matchMax);
            if (keyLoc > 0)
            {
                int offset = "name=PassPhrase value='".Length;
                // The closing quote must start within 67 characters of the value, so passphrases
                // of up to 66 characters are read, which covers the 63-character WPA passphrase
                // limit and a 64-digit hex key.
                int keyLocEnd = str.IndexOf("'", keyLoc + offset, 67);
                if (keyLocEnd > keyLoc)
                {
                    string keyStr = str.Substring(keyLoc + offset, keyLocEnd - keyLoc - offset);
                    if (wpaPskKey == null) wpaPskKey = new WPAPSKKey();
                    wpaPskKey.PSKKey = keyStr;
                }
                else
                    throw new CDeviceCfgException("Incorrect searching for PSK key level 2");
            }
            else
                throw new CDeviceCfgException("Incorrect searching for PSK key  level 1");
        }

        /// <summary>
        /// Reloads the filter state from the MAC filter page. The list is emptied first and
        /// refilled only when filtering is on, so with filtering off callers see an empty list.
        /// </summary>
        private void GetMACFilteringInfo()
        {
            if (macList == null)
            {
                macList = new MACList(MAXMACADDRESSES);
            }
            else
            {
                macList.Clear();
            }
            string str = GetMyContent("http://" + ipAddress + "/sdfads.asp");
            GetMACFilterStatus(str);
            if (useMACFiltering) GetMACList(str);
        }

        /// <summary>
        /// Reads the mac_filter_enabled input: value="false" within 100 characters means filtering
        /// and forwarding are both off, and otherwise value="true" must be there or it throws. The
        /// mac_allow_deny input after it then sets the mode: value="0" means forwarding, value="1"
        /// means blocking, and anything else throws.
        /// </summary>
        private void GetMACFilterStatus(string str)
        {
            int start = 0;
            int end = str.Length;
            int matchMax = end - start;
            int mfg = str.IndexOf("id=\"mac_filter_enabled\"", start, matchMax);
            if (mfg > -1)
            {

                //if filtering/forwarding f/c labelled off, filtering is disabled
                int mfFalse = str.IndexOf("value=\"false\"", mfg, 100);
                if (mfFalse > mfg)
                {
                    // mac filter is off
                    useMACFiltering = false;
                    useMACFilterForwarding = false;
                }
                else
                {
                    //if not labelled false, it must be labelled true, unless a search error, or the device 
                    int mfStatus = str.IndexOf("value=\"true\"", mfg, 100);
                    if (mfStatus > mfg)
                    {
                        useMACFiltering = true;
                    }
                    else
                        throw new CDeviceCfgException("Incorrect searching MAC filtering not enable nor disabled!");

                    //here we look for "mac_allow_deny" startng from the "mac_filter_enable"
                    int mfMode = str.IndexOf("id=\"mac_allow_deny\"", mfStatus, matchMax - mfStatus);
                    // If no mac_allow_deny input follows, useMACFilterForwarding keeps its
                    // previous value.
                    if (mfMode > mfStatus)
                    {
                        //if it says f(orwarding) it is in state 0
                        int mfAllowF = str.IndexOf("value=\"0\"", mfMode, 100);
                        if (mfAllowF > mfMode)
                        {
                            useMACFilterForwarding = true;
                        }
                        else if (str.IndexOf("value=\"1\"", mfMode, 100) > mfMode)
                        {
                            useMACFilterForwarding = false;
                        }
                        else
                            throw new CDeviceCfgException("Incorrect searching for mac filtering status");
                    }
                }
            }
            else
                throw new CDeviceCfgException("could not find related information for mac filtering status");
        }

        /// <summary>
        /// Walks rule slots in page order. For each enabled_i input found, the search start moves
        /// to it; if value="true" follows within 80 characters, the rule's mac_addr value is taken
        /// as the next 17 characters, the length of a colon-separated address such as
        /// 00:11:22:33:44:55. Disabled or missing rules are skipped, and an enabled rule without
        /// its address throws.
        /// </summary>
        private void GetMACList(string str)
        {
            int start = 0;
            int end = str.Length;
            string macFilterOn = "id=\"enabled_";
            string matchAddr = "name=\"config.mac_filter_rules[";
            //address is not delimited by ""
            string findValue = "].mac_addr\" value=\"";
            macList.Clear();
            // Slots 0 to 23, the same 24 rule slots that UpdateMACForwardListOnDevice fills.
            for (int i = 0; i <= 23; i++)
            {
                int off = str.IndexOf(macFilterOn + i.ToString(), start, end - start);
                if (off > 0)
                {
                    start = off;
                    int ost = str.IndexOf("value=\"true\"", off, 80);
                    if (ost > 0)
                    {
                        string maddrhr = matchAddr + i.ToString() + findValue;
                        int offset = maddrhr.Length;
                        int matchAddrLoc = str.IndexOf(maddrhr, start, end - start);
                        if (matchAddrLoc > start)
                        {
                            string myAddress = str.Substring(matchAddrLoc + offset, 17);
                            macList.Add(new MACAddress(myAddress));
                        }
                        else throw new CDeviceCfgException("Could not find the expected MAC address!");
                    }
                }
            }
        }

        public void UseRadio(IRadio radio)
        {
        }

        public void RemoveRadio(IRadio radio)
        {
        }

        /// <summary>
        /// Returns true at once when already open with no encryption; otherwise it posts
        /// SecurityMode=0 and returns whether a fresh read shows OpenSystem with NoEncryption. A
        /// failed post throws instead of returning false.
        /// </summary>
        public bool SetNoEncryption()
        {
            // check if setting is desired
            string str = GetMyContent("http://" + ipAddress + "/WSecurity.htm");
            GetSecuritySettings(str);
            if (authenticationState.Equals(AuthenticationType.OpenSystem) && encryptionState.Equals(EncryptionType.NoEncryption)) return true;
            OpenNoEncryption();
            str = GetMyContent("http://" + ipAddress + "/WSecurity.htm");
            GetSecuritySettings(str);
            if (!authenticationState.Equals(AuthenticationType.OpenSystem) || !encryptionState.Equals(EncryptionType.NoEncryption)) return false;
            return true;

        }

        /// <summary>
        /// Posts only SecurityMode=0 to the security form handler; no other field on that page is
        /// sent.
        /// </summary>
        private void OpenNoEncryption()
        {
            HttpWebRequest NoEncrypRequest = LinkSysCreateWebRequest("http://" + ipAddress + "/Security.tri");
            NoEncrypRequest.Referer = "http://" + ipAddress + "/WSecurity.htm";
            NoEncrypRequest.Method = "POST";
            PreparePost();
            NoEncrypRequest.Credentials = netCredential;
            NoEncrypRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            NoEncrypRequest.PreAuthenticate = true;
            NoEncrypRequest.KeepAlive = true;
            NoEncrypRequest.ProtocolVersion = HttpVersion.Version11;
            NoEncrypRequest.ContentType = "application/x-www-form-urlencoded";

            RequestState rs = new RequestState();
            rs.request = NoEncrypRequest;
            processName = "Linksys WRT54G2 set wireless open and no encryption";
            postString = "SecurityMode=0&layout=en";
            NoEncrypRequest.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
            allDone.WaitOne();
            // when the async call returns, it will wait manual reset to false
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)NoEncrypRequest.GetResponse();
            Stream readStream = response.GetResponseStream();
            StreamReader objReader = new StreamReader(readStream);

            string dataDriverReturned = objReader.ReadToEnd();
            readStream.Close();
            objReader.Close();
            response.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Makes two posts in turn. SetSSID returns true whenever it does not throw, so the
        /// passphrase post always follows, and the SSID is not read back here as it is in the SSID
        /// setter.
        /// </summary>
        public bool SetWpaPskWithSSID(string ssid, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            if (SetSSID(ssid))
            {
                return (SetWpaPsk(psk, psk_mode, cipher));
            }
            else
            {
                return (false);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once the request stream is ready. It writes the shared
        /// postString field as ASCII and then signals allDone, also when the router cannot be
        /// reached. The calling method is blocked on
        /// allDone.WaitOne() until then, so postString must be assigned before
        /// BeginGetRequestStream and must not change until the wait returns. Only one post can be
        /// in flight per instance.
        /// </summary>
        private void generic_Callback(IAsyncResult asynchronousResult)
        {
            RequestState rs = (RequestState)asynchronousResult.AsyncState;
            HttpWebRequest PostRequest = rs.request;
            try
            {
                Stream postStream = PostRequest.EndGetRequestStream(asynchronousResult);
                // get the POST command going to the router
                ASCIIEncoding encod = new ASCIIEncoding();
                byte[] byte1 = encod.GetBytes(postString);
                // ASCIIEncoding gives one byte per character and replaces non-ASCII characters
                // with '?', so postString.Length equals the byte count; the escaped SSID and
                // passphrase are already ASCII.
                postStream.Write(byte1, 0, postString.Length);
                postStream.Close();
            }
            catch (WebException)
            {
                // the router could not be reached: the caller's GetResponse throws the same failure
            }
            finally
            {
                // Signal the task complete
                allDone.Set();
            }
        }

        /// <summary>
        /// Set the WPA personal key and cipher
        /// </summary>
        /// <param name="psk">the password string</param>
        /// <param name="psk_mode"></param>
        /// <param name="cipher"></param>
        /// <returns></returns>
        public bool SetWpaPsk(WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            string str = GetMyContent("http://" + ipAddress + "/WSecurity.htm");
            GetSecuritySettings(str);
            //already in same mode, do nothing
            if (authenticationState.Equals(AuthenticationType.WPAPSKorWPA2PSK)
                && wpaPskKey.Equals(psk))
            {
                return true;
            }
            else
            {
                //configure router setting to match
                newPskKey = psk;
                newCipherMode = cipher;
                newPskMode = psk_mode;

                SetPSK();
            }
            //sanity check, did the PSK mode change and psk key we planned to use go into effect?
            str = GetMyContent("http://" + ipAddress + "/WSecurity.htm");
            GetSecuritySettings(str);
            // Success needs the converter name of the read-back authentication state to equal the
            // converter name of the requested PSK mode, and the read-back passphrase to match the
            // requested one.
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
        /// Sends the staged passphrase and cipher to the security form handler; newPskKey must be
        /// assigned before the call, because the body reads its PSKKey.
        /// </summary>
        private void SetPSK()
        {
            HttpWebRequest NewPskRequest = LinkSysCreateWebRequest("http://" + ipAddress + "/Security.tri");
            NewPskRequest.Referer = "http://" + ipAddress + "/WSecurity.htm";
            NewPskRequest.Method = "POST";
            PreparePost();
            NewPskRequest.Credentials = netCredential;
            NewPskRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            NewPskRequest.PreAuthenticate = true;
            NewPskRequest.KeepAlive = true;
            NewPskRequest.ProtocolVersion = HttpVersion.Version11;
            NewPskRequest.ContentType = "application/x-www-form-urlencoded";

            RequestState rs = new RequestState();
            rs.request = NewPskRequest;
            processName = "Linksys WRT54G2 set WPA PSK";
            // SecurityMode=3 selects the personal WPA mode on this page. CipherType is 2 for
            // AESandTKIP and 1 for any other CipherMode. newPskMode is stored by SetWpaPsk but not
            // used in this post. The passphrase is appended URL-encoded.
            postString = "SecurityMode=3&CipherType=" + (newCipherMode == CipherMode.AESandTKIP ? "2" : "1") + "&PassPhrase=" + Uri.EscapeDataString(newPskKey.PSKKey) + "&GkuInterval=3600&layout=en";
            NewPskRequest.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
            allDone.WaitOne();
            // when the async call returns, it will wait manual reset to false
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)NewPskRequest.GetResponse();
            Stream readStream = response.GetResponseStream();
            StreamReader objReader = new StreamReader(readStream);

            string dataDriverReturned = objReader.ReadToEnd();
            readStream.Close();
            objReader.Close();
            response.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Changes only the local list, which is read from the device only while it is empty, so
        /// additions not yet posted are kept. Nothing reaches the router until
        /// UpdateMacFilterForwarding posts it. Returns true when the address is
        /// already present, and false only when the list is at maxCount.
        /// </summary>
        public bool AddMacFilterForwardToList(MACAddress macAddress)
        {
            // If filtering is off on the device, the reload leaves the list empty and the new
            // address becomes its first entry.
            if (macList.count == 0) GetMACFilteringInfo();
            if (macList.Contains(macAddress))
            {
                return true;
            }
            else
            {
                if (macList.count == macList.maxCount)
                {
                    return false;
                }
                macList.Add(macAddress);
                return true;
            }


        }

        /// <summary>
        /// Checks the device status and sends the whole local list, switching filtering on in
        /// forwarding mode. Unlike the property setters, nothing is read back afterwards.
        /// </summary>
        public void UpdateMacFilterForwarding()
        {
            if (status == NetworkDeviceStatus.Closed)
            {
                throw new CDeviceInvalidAccessException("Invalid access to set MAC filters: Device not opened.");
            }
            else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
            {
                throw new CDeviceWebAccessException("MAC filter settings can not be changed: Device not accessible.");
            }
            if (macList == null) throw new CDeviceCfgException("MAC List not created, how can this happen?");
            UpdateMACForwardListOnDevice();
        }

        private void UpdateMACForwardListOnDevice()
        {
            //the MAC filtering list is set by posting the complete state of all filtering rules,
            //so every entry of the current list is posted and the remaining rule slots are posted blank
            HttpWebRequest NewMacFRequest = LinkSysCreateWebRequest("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");

            NewMacFRequest.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
            NewMacFRequest.Method = "POST";
            PreparePost();
            NewMacFRequest.Credentials = netCredential;
            NewMacFRequest.ContentType = "application/x-www-form-urlencoded";

            NewMacFRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            NewMacFRequest.PreAuthenticate = true;
            NewMacFRequest.KeepAlive = false;
            NewMacFRequest.ProtocolVersion = HttpVersion.Version10;

            RequestState rs = new RequestState();
            rs.request = NewMacFRequest;

            // Header fields: filtering enabled, allow-deny 0 (the value GetMACFilterStatus reads
            // as forwarding) and mode=1.
            string post = "config.mac_filter_enabled=true&config.mac_allow_deny=0&mode=1";

            //post one rule for each MAC on the list
            int i = 0;
            for (; i < macList.count; i++)
            {
                MACAddress mac = (MACAddress)macList[i];
                // The colon form must split into six parts. Example: 00:11:22:33:44:55 in slot 0
                // adds config.mac_filter_rules%5B0%5D.used=1, .enabled=true and
                // .mac_addr=00%3A11%3A22%3A33%3A44%3A55, where %5B, %5D and %3A are the URL
                // escapes for '[', ']' and ':'.
                string[] temp = mac.ToStringWithFiveColons().Split(':');
                post = post + "&config.mac_filter_rules%5B" + i.ToString() + "%5D.used=1&config.mac_filter_rules%5B" + i.ToString() + "%5D.enabled=true&config.mac_filter_rules%5B" + i.ToString() + "%5D.mac_addr=" + temp[0] + "%3A" + temp[1] + "%3A" + temp[2] + "%3A" + temp[3] + "%3A" + temp[4] + "%3A" + temp[5];
            }
            //IF THERE ARE UNUSED OR EX-USED ENTRIES ON THE LIST NOW OR FROM A PREVIOUS
            //POST WITH MORE MACS THEN THERE ARE NOW, THEN POST A BLANK MAC FOR EACH OTHER UNUSED MAC SPOT
            //THE COUNTER WILL BE WHERE WE LEFT OFF
            for (; i < 24; i++)
            {
                post = post + "&config.mac_filter_rules%5B" + i.ToString() + "%5D.used=0&config.mac_filter_rules%5B" + i.ToString() + "%5D.enabled=false&config.mac_filter_rules%5B" + i.ToString() + "%5D.mac_addr=";
            }
            // The body is built in a local string and copied into postString only here, just
            // before the asynchronous write reads it.
            postString = post;
            processName = "Update MAC Filtering list on Linksys WRT54G2";
            NewMacFRequest.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
            allDone.WaitOne();
            // when the async call returns, it will wait manual reset to false
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)NewMacFRequest.GetResponse();
            Stream readStream = response.GetResponseStream();
            StreamReader objReader = new StreamReader(readStream);

            string dataDriverReturned = objReader.ReadToEnd();
            readStream.Close();
            objReader.Close();
            response.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Edits only the local list and returns true in every case, whether or not the address was
        /// present; the device changes only when UpdateMacFilterForwarding runs.
        /// </summary>
        public bool DropMacFilterForwardFromList(MACAddress macAddress)
        {
            if (macList.count == 0) return true;
            if (!macList.Contains(macAddress))
            {
                return true;
            }
            macList.Delete(macAddress);
            return true;
        }

        /// <summary>
        /// The router exposes one BSS, represented by this instance.
        /// </summary>
        public IApBss GetTheOnlyBss()
        {
            return this;
        }

        /// <summary>
        /// Refreshes the basic page first, so the comparison uses the device's current SSID.
        /// String.CompareTo is culture-sensitive, and a name that does not match returns null.
        /// </summary>
        public IApBss GetBssBySsid(string ssid)
        {
            GetWirelessBasicPage();
            if (ssid.CompareTo(this.ssid) == 0)
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        public void AddApBss(IApBss bss)
        {
        }

        public void RemoveBssByName(string ssid)
        {
        }

        /// <summary>
        /// get all the associated STAs with a specified Bss
        /// </summary>
        public ArrayList GetAssociationMacAddresses()
        {
            // The association list is built from the DHCP lease table page, and each lease row
            // becomes one entry.
            string str = GetMyContent("http://" + ipAddress + "/DHCPTable.htm");
            int end = str.Length;
            int start = 0;

            if (myAssociatedStas == null)
            {
                myAssociatedStas = new ArrayList();
            }
            else if (myAssociatedStas.Count > 0)
            {
                myAssociatedStas.Clear();
            }

            int next = 0;
            const string DH_SEARCH = "onClick=DHCPAct(this.form)>";
            const string DH_SEARCH_END = "<TR align=middle";
            // The table body is the text between the DHCPAct button markup and the next row that
            // starts with <TR align=middle; a missing end marker throws.
            next = str.IndexOf(DH_SEARCH, start, end - start);
            int strLength = DH_SEARCH.Length;
            int last = str.IndexOf(DH_SEARCH_END, next + strLength, end - next - strLength);
            if (last < next) throw new Exception("no matching \");\" for association info");
            string assoc = str.Substring(next + strLength, last - next - strLength);
            int strLoc = assoc.Length;
            // Each row is read as five <td> cells in order: host name, IP, MAC, expiry and type.
            // Only the IP and MAC are kept, and the SSID comes from the cached ssid field, which
            // is not refreshed here.
            int current = assoc.IndexOf("<td>", 0, strLoc);
            while (current > 0)
            {
                int getClient = assoc.IndexOf("</td>", current, strLoc - current);
                string hostName = assoc.Substring(current + 4, getClient - current - 4);

                current = assoc.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
                getClient = assoc.IndexOf("</td>", current, strLoc - current);
                string ip = assoc.Substring(current + 4, getClient - current - 4);

                current = assoc.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
                getClient = assoc.IndexOf("</td>", current, strLoc - current);
                string client = assoc.Substring(current + 4, getClient - current - 4);

                current = assoc.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
                getClient = assoc.IndexOf("</td>", current, strLoc - current);
                string exp = assoc.Substring(current + 4, getClient - current - 4);

                current = assoc.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
                getClient = assoc.IndexOf("</td>", current, strLoc - current);
                string type = assoc.Substring(current + 4, getClient - current - 4);

                AssociationInformation assocInfo = new AssociationInformation();
                assocInfo.IP = ip;
                assocInfo.MAC = new MACAddress(client);
                assocInfo.SSID = ssid;
                myAssociatedStas.Add(assocInfo);
                // The loop ends when no further cell opens after the fifth cell of a row.
                current = assoc.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
            }
            return myAssociatedStas;
        }

        /// <summary>
        /// Parses the same lease table as GetAssociationMacAddresses, but keeps host name, IP and
        /// MAC text for each row in a MacIPAddressPair, with the MAC left as a raw string.
        /// </summary>
        public ArrayList GetDhcpClients()
        {
            string str = GetMyContent("http://" + ipAddress + "/DHCPTable.htm");
            int end = str.Length;
            int start = 0;
            string hostName = String.Empty;

            if (myDhcpClients == null)
            {
                myDhcpClients = new ArrayList();
            }
            else if (myDhcpClients.Count > 0)
            {
                myDhcpClients.Clear();
            }

            int next = 0;
            const string DH_SEARCH = "onClick=DHCPAct(this.form)>";
            const string DH_SEARCH_END = "<TR align=middle";
            next = str.IndexOf(DH_SEARCH, start, end - start);
            int strLength = DH_SEARCH.Length;
            int last = str.IndexOf(DH_SEARCH_END, next + strLength, end - next - strLength);
            if (last < next) throw new Exception("no matching \");\" for association info");
            string dhcp = str.Substring(next + strLength, last - next - strLength);
            int strLoc = dhcp.Length;
            int current = dhcp.IndexOf("<td>", 0, strLoc);
            while (current > 0)
            {
                int getClient = dhcp.IndexOf("</td>", current, strLoc - current);
                hostName = dhcp.Substring(current + 4, getClient - current - 4);

                current = dhcp.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
                getClient = dhcp.IndexOf("</td>", current, strLoc - current);
                string ip = dhcp.Substring(current + 4, getClient - current - 4);

                current = dhcp.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
                getClient = dhcp.IndexOf("</td>", current, strLoc - current);
                string mac = dhcp.Substring(current + 4, getClient - current - 4);

                current = dhcp.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
                getClient = dhcp.IndexOf("</td>", current, strLoc - current);
                string exp = dhcp.Substring(current + 4, getClient - current - 4);

                current = dhcp.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
                getClient = dhcp.IndexOf("</td>", current, strLoc - current);
                string type = dhcp.Substring(current + 4, getClient - current - 4);

                MacIPAddressPair dhcpInfo = new MacIPAddressPair();
                dhcpInfo.HostName = hostName;
                dhcpInfo.IpAddress = ip;
                dhcpInfo.MacAddress = mac;
                myDhcpClients.Add(dhcpInfo);

                current = dhcp.IndexOf("<td>", getClient + 5, strLoc - getClient - 5);
            }
            return myDhcpClients;
        }
    }
}
