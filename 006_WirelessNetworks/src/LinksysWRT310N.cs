/*
 * Reads and changes a home router's wireless, security, MAC filter and DHCP settings by driving
 * its web admin pages over HTTP. To read a setting, a property fetches an .asp page through
 * GetMyContent and hands the HTML to a private Get... parser. The parser finds fixed text markers
 * with IndexOf and Substring and stores the result in a field, which the property then returns. To
 * change a setting, a method builds a form body in postString and starts BeginGetRequestStream. It
 * then blocks on allDone until generic_Callback has written the body, drains the reply and pauses
 * one second; several setters then re-read the page and throw or return false if the device did
 * not take the value. postString, processName and allDone are shared per instance, so posts must
 * run one at a time.
 */
using System;
using System.Text;
using System.Collections;
using System.Threading;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace WirelessNetworks
{
    /// <summary>
    /// One router reached by IP address, exposed as a single BSS on one fixed 2.4 GHz G radio, so
    /// the BSS lookups hand back this same instance. Properties that touch the device throw while
    /// status is Uninitialized, OffLine or OnLine; CheckDeviceHttpAccess or GetFirmwareInfo must
    /// first move it to HttpAccessible.
    /// </summary>
    public class LinksysWRT310N   : CNetworkDeviceExclusive, IAccessPoint,  IApBss, IRadio, IMacFilter, IAssociation, ISetByWireless, IDhcpServer
    {
        #region Private data members

        /// <summary>
        /// Nothing in this class changes the band; BandInUse returns it as is.
        /// </summary>
        private WirelessBand band = WirelessBand.Band2GHz;
        /// <summary>
        /// Sizes the two fixed tables below at 32 entries each.
        /// </summary>
        private const int MAXMACADDRESSES = 32;
        /// <summary>
        /// Upper bound on filter rule indices: GetMACList scans rules 0 to 23,
        /// UpdateMACForwardListOnDevice posts exactly 24 rules, and GetMACFilteringInfo uses it as
        /// the capacity when it has to create macList.
        /// </summary>
        private int MAXNUMBEROFADDRESSES = 24;   // hard code from the device -- an array of smaller size                                                       // because the last MAC can not be used to                                                      // block MAC addresses
      
        private int[] macTable = new int[MAXMACADDRESSES];
        private string[] macAddressTable = new string[MAXMACADDRESSES];
        /// <summary>
        /// Capability flags are fixed here and only read back through the CanDo... properties; no
        /// method in this class changes them.
        /// </summary>
        private bool canDoMACFilterBlock = true;
        private bool canDoMACFilterForward = true;
        private PowerStatus wirelessPowerStatus = PowerStatus.Unknown;
        private bool canDoWirelessPowerSwitch = false;       // false -- no way to switch on and off wireless card

        /// <summary>
        /// Filled by GetSecuritySettings from the security page; read back by EncryptionState,
        /// SetNoEncryption and SetWpaPsk.
        /// </summary>
        private EncryptionType encryptionState = EncryptionType.NoEncryption;

        private bool canDoSSIDHiding = true;
        private bool canDoRadiusSettings = true;
        private bool canDo8021xReauthentication = false;
        private bool canDoWPA = true;

        /// <summary>
        /// SSID as last parsed by GetSSID; GetBssBySsid compares against it and
        /// GetAssociationMacAddresses copies it into every entry, so it stays null until some page
        /// read has run.
        /// </summary>
        private string ssid;
        /// <summary>
        /// Set by SetSSID just before it is percent-encoded into the post body.
        /// </summary>
        private string newSSID;

        /// <summary>
        /// Only updated when the parsed channel is non-zero, so on auto channel it keeps the
        /// frequency of the last fixed channel read (or 0).
        /// </summary>
        private int frequency;
        /// <summary>
        /// Raw channel from the page; 0 is the page's value for automatic selection.
        /// </summary>
        private int channelNumber;
        private int newChannel;

        private WEPKey wepKey;

        /// <summary>
        /// Created on first use by GetPskInfo and then reused, so callers holding the returned
        /// object see later key updates in place.
        /// </summary>
        private WPAPSKKey wpaPskKey;
        /// <summary>
        /// SetWpaPsk stores the requested key, mode and cipher in these three fields before calling
        /// SetPSK, which reads them to build its post; the call order matters.
        /// </summary>
        private WPAPSKKey newPskKey;
        private PSKMode newPskMode;
        private CipherMode newCipherMode;

        /// <summary>
        /// Both flags are written by GetMACFilterStatus and decide which of BlockList and
        /// ForwardList returns the list.
        /// </summary>
        private bool useMACFiltering = false;
        private bool useMACFilterForwarding = false;

        /// <summary>
        /// One list serves reads, local additions and the filter post. Capacity 24 matches
        /// MAXNUMBEROFADDRESSES, so a full list fills every rule slot on the device.
        /// </summary>
        private MACList macList = new MACList(24);

        /// <summary>
        /// True when the page's wl_closed radio with value 0 is checked; see GetSSIDBroadcasting.
        /// </summary>
        private bool ssidBroadcasting;
        /// <summary>
        /// Set by GetSecuritySettings for the enterprise and radius security modes.
        /// </summary>
        private bool use8021x;
        /// <summary>
        /// Set to true by GetChannelNumber when the page reports channel 0.
        /// </summary>
        private bool useChannelAutoSelect = false;
        /// <summary>
        /// Defaults to open system until GetSecuritySettings reads the security page.
        /// </summary>
        private AuthenticationType authenticationState = AuthenticationType.OpenSystem;

        private ArrayList mySSIDs;
        private ArrayList myRadios;
        private ArrayList myRadiusServers;
        /// <summary>
        /// Created on first use and then cleared and refilled on each call, so every call returns
        /// the same ArrayList object.
        /// </summary>
        private ArrayList myAssociatedStas;
        private ArrayList myDhcpClients;

        /// <summary>
        /// Written only by GetDHCPSettings; true when the page selects the dhcp option rather than
        /// static.
        /// </summary>
        private bool bUseDhcp;

        /// <summary>
        /// Label for the post in progress, assigned just before each BeginGetRequestStream.
        /// </summary>
        public string processName;
        /// <summary>
        /// Body that generic_Callback writes to the request stream; each post method must assign it
        /// before BeginGetRequestStream, since the callback reads whatever value the field holds at
        /// that moment.
        /// </summary>
        private string postString;

        /// <summary>
        /// Stamped by PreparePost with the local time of each post.
        /// </summary>
        private DateTime lastLoginTime = DateTime.MinValue;   // unsafe way to control logging-in.

        private double LOGINEXPIRETIMEPERIODINSECONDS = 60;   

        /// <summary>
        /// Index 0 is automatic selection and index n (1 to 11) is channel n, whose listed
        /// frequency is 2412 + 5 × (n − 1) MHz; for example channel 6 gives 2412 + 25 = 2437 MHz.
        /// </summary>
        private string[] mySupportedChannels = new string[] { "auto", "Channel 1 (2412 MHz)", "Channel 2 (2417 MHz)",
                                                              "Channel 3 (2422 MHz)", "Channel 4 (2427 MHz)",
                                                              "Channel 5 (2432 MHz)", "Channel 6 (2437 MHz)",
                                                              "Channel 7 (2442 MHz)", "Channel 8 (2447 MHz)",
                                                              "Channel 9 (2452 MHz)", "Channel 10 (2457 MHz)",
                                                              "Channel 11 (2462 MHz)" };
        #endregion

 

        

        /// <summary>
        /// Stores the login, sets fixed vendor and model names and prepares the credential and wait
        /// event every later request uses. No page is fetched here.
        /// </summary>
        public LinksysWRT310N(string ip, string user, string pass)
            : base(ip)
        {
            username = user;
            password = pass;

            vendorName = "Cisco-Linksys";

            modelName = "WRT310N";

            CustomBasic basic = new CustomBasic();

            // The third NetworkCredential argument is the domain; the model name is passed in that
            // slot.
            netCredential = new NetworkCredential(username, password, modelName);
            // Starts unsignaled so the first WaitOne in a post method blocks until
            // generic_Callback calls Set.
            allDone = new ManualResetEvent(false);

            // 30000 milliseconds, that is 30 seconds.
            defaultTimeout = 30000;
        }

        /// <summary>
        /// Every page read in this class goes through here, so each fetch carries the same stored
        /// credential.
        /// </summary>
        public string GetMyContent(string url)
        {
            return GetContent(url, netCredential);

        }

        /// <summary>
        /// Promotes status to HttpAccessible only when the status page contains the model string at
        /// an index above 0. On any other page content the status is left as it was, and a failed
        /// fetch throws from GetContent. PreparePost also calls this before every post.
        /// </summary>
        public override void CheckDeviceHttpAccess()
        {
           
             string pagestr = GetMyContent("http://" + ipAddress + "/Status_Router.asp");
             int position = pagestr.IndexOf("WRT310N");
             if (position > 0)
             {
               status = NetworkDeviceStatus.HttpAccessible;
             }
        }

        /// <summary>
        /// Reads the firmware version from the status page and marks the device HTTP-accessible
        /// when the version marker is present. The while loop runs at most once, because both
        /// branches break.
        /// </summary>
        private void GetFirmwareInfo()
        {
            bool foundFirmware = false;
 
           
            string url = "http://" + ipAddress + "/Status_Router.asp";  // can be any page that displays firmware version
            string str = GetMyContent(url);
            int start=0;
            int end=str.Length;
            int size = end - start;
            while (foundFirmware == false)
            {
                // search for firmware information
                int firmwarePosition = str.IndexOf("Capture(share.firmwarever)", start, size);
                if (firmwarePosition > -1)
                {
                    // Finding the marker also proves the admin pages answer, so status is raised
                    // here as well as in CheckDeviceHttpAccess.
                    status = NetworkDeviceStatus.HttpAccessible;
                    foundFirmware = true;


                    // Takes the 100 characters after the marker; Substring throws
                    // ArgumentOutOfRangeException if fewer than 100 remain in the page.
                    string firmwareString = str.Substring(firmwarePosition + "Capture(share.firmwarever)".Length, 100);
                    // The group needs a 'v', a digit, a dot, digits, a dot and digits; for text
                    // such as "v1.0.05" the captured value is "v1.0.05". If nothing matches,
                    // firmwareVersion keeps its previous value.
                    Regex re = new Regex(@".*(v\d\.\d\d*\.\d+).*");
                    Match result = re.Match(firmwareString);
                    if (result.Success)
                    {
                        firmwareVersion = result.Groups[1].Captures[0].Value;
                    }  


                    break;
                }
                else
                    break;
            }

        }

        
        /// <summary>
        /// Looks inside the page's init() script for the dhcp_enable_disable(F,'...') call and
        /// checks the word after the opening quote. "static" sets bUseDhcp false and "dhcp" sets it
        /// true; any other word, a missing call or a missing init() throws. For
        /// "dhcp_enable_disable(F,'dhcp')" the result is true.
        /// </summary>
        private void GetDHCPSettings(string str)
        {
            int start = 0;
            int end = str.Length;
            int size = end - start;
            int indexOfInit = str.IndexOf("function init()", start, size);		//Find the where function init() is
            if (indexOfInit > -1)
	        {
		        // The count 1000 makes IndexOf throw ArgumentOutOfRangeException when fewer than
		        // 1000 characters follow init().
		        int positionOfChecked = str.IndexOf( "dhcp_enable_disable(F,'", indexOfInit, 1000 );
		        if( positionOfChecked > 0)
		        {
			        // Only the 20 characters after the quote are searched, and "static" is tested
			        // before "dhcp"; a -1 result fails the greater-than test.
			        if( str.IndexOf("static", positionOfChecked + "dhcp_enable_disable(F,'".Length, 20) > positionOfChecked)
			        {
				        bUseDhcp = false;
			        }
			        else if( str.IndexOf("dhcp", positionOfChecked + "dhcp_enable_disable(F,'".Length, 20) > positionOfChecked )
			        {
				        bUseDhcp = true;
			        }
			        else
			        {
				        bUseDhcp = false;
				        throw new Exception("Error parsing for DHCP server setting information!");
			        }
		        }
		        else
	 		        throw new Exception("Error parsing for DHCP server setting information, no DHCP checkbox!");
	        }
			 
	        else
	 	        throw new Exception("Error parsing for DHCP server setting information, no such variable found!");
        }
        
        /// <summary>
        /// Device info here means only the firmware version and the accessibility check that comes
        /// with it.
        /// </summary>
        public override void GetDeviceInfo()
        {
            GetFirmwareInfo();
        }
		#region Public properties
        public bool CanSwitchOnOffWirelessPower { get { return canDoWirelessPowerSwitch; } }

        public bool CanDoSSIDHiding { get { return canDoSSIDHiding; } }

        public bool CanDoWPA { get { return canDoWPA; } }

        public bool CanDoMACBlock { get { return canDoMACFilterBlock; } }

        public bool CanDoMACForward { get { return canDoMACFilterForward; } }

        public bool CanDoRadiusSettings { get { return canDoRadiusSettings; } }

        public bool CanDoReauthenticatePeriod { get { return canDo8021xReauthentication; } }

        /// <summary>
        /// One SSID and no VLAN support, matching the single BSS that GetTheOnlyBss returns.
        /// </summary>
        public bool CanDoMultipleSsid { get { return false; } }
        public bool CapableOfVlan{get{return false;}}

        public bool CanAutoSwitchChannel { get { return true; } }

        /// <summary>
        /// SSID and PSK go to the device as two separate posts, as SetWpaPskWithSSID does.
        /// </summary>
        public bool SetSSIDandPSKSeparately { get { return true; } }
        /// <summary>
        /// Every get and set fetches the basic wireless page again, so the returned value is never
        /// older than the call.
        /// </summary>
        public string SSID
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSID(str);

                return ssid;
            }
            set
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("SSID can not be set: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSID(str);

                // string.Equals is ordinal and case-sensitive, so an SSID that differs only in
                // letter case is still posted. An equal SSID returns without any request.
                if (ssid.Equals(value) == false)
                {
                    SetSSID(value);
                }
                else
                    return;


                // Read-back after the post; if the page still shows another SSID,
                // CDeviceCfgException reports both the requested and the current value.
                str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                                
                GetSSID(str);
                if (ssid.Equals(value) == false)
                    throw new CDeviceCfgException("Could not set SSID to " + value + ", the current SSID is " + ssid);
            }
        }



        /// <summary>
        /// Posts a new SSID to apply.cgi through the shared callback path. It returns true whenever
        /// it completes; a failed post surfaces as an exception from GetResponse instead.
        /// </summary>
        private bool SetSSID(string id)
        {
            newSSID = id;
            HttpWebRequest request;
            request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");

            // The referer names the form page the change is submitted from.
            request.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";

            request.Method = "POST";

	        // Runs the access check and a one-second pause before the request is sent; it can also
	        // raise status to HttpAccessible.
	        PreparePost();

            request.Credentials = netCredential;
            request.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            request.ContentType = "application/x-www-form-urlencoded";



            // Put the request data in a stream so it can be written to the HTTP server.
            RequestState state = new RequestState();
            state.request = request;


            processName = "Linksys WRT310N set SSID";
            // Uri.EscapeDataString percent-encodes the SSID so spaces or & cannot split the form;
            // "my net&1" becomes "my%20net%261".
            postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&commit=1&wl_ssid=" + Uri.EscapeDataString(newSSID);
            // The body is written on a thread-pool thread by generic_Callback, which signals
            // allDone when done or failed.
            request.BeginGetRequestStream(generic_Callback, state);


            // Wait for any Async process to complete.
            allDone.WaitOne();
            // Re-arms the event; without the reset the next post's WaitOne would return at once,
            // before its body was written.
            allDone.Reset();

            // Called only after the body is written; this is where an HTTP error or unreachable
            // device throws.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream responsestream = response.GetResponseStream();
            StreamReader reader2 = new StreamReader(responsestream);
            // The reply is drained and discarded; whether the change took effect is checked by the
            // caller re-reading the page.
            reader2.ReadToEnd();

            responsestream.Close();
            reader2.Close();
            response.Close();


            // Gives the device a second to apply the change before the caller's verifying read.
            Thread.Sleep(1000);
            return true;
        }

        /// <summary>
        /// Returns the array object itself, so a caller that changes an element changes this
        /// instance's list.
        /// </summary>
        public string[] SupportedChannels
        {
            get { return mySupportedChannels; }
        }


        /// <summary>
        /// Getter reads the channel page and returns the frequency GetChannelNumber derived from
        /// it.
        /// </summary>
        public int Frequency
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("Frequency not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetChannelNumber(str);

                return frequency;
            }
            set
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("Frequency can not be set: Device not accessible.");

                // The setter converts megahertz to a channel and routes through the ChannelNumber
                // setter, so the same status checks, post and read-back verification apply.
                int chan = ChannelFrequencyConverter.FreqToChannelNumber( value);
                ChannelNumber = chan;
          
            }
        }

        /// <summary>
        /// Channel 0 is what the page reports for automatic selection; the setter posts only when
        /// the value differs and throws CDeviceCfgException if the read-back still differs.
        /// </summary>
        public int ChannelNumber
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetChannelNumber(str);

                return channelNumber;
            }
            set
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("Channel can not be set: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetChannelNumber(str);

                if (channelNumber != value)
                {
                    SetChannel(value);
                }
                else
                    return;


                str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetChannelNumber(str);
                if (channelNumber != value)
                    throw new CDeviceCfgException("Could not set channel to " + value + ", the current channel is " + channelNumber.ToString());
            }
        }


        /// <summary>
        /// Posts wl_channel to apply.cgi with the same request sequence as SetSSID.
        /// </summary>
        private void SetChannel(int chan)
        {
                HttpWebRequest request;
                request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");
                newChannel = chan;

                request.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";

                request.Method = "POST";

                PreparePost();

                request.Credentials = netCredential;
                request.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
                request.PreAuthenticate = true;
                request.KeepAlive = true;
                request.ProtocolVersion = HttpVersion.Version11;
                request.ContentType = "application/x-www-form-urlencoded";

                // Put the request data in a stream so it can be written to the HTTP server.
                RequestState state = new RequestState();
                state.request = request;
                processName = "Linksys WRT310N set SSID";
                // The channel is appended as a plain decimal number, which needs no escaping.
                postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&commit=1&wl_channel=" 
                                + newChannel;
                request.BeginGetRequestStream(generic_Callback, state);


                // Wait for any Async process to complete.
                 allDone.WaitOne();
                 allDone.Reset();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream responsestream = response.GetResponseStream();
                StreamReader reader2 = new StreamReader(responsestream);
                reader2.ReadToEnd();

                responsestream.Close();
                reader2.Close();
                response.Close();


                Thread.Sleep(1000);
        }

        /// <summary>
        /// Each read fetches the security page, so the value reflects the device at the time of the
        /// call.
        /// </summary>
        public EncryptionType EncryptionState
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to Encryption State: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("Encryption State not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
                GetSecuritySettings(str);

                return encryptionState;
            }
        }

        /// <summary>
        /// Derived by GetSecuritySettings from security_mode2 and, for mixed PSK, from the cipher
        /// as well.
        /// </summary>
        public AuthenticationType AuthType
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to Authentication State: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("Authentication State not updated: Device not accessible.");
                string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

                GetSecuritySettings(str);

                return authenticationState;
            }
        }

        /// <summary>
        /// Returns the cached field without fetching any page.
        /// </summary>
        public WEPKey WepKeyValue
        {
            get {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to wep keys: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("Wep keys not updated: Device not accessible.");

                return wepKey; 
            }
        }



        /// <summary>
        /// The key is refreshed only when GetSecuritySettings sees a PSK mode; in other modes this
        /// returns whatever object was parsed before, or null.
        /// </summary>
        public WPAPSKKey WpaPskKeyValue
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to WPA PSK keys: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("WPA PSK keys not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
                GetSecuritySettings(str);

                return wpaPskKey;
            }
        }

        /// <summary>
        /// The setter reads, posts only when the state differs, then re-reads and throws
        /// CDeviceCfgException if the page still disagrees.
        /// </summary>
        public bool IsSSIDBroadcasting
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSIDBroadcasting(str);

                return ssidBroadcasting;
            }
            set
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting status can not be set: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

                GetSSIDBroadcasting(str);

                if (ssidBroadcasting.Equals(value) == false)
                {
                        SetSSIDBroadcastingStatus(value);
                }
                else
                    return;


                str = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");
                GetSSIDBroadcasting(str);
                if (ssidBroadcasting.Equals(value) == false)
                    throw new CDeviceCfgException("Could not set SSID broadcasting status to " + value.ToString()
                        + ", the current SSID broadcasting status is " + ssidBroadcasting.ToString());
            }
        }


        /// <summary>
        /// Posts wl_closed on the basic wireless page with the same request sequence as SetSSID.
        /// </summary>
        private void SetSSIDBroadcastingStatus(bool status)
        {
                HttpWebRequest request;
                request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");

                request.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";

                request.Method = "POST";

                PreparePost();

                request.Credentials = netCredential;
                request.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
                request.PreAuthenticate = true;
                request.KeepAlive = true;
                request.ProtocolVersion = HttpVersion.Version11;
                request.ContentType = "application/x-www-form-urlencoded";


                // Put the request data in a stream so it can be written to the HTTP server.
                RequestState state = new RequestState();
                state.request = request;

                processName = "Linksys WRT310N set SSID Broadcasting";
                postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&commit=1&wl_closed=" + (ssidBroadcasting ? "1" : "0");
                request.BeginGetRequestStream(generic_Callback, state);


                // Wait for any Async process to complete.
                allDone.WaitOne();
                allDone.Reset();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream responsestream = response.GetResponseStream();
                StreamReader reader2 = new StreamReader(responsestream);
                reader2.ReadToEnd();

                responsestream.Close();
                reader2.Close();
                response.Close();


                Thread.Sleep(1000);
        }


        /// <summary>
        /// True for the wpa_enterprise, wpa2_enterprise and radius security modes.
        /// </summary>
        public bool Is8021XEnabled
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to 8021x status: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("8021x status not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

                GetSecuritySettings(str);

                return use8021x;
            }
        }

        /// <summary>
        /// Always reports On and ignores assignments, in line with canDoWirelessPowerSwitch being
        /// false.
        /// </summary>
        public PowerStatus WirelessPower{
            get{
                return PowerStatus.On;
            }
            set{
                
            }
        }


        private void FlipPowerStatus(){

        }

        /// <summary>
        /// Creates the request with preauthentication, keep-alive and HTTP/1.1; callers still add
        /// method, referer, credentials and content type.
        /// </summary>
        private HttpWebRequest LinkSysCreateWebRequest(string url)
        {
            HttpWebRequest  returnRequest = (HttpWebRequest)WebRequest.Create(url);
            returnRequest.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            returnRequest.PreAuthenticate = true;
            returnRequest.KeepAlive = true;
            returnRequest.ProtocolVersion = HttpVersion.Version11; 

            return returnRequest;
        }
        public ArrayList RadiosUsed { get { return myRadios; } }

        public RadioTypes TypeOfRadio
        {
            // The radio type is fixed as G; the setter accepts and ignores any value.
            get { return RadioTypes.GRadio; }
            set
            {
                
            }
        }

        public ArrayList AllSsids
        {
            get { return mySSIDs; }
        }

        public ArrayList AllRadios { get { return myRadios; } }

        public WirelessBand BandInUse { get { return band; } }

        /// <summary>
        /// GetMACFilteringInfo also clears and reloads macList, so reading this discards any
        /// additions not yet posted.
        /// </summary>
        public bool IsUsingMACFiltering
        {
            get {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");

                GetMACFilteringInfo();

                return useMACFiltering;
            }
        }
        public bool IsUsingMACFilterForwarding
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");

                GetMACFilteringInfo();

                return useMACFilterForwarding;
            }
        }

        /// <summary>
        /// Posts to the filter page rather than apply.cgi, with keep-alive off and HTTP/1.0. The
        /// body turns MAC filtering off and resets the allow/deny mode.
        /// </summary>
        public void DisableMacFForwarding()
        {
                HttpWebRequest request;
                request = LinkSysCreateWebRequest("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");

                request.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";

                request.Method = "POST";

		        PreparePost();

                request.Credentials = netCredential;
                request.ContentType = "application/x-www-form-urlencoded";
                request.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
                request.PreAuthenticate = true;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version10;


                // Put the request data in a stream so it can be written to the HTTP server.
                RequestState state = new RequestState();
                state.request = request;

                processName = "D-link DIR655 disable MAC filtering";
		        postString = "config.mac_filter_enabled=false&config.mac_allow_deny=0&mode=0";
                request.BeginGetRequestStream(generic_Callback, state);

                // Waits for the body to be written, then reads the reply; a failed post throws here.
                allDone.WaitOne();
                allDone.Reset();

                // the answer is fetched and let go; a refused post throws here
                request.GetResponse().Close();

                Thread.Sleep(1000);
        }
        /// <summary>
        /// Uses the flags from the last filter read without fetching, and returns null while
        /// forwarding mode is on. Otherwise it returns the same macList object ForwardList returns.
        /// </summary>
        public MACList BlockList
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");

                if (useMACFilterForwarding == true)
                    return null;
                else
                    return macList;
            }
        }

        /// <summary>
        /// Refreshes first, then returns null only when filtering is on in block mode. With
        /// filtering off the refresh leaves macList empty, so an empty list comes back.
        /// </summary>
        public MACList ForwardList
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");

                GetMACFilteringInfo();

                if (useMACFilterForwarding == false && useMACFiltering == true)
                    return null;
                else
                    return macList;
            }
        }


        /// <summary>
        /// Reads the DHCP choice from the index page on each get; the setter does nothing.
        /// </summary>
        public bool IsDhcpServerOn
        {
            get
            {
                if (status == NetworkDeviceStatus.Uninitialized)
                    throw new CDeviceInvalidAccessException("Invalid access to DHCP server settings: Device not opened.");

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                    throw new CDeviceWebAccessException("DHCP server settings not updated: Device not accessible.");

                string str = GetMyContent("http://" + ipAddress + "/index.asp");

                GetDHCPSettings(str);

                return bUseDhcp;
            }
            set
            {
              
            }
        }
 #endregion
        
        #region Helper functions

        /// <summary>
        /// Called by every post method after the request is created and before the body is sent.
        /// Together with the trailing Thread.Sleep(1000) in each post method this adds at least two
        /// seconds per change.
        /// </summary>
        private void PreparePost()
        {
            CheckDeviceHttpAccess();
            lastLoginTime = DateTime.Now;

            Thread.Sleep(1000);
        }

        #endregion


		#region get accurate info about wireless settings

		/// <summary>
		/// Refreshes SSID, channel, security mode, PSK and MAC filter state in one call, after the
		/// same status checks as the properties.
		/// </summary>
		public void GetWirelessParameters()
		{
			if (status == NetworkDeviceStatus.Uninitialized)
				throw new CDeviceInvalidAccessException("Invalid access to get wireless parameters: Device not opened.");

			if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
				throw new CDeviceWebAccessException("wireless parameters not updated: Device not accessible.");
		  
			GetWireless11gPage();
            GetMACFilteringInfo();
		}

		/// <summary>
		/// Reads the basic page for SSID and channel, then the security page for mode, cipher and
		/// key.
		/// </summary>
		private void GetWireless11gPage()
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
        /// Finds the input named wl_ssid and reads its value from the 50 characters before the tag,
        /// because the page puts value='...' ahead of name. Throws CDeviceCfgException when no
        /// value is found in that window.
        /// </summary>
        private void GetSSID(string str)
        {
            // search for ssid 
            int start = 0;
            int end = str.Length;

            bool parseSucceed = false;
            string ssidTag = "name=\"wl_ssid\"";
            int tagSize = ssidTag.Length;
            int position = str.IndexOf(ssidTag, start, end - start);

            if (position > 0)
            {
                // Substring throws ArgumentOutOfRangeException if the tag sits within the first 50
                // characters of the page.
                string linestr = str.Substring(position - 50, 50);

                int position3 = linestr.IndexOf("value='");
                if (position3 >= 0)
                {
                    // The closing quote is searched from one character past the start of the
                    // value.
                    int position4 = linestr.IndexOf("'", position3 + 8);
                    if (position4 > position3)
                    {
                        // For a window ending "value='home' " the SSID starts 7 characters after
                        // value=' and its length is the closing quote's index minus that start,
                        // giving "home".
                        ssid = linestr.Substring(position3 + ("value='".Length),
                                                        position4 - position3 - ("value='").Length);
                        parseSucceed = true;
                    }
                }

            }
            if (parseSucceed == false)
            {
                throw new CDeviceCfgException("problem in searching for wireless ESSID");
            }


        }
        
        /// <summary>
        /// A checked radio with value 0 means broadcasting is on and value 1 means it is off. When
        /// neither is found the field keeps its previous value and no exception is thrown.
        /// </summary>
        private void GetSSIDBroadcasting(string str)
        {
            int start = 0;
            int end = str.Length;
            int size = end - start;
            int ssidTag = str.IndexOf("value=0 name=wl_closed checked", start, size);

            if (ssidTag > 0)
            {
                ssidBroadcasting = true;
                return;
            }

             ssidTag = str.IndexOf("value=1 name=wl_closed checked", start, size);

            if (ssidTag > 0)
            {
                ssidBroadcasting = false;
                return;
            }


        }


        /// <summary>
        /// Reads the quoted channel after var wl_channel = '. For "var wl_channel = '6'"
        /// channelNumber becomes 6, then frequency is derived from it through
        /// ChannelFrequencyConverter.
        /// </summary>
        private void GetChannelNumber(string str)
        {
            int start = 0;
            int end = str.Length;

            string wl_region_tag = "var wl_channel = '";
            
            // With start 0 the count end equals the page length, so the whole page is searched.
            int position = str.IndexOf(wl_region_tag, start, end);

            if (position > 0)
            {

                // The closing quote must be within 10 characters; IndexOf throws
                // ArgumentOutOfRangeException if fewer than 10 remain after the tag.
                int definedChannelPosition = str.IndexOf("'",
                                                          position + wl_region_tag.Length,
                                                          10);
                if (definedChannelPosition > position)
                {
                    // int.Parse throws FormatException if the quoted text is not a number.
                    channelNumber = int.Parse(str.Substring(position + wl_region_tag.Length,
                                            definedChannelPosition - position - wl_region_tag.Length));                  
                }
                else
                    throw new CDeviceCfgException("wrong searching pattern in finding channel number");


            }
            else
            {
                // Shows a modal message box and returns, leaving channelNumber and frequency at
                // their previous values, so the caller gets the old cached channel.
                MessageBox.Show("Did not find auto channel setting information on Linksys WRT310N!",
                                "Alert", MessageBoxButtons.OK);
                return;
            }

            
            if (channelNumber == 0)
                useChannelAutoSelect = true;


            if(channelNumber != 0)
            frequency = ChannelFrequencyConverter.ChannelToFreqMHz(channelNumber);
        }

        /// <summary>
        /// Works in two stages: security_mode2 sets the authentication type, then var enc sets the
        /// cipher and can override the encryption state. For PSK modes it finishes by parsing the
        /// key with GetPskInfo.
        /// </summary>
        private void GetSecuritySettings(string str)
        {
	        int start =0;	//Setting the starting value
	        int end = str.Length;					//The strings length
	        int size = end - start;

            bool wep = false, wpaPersonal = false;
            string securityString = string.Empty;
            // Flags are cleared on every call so a previous read cannot leak into this one.
            wep = use8021x = wpaPersonal = false;

	        int hexPosition = str.IndexOf(("var security_mode2 = '"), start, size);	//Find location of the security mode

            int closedPosition;
	        if (hexPosition > 0)
	        {
                // The closing quote must lie within 20 characters of the value start, or IndexOf
                // throws when the page ends sooner.
                closedPosition = str.IndexOf("'", hexPosition + "var security_mode2 = '".Length, 20);
		        if (closedPosition > hexPosition)
		        {
                    securityString = str.Substring(hexPosition + "var security_mode2 = '".Length, 
                                                   closedPosition - hexPosition - "var security_mode2 = '".Length );
                    if (securityString.Equals("wep", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        wep = true;
                    }
                    else if (securityString.Equals("wpa_personal", StringComparison.CurrentCultureIgnoreCase) == true
                            || securityString.Equals("wpa2_personal", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        wpaPersonal = true;
                    }

                    else if (securityString.Equals("wpa_enterprise", StringComparison.CurrentCultureIgnoreCase) == true
                            || securityString.Equals("wpa2_enterprise", StringComparison.CurrentCultureIgnoreCase) == true
                            || securityString.Equals("radius", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        use8021x = true;
                    }
                }

            }


	        // With no recognised mode the result is open system with no encryption. WEP alone
	        // keeps open authentication but marks WEP encryption; unrecognised strings fall into
	        // the first case.
	        if((wep == false) && (use8021x == false) && (wpaPersonal == false))
	        {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.NoEncryption;
	        }
	        else if( (wep == true) && (use8021x == false) && (wpaPersonal == false))
	        {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.WEP40or128;
	        }


	        // PSK and enterprise modes map one-to-one onto authentication types here; their
	        // encryption comes from the cipher stage below.
	        if(securityString.Equals("wpa_personal", StringComparison.CurrentCultureIgnoreCase) == true)
	        {
		        authenticationState = AuthenticationType.WPAPSK;
	        }
	        else if(securityString.Equals("wpa2_personal", StringComparison.CurrentCultureIgnoreCase) == true)
	        {
		        authenticationState = AuthenticationType.WPA2PSK;
	        }
	        else if(securityString.Equals("wpa_enterprise", StringComparison.CurrentCultureIgnoreCase) == true)
	        {
		        authenticationState = AuthenticationType.WPA;
	        }
	        else if(securityString.Equals("wpa2_enterprise", StringComparison.CurrentCultureIgnoreCase) == true)
	        {
		        authenticationState = AuthenticationType.WPA2;
	        }
	        else if(securityString.Equals("radius", StringComparison.CurrentCultureIgnoreCase) == true)
	        {
		        authenticationState = AuthenticationType.OneX;
	        }
          



	        // If var enc is absent the encryption state is set to none, even after the first stage
	        // chose WEP; a present but unrecognised value keeps the first stage's result.
	        hexPosition = str.IndexOf(("var enc = '"), start, size);	//Find location of the cipher

	        securityString = string.Empty;
            
            if (hexPosition > 0)
	        {
                closedPosition = str.IndexOf("'", hexPosition + "var enc = '".Length, 20);
		        if (closedPosition > hexPosition)
		        {
                    securityString = str.Substring(hexPosition + "var enc = '".Length, 
                                                closedPosition - hexPosition - "var enc = '".Length);
                    if (securityString.Equals("wep", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        encryptionState = EncryptionType.WEP40or128;
                    }
                      
                    else if (securityString.Equals("tkip", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        encryptionState = EncryptionType.TKIPOnly;
                    }
                    else if (securityString.Equals("aes", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        encryptionState = EncryptionType.AESCCMP;
                    }
                    else if (securityString.Equals("tkip+aes", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        encryptionState = EncryptionType.TKIPOrAESCCMP;
                    }
		        }
            }
            else
            {
                encryptionState = EncryptionType.NoEncryption;
            }
	        

            // WPA2 personal with the tkip+aes cipher is reported as the mixed mode; for example
            // security_mode2='wpa2_personal' and enc='tkip+aes' give WPAPSKorWPA2PSK.
            if (authenticationState == AuthenticationType.WPA2PSK
                && encryptionState == EncryptionType.TKIPOrAESCCMP)
            {
                authenticationState = AuthenticationType.WPAPSKorWPA2PSK;
            }

            if (authenticationState == AuthenticationType.WPA2PSK
                || authenticationState == AuthenticationType.WPAPSK
                || authenticationState == AuthenticationType.WPAPSKorWPA2PSK)
            {
                // GetPskInfo throws when the key field is missing, so in any PSK mode a page
                // without wl_wpa_psk makes every security read fail.
                GetPskInfo(str);
            }

	        return;
        }

        /// <summary>
        /// Reads the text between value=' and the next quote after the wl_wpa_psk field and stores
        /// it in wpaPskKey. value=' must occur within 200 characters of the field name and the
        /// closing quote within 70 characters after it; each failed step throws
        /// CDeviceCfgException.
        /// </summary>
        private void GetPskInfo(string str)
        {
	        int start =0;	//Setting the starting value
	        int end = str.Length;					//The strings length
            int size = end - start;					//The strings size

	        int pskPosition = str.IndexOf("name=wl_wpa_psk", start, size);	//Find where the key exists

	        if(pskPosition > -1)
	        {
		        int pskPosition2 = str.IndexOf("value='", pskPosition, 200);
		        if(pskPosition2 > pskPosition)
		        {
                    int valueStringLen = "value='".Length;
                    // The 70-character window covers a WPA passphrase (8 to 63 characters) or a
                    // 64-digit hex key, and IndexOf throws if fewer than 70 characters follow.
                    int closePosition = str.IndexOf("'", pskPosition2 + valueStringLen, 70);
                    if (closePosition > pskPosition2)			 
			        {
				        string pskString = str.Substring(pskPosition2 + valueStringLen, 
                                                    closePosition - pskPosition2 - valueStringLen);
				        if(wpaPskKey == null)
					        wpaPskKey = new WPAPSKKey();

				        wpaPskKey.PSKKey = pskString;
				        return;
                    }
			        else
				        throw new CDeviceCfgException("Incorrect searching for PSK key level 3");
		        }
		        else
			        throw new CDeviceCfgException("Incorrect searching for PSK key  level 2");
	        }
	        else
		        throw new CDeviceCfgException("Incorrect searching for PSK key  level 1");
        }

        /// <summary>
        /// Empties macList first, so any local additions not yet posted are lost. It then reads the
        /// filter page, sets the two filter flags and fills the list only when filtering is
        /// enabled.
        /// </summary>
        private void GetMACFilteringInfo()
        {
            if (macList == null)
                macList = new MACList(MAXNUMBEROFADDRESSES);
            else
                macList.Clear();
		
            string str = GetMyContent("http://" +ipAddress+ "/sdfads.asp");

            GetMACFilterStatus(str);
            if (useMACFiltering == true)
            {
                GetMACList(str);
            }
        }


        /// <summary>
        /// Finds the element with id mac_filter_enabled and looks for value="false" within 100
        /// characters, then value="true". false clears both flags and returns; true sets
        /// useMACFiltering; neither throws.
        /// </summary>
        private void GetMACFilterStatus(string str)
        {
	        int start =0;
	        int end = str.Length;					//String length
            int size = end - start;					//String size


	        int macPosition = str.IndexOf(("id=\"mac_filter_enabled\""), start, size);
	        int falsePosition;
	        if(macPosition > -1)
	        {
		        falsePosition = str.IndexOf(("value=\"false\""), macPosition, 100);
		        if(falsePosition > macPosition)
		        {
			        useMACFiltering = false;
                    useMACFilterForwarding = false;
               
			        return;
		        }
		        else
                {
                    falsePosition = str.IndexOf(("value=\"true\""), macPosition, 100);
                    if(falsePosition > macPosition)
                      useMACFiltering= true;
                    else
                        throw new CDeviceCfgException("Incorrect searching MAC filtering not enable nor disabled!");
                }


	        }
	        else
		        throw new CDeviceCfgException("could not find related information for mac filtering status");


            // Searches after the matched value="true" for mac_allow_deny. A value of 0 means
            // forwarding (allow list) and 1 means blocking; this matches the 0 that
            // UpdateMACForwardListOnDevice posts. If the element is absent, useMACFilterForwarding
            // keeps its previous value.
            int whoPosition = str.IndexOf(("id=\"mac_allow_deny\""), falsePosition, size - falsePosition);
            if (whoPosition > falsePosition)
            {
                int denyPosition = str.IndexOf(("value=\"0\""), whoPosition, 100);
                if (denyPosition > whoPosition)
                {
                    useMACFilterForwarding = true;
                    return;
                }
                int allowPosition = str.IndexOf(("value=\"1\""), whoPosition, 100);
                if (allowPosition > whoPosition)
                {
                    useMACFilterForwarding = false;
                    return;
                }
      
			        throw new CDeviceCfgException("Incorrect searching for mac filtering status");
            }

	       
        }

        /// <summary>
        /// Walks rule indices 0 to 23. Each rule whose enabled_ element reads true adds the 17
        /// characters after its mac_addr value attribute, six two-digit octets and five separators,
        /// to macList.
        /// </summary>
        private void GetMACList(string str)
        {
	        int i =0;
            int start=0;
	        int end = str.Length;
	        int size = end-start;			// string size

            string firstTag = "id=\"enabled_";
            string firstList = "name=\"config.mac_filter_rules[";
            string secondList = "].mac_addr\" value=\"";		// 12 B7 51 06 79 6F
            
	        
			
            macList.Clear();

	        for(i=0;i<this.MAXNUMBEROFADDRESSES;i++)
	        {
		        int macPosition = str.IndexOf(firstTag + i.ToString(), start, size - start);
		        if(macPosition > 0)
		        {
			        // The search start moves to each rule found so later rules are looked for
			        // further down the page.
			        start = macPosition;
                    // given current MAC address is enabled
                    if (str.IndexOf("value=\"true\"", macPosition, 80) > 0)
			        {

                        string patternBeforeMac = firstList + i.ToString() + secondList;

				        int macac=patternBeforeMac.Length;

				        int macPosition2 = str.IndexOf(patternBeforeMac, start, size - start);
                        // The address pattern must appear after the rule's enabled tag or the read
                        // fails with CDeviceCfgException.
                        if (macPosition2 > start)
			             {
                            string mac = str.Substring(macPosition2 + macac, 17);
                            this.macList.Add(new MACAddress(mac));				     
			             }
                        else
                            throw new CDeviceCfgException("Could not find the expected MAC address!");

                    }

                }
            }
        }
        #endregion
	
		#region Device implementation of  IWireless functions

		/// <summary>
		/// The radio is fixed, so adding or removing a radio has no effect.
		/// </summary>
		public void UseRadio(IRadio radio)
		{
			return;
		}

		public void RemoveRadio(IRadio radio)
		{
			return;
		}
		#endregion

		#region Device implementation of IWpa 
		
		/// <summary>
		/// Returns true at once if the device is already open with no encryption. Otherwise it
		/// posts security_mode2=disabled, re-reads the security page and returns false if either
		/// setting still differs.
		/// </summary>
		public bool SetNoEncryption()
		{
            string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(str);
            if (authenticationState.Equals(AuthenticationType.OpenSystem) &&
                encryptionState.Equals(EncryptionType.NoEncryption) )
            {
                return true;
            }

            OpenNoEncryption();
            str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(str);
            if (authenticationState.Equals(AuthenticationType.OpenSystem) == false
                || encryptionState.Equals(EncryptionType.NoEncryption) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Posts to apply.cgi with the security page as referer, using the same blocking request
        /// sequence as the other setters.
        /// </summary>
        private void OpenNoEncryption()
        {
                HttpWebRequest request;
                request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");

                request.Referer = "http://" + ipAddress + "/WL_WPATable.asp";

                request.Method = "POST";

                PreparePost();

                request.Credentials = netCredential;
                request.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
                request.PreAuthenticate = true;
                request.KeepAlive = true;
                request.ProtocolVersion = HttpVersion.Version11;
                request.ContentType = "application/x-www-form-urlencoded";

                // Put the request data in a stream so it can be written to the HTTP server.
                RequestState state = new RequestState();
                state.request = request;
                processName = "Linksys WRT310N set wireless open and no encryption";
                postString = "submit_button=WL_WPATable&change_action=gozila_cgi&submit_type=&action=&"
                           + "security_mode_last=&wl_wep_last=&wait_time=3&wsc_nwkey="
                           + "&wl_wsc_mode=&wsc_security_auto="
                           + "&security_mode2=disabled";


                request.BeginGetRequestStream(generic_Callback, state);
                // Wait for any Async process to complete.
                allDone.WaitOne();
                allDone.Reset();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream responsestream = response.GetResponseStream();
                StreamReader reader2 = new StreamReader(responsestream);
                reader2.ReadToEnd();

                responsestream.Close();
                reader2.Close();
                response.Close();


                Thread.Sleep(1000);

        }

        /// <summary>
        /// The SSID and the PSK go out as two posts. The SSID is not re-read here, unlike in the
        /// SSID property; only SetWpaPsk verifies its own result.
        /// </summary>
        public bool SetWpaPskWithSSID(string ssid, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            if (SetSSID(ssid) == false) return false;
            return SetWpaPsk(psk, psk_mode, cipher);
        }

        /// <summary>
        /// Runs on the thread pool once the request stream is ready. It writes the shared
        /// postString as ASCII and then sets allDone (also when the device cannot be reached),
        /// which releases the caller blocked in WaitOne.
        /// postString and allDone are instance fields, so only one post may be in flight per
        /// instance; a second concurrent post would overwrite the body and share the event.
        /// </summary>
        private void generic_Callback(IAsyncResult asynchronousResult)
        {
            // The request travels in RequestState so the callback can end the stream operation on
            // the request that started it.
            RequestState state = (RequestState)asynchronousResult.AsyncState;
            HttpWebRequest webrequest = state.request;

            try
            {
                // End the operation
                Stream postStream = webrequest.EndGetRequestStream(asynchronousResult);

                // Convert the string into a byte array.
                ASCIIEncoding encoding = new ASCIIEncoding();
                // All bodies are escaped or plain ASCII, so the byte count equals
                // postString.Length as the Write below assumes.
                byte[] byteArray = encoding.GetBytes(postString);

                // Write the request data.
                postStream.Write(byteArray, 0, postString.Length);
                // Closing the stream completes the body before GetResponse is called on the
                // waiting thread.
                postStream.Close();
            }
            catch (WebException)
            {
                // The device could not be reached: the setter's GetResponse throws the same
                // failure on the setter's thread.
            }
            finally
            {
                // Signals the waiting setter that the body is written or the post failed. Until
                // this point the setter must not call GetResponse.
                allDone.Set();
            }
        }

        /// <summary>
        /// Skips the post only when the device is already in mixed PSK mode with an equal key.
        /// After posting it re-reads the page and returns false if the mode or key string differs
        /// from what was asked.
        /// </summary>
        public bool SetWpaPsk(WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            string str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(str);

            if (authenticationState.Equals(AuthenticationType.WPAPSKorWPA2PSK)
                && wpaPskKey.Equals(psk) == true)
            {
                return true;
            }

            newPskKey = psk;
            newCipherMode = cipher;
            newPskMode = psk_mode;
            // Requires the three new... fields just assigned, since SetPSK builds its body from
            // them.
            SetPSK();

            str = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(str);

            // if failed to set WPA mode
            if (AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authenticationState].CompareTo
                (PSKModeStringConverter.PSKModeString[(int)psk_mode]) != 0)
                return false;
            // if the PSK key cannot be set
            if (wpaPskKey.PSKKey.CompareTo(psk.PSKKey) != 0)
            {
                return false;
            }
     
            return true;
        }

        /// <summary>
        /// Builds the security-page post from newPskKey, newPskMode and newCipherMode and sends it
        /// through apply.cgi. The device result is not checked here; SetWpaPsk does that.
        /// </summary>
        private void SetPSK()
        {
            string wpaModeString = string.Empty;


            HttpWebRequest request;
            request = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");
            request.Referer = "http://" + ipAddress + "/WL_WPATable.asp";
            request.Method = "POST";
            PreparePost();

            request.Credentials = netCredential;
            request.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            request.PreAuthenticate = true;
            request.KeepAlive = true;
            request.ProtocolVersion = HttpVersion.Version11;
            request.ContentType = "application/x-www-form-urlencoded";


            // Put the request data in a stream so it can be written to the HTTP server.
            RequestState state = new RequestState();
            state.request = request;

            if (newCipherMode == CipherMode.AES)
            {
                wpaModeString = "aes";
            }
            else if (newCipherMode == CipherMode.TKIP)
            {
                wpaModeString = "tkip";
            }
            else if (newCipherMode == CipherMode.AESandTKIP)
            {
                // %2B is the encoded '+', so the device receives "tkip+aes", the same value
                // GetSecuritySettings reads back as TKIPOrAESCCMP. A cipher mode not listed here
                // leaves wl_crypto empty.
                wpaModeString = "tkip%2Baes";
            }

            
            processName = "Linksys WRT310N set WPA PSK";
            // The passphrase is URL-encoded into both wsc_nwkey and wl_wpa_psk, so characters
            // such as & or + cannot change the posted fields. Any mode
            // other than WPAPSK is posted as wpa2_personal.
            postString = "submit_button=WL_WPATable&change_action=&submit_type=&action=Apply&"
                       + "security_mode_last=&wl_wep_last=&wait_time=3&wsc_nwkey="
                       + Uri.EscapeDataString(newPskKey.PSKKey)
                       + "&wl_wsc_mode=enabled&wsc_security_auto=0&security_mode2="
                       + ((newPskMode == PSKMode.WPAPSK) ? "wpa_personal" : "wpa2_personal")
                       + "&wl_crypto=&wl_crypto=" + wpaModeString
                       + "&wl_wpa_psk=" + Uri.EscapeDataString(newPskKey.PSKKey)
                       + "&wl_wpa_gtk_rekey=3600";


            request.BeginGetRequestStream(generic_Callback, state);

            // Wait for any Async process to complete.
            allDone.WaitOne();
            allDone.Reset();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream responsestream = response.GetResponseStream();
            StreamReader reader2 = new StreamReader(responsestream);
            reader2.ReadToEnd();

            responsestream.Close();
            reader2.Close();
            response.Close();


            Thread.Sleep(1000);
            return; 
        }

#endregion


        #region Device implementation of IMacFilter 

        public bool AddMacFilterForwardToList(MACAddress macAddress)
        {
            // Reads the device list only while the local list is empty, so local additions not yet
            // posted are kept.
            if (macList.count == 0)
                GetMACFilteringInfo();
            // A duplicate returns true without changing the list; a full list returns false.
            if (macList.Contains(macAddress))
            {
                return true;
            }
            if (macList.count == macList.maxCount )
                return false;
         
	        // The change is local only until UpdateMacFilterForwarding posts the whole list; any
	        // refresh before then clears it.
	        macList.Add(macAddress);

            return true;

        }

        /// <summary>
        /// Checks device status and the list, then posts the whole list. The result is not read
        /// back.
        /// </summary>
        public void UpdateMacFilterForwarding()
        {
             

            if (status == NetworkDeviceStatus.Uninitialized)
                throw new CDeviceInvalidAccessException("Invalid access to set MAC filters: Device not opened.");

            if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                throw new CDeviceWebAccessException("MAC filter settings can not be changed: Device not accessible.");

            if (macList == null)
                throw new CDeviceCfgException("MAC List not created, how can this happen?");


            UpdateMACForwardListOnDevice();
        }

       
        /// <summary>
        /// Turns filtering on in allow mode and rewrites all 24 rule slots. Slots 0 to count−1 hold
        /// macList entries and the rest are marked unused with empty addresses. With one address
        /// 00:11:22:33:44:55, rule 0 gets mac_addr=00%3A11%3A22%3A33%3A44%3A55 and rules 1 to 23
        /// are cleared.
        /// </summary>
        private void UpdateMACForwardListOnDevice()
        {
            HttpWebRequest request;
            request = LinkSysCreateWebRequest("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");

            request.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";

            request.Method = "POST";

	        PreparePost();

             request.Credentials = netCredential;
             request.ContentType = "application/x-www-form-urlencoded";
             request.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
             request.PreAuthenticate = true;
             request.KeepAlive = false;
             request.ProtocolVersion = HttpVersion.Version10;

            // Put the request data in a stream so it can be written to the HTTP server.
             RequestState state = new RequestState();
             state.request = request;

            string listString = "config.mac_filter_enabled=true&config.mac_allow_deny=0&mode=1";
                

            int i=0;

            for (i = 0; i < macList.count; i++)
            {
                MACAddress macAddress = (MACAddress)macList[i];

                // The address text is split on ':' and octets 0 to 5 are used, so it must yield at
                // least six parts.
                string[] octets = macAddress.ToStringWithFiveColons().Split(new char[] { ':' });

                // %5B, %5D and %3A are the encoded '[', ']' and ':' of the form field names and
                // address.
                listString = listString + "&config.mac_filter_rules%5B" + i.ToString()
                + "%5D.used=1&config.mac_filter_rules%5B" + i.ToString()
                + "%5D.enabled=true&config.mac_filter_rules%5B" + i.ToString()
                + "%5D.mac_addr=" + octets[0] + "%3A" + octets[1] + "%3A" + octets[2] + "%3A"
                                 + octets[3] + "%3A" + octets[4] + "%3A" + octets[5];
            }
            
            // Continues from the first unused index so every one of the 24 slots is sent each
            // time.
            for (; i < MAXNUMBEROFADDRESSES; i++)
            {
             listString = listString + "&config.mac_filter_rules%5B" + i.ToString()
                + "%5D.used=0&config.mac_filter_rules%5B" + i.ToString()
                + "%5D.enabled=false&config.mac_filter_rules%5B" + i.ToString()
                + "%5D.mac_addr=";

            }


            postString = listString;
            this.processName = "Update MAC Filtering list on Linksys WRT310N";

            request.BeginGetRequestStream(generic_Callback, state);
            // Wait for any Async process to complete.
            allDone.WaitOne();
            allDone.Reset();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream responsestream = response.GetResponseStream();
            StreamReader reader2 = new StreamReader(responsestream);
            reader2.ReadToEnd();

            responsestream.Close();
            reader2.Close();
            response.Close();


            Thread.Sleep(1000);

        }

        /// <summary>
        /// Removes the address from the local list only and returns true in every case, present or
        /// not; UpdateMacFilterForwarding must follow to change the device.
        /// </summary>
        public bool DropMacFilterForwardFromList(MACAddress macAddress)
        {
            if (macList.count == 0)
                return true;
            if (macList.Contains(macAddress) == false)
                return true;

            macList.Delete(macAddress);
           


            return true; 
        }
#endregion

        #region Device implementation of IAP functions

        public IApBss GetTheOnlyBss()
        {
            return this;
        }

        /// <summary>
        /// Re-reads the wireless and security pages, then compares ordinally against the fresh
        /// SSID; any other name gets null.
        /// </summary>
        public IApBss GetBssBySsid(string ssid )
        {
            GetWireless11gPage();
            if (ssid.CompareTo(this.ssid) == 0)
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// The BSS is fixed, so adding or removing one by name has no effect.
        /// </summary>
        public void AddApBss( IApBss bss)
        {
            return;
        }
        public void RemoveBssByName(string ssid)
        {
            return;
        }
#endregion

        #region Device implementation of IAssociation

        /// <summary>
        /// Reads the DHCP client table, where each client is a new AAA('...') entry with five
        /// quoted fields. Field 2 becomes the IP and field 3 the MAC, and every entry is tagged
        /// with the cached SSID.
        /// </summary>
        public ArrayList GetAssociationMacAddresses()
        {
            string str = GetMyContent("http://" + ipAddress + "/DHCPTable.asp");
            int end = str.Length;
            int start = 0;

            string dhcpClientIP = string.Empty;
            string dhcpClientMac = string.Empty;

            // initialize empty ArrayList
            if (myAssociatedStas == null) myAssociatedStas = new ArrayList();
            if (myAssociatedStas.Count > 0) myAssociatedStas.Clear();

            int beginInfo = str.IndexOf("new AAA('", start, end - start);
            // IndexOf returns -1 once no further entry exists, which ends the loop.
            while (beginInfo >= start)
            {
                int endInfo = str.IndexOf(");", beginInfo, end - beginInfo);
                if (endInfo < beginInfo)
                    throw new Exception("no matching \");\" for association info");

                Regex re = new Regex(@"'(.*)','(.*)','(.*)','(.*)','(.*)'");
                string clientInfo = str.Substring(beginInfo + ("new AAA(").Length,
                                                    endInfo - beginInfo - ("new AAA(").Length);

                Match result = re.Match(clientInfo);
                if (result.Success)
                {   
                    dhcpClientIP = result.Groups[2].Value;
                    dhcpClientMac = result.Groups[3].Value;
                }
                AssociationInformation associationInfo = new AssociationInformation();
                associationInfo.IP = dhcpClientIP;
                associationInfo.MAC = new MACAddress(dhcpClientMac);
                associationInfo.SSID = ssid;

                myAssociatedStas.Add(associationInfo);
                // Skips past the ");" that closed this entry before searching for the next one.
                start = endInfo + 5;
                beginInfo = str.IndexOf("new AAA('", start, end - start);
            };

            return myAssociatedStas;
        }

        /// <summary>
        /// Parses the same DHCP table as GetAssociationMacAddresses but keeps the host name too,
        /// and stores the MAC with its colons removed. The same ArrayList is cleared and refilled
        /// on each call.
        /// </summary>
        public ArrayList GetDhcpClients()
        {
            string str = GetMyContent("http://" + ipAddress + "/DHCPTable.asp");
            int end = str.Length;
            int start = 0;

            string dhcpClientIP = string.Empty;
            string dhcpClientMac = string.Empty;
            string dhcpClientHostName = string.Empty;
            // initialize empty ArrayList
            if (myDhcpClients == null) myDhcpClients = new ArrayList();
            if (myDhcpClients.Count > 0) myDhcpClients.Clear();

            int beginInfo = str.IndexOf("new AAA('", start, end - start);
            while (beginInfo >= start)
            {
                int endInfo = str.IndexOf(");", beginInfo, end - beginInfo);
                if (endInfo < beginInfo)
                    throw new Exception("no matching \");\" for association info");

                Regex re = new Regex(@"'(.*)','(.*)','(.*)','(.*)','(.*)'");
                string clientInfo = str.Substring(beginInfo + ("new AAA(").Length,
                                                    endInfo - beginInfo - ("new AAA(").Length);

                Match result = re.Match(clientInfo);
                if (result.Success)
                {
                    dhcpClientHostName = result.Groups[1].Value;
                    dhcpClientIP = result.Groups[2].Value;
                    dhcpClientMac = result.Groups[3].Value;
                }

                // Joining the split parts drops the separators, so "00:11:22:33:44:55" becomes
                // "001122334455".
                string[] octets = dhcpClientMac.ToString().Split(new char[] { ':' });
                string allOctets = string.Empty;
                foreach (string octet in octets)
                {
                    allOctets += octet;
                }

                MacIPAddressPair associationInfo = new MacIPAddressPair();
                associationInfo.HostName = dhcpClientHostName;
                associationInfo.IpAddress = dhcpClientIP;
                associationInfo.MacAddress = allOctets;
                myDhcpClients.Add(associationInfo);

                start = endInfo + 5;
                beginInfo = str.IndexOf("new AAA('", start, end - start);
            };
            
            return myDhcpClients;
        }

#endregion
    }
}
