/*
 * Drives a Linksys WRT300N router through its web admin pages. It reads settings by fetching pages
 * over HTTP with the stored credential and scraping values out of the returned HTML and
 * JavaScript, and it changes settings by posting form fields. Most properties check the device
 * status first, fetch the page fresh, and run a private parser that writes into fields such as
 * ssid, channelNumber or encryptionState, which the property then returns. Setters read the
 * current value, post only if it differs, then re-read and throw CDeviceCfgException if the device
 * still disagrees. Each post runs PreparePost, writes the body from the shared postString field in
 * generic_Callback, waits on allDone, blocks on GetResponse and pauses one second, so one instance
 * must not run two operations at once.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace WirelessNetworks
{
    /// <summary>
    /// One object stands for the router, its single BSS and its radio at once: GetTheOnlyBss and
    /// GetBssBySsid hand back this instance, and the BSS and radio add/remove members do nothing.
    /// </summary>
    public class LinksysWRT300N : CNetworkDeviceExclusive, IAccessPoint, IApBss, IRadio, IMacFilter, IAssociation, ISetByWireless, IDhcpServer
    {
        /// <summary>
        /// Capacity used only when GetMACFilteringInfo has to build a new MACList. The initializer
        /// below builds macList with 24 slots instead, matching the 24 rule slots (0 to 23) that
        /// GetMACList scans and UpdateMACForwardListOnDevice writes.
        /// </summary>
        private const int MAXMACADDRESSES = 50;
        /// <summary>
        /// Written only by GetSecuritySettings, together with authenticationState, so it reflects
        /// whichever security page was parsed last.
        /// </summary>
        private EncryptionType encryptionState;
        private WirelessBand band = WirelessBand.Band2GHz;
        private int[] macTable = new int[MAXMACADDRESSES];
        private string[] macAddressTable = new string[MAXMACADDRESSES];
        private int maxNumberOfAddresses = 50;
        /// <summary>
        /// Both values are filled by GetChannelNumber. frequency is recomputed only for a non-zero
        /// channel, so after the page reports channel 0 (auto) it keeps its earlier value.
        /// </summary>
        private int frequency;
        private int channelNumber;
        /// <summary>
        /// Staging value that SetChannel stores before building its post body.
        /// </summary>
        private int newChannel;
        private WEPKey wepKey;
        private WPAPSKKey wpaPskKey;
        /// <summary>
        /// Together with newPskMode and newCipherMode, staged by SetWpaPsk for SetPSK, which takes
        /// no arguments and reads these fields.
        /// </summary>
        private WPAPSKKey newPskKey;
        private bool useMACFiltering = false;
        private bool useMACFilterForwarding = false;
        private bool canDoWirelessPowerSwitch = false;
        private bool canDoMACFilterBlock = true;
        private bool canDoMACFilterForward = true;
        /// <summary>
        /// Stays Unknown until GetRadioPower finds wl_net_mode on the page; a page without it
        /// leaves the previous value in place.
        /// </summary>
        private PowerStatus wirelessPowerStatus = PowerStatus.Unknown;
        private bool canDoSSIDHiding = true;
        private bool canDoRadiusSettings = true;
        private bool canDo8021xReauthentication = false;
        private bool canDoWPA = true;
        /// <summary>
        /// Changed only when GetSSIDBroadcasting finds one of the two checked wl_closed radios;
        /// otherwise the earlier value stays.
        /// </summary>
        private bool ssidBroadcasting = false;
        private bool use8021x = false;
        /// <summary>
        /// Set to true by GetChannelNumber when the page reports channel 0, which SetChannel also
        /// uses to request automatic selection.
        /// </summary>
        private bool useChannelAutoSelect = false;
        private AuthenticationType authenticationState;
        private ArrayList mySSIDs;
        private ArrayList myRadios;
        private ArrayList myRadiusServers;
        private ArrayList myAssociatedStas;
        /// <summary>
        /// Created on first use and cleared on every refresh by GetDhcpClients. myAssociatedStas is
        /// handled the same way by GetAssociationMacAddresses, so a caller holding an earlier
        /// returned list sees it overwritten by the next call.
        /// </summary>
        private ArrayList myDhcpClients;
        /// <summary>
        /// Result of GetDHCPSettings: true when the init script selects the DHCP option, false for
        /// static.
        /// </summary>
        private bool bUseDhcp;

        /// <summary>
        /// Last SSID parsed from the basic wireless page. GetAssociationMacAddresses stamps this
        /// cached value onto every association without re-reading it.
        /// </summary>
        private string ssid;
        private string newSSID;
        private PSKMode newPskMode;
        private CipherMode newCipherMode;
        /// <summary>
        /// Public label naming the post most recently started; each post method assigns it just
        /// before sending.
        /// </summary>
        public string processName;
        /// <summary>
        /// Body of the post in progress. Each setter writes it just before BeginGetRequestStream,
        /// and generic_Callback reads it on another thread, so a second post started before the
        /// first finishes would overwrite it.
        /// </summary>
        private string postString;
        /// <summary>
        /// Shared between the device readers, which clear and reload it, and the local add/drop
        /// methods, which edit it until UpdateMacFilterForwarding posts it.
        /// </summary>
        private MACList macList = new MACList(24);
        /// <summary>
        /// Stamped by PreparePost each time a post is prepared.
        /// </summary>
        private DateTime lastLoginTime = DateTime.MinValue;
        private double LOGINEXPIRETIMEPERIODINSECONDS = 60.0;
        /// <summary>
        /// Index 0 is "auto" and index n is channel n, so 12 entries cover auto plus channels 1 to
        /// 11, spaced 5 MHz apart from 2412 MHz.
        /// </summary>
        private string[] mySupportedChannels = { "auto", "Channel 1 (2412 MHz)", "Channel 2 (2417 MHz)", "Channel 3 (2422 MHz)", "Channel 4 (2427 MHz)", 
                                                    "Channel 5 (2432 MHz)", "Channel 6 (2437 MHz)", "Channel 7 (2442 MHz)", "Channel 8 (2447 MHz)", "Channel 9 (2452 MHz)",
                                                    "Channel 10 (2457 MHz)", "Channel 11 (2462 MHz)" };

        #region required by base class CNetworkDevice
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="ip">ip address of the device</param>
        /// <param name="user">username for device admin</param>
        /// <param name="pass">password for device admin</param>
        public LinksysWRT300N(string ip, string user, string pass)
            : base(ip)
        {
            username = user;
            password = pass;
            vendorName = "Cisco-Linksys";
            modelName = "WRT300N";

            CustomBasic b = new CustomBasic();
            // The same credential serves both the page reads made through GetMyContent and the
            // Credentials of every post request.
            netCredential = new NetworkCredential(username, password, "WRT300N");
            // Starts unsignaled. Each post waits on it until generic_Callback sets it, then resets
            // it for the next post.
            allDone = new ManualResetEvent(false);
            defaultTimeout = 30000;
        }

        /// <summary>
        /// Promotes status to HttpAccessible when the status page contains the model name after its
        /// first character. It never lowers the status, so a failed check leaves the previous
        /// value, and PreparePost runs it before every post.
        /// </summary>
        public override void CheckDeviceHttpAccess()
        {
            string content = GetMyContent("http://" + ipAddress + "/Status_Router.asp");
            int index = content.IndexOf("WRT300N");
            if (index > 0)
                status = NetworkDeviceStatus.HttpAccessible;
        }

        /// <summary>
        /// All page reads go through this wrapper, which passes the credential built in the
        /// constructor to the base GetContent.
        /// </summary>
        public string GetMyContent(string url)
        {
            return GetContent(url, netCredential);
        }

        /// <summary>
        /// get firmware version on the device
        /// </summary>
        private void GetFirmwareInfo()
        {
            // The loop body runs at most once: either the marker is found and the flag ends the
            // loop, or the else branch breaks out.
            bool bVersinFound = false;
            string content = GetMyContent("http://" + ipAddress + "/Status_Router.asp");
            int startIndex = 0;
            int endIndex = content.Length;
            int length = endIndex - startIndex;
            while (!bVersinFound)
            {
                int index = content.IndexOf("Capture(share.firmwarever)", startIndex, length);
                if (index > -1)
                {
                    // Finding the firmware marker also serves as proof of HTTP access and raises
                    // the status.
                    status = NetworkDeviceStatus.HttpAccessible;
                    bVersinFound = true;

                    // Takes a fixed 100-character window after the marker; Substring throws
                    // ArgumentOutOfRangeException if fewer than 100 characters follow it.
                    string str = content.Substring(index + "Capture(share.firmwarever)".Length, 100);

                    // Matches a "v" followed by dotted digit groups. The greedy leading .* makes
                    // the last such token in the window the one captured.
                    Regex firmware_re = new Regex(@".*(v\d\.\d\d*\.\d+).*");
                    Match mmatch = firmware_re.Match(str);
                    if (mmatch.Success)
                    {
                        firmwareVersion = mmatch.Groups[1].Captures[0].Value;
                    }
                }
                else
                    break;
            }
        }

        /// <summary>
        /// get the DHCP settings on the device
        /// </summary>
        /// <param name="str">extracted web content from DHCP settings web page</param>
        private void GetDHCPSettings(string str)
        {
            // The three nested searches narrow in steps: first the init function, then the
            // dhcp_enable_disable( call within the next 1000 characters, then its argument within
            // 30 characters. Each failed step throws a plain Exception with its own message.
            int startIndex = 0;
            int endIndex = str.Length;
            int length = endIndex - startIndex;
            int index = str.IndexOf("function init()", startIndex, length);
            if (index > -1)
            {
                int dex = str.IndexOf("dhcp_enable_disable(", index, 1000);
                if (dex > 0)
                {
                    // "static" is tested before "dhcp", so an argument window containing both is
                    // read as DHCP off.
                    int d2 = str.IndexOf("static", dex + "dhcp_enable_disable(".Length, 30);
                    if (d2 > dex)
                    {
                        bUseDhcp = false;
                        return;
                    }
                    int d21 = str.IndexOf("dhcp", dex + "dhcp_enable_disable(".Length, 30);
                    if (d21 > dex)
                    {
                        bUseDhcp = true;
                        return;
                    }
                    bUseDhcp = false;
                    throw new Exception("Error parsing for DHCP server setting information!");
                }
                throw new Exception("Error parsing for DHCP server setting information, no DHCP checkbox!");
            }
            throw new Exception("Error parsing for DHCP server setting information, no such variable found!");
        }

        /// <summary>
        /// retrieve device information
        /// </summary>
        public override void GetDeviceInfo()
        {
            // Device info here means only the firmware version, read from the status page.
            GetFirmwareInfo();
        }
        #endregion

        #region IAccessPoint interface

        /// <summary>
        /// These capability properties report the constant flags initialised with the fields; no
        /// shown code changes them afterwards.
        /// </summary>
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
        /// Fixed answers: one SSID, no VLANs, and channel auto-selection is offered through channel
        /// 0, which SetChannel posts as the auto form.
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
            get { return true; }
        }

        /// <summary>
        /// service set identifier (SSID)
        /// </summary>
        public string SSID
        {
            get
            {
                // Shared gate used by the device-reading members: Undefined throws
                // CDeviceInvalidAccessException, OffLine or OnLine throw
                // CDeviceWebAccessException, and only other states, such as the HttpAccessible set
                // by CheckDeviceHttpAccess, go on to fetch a page.
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");
                // Every read fetches the page again. GetSSID throws CDeviceCfgException if it
                // cannot find the wl_ssid input and its value.
                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetSSID(content);
                return ssid;
            }
            set
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("SSID can not be set: Device not accessible.");

                // Reads the current SSID first, so an unchanged value returns without posting.
                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetSSID(content);
                if (!ssid.Equals(value))
                    SetSSID(value);
                else
                    return;
                // Re-reads after the post and the one-second pause, and turns a mismatch into
                // CDeviceCfgException naming both the wanted and the actual SSID.
                content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetSSID(content);
                if (!ssid.Equals(value))
                    throw new CDeviceCfgException("Could not set SSID to " + value + ", the current SSID is " + ssid);
            }
        }

        /// <summary>
        /// The SSID and the PSK go out in two separate posts, as SetWpaPskWithSSID shows.
        /// </summary>
        public bool SetSSIDandPSKSeparately
        {
            get { return true; }
        }

        /// <summary>
        /// Posts the Apply form for the basic wireless page. It returns true whenever it completes;
        /// a refused or failed post surfaces as a WebException from GetResponse instead.
        /// </summary>
        private bool SetSSID(string id)
        {
            newSSID = id;
            HttpWebRequest request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");
            // The Referer names the form page the Apply action belongs to. The same pattern is
            // used by every post to apply.cgi.
            request.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";
            request.Method = "POST";
            // Runs before the body is written, so each post first re-checks HTTP access and waits
            // one second.
            PreparePost();
            request.Credentials = netCredential;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            // Matches the key=value&key=value shape of postString.
            request.ContentType = "application/x-www-form-urlencoded";

            RequestState requestState = new RequestState();
            requestState.request = request;
            processName = "Linksys WRT300N set SSID";
            // Only wl_ssid is sent with the Apply action. The value is URL-encoded.
            postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&commit=1&wl_ssid=" + Uri.EscapeDataString(newSSID);
            // The body is written by generic_Callback on a thread-pool thread. WaitOne blocks
            // until that write has finished, and Reset rearms the event; without the Reset the
            // next post's WaitOne would return before its body was written.
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), requestState);
            allDone.WaitOne();
            allDone.Reset();

            // GetResponse sends the request and blocks; an HTTP error status or a transport
            // failure throws WebException here. The body is read to the end and discarded, since
            // only success matters.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            System.IO.Stream receiveStream = response.GetResponseStream();
            System.IO.StreamReader readStream = new System.IO.StreamReader(receiveStream);
            readStream.ReadToEnd();
            receiveStream.Close();
            readStream.Close();
            response.Close();

            // Gives the router a second after the post before the caller re-reads the page to
            // verify.
            Thread.Sleep(1000);

            return true;
        }

        /// <summary>
        /// Returns the field's own array, so a caller that edits it changes the list for this
        /// instance.
        /// </summary>
        public string[] SupportedChannels
        {
            get { return mySupportedChannels; }
        }

        /// <summary>
        /// channel frequency in MHz
        /// </summary>
        public int Frequency
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Frequency not updated: Device not accessible.");
                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetChannelNumber(content);
                // Returns the frequency computed from the parsed channel; for channel 0 it is
                // whatever an earlier parse left.
                return frequency;
            }
            set
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Frequency can not be set: Device not accessible.");
                // The frequency becomes a channel number and goes through the ChannelNumber
                // setter, so the compare, post and verify steps are shared. The labels above list
                // 2437 MHz as channel 6.
                int channel = ChannelFrequencyConverter.FreqToChannelNumber(value);
                ChannelNumber = channel;
            }
        }

        /// <summary>
        /// channel number
        /// </summary>
        public int ChannelNumber
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");
                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetChannelNumber(content);
                return channelNumber;
            }
            set
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Channel can not be set: Device not accessible.");

                // Channel 0 is the auto setting, as SetChannel shows, so setting 0 posts the auto
                // form.
                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetChannelNumber(content);

                if (channelNumber != value)
                    SetChannel(value);
                else
                    return;
                content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetChannelNumber(content);
                // The channel page is parsed again after the post; a value other than the one
                // requested throws CDeviceCfgException.
                if (channelNumber != value)
                    throw new CDeviceCfgException("Could not set channel to " + value + ", the current channel is " + 
                        channelNumber.ToString());
            }
        }

        private void SetChannel(int chan)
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

            RequestState requestState = new RequestState();
            requestState.request = request;
            processName = "Linksys WRT300N set SSID";
            // A fixed channel fills both wl_channel and wl_schannel with 20 MHz width fields, so
            // channel 6 gives "wl_channel=6&wl_nbw=20&_wl_nbw=20&wl_schannel=6". Channel 0 sends
            // the auto form with zeros and blank widths.
            if (newChannel != 0)
                postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&commit=1&wl_channel=" +
                    newChannel + "&wl_nbw=20&_wl_nbw=20&wl_schannel=" + newChannel;
            else    // auto
            {
                postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&commit=1&wl_nctrlsb=&wl_channel=0&wl_nbw=&_wl_nbw=&wl_wchannel=0&wl_schannel=0";
            }

            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), requestState);
            allDone.WaitOne();
            allDone.Reset();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            System.IO.Stream receiveStream = response.GetResponseStream();
            System.IO.StreamReader readStream = new System.IO.StreamReader(receiveStream);
            readStream.ReadToEnd();
            receiveStream.Close();
            readStream.Close();
            response.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// http://en.wikipedia.org/wiki/Wireless_security#Authentication_and_encryption
        /// </summary>
        public EncryptionType EncryptionState
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to Encryption State: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Encryption State not updated: Device not accessible.");
                // One parse of the security page fills encryptionState and authenticationState
                // together, so this getter and AuthType each cost one fetch.
                string content = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
                GetSecuritySettings(content);
                return encryptionState;
            }
        }

        /// <summary>
        /// http://en.wikipedia.org/wiki/Wireless_security#Authentication_and_encryption
        /// </summary>
        public AuthenticationType AuthType
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to Authentication State: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Authentication State not updated: Device not accessible.");
                string content = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
                GetSecuritySettings(content);
                return authenticationState;
            }
        }

        public WEPKey WepKeyValue
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to wep keys: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Wep keys not updated: Device not accessible.");
                // Unlike the other security getters, it fetches no page and returns the stored
                // wepKey as it is.
                return wepKey;
            }
        }

        /// <summary>
        /// The 'password' in the WPAPSK security, Linksys explains this as 'Key' in the web page
        /// </summary>
        public WPAPSKKey WpaPskKeyValue
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to WPA PSK keys: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("WPA PSK keys not updated: Device not accessible.");
                // GetSecuritySettings reads the key only for the three PSK modes, so in other
                // modes this returns the key from an earlier PSK parse, or null if there was none.
                string content = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
                GetSecuritySettings(content);
                return wpaPskKey;
            }
        }

        /// <summary>
        /// see if ssid is broadcasted or not
        /// </summary>
        public bool IsSSIDBroadcasting
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");
                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetSSIDBroadcasting(content);
                return ssidBroadcasting;
            }
            set
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting status can not be set: Device not accessible.");

                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetSSIDBroadcasting(content);
                // Posts only when the parsed state differs from the requested one, then re-reads
                // to verify.
                if (!ssidBroadcasting.Equals(value))
                    SetSSIDBroadcastingStatus(value);
                else
                    return;
                content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetSSIDBroadcasting(content);
                if (!ssidBroadcasting.Equals(value))
                    throw new CDeviceCfgException("Could not set SSID broadcasting status to " + value.ToString() + 
                        ", the current SSID broadcasting status is " + ssidBroadcasting.ToString());
            }
        }

        private void SetSSIDBroadcastingStatus(bool status)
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

            RequestState requestState = new RequestState();
            requestState.request = request;
            processName = "Linksys WRT300N set SSID Broadcasting";
            // The posted value is derived from the ssidBroadcasting field that the setter parsed
            // just before. A broadcasting router (true) gets wl_closed=1 and a hidden one gets
            // wl_closed=0, so the post flips the current state and must follow
            // GetSSIDBroadcasting.
            postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&commit=1&wl_closed=" +
                (ssidBroadcasting ? "1" : "0");
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), requestState);
            allDone.WaitOne();
            allDone.Reset();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            System.IO.Stream receiveStream = response.GetResponseStream();
            System.IO.StreamReader readStream = new System.IO.StreamReader(receiveStream);
            readStream.ReadToEnd();
            receiveStream.Close();
            readStream.Close();
            response.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// static keys or 802.1X
        /// </summary>
        public bool Is8021XEnabled
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to 8021x status: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("8021x status not updated: Device not accessible.");
                string content = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
                GetSecuritySettings(content);
                // use8021x is true for the wpa_enterprise, wpa2_enterprise and radius modes.
                return use8021x;
            }
        }

        public PowerStatus WirelessPower
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");
                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                // The radio counts as off only when wl_net_mode is "disabled"; every other network
                // mode reads as on.
                GetRadioPower(content);
                return wirelessPowerStatus;
            }
            set
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting status can not be set: Device not accessible.");

                string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetRadioPower(content);
                // The power change is a toggle of the state just parsed, so the order
                // parse-then-flip matters.
                if (!wirelessPowerStatus.Equals(value))
                    FlipPowerStatus();
                else
                    return;
                content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetRadioPower(content);
                if (!wirelessPowerStatus.Equals(value))
                    throw new CDeviceCfgException("Could not set wireless radio power status to " + value.ToString() + ", the current wireless radio status is " +
                        wirelessPowerStatus.ToString());
            }
        }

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

            RequestState requestState = new RequestState();
            requestState.request = request;
            processName = "Linksys WRT300N set radio power";
            // A radio that is On is sent "disabled", and anything else, including Unknown, is sent
            // "mixed". The value therefore depends on GetRadioPower having run first.
            postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&commit=1&wl_net_mode=" +
                (wirelessPowerStatus == PowerStatus.On ? "disabled" : "mixed");
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), requestState);
            allDone.WaitOne();
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            System.IO.Stream receiveStream = response.GetResponseStream();
            System.IO.StreamReader readStream = new System.IO.StreamReader(receiveStream);
            readStream.ReadToEnd();
            receiveStream.Close();
            readStream.Close();
            response.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Sets the connection options shared by the posts; callers add method, Referer, credential
        /// and content type. The two MAC filter posts switch to HTTP/1.0 without keep-alive
        /// afterwards.
        /// </summary>
        private HttpWebRequest LinkSysCreateWebRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            return request;
        }
        #endregion

        #region IRadio interface
        /// <summary>
        /// list of radio(s) used by this device (in the case of Access points)
        /// </summary>
        public ArrayList RadiosUsed
        {
            get
            {
                // The same list is also returned by AllRadios.
                return myRadios;
            }
        }

        public RadioTypes TypeOfRadio
        {
            get
            {
                // Fixed radio type; the setter ignores its value.
                return RadioTypes.GRadio;
            }
            set
            {
            }
        }
        #endregion

        #region IApBss interface

        /// <summary>
        /// list of SSIDs maintained by this device (in the case of Access Points
        /// </summary>
        public ArrayList AllSsids
        {
            get
            {
                return mySSIDs;
            }
        }

        /// <summary>
        /// list of Radio defined in this device
        /// </summary>
        public ArrayList AllRadios
        {
            get
            {
                return myRadios;
            }
        }

        #endregion

        /// <summary>
        /// use 2.4G radio or 5G radio
        /// </summary>
        public WirelessBand BandInUse
        {
            get
            {
                // Fixed at the 2.4 GHz band set by the field initializer.
                return band;
            }
        }



        #region IMacControl interface

        /// <summary>
        /// retrieve the status of the MAC filtering
        /// </summary>
        public bool IsUsingMACFiltering
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                // GetMACFilteringInfo clears and reloads macList, so reading this property
                // discards local additions that have not yet been posted.
                // IsUsingMACFilterForwarding and ForwardList do the same.
                GetMACFilteringInfo();
                return useMACFiltering;
            }
        }

        /// <summary>
        /// retrieve the MAC filtering status, block or forward
        /// </summary>
        public bool IsUsingMACFilterForwarding
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                GetMACFilteringInfo();
                return useMACFilterForwarding;
            }
        }

        /// <summary>
        /// disable MAC filtering
        /// </summary>
        public void DisableMacFForwarding()
        {
            // Posts to the filter page with filtering off and mode 0. It makes no status check and
            // leaves useMACFiltering and useMACFilterForwarding unchanged until the next read.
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

            RequestState requestState = new RequestState();
            requestState.request = request;
            processName = "D-link DIR655 disable MAC filtering";
            postString = "config.mac_filter_enabled=false&config.mac_allow_deny=0&mode=0";
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), requestState);
            allDone.WaitOne();
            allDone.Reset();

            // the answer is fetched and let go; a refused post throws here
            request.GetResponse().Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// retrieve MAC block list
        /// </summary>
        public MACList BlockList
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                // Unlike ForwardList it does not refresh, so the result depends on the last
                // GetMACFilteringInfo: null in forwarding mode, otherwise the shared macList
                // instance.
                if (useMACFilterForwarding == true)
                    return null;
                return macList;
            }
        }

        /// <summary>
        /// retrieve MAC forward list
        /// </summary>
        public MACList ForwardList
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                GetMACFilteringInfo();
                // Null only when filtering is on in block mode. With filtering off, the
                // just-cleared, empty list comes back.
                if (useMACFilterForwarding == false && useMACFiltering == true)
                    return null;
                return macList;
            }
        }
        #endregion

        #region IDhcpServer
        public bool IsDhcpServerOn
        {
            get
            {
                if (status == NetworkDeviceStatus.Undefined)
                    throw new CDeviceInvalidAccessException("Invalid access to DHCP server settings: Device not opened.");
                if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                    throw new CDeviceWebAccessException("DHCP server settings not updated: Device not accessible.");
                // DHCP status is read from index.asp; a parse failure throws a plain Exception
                // from GetDHCPSettings. The setter ignores its value.
                string content = GetMyContent("http://" + ipAddress + "/index.asp");
                GetDHCPSettings(content);
                return bUseDhcp;
            }
            set
            {
            }
        }
        #endregion

        private void PreparePost()
        {
            // Refreshes the status first; combined with the pause after each response, every post
            // costs at least two seconds.
            CheckDeviceHttpAccess();
            lastLoginTime = DateTime.Now;
            Thread.Sleep(1000);
        }

        /// <summary>
        /// toplevel retrieval of device information
        /// </summary>
        public void GetWirelessParameters()
        {
            if (status == NetworkDeviceStatus.Undefined)
                throw new CDeviceInvalidAccessException("Invalid access to get wireless parameters: Device not opened.");
            if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                throw new CDeviceWebAccessException("wireless parameters not updated: Device not accessible.");
            // Reads SSID, channel and security settings, then reloads the MAC filter state and
            // list.
            GetWireless11gPage();
            GetMACFilteringInfo();
        }


        private void GetWireless11gPage()
        {
            // SSID and channel come from one fetch of the basic page, and the security settings
            // from a second page.
            string content = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
            GetSSID(content);
            GetChannelNumber(content);
            content = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(content);
            if (authenticationState.Equals(AuthenticationType.WPAPSK))
                GetPskInfo(content);
        }

        private void GetSSID(string str)
        {
            int startIndex = 0;
            int endIndex = str.Length;
            string target = "name=\"wl_ssid\"";
            int len = target.Length;
            bool bFound = false;
            // A match at position 0 is treated as not found.
            int dex = str.IndexOf(target, startIndex, endIndex - startIndex);
            if (dex > 0)
            {
                // The value attribute must come before the name attribute in the input tag: only
                // the 50 characters before name="wl_ssid" are searched. Substring throws if the
                // match starts within the first 50 characters.
                string newStr = str.Substring(dex - 50, 50);
                int d2 = newStr.IndexOf("value='");
                if (d2 >=0 )
                {
                    // The closing quote has to lie inside the 50-character window, so for a window
                    // ending "value='home' " the SSID read is "home". Otherwise
                    // CDeviceCfgException is thrown.
                    int d3 = newStr.IndexOf("'", d2 + 8);
                    if (d3 > d2)
                    {
                        ssid = newStr.Substring(d2 + ("value='").Length, d3 - d2 - "value='".Length);
                        bFound = true;
                    }
                }
            }
            if (!bFound)
                throw new CDeviceCfgException("problem in searching for wireless ESSID");
        }

        private void GetSSIDBroadcasting(string str)
        {
            int startIndex = 0;
            int endIndex = str.Length;
            int len = endIndex - startIndex;
            // The checked radio with value 0 means broadcasting and value 1 means hidden. If
            // neither is found the field keeps its old value and no exception is raised.
            if (str.IndexOf("value=0 name=wl_closed checked", startIndex, len) > 0)
            {
                ssidBroadcasting = true;
                return;
            }
            if (str.IndexOf("value=1 name=wl_closed checked", startIndex, len) > 0)
                ssidBroadcasting = false;
        }

        private void GetChannelNumber(string str)
        {
            int startIndex = 0;
            int endIndex = str.Length;
            string target = "var wl_channel = '";
            // The count equals the string length, so the whole page is searched.
            int index = str.IndexOf(target, startIndex, endIndex);
            if (index > 0)
            {
                // The closing quote must appear within 10 characters. For "var wl_channel = '6'"
                // the digits 6 are parsed, and Int32.Parse throws FormatException on anything
                // non-numeric.
                int dex = str.IndexOf("'", index + target.Length, 10);
                if (dex > index)
                    channelNumber = Int32.Parse(str.Substring(index + target.Length, dex - index - target.Length));
                else
                    throw new CDeviceCfgException("wrong searching pattern in finding channel number");
            }
            else
            {
                // A missing variable shows a blocking message box and returns without an
                // exception, so the caller reads the channel and frequency left from an earlier
                // parse.
                System.Windows.Forms.MessageBox.Show("Did not find auto channel setting information on Linksys WRT300N!", "Alert", MessageBoxButtons.OK);
                return;
            }
            // Channel 0 marks auto selection and leaves frequency untouched; any other channel is
            // converted to MHz.
            if (channelNumber != 0)
                frequency = ChannelFrequencyConverter.ChannelToFreqMHz(channelNumber);
            else
                useChannelAutoSelect = true;
        }

        private void GetRadioPower(string str)
        {
            int startIndex = 0;
            int endIndex = str.Length;
            string radioMode = string.Empty;
            string target = "var wl_net_mode = \"";
            int index = str.IndexOf(target, startIndex, endIndex);
            if (index > 0)
            {
                // The mode string must close within 20 characters of the variable.
                int dex = str.IndexOf("\"", index + target.Length, 20);
                if (dex > index)
                    radioMode = str.Substring(index + target.Length, dex - index - target.Length);
                else
                    throw new CDeviceCfgException("wrong searching pattern in finding channel number");
            }
            else
            {
                // As in GetChannelNumber, a missing variable only shows a message box and keeps
                // the previous power state.
                System.Windows.Forms.MessageBox.Show("Did not find radio setting information on Linksys WRT300N!", "Alert", MessageBoxButtons.OK);
                return;
            }

            if (radioMode == "disabled")
                wirelessPowerStatus = PowerStatus.Off;
            else
                wirelessPowerStatus = PowerStatus.On;
        }
        /// <summary>
        /// Parses in stages. security_mode2 first sets the WEP, WPA-personal or 802.1X flags; open
        /// and WEP then get OpenSystem; the named WPA and radius modes set authenticationState; and
        /// the enc variable finally sets encryptionState. For example, 'wpa2_personal' with enc
        /// 'tkip+aes' yields WPA2PSK with TKIPOrAESCCMP, which is then promoted to WPAPSKorWPA2PSK
        /// and followed by a PSK read.
        /// </summary>
        private void GetSecuritySettings(string str)
        {
            int startIndex = 0;
            int endIndex = str.Length;
            int length = endIndex - startIndex;
            bool isWEPsecurity, isWPAsecurity;
            string security_mode2 = string.Empty;
            // use8021x is reset along with the locals, so an 802.1X result from an earlier call
            // does not carry over.
            isWEPsecurity = use8021x = isWPAsecurity = false;

            int index = str.IndexOf("var security_mode2 = '", startIndex, length);
            if (index > 0)
            {
                // The mode value must close within 20 characters; otherwise it stays empty and the
                // page reads as open with no encryption.
                int dex = str.IndexOf("\'", index + "var security_mode2 = '".Length, 20);
                if (dex > index)
                {
                    security_mode2 = str.Substring(index + "var security_mode2 = '".Length, dex - index - "var security_mode2 = '".Length);

                    //  these strange values 'radius' and 'wpa_enterprise' are the way Linksys reports 'WPA-Enterprise'.
                    // NOT sure why they are different. Javascript shows them the same in a web page.

                    if (security_mode2.Equals("wep", System.StringComparison.CurrentCultureIgnoreCase))
                        isWEPsecurity = true;
                    else if (security_mode2.Equals("wpa_personal", System.StringComparison.CurrentCultureIgnoreCase) ||
                        security_mode2.Equals("wpa2_personal", System.StringComparison.CurrentCultureIgnoreCase))
                        isWPAsecurity = true;
                    else if (security_mode2.Equals("wpa_enterprise", System.StringComparison.CurrentCultureIgnoreCase) ||
                        security_mode2.Equals("wpa2_enterprise", System.StringComparison.CurrentCultureIgnoreCase) ||
                        security_mode2.Equals("radius", System.StringComparison.CurrentCultureIgnoreCase))
                        use8021x = true; 
                }
            }
            // Any mode not recognised above, including 'disabled', falls into the open,
            // unencrypted case. The enc variable may still change encryptionState below.
            if (!isWEPsecurity && !use8021x && !isWPAsecurity)
            {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.NoEncryption;
            }
            else if (isWEPsecurity && !use8021x && !isWPAsecurity)
            {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.WEP40or128;
            }
            // The personal, enterprise and radius modes get their authentication type here; WEP
            // and open keep OpenSystem from above.
            if (security_mode2.Equals("wpa_personal", System.StringComparison.CurrentCultureIgnoreCase))
                authenticationState = AuthenticationType.WPAPSK;
            else if (security_mode2.Equals("wpa2_personal", System.StringComparison.CurrentCultureIgnoreCase))
                authenticationState = AuthenticationType.WPA2PSK;
            else if (security_mode2.Equals("wpa_enterprise", System.StringComparison.CurrentCultureIgnoreCase))
                authenticationState = AuthenticationType.WPA;
            else if (security_mode2.Equals("wpa2_enterprise", System.StringComparison.CurrentCultureIgnoreCase))
                authenticationState = AuthenticationType.WPA2;
            else if (security_mode2.Equals("radius", System.StringComparison.CurrentCultureIgnoreCase))
                authenticationState = AuthenticationType.OneX;

            // A page without an enc variable reports no encryption. An enc value outside the four
            // known tokens leaves encryptionState as the earlier stage or a previous call set it.
            index = str.IndexOf("var enc = '", startIndex, length);
            string enc = string.Empty;
            if (index > 0)
            {
                int dex = str.IndexOf("'", index + "var enc = '".Length, 20);
                if (dex > index)
                {
                    enc = str.Substring(index + "var enc = '".Length, dex - index - "var enc = '".Length);

                    if (enc.Equals("wep", System.StringComparison.CurrentCultureIgnoreCase))
                        encryptionState = EncryptionType.WEP40or128;
                    else if (enc.Equals("tkip", System.StringComparison.CurrentCultureIgnoreCase))
                        encryptionState = EncryptionType.TKIPOnly;
                    else if (enc.Equals("aes", System.StringComparison.CurrentCultureIgnoreCase))
                        encryptionState = EncryptionType.AESCCMP;
                    else if (enc.Equals("tkip+aes", System.StringComparison.CurrentCultureIgnoreCase))
                        encryptionState = EncryptionType.TKIPOrAESCCMP;
                }
            }
            else
                encryptionState = EncryptionType.NoEncryption;
            // WPA2 personal with mixed TKIP and AES counts as the combined WPA/WPA2 PSK mode.
            // SetWpaPsk relies on that combined mode to skip a post.
            if (authenticationState == AuthenticationType.WPA2PSK && encryptionState == EncryptionType.TKIPOrAESCCMP)
                authenticationState = AuthenticationType.WPAPSKorWPA2PSK;
            if (authenticationState == AuthenticationType.WPA2PSK || authenticationState == AuthenticationType.WPAPSK ||
                authenticationState == AuthenticationType.WPAPSKorWPA2PSK)
                GetPskInfo(str);
        }

        /// <summary>
        /// WPA pre-shared key information. This must be called right after calling GetSecuritySettings
        /// because this information is within the same web page.
        /// </summary>
        private void GetPskInfo(string str)
        {
            int startIndex = 0;
            int endIndex = str.Length;
            int length = endIndex - startIndex;
            // Three nested searches, each with its own CDeviceCfgException level: the wl_wpa_psk
            // input, a value=' within the following 200 characters, and a closing quote within 70
            // characters of the key's start, which limits a key read here to 69 characters.
            int index = str.IndexOf("name=wl_wpa_psk", startIndex, length);
            if (index > -1)
            {
                int dex = str.IndexOf("value='", index, 200);
                if (dex > index)
                {
                    int offset = "value='".Length;
                    int d2 = str.IndexOf("'", dex + offset, 70);
                    if (d2 > dex)
                    {
                        string key = str.Substring(dex + offset, d2 - dex - offset);
                        // The existing key object is reused and only its PSKKey text is replaced;
                        // one is created on the first successful read.
                        if (wpaPskKey == null)
                            wpaPskKey = new WPAPSKKey();
                        wpaPskKey.PSKKey = key;
                    }
                    else
                        throw new CDeviceCfgException("Incorrect searching for PSK key level 3");
                }
                else
                    throw new CDeviceCfgException("Incorrect searching for PSK key  level 2");
            }
            else
                throw new CDeviceCfgException("Incorrect searching for PSK key  level 1");
            return;
        }

        /// <summary>
        /// Get MAC control list.
        /// </summary>
        private void GetMACFilteringInfo()
        {
            // The list is emptied before each read, so a read with filtering off leaves it empty.
            if (macList == null)
                macList = new MACList(MAXMACADDRESSES);
            else
                macList.Clear();

            string content = GetMyContent("http://" + ipAddress + "/sdfads.asp");
            GetMACFilterStatus(content);
            // The addresses are parsed only when filtering is enabled.
            if (useMACFiltering)
                GetMACList(content);
            return;
        }

        /// <summary>
        /// Gets the mac filtering status from a web page
        /// </summary>
        private void GetMACFilterStatus(string str)
        {
            int startIndex = 0;
            int endIndex = str.Length;
            int length = endIndex - startIndex;

            // A missing filter-enabled element throws CDeviceCfgException; only a value found
            // within 100 characters of the element counts.
            int dex1 = str.IndexOf("id=\"mac_filter_enabled\"", startIndex, length);
            if (dex1 > -1)
            {
                // value="false" is tested first; finding it turns off both filtering and
                // forwarding.
                int dex2 = str.IndexOf("value=\"false\"", dex1, 100);
                if ( dex2 > dex1)
                {
                    useMACFiltering = false;
                    useMACFilterForwarding = false;
                }
                else
                {
                    dex2 = str.IndexOf("value=\"true\"", dex1, 100);
                    if (dex2 > dex1)
                        useMACFiltering = true;
                    else
                        throw new CDeviceCfgException("Incorrect searching MAC filtering not enable nor disabled!");
                    // After an enabled filter, the allow/deny element decides the mode: value 0
                    // means forwarding (an allow list) and value 1 means blocking, matching the
                    // mac_allow_deny=0 that UpdateMACForwardListOnDevice posts. If the element is
                    // missing, the forwarding flag keeps its old value.
                    int dex3 = str.IndexOf("id=\"mac_allow_deny\"", dex2, endIndex - dex2);
                    if (dex3 > dex2)
                    {
                        int dex4 = str.IndexOf("value=\"0\"", dex3, 100);
                        if (dex4 > dex3)
                            useMACFilterForwarding = true;
                        else if (str.IndexOf("value=\"1\"", dex3, 100) > dex3)
                            useMACFilterForwarding = false;
                        else 
                            throw new CDeviceCfgException("Incorrect searching for mac filtering status");
                    }
                }
            }
            else
                throw new CDeviceCfgException("could not find related information for mac filtering status");
            return;
        }

        private void GetMACList(string str)
        {
            int startIndex = 0;
            int endIndex = str.Length;
            string name1 = "id=\"enabled_";
            string name2 = "name=\"config.mac_filter_rules[";
            string name3 = "].mac_addr\" value=\"";
            macList.Clear();
            // Scans the 24 rule slots 0 to 23. A slot whose element is missing is skipped, and the
            // search start moves up to each slot that is found.
            for (int i = 0; i <= 23; i++)
            {
                int dex = str.IndexOf(name1 + i.ToString(), startIndex, endIndex - startIndex);
                if (dex > 0)
                {
                    startIndex = dex;
                    // Only rules whose enabled flag is "true" within 80 characters contribute an
                    // address.
                    if (str.IndexOf("value=\"true\"", dex, 80) > 0)
                    {
                        string name = name2 + i.ToString() + name3;
                        int len = name.Length;
                        int j = str.IndexOf(name, startIndex, endIndex - startIndex);
                        if (j > startIndex)
                        {
                            // A colon-separated address is 17 characters: six two-digit groups and
                            // five colons. An enabled rule without its address field throws
                            // CDeviceCfgException.
                            string mac = str.Substring(j + len, 17);
                            macList.Add(new MACAddress(mac));
                        }
                        else
                            throw new CDeviceCfgException("Could not find the expected MAC address!");
                    }
                }
            }
        }

        /// <summary>
        /// Radio management is a no-op for this single-radio device, as is RemoveRadio.
        /// </summary>
        public void UseRadio(IRadio radio)
        {
        }

        public void RemoveRadio(IRadio radio)
        {
        }

        /// <summary>
        /// set security to none
        /// </summary>
        /// <returns>true if succeeded; false if failed</returns>
        public bool SetNoEncryption()
        {
            // Returns true without posting if the page already shows open authentication with no
            // encryption. Unlike the property setters, a post that does not take effect gives
            // false rather than an exception.
            string content = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(content);
            if (authenticationState.Equals(AuthenticationType.OpenSystem) && encryptionState.Equals(EncryptionType.NoEncryption))
                    return true;
            OpenNoEncryption();
            content = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(content);
            if (!authenticationState.Equals(AuthenticationType.OpenSystem) || !encryptionState.Equals(EncryptionType.NoEncryption))
                return false;
            return true;
        }

        private void OpenNoEncryption()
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

            RequestState requestState = new RequestState();
            requestState.request = request;
            processName = "Linksys WRT300N set wireless open and no encryption";
            // security_mode2=disabled is the mode GetSecuritySettings later reads back as open
            // with no encryption.
            postString = "submit_button=WL_WPATable&change_action=&submit_type=&action=Apply&security_mode_last=&wl_wep_last=&wait_time=3&wsc_nwkey=&security_mode2=disabled";
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), requestState);
            allDone.WaitOne();
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            System.IO.Stream receiveStream = response.GetResponseStream();
            System.IO.StreamReader readStream = new System.IO.StreamReader(receiveStream);
            readStream.ReadToEnd();
            receiveStream.Close();
            readStream.Close();
            response.Close();

            Thread.Sleep(1000);
        }

        /// <summary>
        /// set the SSID, then the WPA pre-shared key settings
        /// </summary>
        public bool SetWpaPskWithSSID(string ssid, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            // SetSSID posts without comparing or checking the device status first, and it returns
            // true when it completes, so the PSK step runs unless the SSID post throws.
            if (!SetSSID(ssid))
                return false;
            return SetWpaPsk(psk, psk_mode, cipher);
        }

        private void generic_Callback(IAsyncResult asynchronousResult)
        {
            // Runs on a thread-pool thread once the request stream is ready; the RequestState
            // carries the request it belongs to.
            RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;
            HttpWebRequest request = myRequestState.request;

            try
            {
                // End the Asynchronous request.
                System.IO.Stream requestStream = request.EndGetRequestStream(asynchronousResult);

                // create some bytes for posting parameters
                ASCIIEncoding encode = new ASCIIEncoding();
                // ASCIIEncoding gives one byte per character, so postString.Length equals the byte
                // count written. The callers URL-encode SSIDs and keys to keep the body ASCII.
                byte[] formData = encode.GetBytes(postString);

                requestStream.Write(formData, 0, postString.Length);
                requestStream.Close();
            }
            catch (WebException)
            {
                // The router could not be reached: the POST method's GetResponse throws the same
                // failure on the caller's thread.
            }
            finally
            {
                // In finally, so the thread waiting in the post method wakes even when opening or
                // writing the stream fails.
                allDone.Set();
            }
        }


        public bool SetWpaPsk(WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            string content = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(content);

            // Skips the post only when the router is already in the combined WPA/WPA2 PSK mode
            // with an equal key; any other mode is posted again.
            if (authenticationState.Equals(AuthenticationType.WPAPSKorWPA2PSK) &&
                wpaPskKey.Equals(psk))
                return true;
            // Staged in fields because SetPSK reads them rather than taking arguments.
            newPskKey = psk;
            newCipherMode = cipher;
            newPskMode = psk_mode;
            SetPSK();

            content = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(content);
            // After re-reading, success requires the converter string for the parsed
            // authentication type to equal the one for the requested PSK mode, and the parsed key
            // to compare equal to the requested one; otherwise false is returned.
            if (AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authenticationState].CompareTo(PSKModeStringConverter.PSKModeString[(int)psk_mode]) != 0)
                return false;
            if (wpaPskKey.PSKKey.CompareTo(psk.PSKKey) != 0)
                return false;
            return true;
        }

        private void SetPSK()
        {
            string cryptoStr = string.Empty;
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

            RequestState requestState = new RequestState();
            requestState.request = request;
            // AESandTKIP is sent as "tkip%2Baes", which the router receives as "tkip+aes", the
            // token GetSecuritySettings maps back to TKIPOrAESCCMP. Any other cipher value leaves
            // wl_crypto empty.
            if (newCipherMode == CipherMode.AES)
                cryptoStr = "aes";
            else if (newCipherMode == CipherMode.TKIP)
                cryptoStr = "tkip";
            else if (newCipherMode == CipherMode.AESandTKIP)
                cryptoStr = "tkip%2Baes";
            processName = "Linksys WRT300N set WPA PSK";
            // The key is sent both as wsc_nwkey and as wl_wpa_psk, URL-encoded. Any
            // PSKMode other than WPAPSK is posted as wpa2_personal. The group key rekey interval
            // is fixed at 3600 seconds.
            postString = "submit_button=WL_WPATable&change_action=&submit_type=&action=Apply&security_mode_last=&wl_wep_last=&wait_time=3&wsc_nwkey=" +
                Uri.EscapeDataString(newPskKey.PSKKey) +
                "&security_mode2=" + (newPskMode == PSKMode.WPAPSK ? "wpa_personal" : "wpa2_personal") +
                "&wl_crypto=&wl_crypto=" + cryptoStr + "&wl_wpa_psk=" +
                Uri.EscapeDataString(newPskKey.PSKKey) + "&wl_wpa_gtk_rekey=3600";
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), requestState);
            allDone.WaitOne();
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            System.IO.Stream receiveStream = response.GetResponseStream();
            System.IO.StreamReader readStream = new System.IO.StreamReader(receiveStream);
            readStream.ReadToEnd();
            receiveStream.Close();
            readStream.Close();
            response.Close();

            Thread.Sleep(1000);
        }


        public bool AddMacFilterForwardToList(MACAddress macAddress)
        {
            // The local list is read from the device only while it is empty, so additions not yet
            // posted are kept. Nothing is sent until UpdateMacFilterForwarding is called.
            if (macList.count == 0)
                GetMACFilteringInfo();
            // A duplicate is not added again and counts as success.
            if (macList.Contains(macAddress))
                return true;
            // A full list rejects the address with false; the list created by the field
            // initializer holds 24 entries.
            if (macList.count == macList.maxCount)
                return false;
            macList.Add(macAddress);
            return true;
        }

        /// <summary>
        /// update MAC filtering list (MAC forwarding only, since Linksys is always using MAC forwarding)
        /// </summary>
        public void UpdateMacFilterForwarding()
        {
            // Posts the whole local list, replacing every rule slot on the router.
            if (status == NetworkDeviceStatus.Undefined)
                throw new CDeviceInvalidAccessException("Invalid access to set MAC filters: Device not opened.");
            if (status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
                throw new CDeviceWebAccessException("MAC filter settings can not be changed: Device not accessible.");
            // The null case throws CDeviceCfgException before any request is made.
            if (macList == null)
                throw new CDeviceCfgException("MAC List not created, how can this happen?");
            UpdateMACForwardListOnDevice();
        }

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

            RequestState requestState = new RequestState();
            requestState.request = request;
            // Turns filtering on in allow mode (mac_allow_deny=0), the state GetMACFilterStatus
            // reads back as forwarding.
            string content = "config.mac_filter_enabled=true&config.mac_allow_deny=0&mode=1";
            int i = 0;
            // Entry i fills rule slot i; the brackets are sent as %5B and %5D and the colons as
            // %3A, so 00:11:22:33:44:55 goes out as 00%3A11%3A22%3A33%3A44%3A55.
            for (i = 0; i < macList.count; i++)
            {
                MACAddress mac = (MACAddress)macList[i];
                // ToStringWithFiveColons must yield six colon-separated parts, since all six are
                // indexed.
                string[] macParts = mac.ToStringWithFiveColons().Split(':');
                content +=
                    "&config.mac_filter_rules%5B" + i.ToString() + "%5D.used=1" +
                    "&config.mac_filter_rules%5B" + i.ToString() + "%5D.enabled=true" +
                    "&config.mac_filter_rules%5B" + i.ToString() + "%5D.mac_addr=" +
                        macParts[0] + "%3A" +
                        macParts[1] + "%3A" +
                        macParts[2] + "%3A" +
                        macParts[3] + "%3A" +
                        macParts[4] + "%3A" +
                        macParts[5];
            }
            // Remaining slots up to 23 are sent unused and empty, so with two entries slots 0 and
            // 1 hold addresses and slots 2 to 23 are cleared.
            for (int j = i; j < 24; j++)
            {
                content +=
                    "&config.mac_filter_rules%5B" + j.ToString() + "%5D.used=0" +
                    "&config.mac_filter_rules%5B" + j.ToString() + "%5D.enabled=false" +
                    "&config.mac_filter_rules%5B" + j.ToString() + "%5D.mac_addr=";
            }
            postString = content;
            processName = "Update MAC Filtering list on Linksys WRT300N";
            request.BeginGetRequestStream(new AsyncCallback(generic_Callback), requestState);
            allDone.WaitOne();
            allDone.Reset();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            System.IO.Stream receiveStream = response.GetResponseStream();
            System.IO.StreamReader readStream = new System.IO.StreamReader(receiveStream);
            readStream.ReadToEnd();
            receiveStream.Close();
            readStream.Close();
            response.Close();
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Edits only the local list and returns true in every case, including an empty list or an
        /// absent address; the router changes only when UpdateMacFilterForwarding posts the list.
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

        public IApBss GetTheOnlyBss()
        {
            return this;    // the WRT300N has only one BSS
        }

        public IApBss GetBssBySsid(string ssid)
        {
            // Refreshes SSID, channel and security from the router, then returns this instance
            // when CompareTo reports the names equal, otherwise null.
            GetWireless11gPage();
            if (ssid.CompareTo(this.ssid) == 0)
                return this;
            return null;
        }

        public void AddApBss(IApBss bss)
        {
            // do nothing, Linksys WRT300N has only one BSS, it is an CNetworkDevice and it is an IApBss
        }

        public void RemoveBssByName(string ssid)
        {
            // do nothing, Linksys WRT300N has only one BSS, it is an CNetworkDevice and it is an IApBss
        }

        public ArrayList GetAssociationMacAddresses()
        {
            // Stations are read from the DHCP table page, where each client appears as a new
            // AAA(...) JavaScript call.
            string content = GetMyContent("http://" + ipAddress + "/DHCPTable.asp");
            int length = content.Length;
            int startIndex = 0;
            string IP = string.Empty;
            string MAC = string.Empty;
            string InterfaceStr = string.Empty;
            if (myAssociatedStas == null)
                myAssociatedStas = new ArrayList();
            // The shared list is emptied before parsing, so the result holds only this page's
            // entries.
            if (myAssociatedStas.Count > 0)
                myAssociatedStas.Clear();
            int index = content.IndexOf("new AAA('", startIndex, length - startIndex);
            while (index >= startIndex)
            {
                // An entry without a closing ");" throws a plain Exception.
                int dex = content.IndexOf(");", index, length - index);
                if (dex < index)
                    throw new Exception("no matching \");\" for association info");
                // The five quoted fields are taken as hostname, IP, MAC, an unused fourth field
                // and the interface.
                Regex mineRegex = new Regex(@"'(.*)','(.*)','(.*)','(.*)','(.*)'");
                // Skipping the eight characters of "new AAA(" makes the substring start at the
                // first quote.
                string str = content.Substring(index + 8, dex - index - 8);
                Match match_result = mineRegex.Match(str);
                if (match_result.Success)
                {
                    IP = match_result.Groups[2].Value;
                    MAC = match_result.Groups[3].Value;
                    InterfaceStr = match_result.Groups[5].Value;
                }
                // Only entries on the "WL" interface are kept, so wired clients are left out.
                if (InterfaceStr == "WL")
                {
                    AssociationInformation association = new AssociationInformation();
                    association.IP = IP;
                    association.MAC = new MACAddress(MAC);
                    association.SSID = ssid;
                    myAssociatedStas.Add(association);
                }
                // The next search starts after the ");" just found, and the loop ends when IndexOf
                // returns -1.
                startIndex = dex + 5;
                index = content.IndexOf("new AAA('", startIndex, length - startIndex);
            }
            return myAssociatedStas;
        }
                                        
        /// <summary>
        /// Uses the same DHCP-table parse as GetAssociationMacAddresses but keeps the hostname and
        /// returns MacIPAddressPair records.
        /// </summary>
        public ArrayList GetDhcpClients()
        {
            string content = GetMyContent("http://" + ipAddress + "/DHCPTable.asp");
            int length = content.Length;
            int startIndex = 0;
            string IP = string.Empty;
            string MAC = string.Empty;
            string Hostname = string.Empty;
            string InterfaceStr = string.Empty;
            if (myDhcpClients == null)
                myDhcpClients = new ArrayList();
            if (myDhcpClients.Count > 0)
                myDhcpClients.Clear();
            int index = content.IndexOf("new AAA('", startIndex, length - startIndex);
            while (index >= startIndex)
            {
                int dex = content.IndexOf(");", index, length - index);
                if (dex < index)
                    throw new Exception("no matching \");\" for association info");
                Regex mineRegex = new Regex(@"'(.*)','(.*)','(.*)','(.*)','(.*)'");
                string str = content.Substring(index + 8, dex - index - 8);
                Match match_result = mineRegex.Match(str);
                if (match_result.Success)
                {
                    Hostname = match_result.Groups[1].Value;
                    IP = match_result.Groups[2].Value;
                    MAC = match_result.Groups[3].Value;
                    InterfaceStr = match_result.Groups[5].Value;
                }
                if (InterfaceStr == "WL")  // make sure it is wireless here
                {
                    // Colons are removed, so "00:11:22:33:44:55" is stored as "001122334455".
                    string[] tmpArray = MAC.Split(':');
                    string tmpMac = string.Empty;
                    foreach (string eachOne in tmpArray)
                    {
                        tmpMac += eachOne;
                    }
                    MacIPAddressPair association = new MacIPAddressPair();
                    association.HostName = Hostname;
                    association.IpAddress = IP;
                    association.MacAddress = tmpMac;
                    myDhcpClients.Add(association);
                }
                startIndex = dex + 5;
                index = content.IndexOf("new AAA('", startIndex, length - startIndex);
            }
            return myDhcpClients;
        }
    }
}
