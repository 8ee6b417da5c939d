/*
 * Drives a router's web administration pages over HTTP to read and change its wireless name,
 * channel, SSID broadcast, security mode and WPA key, MAC filter list and DHCP information. Reads
 * fetch a page with GetMyContent and scan its HTML or script text for fixed markers, storing what
 * they find in private fields that the public properties then return. Writes build a form-encoded
 * POST, hand its body to generic_Callback through the shared postString field and the allDone
 * event, wait for the upload, read and discard the reply, and pause a second. Most setters read
 * the current value first, skip the post when it already matches, and read again afterwards to
 * verify. Most public members first reject the CommunicationClosed, OffLine and OnLine statuses.
 * MAC forward list edits stay local until UpdateMacFilterForwarding posts the whole list.
 */
using System;
using System.Net;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.IO; 

namespace WirelessNetworks
{
    /// <summary>
    /// One object implements every device interface listed here; GetTheOnlyBss and GetBssBySsid
    /// hand back the instance itself as its single BSS.
    /// </summary>
    public class LinksysWRT54GL : CNetworkDeviceExclusive, IAccessPoint, IApBss, IRadio, IMacFilter, IAssociation, ISetByWireless, IDhcpServer
    {
        /// <summary>
        /// Capacity of macList and the number of filter rule slots written by
        /// UpdateMACForwardListOnDevice; slots past the list's count are posted as unused.
        /// </summary>
        private const int MAXMACADDRESSES = 24;

        private int[] macTable = new int[MAXMACADDRESSES];
        private string[] macAddressTable = new string[MAXMACADDRESSES];

        #region private member variables

        // wireless parameters
        private WirelessBand band = WirelessBand.Band2GHz;      // the band in use for the device
        /// <summary>
        /// Filled by GetSecuritySettings from the enc script variable and the selected security
        /// mode; NoEncryption when that variable is absent from the page.
        /// </summary>
        private EncryptionType encryptionState;
        /// <summary>
        /// Derived by GetChannelNumber from the channel through ChannelFrequencyConverter; it is
        /// left unchanged when the channel read is 0.
        /// </summary>
        private int frequency;
        private int channelNumber;                              // wireless channel number
        /// <summary>
        /// Holds the channel that SetChannel is about to post.
        /// </summary>
        private int newChannel;                                 // planed channel number
        private WEPKey wepKey;
        private WPAPSKKey wpaPskKey;
        /// <summary>
        /// Set by SetWpaPsk before it calls SetPSK, which reads its PSKKey into the post body.
        /// </summary>
        private WPAPSKKey newPskKey;

        // mac filtering
        private bool useMACFiltering;                           // use mac filtering
        private bool useMACFilterForwarding;                    // mac filtering type: false-block, true-forward
        private bool canDoMACFilterBlock = true;
        private bool canDoMACFilterForward = true;              // can do forwarding mac address

        // power
        private bool canDoWirelessPowerSwitch;
        private PowerStatus wirelessPowerStatus;                // current wireless status of device
        private bool ssidBroadcasting;                          // if the access point is broadcasting SSID
        private bool use8021x;                                  // if 8021x authentication in use
        private bool useChannelAutoSelect;                      // if using channel auto select

        // can do flags
        private bool canDoSSIDHiding = true;

        private bool canDo8021xReauthentication = true;

        // Radius settings
        private bool canDoRadiusSettings = true; // Linksys device can do radius setup in GUI;

        // authentication
        private AuthenticationType authenticationState;

        private bool canDoWPA = true;
        // My list of Wireless Network Name (ESSID).
        private ArrayList mySSIDs;

        // My list of radios on the device.
        private ArrayList myRadios;

        // The RADIUS servers
        private ArrayList myRadiusServers;

        /// <summary>
        /// One list serves both BlockList and ForwardList. GetMACFilteringInfo clears and refills
        /// it on every device read, and AddMacFilterForwardToList and DropMacFilterForwardFromList
        /// edit it locally.
        /// </summary>
        private MACList macList = new MACList(MAXMACADDRESSES);

        /// <summary>
        /// Stamped by PreparePost before each post.
        /// </summary>
        private DateTime lastLoginTime = DateTime.MinValue;
        private double LOGINEXPIRETIMEPERIODINSECONDS = 60.00;

        /// <summary>
        /// Cleared and refilled on each GetAssociationMacAddresses call; the same ArrayList
        /// instance is returned every time, so a reference from an earlier call shows the new
        /// contents.
        /// </summary>
        private ArrayList myAssociatedStas; // list of MACAddress

        /// <summary>
        /// Cleared and refilled on each GetDhcpClients call, returned as the same instance each
        /// time.
        /// </summary>
        private ArrayList myDhcpClients;  // list of host name, IP, mac

        /// <summary>
        /// Written only by GetDHCPSettings.
        /// </summary>
        private bool bUseDhcp;
        private string ssid;
        /// <summary>
        /// Set by SetSSID just before it builds the post body from it.
        /// </summary>
        private string newSSID;
        /// <summary>
        /// Set by SetWpaPsk together with newCipherMode; SetPSK maps them to the security_mode2 and
        /// wl_crypto form values.
        /// </summary>
        private PSKMode newPskMode;
        private CipherMode newCipherMode;

        /// <summary>
        /// Channels 1 to 11 only; SupportedChannels returns this array itself rather than a copy.
        /// </summary>
        private string[] mySupportedChannels = new string[]
                    {"Channel 1 (2412 MHz)", "Channel 2 (2417 MHz)", "Channel 3 (2422 MHz)",
                     "Channel 4 (2427 MHz)", "Channel 5 (2432 MHz)", "Channel 6 (2437 MHz)",
                     "Channel 7 (2442 MHz)", "Channel 8 (2447 MHz)", "Channel 9 (2452 MHz)",
                     "Channel 10 (2457 MHz)", "Channel 11 (2462 MHz)"};

        #endregion

        /// <summary>
        /// Set by every post builder to describe the operation in progress.
        /// </summary>
        public string processName;
        /// <summary>
        /// Body of the next POST. Each builder assigns it before BeginGetRequestStream, and
        /// generic_Callback reads it during the upload, so it must not change until allDone has
        /// been signalled.
        /// </summary>
        private string postString;


        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public LinksysWRT54GL(string ip, string user, string pass)
            : base(ip)
        {
            this.username = user;
            this.password = pass;
            this.vendorName = "Cisco-Linksys";
            this.modelName = "WRT54GL";

            new CustomBasic();
            // The same credential goes with every GET through GetMyContent and is assigned to
            // every POST; the third argument is the credential's domain.
            netCredential = new NetworkCredential(username, password, "WRT54GL");
            // Starts unsignalled. Each post waits on it until generic_Callback sets it, then
            // resets it so the next post waits again.
            allDone = new ManualResetEvent(false);

            defaultTimeout = 30000; // 30 seconds
        }
        #endregion

        /// <summary>
        /// Gets the web content from a url using my network credential
        /// </summary>
        public string GetMyContent(string url)
        {
            // Every page read goes through here, so all GETs carry the same credential.
            return base.GetContent(url, netCredential);
        }

        #region CheckDeviceHttpAccess

        public override void CheckDeviceHttpAccess()
        {
            // Status becomes HttpAccessible only when the model name appears past position 0; a
            // page without it leaves status as it was.
            string htmlCode = GetMyContent("http://" + ipAddress + "/Status_Router.asp");

            int index = htmlCode.IndexOf("WRT54GL");
            if (index > 0)
            {
                status = NetworkDeviceStatus.HttpAccessible;
            }
        } // end of check()

        private void GetFirmwareInfo()
        {
            // The loop body runs at most once: it either finds the marker and sets isFound, or
            // breaks.
            bool isFound = false;
            string htmlCode = GetMyContent("http://" + ipAddress + "/Status_Router.asp");

            int startIndex = 0;
            int strLen = htmlCode.Length;
            int length = strLen - startIndex;
            int index;
            while (!isFound)
            {
                index = htmlCode.IndexOf("Capture(share.firmwarever)", startIndex, length);
                if (index > -1)
                {
                    // Finding the firmware marker also marks the device as reachable over HTTP.
                    this.status = NetworkDeviceStatus.HttpAccessible;
                    isFound = true;
                    // Takes the 100 characters after the marker, which throws if the page ends
                    // sooner. The regex needs a version of the form v, digit, dot, digits, dot,
                    // digits followed by &nbsp; for example v4.30.7, and firmwareVersion is left
                    // unchanged otherwise.
                    string firmwareStr = htmlCode.Substring(index + "Capture(share.firmwarever)".Length, 100);
                    Regex firmverRegex = new Regex(@".*;(v\d\.\d\d*\.\d+)&nbsp.*");
                    Match firmverMatch = firmverRegex.Match(firmwareStr);
                    if (firmverMatch.Success)
                    {
                        this.firmwareVersion = firmverMatch.Groups[1].Captures[0].Value;
                    }
                } // end if
                else
                {
                    break;
                }
            } // end while
        }

        private void GetDHCPSettings(string str)
        {
            // Reads the DHCP server switch from the script of index.asp: it finds init(), then the
            // dhcp_enable_disable call within 1500 characters, then looks in the 20 characters
            // after the call's opening text. 'static' is tested before 'dhcp', so text holding
            // both reads as off. The 1500 and 20 counts make IndexOf throw
            // ArgumentOutOfRangeException if the page ends sooner.
            int startIndex = 0;
            int strLen = str.Length;
            int length = strLen - startIndex;

            // locate the init() function
            int idx = str.IndexOf("function init()", startIndex, length);
            if (idx > -1)
            {
                int idx2 = str.IndexOf("dhcp_enable_disable(document.setup", idx, 1500);
                if (idx2 > 0)
                {
                    if (str.IndexOf("static", idx2 + "dhcp_enable_disable(document.setup".Length, 20) > idx2)
                    { this.bUseDhcp = false; return; }
                    if (str.IndexOf("dhcp", idx2 + "dhcp_enable_disable(document.setup".Length, 20) > idx2)
                    { this.bUseDhcp = true; return; }
                    else
                    { this.bUseDhcp = false; throw new Exception("Error parsing for DHCP server setting information!"); }
                }
                else
                {
                    throw new Exception("Error parsing for DHCP server setting information, no DHCP checkbox!");
                }
            }
            else
            {
                throw new Exception("Error parsing for DHCP server setting information, no such variable found!");
            } // end if
        }

        /// <summary>
        /// Retrieve basic information of the device: firmware version.
        /// </summary>
        public override void GetDeviceInfo()
        {
            // Only the firmware version is read; firmwareVersion keeps its earlier value if the
            // marker or version pattern is missing.
            GetFirmwareInfo();
        }

        #endregion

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
            get { return this.canDoMACFilterBlock; }
        }

        public bool CanDoMACForward
        {
            get { return this.canDoMACFilterForward; }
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
        /// Fixed capabilities: one SSID, no VLAN, no automatic channel switching, and the SSID and
        /// the PSK are written by separate posts.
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

        public bool SetSSIDandPSKSeparately
        {
            get { return true; }
        }

        /// <summary>
        /// Get/Set the Service Set Identifier (ESSID).
        /// </summary>
        /// <exception cref="CDeviceWebAccessException">SSID can't update from or to the device via HTTP.</exception>
        public string SSID
        {
            get
            {
                // CommunicationClosed is rejected as not opened, and OffLine and OnLine as not
                // reachable. Any other status, such as HttpAccessible, goes on to a fresh page
                // read, so the SSID is never served from an earlier call.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
                }
                else if ((this.status == NetworkDeviceStatus.OffLine) || (this.status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");
                }

                string url = "http://" + ipAddress + "/Wireless_Basic.asp";
                string htmlPage = GetMyContent(url);
                GetSSID(htmlPage);
                return this.ssid;
            }
            set
            {
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
                }
                else if ((this.status == NetworkDeviceStatus.OffLine) || (this.status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("SSID can not be set: Device not accessible.");
                }

                // Reads first so an unchanged SSID costs no post, then reads again after posting.
                // A router that ignored or altered the name fails the second comparison and
                // CDeviceCfgException is thrown. string.Equals is ordinal and case-sensitive, so a
                // change of case alone is posted.
                string url = "http://" + ipAddress + "/Wireless_Basic.asp";
                string htmlPage = GetMyContent(url);
                GetSSID(htmlPage);
                if (!ssid.Equals(value))
                {
                    SetSSID(value);
                }
                else
                {
                    return;
                }
                htmlPage = GetMyContent(url);
                GetSSID(htmlPage);
                if (!ssid.Equals(value))
                {
                    throw new CDeviceCfgException("Could not set SSID to " + value
                        + ", the current SSID is " + this.ssid);
                }
            } // end of set
        } // end of SSID

        private bool SetSSID(string id)
        {
            // Posts only the wl_ssid field to apply.cgi with the Wireless_Basic page as referer.
            // It does not read the result back and returns true unless a step throws; the SSID
            // setter does the verifying.
            this.newSSID = id;
            System.Net.HttpWebRequest req = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");
            req.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";
            req.Method = "POST";
            // PreparePost fetches the status page and sleeps a second before the upload; it does
            // not touch postString, which is assigned afterwards.
            PreparePost();
            req.Credentials = netCredential;
            req.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            req.PreAuthenticate = true;
            req.KeepAlive = true;
            req.ProtocolVersion = HttpVersion.Version11;

                RequestState myState = new RequestState();
                myState.request = req;

            req.ContentType = "application/x-www-form-urlencoded";

            this.processName = "Linksys WRT54GL set SSID";
            // The new SSID is URL-encoded, so characters such as '&', '=', '+' or '%' in the name
            // reach the router as given.
            this.postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&change_action=&next_page=&wl_ssid=" + Uri.EscapeDataString(this.newSSID);

                // The callback writes postString into the request body and sets allDone; WaitOne
                // blocks this thread until then, and Reset re-arms the event for the next post.
                req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);          
                allDone.WaitOne();
                allDone.Reset();

                // GetResponse sends the uploaded form and blocks for the reply; the body is read
                // to the end and thrown away. An HTTP error status surfaces here as a
                // WebException.
                System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
                System.IO.Stream resStream = resp.GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader(resStream);
                sr.ReadToEnd();

                resStream.Close();
                sr.Close();
                resp.Close();

                // Gives the router a second to apply the change before a caller reads the page
                // again to verify it.
                Thread.Sleep(1000);
                return true;
        } // end of SetSSID

        public string[] SupportedChannels
        {
            get
            {
                return this.mySupportedChannels;
            }

        } // end of SupportedChannels

        /// <summary>
        /// The operating Frequency of the radio.
        /// </summary>
        public int Frequency
        {
            get
            {
                // Reads the channel from Wireless_Basic.asp and returns the frequency
                // GetChannelNumber derived; with channel 0 the earlier frequency comes back, which
                // is 0 on a new instance.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
                }
                else if ((this.status == NetworkDeviceStatus.OffLine) || (this.status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Frequency not updated: Device not accessible.");
                }

                string url = "http://" + ipAddress + "/Wireless_Basic.asp";
                string htmlPage = GetMyContent(url);
                GetChannelNumber(htmlPage);

                return frequency;

            } // end of get

            set
            {
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
                }
                else if ((this.status == NetworkDeviceStatus.OffLine) || (this.status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Frequency can not be set: Device not accessible.");
                }

                // Converts to a channel and hands over to the ChannelNumber setter, which repeats
                // the status checks and runs the read, post and verify cycle.
                int chanNum = ChannelFrequencyConverter.FreqToChannelNumber(value);
                this.ChannelNumber = chanNum;
            } // end of set

        } // end of Frequency

        /// <summary>
        /// AP channel number [1, 13]
        /// </summary>
        /// <returns>
        /// AP channel number
        /// </returns>
        public int ChannelNumber
        {
            get
            {
                // Parsed afresh from Wireless_Basic.asp on every call; the value is not cached
                // between calls.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
                }
                else if ((this.status == NetworkDeviceStatus.OffLine) || (this.status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");
                }

                string url = "http://" + ipAddress + "/Wireless_Basic.asp";
                string htmlPage = GetMyContent(url);
                GetChannelNumber(htmlPage);

                return channelNumber;

            } // end of get

            set
            {
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
                }
                else if ((this.status == NetworkDeviceStatus.OffLine) || (this.status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Channel can not be set: Device not accessible.");
                }

                string url = "http://" + ipAddress + "/Wireless_Basic.asp";
                string htmlPage = GetMyContent(url);
                GetChannelNumber(htmlPage);
                // Example: router on channel 11, value 6. The first read gives 11, SetChannel
                // posts wl_channel=6, and the second read must give 6 or CDeviceCfgException names
                // the channel it found. The value is not range-checked here; the router's answer
                // decides the outcome.
                if (this.channelNumber != value)
                {
                    SetChannel(value);
                }
                else
                {
                    return;
                }

                htmlPage = GetMyContent(url);
                GetChannelNumber(htmlPage);
                if (this.channelNumber != value)
                {
                    throw new CDeviceCfgException("Could not set channel to " + value
                        + ", the current channel is " + this.channelNumber.ToString());
                }
            } // end of set

        } // end of AP_Channel

        private void SetChannel(int chan)
        {
            // Same post pattern as SetSSID, sending only wl_channel as a decimal integer.
            System.Net.HttpWebRequest req = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");
            this.newChannel = chan;
            req.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";
            req.Method = "POST";
            PreparePost();
            req.Credentials = netCredential;
            req.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            req.PreAuthenticate = true;
            req.KeepAlive = true;
            req.ProtocolVersion = HttpVersion.Version11;

            RequestState myState = new RequestState();
            myState.request = req;

            req.ContentType = "application/x-www-form-urlencoded";

            this.processName = "Linksys WRT54GL set SSID";
            this.postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&change_action=&next_page=&wl_channel=" + this.newChannel;

            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);          
            allDone.WaitOne();
            allDone.Reset();

            System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
            System.IO.Stream resStream = resp.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(resStream);
            sr.ReadToEnd();

            resStream.Close();
            sr.Close();
            resp.Close();

            Thread.Sleep(1000);
        } // end of setChannel

        /// <summary>
        /// Gets the encrytion state of AP
        /// </summary>
        /// <value>The encryption state</value>
        public EncryptionType EncryptionState
        {
            get
            {
                // Both this and AuthType read WL_WPATable.asp again and run the full
                // GetSecuritySettings parse, which also refreshes use8021x and, for PSK modes,
                // wpaPskKey.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Encryption State: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Encryption State not updated: Device not accessible.");
                }

                string url = "http://" + ipAddress + "/WL_WPATable.asp";
                string htmlPage = GetMyContent(url);
                GetSecuritySettings(htmlPage);

                return this.encryptionState;
            } // end of get
        } // end of EncryptionState

        /// <summary>
        /// Gets the authentication state of AP
        /// </summary>
        /// <value>The authentication state.</value>
        public AuthenticationType AuthType
        {
            get
            {
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Authentication State: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Authentication State not updated: Device not accessible.");
                }

                string url = "http://" + ipAddress + "/WL_WPATable.asp";
                string htmlPage = GetMyContent(url);
                GetSecuritySettings(htmlPage);

                return this.authenticationState;
            } // end of get

        } // end of AuthenticationState


        /// <summary>
        /// Gets the Network Key (WEP Key) value
        /// </summary>
        /// <value>WEP Key. Object of class WepKey</value>
        /// <exception cref="CDeviceWebAccessException">Keys not updated due to HTTP unavailiability.</exception>
        public WEPKey WepKeyValue
        {
            get
            {
                // Unlike the other security getters, this returns the wepKey field without reading
                // any page.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to wep keys: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Wep keys not updated: Device not accessible.");
                }

                return this.wepKey;
            }

        }

        /// <summary>
        /// Gets the WPA PSK key value
        /// </summary>
        /// <value>WPA PSK key. Object of class WPAPSKKEY</value>
        /// <exception cref="CDeviceWebAccessException">Keys not updated due to HTTP unavailiability.</exception>
        public WPAPSKKey WpaPskKeyValue
        {
            get
            {
                // GetPskInfo runs only for PSK modes, so in other modes the returned object is
                // whatever an earlier PSK read left, or null.
                if (status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to WPA PSK keys: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("WPA PSK keys not updated: Device not accessible.");
                }

                string url = "http://" + ipAddress + "/WL_WPATable.asp";
                string htmlPage = GetMyContent(url);
                GetSecuritySettings(htmlPage);
                return this.wpaPskKey;
            }
        }

        /// <summary>
        /// Is SSID broadcasting ?
        /// </summary>
        public bool IsSSIDBroadcasting
        {
            get
            {
                // GetSSIDBroadcasting sets the field only when it finds one of the two radio
                // inputs checked; otherwise the value from the previous read, false on a new
                // instance, is returned.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");
                }

                string url = "http://" + ipAddress + "/Wireless_Basic.asp";
                string htmlPage = GetMyContent(url);
                GetSSIDBroadcasting(htmlPage);

                return ssidBroadcasting;
            }
            set
            {
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Wireless SSID broadcasting status can not be set: Device not accessible.");
                }

                // Read, post, read again and compare, as in the SSID setter; a mismatch after the
                // post throws CDeviceCfgException naming both values.
                string url = "http://" + ipAddress + "/Wireless_Basic.asp";
                string htmlPage = GetMyContent(url);
                GetSSIDBroadcasting(htmlPage);
                if (this.ssidBroadcasting != value)
                {
                    SetSSIDBroadcastingStatus(value);
                }
                else
                {
                    return;
                }

                htmlPage = GetMyContent(url);
                GetSSIDBroadcasting(htmlPage);
                if (this.ssidBroadcasting != value)
                {
                    throw new CDeviceCfgException("Could not set SSID broadcasting status to " + value.ToString()
                        + ", the current SSID broadcasting status is " + this.ssidBroadcasting.ToString());
                }
            }
        }

        private void SetSSIDBroadcastingStatus(bool status)
        {
            // Posts the wl_closed field of the Wireless_Basic form to apply.cgi through the shared
            // postString and allDone handshake.
            System.Net.HttpWebRequest req = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");
            req.Referer = "http://" + ipAddress + "/Wireless_Basic.asp";
            req.Method = "POST";

            PreparePost();

            req.Credentials = netCredential;
            req.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            req.PreAuthenticate = true;
            req.KeepAlive = true;
            req.ProtocolVersion = HttpVersion.Version11;
            req.ContentType = "application/x-www-form-urlencoded";
            RequestState myState = new RequestState();
            myState.request = req;

            this.processName = "Linksys WRT54GL set SSID Broadcasting";
            this.postString = "submit_button=Wireless_Basic&action=Apply&submit_type=&change_action=&next_page=&wl_closed="
                + (ssidBroadcasting ? "1" : "0");


            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);
            allDone.WaitOne();
            allDone.Reset();

            System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
            System.IO.Stream resStream = resp.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(resStream);
            sr.ReadToEnd();

            resStream.Close();
            sr.Close();
            resp.Close();

            Thread.Sleep(1000);
        } // end of SetSSIDBroadcastStatus

        public bool Is8021XEnabled
        {
            get
            {
                // True only when the selected security mode text names an enterprise WPA mode or
                // radius; GetSecuritySettings clears use8021x before each parse.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to 8021x status: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("8021x status not updated: Device not accessible.");
                }

                string url = "http://" + ipAddress + "/WL_WPATable.asp";
                string htmlPage = GetMyContent(url);
                GetSecuritySettings(htmlPage);

                return use8021x;
            }
        }

        public PowerStatus WirelessPower
        {
            get
            {
                return PowerStatus.On;
            } // end of get

            set
            {
            } // end of set

        } // end of WirelessPowerStatus

        private void FlipPowerStatus()
        {
        }

        /// <summary>
        /// Linksys routers only use HTTP/1.1 to send/retrieve content to/from webserver, prepare the http web request accordingly.
        /// </summary>
        private System.Net.HttpWebRequest LinkSysCreateWebRequest(string url)
        {
            // Sets authentication level, pre-authentication, keep-alive and HTTP/1.1. Credentials,
            // method and content type are left to the caller, and the MAC filter posts switch
            // keep-alive off and the protocol to HTTP/1.0 after this call.
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
            req.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            req.PreAuthenticate = true;
            req.KeepAlive = true;
            req.ProtocolVersion = HttpVersion.Version11;

            return req;
        }

        public ArrayList RadiosUsed
        {
            get { return this.myRadios; }
        }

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
            get { return this.mySSIDs; }
        }

        /// <summary>
        /// Gets the possible supported radios
        /// </summary>
        public ArrayList AllRadios
        {
            get { return this.myRadios; }
        } // end of AllRadios

        /// <summary>
        /// Gets the Wireless Band in use
        /// </summary>
        public WirelessBand BandInUse
        {
            get 
            {
                return this.band;
            } // end of get

        } // end of Band

        /// <summary>
        /// Gets a value indicating whether this instance is using MAC filtering.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is using MAC filtering; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="CDeviceWebAccessException">
        /// <example>
        /// <list type="bullet">
        /// <item><description>If the mac filter info can't be retrived from the access point due to HTTP access unavailiability.</description></item>
        /// </list>
        /// </example>
        /// </exception>
        public bool IsUsingMACFiltering
        {
            get
            {
                // GetMACFilteringInfo clears macList before reading, so addresses added with
                // AddMacFilterForwardToList but not yet written by UpdateMacFilterForwarding are
                // lost by this read. The same holds for IsUsingMACFilterForwarding, BlockList and
                // ForwardList.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                }

                // update filter info
                GetMACFilteringInfo();

                return this.useMACFiltering;
            } // end of get

        } // end of UsingMACFiltering

        public bool IsUsingMACFilterForwarding
        {
            get 
            {
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                }
                else if ((this.status == NetworkDeviceStatus.OffLine) || (this.status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                }

                // update filter info
                GetMACFilteringInfo();

                return this.useMACFilterForwarding;
            } // end of get

        }

        public void DisableMacFForwarding()
        {
            // Posts the filter form with filtering off and mode 0 over HTTP/1.0 without
            // keep-alive, as UpdateMACForwardListOnDevice does. The local macList is left as it
            // is, and no read follows to confirm the change.
            System.Net.HttpWebRequest req = LinkSysCreateWebRequest("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");
            req.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
            req.Method = "POST";
            PreparePost();
            req.Credentials = netCredential;
            req.ContentType = "application/x-www-form-urlencoded";
            req.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            req.PreAuthenticate = true;
            req.KeepAlive = false;
            req.ProtocolVersion = HttpVersion.Version10;

            RequestState myState = new RequestState();
            myState.request = req;

            this.processName = "D-link DIR655 disable MAC filtering";
            this.postString = "config.mac_filter_enabled=false&config.mac_allow_deny=0&mode=0";


            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);
            allDone.WaitOne();
            allDone.Reset();

            // the answer is fetched and let go; a refused post throws here
            req.GetResponse().Close();

            Thread.Sleep(1000);
        }
        /// <summary>
        /// gets the Mac Block list
        /// </summary>
        /// <value>
        /// list of mac address to block
        /// </value>
        /// <exception cref="CDeviceWebAccessException">
        /// <example>
        /// <list type="bullet">
        /// <item><description>If the device is not accessible via HTTP.</description></item>
        /// </list>
        /// </example>
        /// </exception>
        public MACList BlockList
        {
            get
            {
                // Returns the shared macList itself, so a caller holding it sees it cleared and
                // refilled on the next filter read.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                }

                // update filter info
                GetMACFilteringInfo();
                // Returns null in forward mode.
                if (this.useMACFilterForwarding)
                {
                    return null;
                }

                return this.macList;
            }

        } // end of BlockList

        /// <summary>
        /// gets the Forward mac address list
        /// </summary>
        /// <value>The mac list</value>
        /// <exception cref="CDeviceWebAccessException">
        /// <example>
        /// <list type="bullet">
        /// <item><description>If the mac filter info can't be retrived from the device due to HTTP maybe.</description></item>
        /// </list>
        /// </example>
        /// </exception>
        public MACList ForwardList
        {
            get
            {
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                }
                else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                }

                // update filter info
                GetMACFilteringInfo();
                // Null only when filtering is on in block mode. With filtering off the list is
                // returned empty, because GetMACFilteringInfo cleared it and skipped GetMACList.
                if (!useMACFilterForwarding && this.useMACFiltering)
                {
                    return null;
                }

                return this.macList;
            }

        }

        #region Dhcp Server methods

        public bool IsDhcpServerOn
        {
            get
            {
                // Read from index.asp; a parse failure in GetDHCPSettings throws a plain Exception
                // rather than one of the device exception types.
                if (this.status == NetworkDeviceStatus.CommunicationClosed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to DHCP server settings: Device not opened.");
                }
                else if ((this.status == NetworkDeviceStatus.OffLine) || (this.status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("DHCP server settings not updated: Device not accessible.");
                }

                string htmlCode = GetMyContent("http://" + ipAddress + "/index.asp");
                GetDHCPSettings(htmlCode);
                return this.bUseDhcp;
            }
            set
            {
            }
        }

        #endregion

        #region Internal functions
        private void PreparePost()
        {
            // Runs before every upload. CheckDeviceHttpAccess fetches the status page and may set
            // status to HttpAccessible, then lastLoginTime is stamped and the thread sleeps a
            // second, so each post, with the sleep that follows it, takes at least two seconds.
            CheckDeviceHttpAccess();
            this.lastLoginTime = DateTime.Now;
            Thread.Sleep(1000);
        }
        /// <summary>
        /// Use HTTP GET to obtain the web page, read all info needed.
        /// </summary>
        public void GetWirelessParameters()
        {
            // Refreshes SSID, channel, frequency, security settings, PSK and MAC filter state from
            // three page reads; the MAC read also discards unsaved local list edits.
            if (this.status == NetworkDeviceStatus.CommunicationClosed)
            {
                throw new CDeviceInvalidAccessException("Invalid access to get wireless parameters: Device not opened.");
            }
            else if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
            {
                throw new CDeviceWebAccessException("wireless parameters not updated: Device not accessible.");
            }
            GetWirelessBasicPage();
            GetMACFilteringInfo();
        }

        private void GetWirelessBasicPage()
        {
            // One fetch of Wireless_Basic.asp supplies both SSID and channel, then WL_WPATable.asp
            // supplies security. For WPAPSK the key is parsed a second time from the same page,
            // after GetSecuritySettings has already done so.
            string htmlPage = GetMyContent("http://" + ipAddress + "/Wireless_Basic.asp");

            GetSSID(htmlPage);
            GetChannelNumber(htmlPage);

            htmlPage = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");

            GetSecuritySettings(htmlPage);
            if (this.authenticationState.Equals(AuthenticationType.WPAPSK))
            {
                GetPskInfo(htmlPage);
            }
        }

        /// <summary>
        /// Reads the SSID from the page
        /// </summary>
        private void GetSSID(string str)
        {
            int startIndex = 0;
            int strLen = str.Length;
            int length = strLen - startIndex;
            bool searchFailed = true;

            // The value attribute is searched in the 50 characters before the name marker, so it
            // must come before the name in the tag. Example: if str2 ends with value='home' and
            // then the name marker, valueIdx finds value=', the closing quote is found four
            // characters on, and "home" becomes the SSID. A marker within the first 50 characters
            // makes Substring throw, and a value outside the window raises CDeviceCfgException.
            string ssidString = "name=\"wl_ssid\"";
            int m1_length = ssidString.Length;

            int index = str.IndexOf(ssidString, startIndex, length);
            if (index > 0)
            {
                string str2 = str.Substring(index - 50, 50);
                int valueIdx = str2.IndexOf("value='");
                if (valueIdx >= 0)
                {
                    // The search starts one character past the first SSID character, so that
                    // character is never taken as the closing quote; an SSID containing a single
                    // quote ends at that quote.
                    int tailIdx = str2.IndexOf("'", valueIdx + 8);
                    if (tailIdx > valueIdx)
                    {
                        this.ssid = str2.Substring(valueIdx + "value='".Length, tailIdx - valueIdx - "value='".Length);
                        searchFailed = false;
                    }
                }
            } // end of if

            if (searchFailed)
            {
                throw new CDeviceCfgException("problem in searching for wireless ESSID");
            }
        }

        private void GetSSIDBroadcasting(string str)
        {
            int startIndex = 0;
            int strLen = str.Length;
            int length = strLen - startIndex;

            // A checked radio input with value 0 means broadcasting and one with value 1 means
            // hidden; if neither is found checked, ssidBroadcasting keeps its previous value.
            if (str.IndexOf("value=0 name=wl_closed checked", startIndex, length) > 0)
            {
                ssidBroadcasting = true;
                return;
            }

            if (str.IndexOf("value=1 name=wl_closed checked", startIndex, length) > 0)
            {
                ssidBroadcasting = false;
            }
        }

        private void GetChannelNumber(string str)
        {

            int start_index = 0;
            int strLen = str.Length;
            int length = strLen - start_index;

            // Example: the page holds var wl_channel = '6'. ModeIndex is the start of the marker,
            // m1_length is 18, the closing quote sits at ModeIndex + 19, and the Substring of
            // length 19 - 18 = 1 yields "6".
            string ModeString = "var wl_channel = '";
            int m1_length = ModeString.Length;
            int ModeIndex = str.IndexOf(ModeString, start_index, strLen);
            if (ModeIndex > 0)
            {
                int str_start = ModeIndex;
                int str_length;
                // str_length holds the index of the closing quote, searched within 10 characters
                // after the opening quote; fewer than 10 characters left in the page throws
                // ArgumentOutOfRangeException.
                str_length = str.IndexOf("'", str_start + m1_length, 10);
                if (str_length > ModeIndex)
                {

                    // int.Parse throws FormatException if the quoted text is not a plain integer.
                    this.channelNumber = int.Parse(str.Substring(str_start + m1_length, str_length - ModeIndex - m1_length));
                }
                else
                {
                    throw new CDeviceCfgException("wrong searching pattern in finding channel number");
                }
            }
            else
            {
                // A missing channel variable is reported as the other parse failures are, so that
                // getters never return the previous channelNumber and frequency as read.
                throw new CDeviceCfgException("Did not find auto channel setting information on Linksys WRT54GL!");
            }

            // Channel 0 skips the frequency update, so Frequency then reports the earlier value.
            if (this.channelNumber != 0)
            {
                // Set the Frequency
                frequency = ChannelFrequencyConverter.ChannelToFreqMHz(this.channelNumber);
            }
        }

        private void GetSecuritySettings(string str)
        {
            int startIndex = 0;
            int strLen = str.Length;
            int length = strLen - startIndex;

            bool bWEP = false;
            bool bWPA = false;
            string securityStr = string.Empty;

            this.use8021x = false;
            bWEP = false;
            bWPA = false;
            // The selected option of the security_mode2 list is the first 'selected' within 700
            // characters of the list name, and the mode name is looked for in the 30 characters
            // before it. The 700 count throws if the page ends sooner.
            int m1_index = str.IndexOf("name=security_mode2", startIndex, length);
            int sel_index = -1;
            if (m1_index > 0)
            {
                sel_index = str.IndexOf("selected", m1_index, 700);//find the first selected security mode
            }
            if (sel_index > m1_index)
            {
                securityStr = str.Substring(sel_index - 30, 30);
                if (securityStr.IndexOf("wep", 0) > 0)
                {
                    bWEP = true;
                }
                else if (securityStr.IndexOf("wpa_personal", 0) > 0
                    || securityStr.IndexOf("wpa2_personal", 0) > 0)
                {
                    bWPA = true;
                }
                else if (securityStr.IndexOf("wpa_enterprise", 0) > 0
                    || securityStr.IndexOf("wpa2_enterprise", 0) > 0
                    || securityStr.IndexOf("radius", 0) > 0)
                {
                    use8021x = true;
                }
            } // end if found security mode selection

            // With no recognised mode, including when no selected option was found, the result is
            // open system without encryption. WEP alone gives open system with WEP, and the enc
            // variable below may still replace the encryption.
            if (!(bWEP || this.use8021x || bWPA))
            {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.NoEncryption;

            }
            else if (bWEP && !this.use8021x && !bWPA)
            {
                authenticationState = AuthenticationType.OpenSystem;
                encryptionState = EncryptionType.WEP40or128;
            }

            // Authentication for WPA, enterprise and radius modes comes from the mode name.
            // 'wpa_personal' is not a substring of 'wpa2_personal', nor 'wpa_enterprise' of
            // 'wpa2_enterprise', so the tests do not overlap.
            if (securityStr.Contains("wpa_personal"))
            {
                authenticationState = AuthenticationType.WPAPSK;
            }
            else if (securityStr.Contains("wpa2_personal"))
            {
                authenticationState = AuthenticationType.WPA2PSK;
            }
            else if (securityStr.Contains("wpa_enterprise"))
            {
                authenticationState = AuthenticationType.WPA;
            }
            else if (securityStr.Contains("wpa2_enterprise"))
            {
                authenticationState = AuthenticationType.WPA2;
            }
            else if (securityStr.Contains("radius"))
            {
                authenticationState = AuthenticationType.OneX;
            }

            // Encryption comes from the enc script variable when it is present: wep, tkip, aes or
            // tkip+aes, compared case-insensitively. Any other value leaves the encryption state
            // set above or by the previous parse. Without the variable, encryption is NoEncryption
            // whatever the mode.
            int m2_index = str.IndexOf("var enc = '", startIndex, length);
            string val = string.Empty;
            if (m2_index > 0)
            {


                int m2_length = "var enc = '".Length;
                int m3_index = str.IndexOf("'", m2_index + m2_length, 20);
                if (m3_index > m2_index)
                {
                    val = str.Substring(m2_index + m2_length, m3_index - m2_index - m2_length);
                    if (val.Equals("wep", StringComparison.CurrentCultureIgnoreCase))
                    {//old cisco wrt54g
                        encryptionState = EncryptionType.WEP40or128;
                    }
                    else if (val.Equals("tkip", StringComparison.CurrentCultureIgnoreCase))
                    {
                        encryptionState = EncryptionType.TKIPOnly;
                    }
                    else if (val.Equals("aes", StringComparison.CurrentCultureIgnoreCase))
                    {
                        encryptionState = EncryptionType.AESCCMP;
                    }
                    else if (val.Equals("tkip+aes", StringComparison.CurrentCultureIgnoreCase))
                    {
                        encryptionState = EncryptionType.TKIPOrAESCCMP;
                    }
                    
                }
            }

            else
            {
                encryptionState = EncryptionType.NoEncryption;
            }

            // Example: mode text containing wpa2_personal sets WPA2PSK, and enc 'tkip+aes' sets
            // TKIPOrAESCCMP, so the two combine into WPAPSKorWPA2PSK and the key is read next.
            if (authenticationState == AuthenticationType.WPA2PSK
                && encryptionState == EncryptionType.TKIPOrAESCCMP)
            {
                authenticationState = AuthenticationType.WPAPSKorWPA2PSK;
            }

            // get the psk info
            if (authenticationState == AuthenticationType.WPA2PSK
                || authenticationState == AuthenticationType.WPAPSK
                || authenticationState == AuthenticationType.WPAPSKorWPA2PSK)
            {
                // GetPskInfo throws CDeviceCfgException when a PSK-mode page lacks the key input,
                // so every read in a PSK mode depends on it.
                GetPskInfo(str);
            }
        }

        private void GetPskInfo(string str)
        {
            int startIndex = 0;
            int strLen = str.Length;
            int length = strLen - startIndex;

            // The key is the text between the quote after the value attribute and the next quote
            // within 70 characters; a key containing a quote is cut there. The wpaPskKey object is
            // created once and only its PSKKey is replaced later, so references held elsewhere see
            // the new key.
            int m1_index = str.IndexOf("name=wl_wpa_psk value='", startIndex, length);
            if (m1_index > 0)
            {
                int m1_length = "name=wl_wpa_psk value='".Length;
                int m2_index = str.IndexOf("'", m1_index + m1_length, 70);
                if (m2_index > m1_index)
                {
                    string psk = str.Substring(m1_index + m1_length, m2_index - m1_index - m1_length);
                    if (this.wpaPskKey == null)
                    {
                        this.wpaPskKey = new WPAPSKKey();
                    }
                    this.wpaPskKey.PSKKey = psk;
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

        #region update mac address filter
        private void GetMACFilteringInfo()
        {
            // macList is always emptied first and refilled only when filtering is enabled, so with
            // filtering disabled it stays empty.
            if (macList == null)
            {
                macList = new MACList(MAXMACADDRESSES);
            }
            else
            {
                macList.Clear();
            }

            string htmlCode = GetMyContent("http://" + ipAddress + "/sdfads.asp");

            // Status and list are both parsed from the same single fetch of the filter page.
            GetMACFilterStatus(htmlCode);

            if (this.useMACFiltering)
            {
                GetMACList(htmlCode);
            }

        } // end of GetMACFilteringInfo()

        private void GetMACFilterStatus(string str)
        {
            int startIndex = 0;
            int strLen = str.Length;
            int length = strLen - startIndex;
            int index;

            //check if using mac filtering
            index = str.IndexOf("id=\"mac_filter_enabled\"", startIndex, length);
            if (index > -1)
            {                
                //check if using mac filtering
                int retIndex = str.IndexOf("value=\"false\"", index, 100);
                if (retIndex > index)
                {
                    this.useMACFiltering = false;
                    this.useMACFilterForwarding = false;
                    return;
                }
                //check if using mac filtering
                retIndex = str.IndexOf("value=\"true\"", index, 100);
                if (retIndex > index)
                {
                    this.useMACFiltering = true;
                }
                else
                {
                    throw new CDeviceCfgException("Incorrect searching MAC filtering not enable nor disabled!");
                }//end of if

                // The mode input is searched only after the enable value. Value 0 means forward
                // and value 1 means block. If the mode input is absent, filtering is marked on and
                // useMACFilterForwarding keeps its previous value.
                int modeIndex = str.IndexOf("id=\"mac_allow_deny\"", retIndex, strLen - retIndex); //0=allow(forward), 1=deny(block)
                if (modeIndex > retIndex)
                {
                    //check if using mac filtering
                    int retIndex0 = str.IndexOf("value=\"0\"", modeIndex, 100);
                    if (retIndex0 > modeIndex)
                    {
                        this.useMACFilterForwarding = true;
                        return;
                    }
                    //check if using mac filtering
                    int retIndex1 = str.IndexOf("value=\"1\"", modeIndex, 100);
                    if (retIndex1 > modeIndex)
                    {
                        this.useMACFilterForwarding = false;
                        return;
                    }
                    else
                    {
                        throw new CDeviceCfgException("Incorrect searching for mac filtering status");
                    }

                }//end of if

            } // end of if found filter enable/disable string

            else
            {
                throw new CDeviceCfgException("could not find related information for mac filtering status");
            }
        }

        private void GetMACList(string str)
        {
            int startIndex = 0;
            int strLen = str.Length;
            int length = strLen - startIndex;
            int index;

            string str_t = "id=\"enabled_";
            string str_m1 = "name=\"config.mac_filter_rules[";
            string str_m2 = "].mac_addr\" value=\"";

            this.macList.Clear();

            // Slots 0 to 23 are checked in order, and startIndex advances to each slot found, so
            // each later slot is searched for only after it. A slot whose enabled input is not
            // marked true within 80 characters is skipped, as is a slot that is absent.
            for (int i = 0; i <= (MAXMACADDRESSES - 1); i++)
            {
                index = str.IndexOf(str_t + i.ToString(), startIndex, (strLen - startIndex));
                if (index > 0)
                {//position found 0 is not used intended
                    startIndex = index;
                    if (str.IndexOf("value=\"true\"", index, 80) > 0)
                    {
                        // use this mac
                        //search by the last address
                        string mac_str_m1_m2 = str_m1 + i.ToString() + str_m2;
                        int mac_str_length = mac_str_m1_m2.Length;
                        int macIndex = str.IndexOf(mac_str_m1_m2, startIndex, (strLen - startIndex));
                        if (macIndex > startIndex)
                        {
                            // Takes exactly 17 characters after the value attribute, the length of
                            // a colon-separated address such as 12:34:56:78:9A:BC, and passes them
                            // to the MACAddress constructor.
                            string mac_str = str.Substring(macIndex + mac_str_length, 17);
                            this.macList.Add(new MACAddress(mac_str));

                        }
                        else
                        {
                            throw new CDeviceCfgException("Could not find the expected MAC address!");
                        }
                    } // end if found enabled=true
                } // end if
            } // end for

        } // end of GetMACList
        #endregion

        #endregion

        public void UseRadio(IRadio radio)
        {
            
        }

        public void RemoveRadio(IRadio radio)
        {
            
        }

        /// <summary>
        /// sets no encryption
        /// </summary>
        public bool SetNoEncryption()
        {
            // Returns true at once if the device is already open without encryption. Otherwise it
            // posts security_mode2=disabled and reads again, returning false instead of throwing
            // when the device did not change.
            string htmlCode = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(htmlCode);
            if (authenticationState.Equals(AuthenticationType.OpenSystem)
                && encryptionState.Equals(EncryptionType.NoEncryption))
            {
                return true;
            }
            OpenNoEncryption();
            htmlCode = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(htmlCode);
            if (!authenticationState.Equals(AuthenticationType.OpenSystem)
                || !encryptionState.Equals(EncryptionType.NoEncryption))
            {
                return false;
            }
            return true;
        } // end of SetNoEncryption
        private void OpenNoEncryption()
        {
            System.Net.HttpWebRequest req = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");
            req.Referer = "http://" + ipAddress + "/WL_WPATable.asp";
            req.Method = "POST";
            PreparePost();
            req.Credentials = netCredential;
            req.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            req.PreAuthenticate = true;
            req.KeepAlive = true;
            req.ProtocolVersion = HttpVersion.Version11;
            req.ContentType = "application/x-www-form-urlencoded";

            RequestState myState = new RequestState();
            myState.request = req;

            this.processName = "Linksys WRT54GL set wireless open and no encryption";
            this.postString = "submit_button=WL_WPATable&change_action=&submit_type=&action=Apply&security_mode_last=&wl_wep_last=&security_mode2=disabled";

            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);
            allDone.WaitOne();
            allDone.Reset();

            System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
            System.IO.Stream resStream = resp.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(resStream);
            
            sr.ReadToEnd();

            resStream.Close();
            sr.Close();
            resp.Close();

            Thread.Sleep(1000);
        } // end of SetNoEncryption
        
        public bool SetWpaPskWithSSID(string ssid, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            // Two separate posts. SetSSID returns true unless it throws, and only the PSK step is
            // checked by a second read.
            if (SetSSID(ssid) == false)
            {
                return false;
            }
            return SetWpaPsk(psk, psk_mode, cipher);
        }


        /// <summary>
        /// Completes the upload started by BeginGetRequestStream: writes postString as ASCII to the
        /// request body, closes it and signals allDone so the waiting setter can read the response.
        /// A request that fails here (router unreachable, connection refused) still signals allDone;
        /// the setter's own GetResponse then throws the WebException to its caller.
        /// Because postString and allDone are instance fields, only one post may be in flight per
        /// instance; a second concurrent setter would overwrite the body before this callback reads
        /// it.
        /// </summary>
        private void generic_Callback(IAsyncResult asynchronousResult)
        {
            try
            {
                RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;
                System.Net.HttpWebRequest myHttpWebRequest = myRequestState.request;

                // End the operation
                System.IO.Stream streamResponse = myHttpWebRequest.EndGetRequestStream(asynchronousResult);
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

                // Convert the string into an array of bytes.
                byte[] buffer = encoding.GetBytes(this.postString);

                // Write the content to the request stream.
                streamResponse.Write(buffer, 0, postString.Length);
                streamResponse.Close();
            }
            catch (WebException)
            {
            }
            finally
            {
                allDone.Set();
            }
        }

        public bool SetWpaPsk(WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher) // WPA-PSK == WPA-Personal == PSK-Personal == WPA-PSK
        {
            string strTmp = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(strTmp);
            // The post is skipped only when the device reports the mixed WPA/WPA2 PSK mode and the
            // key matches. In that mode GetSecuritySettings has already run GetPskInfo, so
            // wpaPskKey is set before Equals is called.
            if (authenticationState.Equals(AuthenticationType.WPAPSKorWPA2PSK)
                && wpaPskKey.Equals(psk))
            {
                return true;
            }
            this.newPskKey = psk;
            this.newCipherMode = cipher;
            this.newPskMode = psk_mode;
            SetPSK();
            strTmp = GetMyContent("http://" + ipAddress + "/WL_WPATable.asp");
            GetSecuritySettings(strTmp);
            // Verification compares the display string of the authentication state read back with
            // the string of the requested PSK mode, each looked up by the enum's integer value,
            // and then compares the key text; either mismatch returns false.
            if (AuthenticationTypeStringConverter.AuthenticationTypeString[(int)this.authenticationState]
                .CompareTo(PSKModeStringConverter.PSKModeString[(int)psk_mode]) != 0)
            {
                return false;
            }
            if (wpaPskKey.PSKKey.CompareTo(psk.PSKKey) != 0)
            {
                return false;
            }
            return true;

        }


        private void SetPSK()
        {
            System.Net.HttpWebRequest req = LinkSysCreateWebRequest("http://" + ipAddress + "/apply.cgi");

            req.Referer = "http://" + ipAddress + "/WL_WPATable.asp";
            req.Method = "POST";
            PreparePost();
            req.Credentials = netCredential;
            req.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            req.PreAuthenticate = true;
            req.KeepAlive = true;
            req.ProtocolVersion = HttpVersion.Version11;
            req.ContentType = "application/x-www-form-urlencoded";
            RequestState myState = new RequestState();
            myState.request = req;

            string tempStr = string.Empty;
            // Maps the cipher to the wl_crypto value. tkip%2Baes is the URL-encoded form of
            // tkip+aes, the same text GetSecuritySettings reads from enc. Any other cipher leaves
            // wl_crypto empty, and any PSK mode other than WPAPSK is posted as wpa2_personal.
            if (this.newCipherMode == CipherMode.AES)
            {
                tempStr = "aes";
            }
            else if (this.newCipherMode == CipherMode.TKIP)
            {
                tempStr = "tkip";
            }
            else if (this.newCipherMode == CipherMode.AESandTKIP)
            {
                tempStr = "tkip%2Baes";
            }

        this.processName = "Linksys WRT54GL set WPA PSK";
        // The passphrase is URL-encoded, so characters such as '&', '+' or '%' reach the router as
        // given. The group key rekey interval is always sent as 3600.
        this.postString = "submit_button=WL_WPATable&change_action=&submit_type=&action=Apply&security_mode_last=&wl_wep_last=&security_mode2="
            + (this.newPskMode == PSKMode.WPAPSK ? "wpa_personal" : "wpa2_personal")
        + "&wl_crypto=" + tempStr + "&wl_wpa_psk=" + Uri.EscapeDataString(this.newPskKey.PSKKey) + "&wl_wpa_gtk_rekey=3600";

            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);
            allDone.WaitOne();
            allDone.Reset();

            System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
            System.IO.Stream resStream = resp.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(resStream);
            sr.ReadToEnd();

            resStream.Close();
            sr.Close();
            resp.Close();

            Thread.Sleep(1000);
        } // end of SetPSK

        /// <summary>
        /// Changes only the local list; UpdateMacFilterForwarding must be called to write it.
        /// The device list is read first only while the local list is empty, so earlier additions
        /// not yet written are kept. A duplicate counts as success, and a full list of 24 returns
        /// false.
        /// </summary>
        public bool AddMacFilterForwardToList(MACAddress macAddress)
        {
            if (this.macList.count == 0)
            {
                GetMACFilteringInfo();
            }
            if (this.macList.Contains(macAddress))
            {
                return true;
            }
            if (this.macList.count == this.macList.maxCount)
            {
                return false;
            }
            this.macList.Add(macAddress);
            return true;
        }

        public void UpdateMacFilterForwarding()
        {
            // Writes the whole local list as the forward list and turns filtering on, without
            // reading the device first or reading it back afterwards.
            if (this.status == NetworkDeviceStatus.CommunicationClosed)
            {
                throw new CDeviceInvalidAccessException("Invalid access to set MAC filters: Device not opened.");
            }
            else if ((this.status == NetworkDeviceStatus.OffLine) || (this.status == NetworkDeviceStatus.OnLine))
            {
                throw new CDeviceWebAccessException("MAC filter settings can not be changed: Device not accessible.");
            }

            if (this.macList == null)
            {
                throw new CDeviceCfgException("MAC List not created, how can this happen?");
            }

            UpdateMACForwardListOnDevice();
        }

        private void UpdateMACForwardListOnDevice()
        {
            System.Net.HttpWebRequest req = LinkSysCreateWebRequest("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");
            req.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
            req.Method = "POST";
            PreparePost();
            req.Credentials = netCredential;
            req.ContentType = "application/x-www-form-urlencoded";
            req.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            req.PreAuthenticate = true;
            req.KeepAlive = false;
            req.ProtocolVersion = HttpVersion.Version10;

            RequestState myState = new RequestState();
            myState.request = req;

            // Filtering on, allow mode. Example with two addresses: rules 0 and 1 get used=1,
            // enabled=true and a mac_addr of six pairs joined by %3A, the encoded colon. Rules 2
            // to 23 get used=0, enabled=false and an empty address, so all 24 slots are written
            // and entries dropped locally are cleared on the device. %5B and %5D encode the square
            // brackets.
            string tmp = "config.mac_filter_enabled=true&config.mac_allow_deny=0&mode=1";
            int i;
            for (i = 0; i < this.macList.count; i++)
            {
                MACAddress aMac = (MACAddress)this.macList[i];
                string macAddrStr = aMac.ToStringWithFiveColons();
                // The string is split on ':' and indices 0 to 5 are read, so
                // ToStringWithFiveColons must yield six parts.
                string[] strArrayMac = macAddrStr.Split(':');

                 tmp += "&config.mac_filter_rules%5B" + i.ToString() + "%5D.used=1&config.mac_filter_rules%5B" + i.ToString() + "%5D.enabled=true&config.mac_filter_rules%5B"
                 + i.ToString() + "%5D.mac_addr=" + strArrayMac[0] + "%3A" + strArrayMac[1] + "%3A" + strArrayMac[2] + "%3A" + strArrayMac[3] + "%3A" + strArrayMac[4] + "%3A" + strArrayMac[5];
            }
            for (int j = i; j < MAXMACADDRESSES; j++)
            {
                 tmp += "&config.mac_filter_rules%5B" + j.ToString() + "%5D.used=0&config.mac_filter_rules%5B" + j.ToString() + "%5D.enabled=false&config.mac_filter_rules%5B"
                 + j.ToString() + "%5D.mac_addr=";
            }
            this.postString = tmp;
            this.processName = "Update MAC Filtering list on Linksys WRT54GL";


            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);
            allDone.WaitOne();
            allDone.Reset();

            System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
            System.IO.Stream resStream = resp.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(resStream);

            sr.ReadToEnd();

            resStream.Close();
            sr.Close();
            resp.Close();

            Thread.Sleep(1000);
        }

        public bool DropMacFilterForwardFromList(MACAddress macAddress)
        {
            // Edits only the local list and returns true whether or not the address was present;
            // UpdateMacFilterForwarding must be called to write the change.
            if (this.macList.count == 0)
            {
                return true;
            }
            if (!this.macList.Contains(macAddress))
            {
                return true;
            }
            this.macList.Delete(macAddress);
            return true;

        }

        public IApBss GetTheOnlyBss()
        {
            // The device has a single BSS, so the instance itself is returned.
            return this;
        }

        public IApBss GetBssBySsid(string ssid)
        {
            // Refreshes SSID and security from the device first, then compares with the
            // culture-sensitive CompareTo; any other SSID gives null.
            GetWirelessBasicPage();
            if (ssid.CompareTo(this.ssid) == 0)
            {
                return this;
            }
            return null;
        }

        public void AddApBss(IApBss bss)
        {
            
        }

        public void RemoveBssByName(string ssid)
        {
            
        }

        #region Association
        /// <summary>
        /// Gets the list of Mac addresses currently associated to this network.
        /// </summary>
        /// <returns>List of MAC addresses</returns>
        public ArrayList GetAssociationMacAddresses()
        {
             string htmlCode;

             htmlCode = GetMyContent("http://" + ipAddress + "/DHCPTable.asp");
             int strLen = htmlCode.Length;

             int startIndex = 0;

             string ipStr = string.Empty;
             string macStr = string.Empty;

             // The association list is built from the DHCP lease table, so only DHCP clients
             // appear in it.
             if (myAssociatedStas == null)
             {
                 myAssociatedStas = new ArrayList();
             }
             if (myAssociatedStas.Count > 0)
             {
                 myAssociatedStas.Clear();
             }

             //search table of dhcp client list
             int index1 = htmlCode.IndexOf("var table = new Array(", startIndex, strLen - startIndex);
             int sub1 = "var table = new Array(".Length;
             // When the table marker is absent, index1 is -1 and this IndexOf throws
             // ArgumentOutOfRangeException; the check below covers only a missing closing ');'.
             int index2 = htmlCode.IndexOf(");", index1, strLen - index1);
             if (index2 < index1)
             {
                 throw new Exception("no matching \");\" for association info");
             }
             
             // Each match takes five single-quoted fields from one line, since '.' does not cross
             // a newline; with greedy groups, two rows on one line form one match. Group 2 is the
             // IP and group 3 the MAC.
             Regex dhcpTableRegex = new Regex("'(.*)','(.*)','(.*)','(.*)','(.*)'");
             string dhcpTableStr = htmlCode.Substring(index1 + sub1, (index2 - index1 - sub1));
             MatchCollection dhcpTableMatchs = dhcpTableRegex.Matches(dhcpTableStr);
             if (dhcpTableMatchs == null || dhcpTableMatchs.Count == 0)
             {
                 return myAssociatedStas;
             }

            foreach (Match dhcpMatch in dhcpTableMatchs)
            {
                ipStr = dhcpMatch.Groups[2].Value;
                macStr = dhcpMatch.Groups[3].Value;
                AssociationInformation asInfo = new AssociationInformation();
                asInfo.IP = ipStr;
                asInfo.MAC = new MACAddress(macStr);
                // Uses the SSID from the last read on this instance; null if none has been read
                // yet.
                asInfo.SSID = this.ssid;
                myAssociatedStas.Add(asInfo);
            }
            
            return myAssociatedStas;
        }

        /// <summary>
        /// Gets data concerning the devices currently connected to the DHCP server.
        /// </summary>
        public ArrayList GetDhcpClients()
        {
            string htmlCode;

            htmlCode = GetMyContent("http://" + ipAddress + "/DHCPTable.asp");
            int strLen = htmlCode.Length;

            int startIndex = 0;

            string ipStr = string.Empty;
            string macStr = string.Empty;

            if (myDhcpClients == null)
            {
                myDhcpClients = new ArrayList();
            }
            if (myDhcpClients.Count > 0)
            {
                myDhcpClients.Clear();
            }

            //search table of dhcp client list
            int index1 = htmlCode.IndexOf("var table = new Array(", startIndex, strLen - startIndex);
            int sub1 = "var table = new Array(".Length;
            int index2 = htmlCode.IndexOf(");", index1, strLen - index1);
            if (index2 < index1)
            {
                throw new Exception("no matching \");\" for association info");
            }

            Regex dhcpTableRegex = new Regex("'(.*)','(.*)','(.*)','(.*)','(.*)'");
            string dhcpTableStr = htmlCode.Substring(index1 + sub1, (index2 - index1 - sub1));
            MatchCollection dhcpTableMatchs = dhcpTableRegex.Matches(dhcpTableStr);
            if (dhcpTableMatchs == null || dhcpTableMatchs.Count == 0)
            {
                return myDhcpClients;
            }

            foreach (Match dhcpMatch in dhcpTableMatchs)
            {
                // Same table and regex as GetAssociationMacAddresses; here group 1 also supplies
                // the host name.
                string host_name = dhcpMatch.Groups[1].Value;
                ipStr = dhcpMatch.Groups[2].Value;
                macStr = dhcpMatch.Groups[3].Value;
                // Colons are removed, so 12:34:56:78:9A:BC becomes 123456789ABC, whereas the
                // association list keeps MACAddress objects.
                string[] macSet = macStr.Split(':');
                string macString = string.Empty;
                foreach (string a in macSet)
                {
                    macString += a;
                }
                MacIPAddressPair asPair = new MacIPAddressPair();
                asPair.HostName = host_name;
                asPair.IpAddress = ipStr;
                asPair.MacAddress = macString;
                myDhcpClients.Add(asPair);
            }

            return myDhcpClients;
        }

        #endregion

    } // end of LinksysWRT54GL
}
