/*
 * Controls a wireless router through its web admin pages. Settings are read by fetching HTML pages
 * and scanning the markup with IndexOf and Substring, and changed by posting form-encoded bodies
 * to the device's CGI endpoints. Public properties first reject Closed, OffLine and OnLine
 * devices, then fetch a page and run a private parser that fills a cached field, which they
 * return. Setters read the current value, return if it already matches, post, sleep, read again
 * and throw CDeviceCfgException on a mismatch. Every post follows one pattern: PreparePost, build
 * the shared postString, call BeginGetRequestStream with generic_Callback, then block on allDone
 * until the callback sets it.
 */
using System;
using System.Net;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using System.Collections;

using CustomExceptions;
using CustomAuthentication;

namespace WirelessNetworks
{
    /// <summary>
    /// Presents the device as an access point, a BSS and a radio at once: the constructor places
    /// this object in both the SSID list and the radio list, and GetTheOnlyBss returns it. Most
    /// state lives in cached fields that the page parsers overwrite on each read and the post
    /// builders read back, so a post is only as current as the last read of the fields it resends.
    /// </summary>
    public class NetgearWGT624 : CNetworkDeviceExclusive, IAccessPoint, IApBss, IRadio, IMacFilter, IAssociation, ISetByWireless, IDhcpServer
    {
        //Max number of MAC addresses can be in the list or device page with different models or firmwares
        private const int MAXMACADDRESSES = 32;

        /// <summary>
        /// Filled by GetSecuritySettings together with authenticationState. A secuType value it
        /// does not recognise leaves both fields as they were.
        /// </summary>
        private EncryptionType encryptionState;
        private AuthenticationType authenticationState;
        /// <summary>
        /// Never changed, so BandInUse always reports 2.4 GHz.
        /// </summary>
        private WirelessBand band = WirelessBand.Band2GHz;

        /// <summary>
        /// Updated by GetChannelNumber only for a nonzero channel. While the device selects its
        /// channel automatically, this keeps the last fixed-channel frequency, or 0 if none was
        /// read.
        /// </summary>
        private int frequency;
        /// <summary>
        /// Channel last parsed from a page, where 0 stands for automatic selection. The
        /// wireless.cgi posts send it back as w_channel, so it must be fresh before SetSSID,
        /// SetChannel or SetPSK runs.
        /// </summary>
        private int channelNumber;
        private int newChannel;
        private WEPKey wepKey;
        private WPAPSKKey wpaPskKey;
        /// <summary>
        /// Hand-off field: SetWpaPskSSID stores the requested key here and SetPSK reads it to build
        /// the body.
        /// </summary>
        private WPAPSKKey newPskKey;

        /// <summary>
        /// After construction each list holds just this object. AllSsids, AllRadios and RadiosUsed
        /// hand out these same list instances.
        /// </summary>
        private System.Collections.ArrayList mySSIDs;
        private System.Collections.ArrayList myRadios;

        /// <summary>
        /// Cleared and refilled on every GetAssociationMacAddresses call, which returns this same
        /// instance, so a list a caller kept changes on the next call.
        /// </summary>
        private System.Collections.ArrayList myAssociatedStas;
        private System.Collections.ArrayList myDhcpClients;

        /// <summary>
        /// Capacity used when GetMACFilteringInfo has to recreate macList. It matches the 24 rule
        /// slots, numbered 0 to 23, that the filter page is parsed and posted with.
        /// </summary>
        private int MAXNUMBEROFADDRESSES = 24;
        /// <summary>
        /// Set only by GetMACFilterStatus. Filtering off forces both flags false; with filtering
        /// on, forwarding is true for policy value 0 and false for policy value 1.
        /// </summary>
        private bool useMACFiltering = false;
        private bool useMACFilterForwarding = false;
        private bool canDo8021xReauthentication = false;
        /// <summary>
        /// Cached SSID broadcast state. SetSSIDBroadcastingStatus and SetWirelessPowerStatus build
        /// their bodies from it, so it must reflect the device before either posts.
        /// </summary>
        private bool ssidBroadcasting = false;
        private bool use8021x = false;
        private bool canDoMACFilterBlock = true;
        private bool canDoMACFilterForward = true;
        private bool canDoWirelessPowerSwitch = true;
        /// <summary>
        /// Stays Unknown until GetPowerStatus runs; after any read it is On or Off.
        /// </summary>
        private PowerStatus wirelessPowerStatus = PowerStatus.Unknown;
        private bool canDoSSIDHiding = true;
        private bool canDoRadiusSettings = false;
        private bool canDoWPA = true;
        /// <summary>
        /// Set to true when a channel of 0 is parsed.
        /// </summary>
        private bool useChannelAutoSelect = false;
        private bool bUseDhcp = false;
        /// <summary>
        /// Local MAC list shared by the block and forward views and by the add, drop and update
        /// methods. Its capacity of 24 matches the slots on the filter page.
        /// </summary>
        private MACList macList = new MACList(24);
        /// <summary>
        /// Cached SSID exactly as it appears in the page markup. The channel and open-security
        /// posts resend it, and GetAssociationMacAddresses stamps it on each entry without reading
        /// it again.
        /// </summary>
        private string ssid;
        private string securityType;//the form's security_type for the secuType last read
        /// <summary>
        /// Filled by SetSSID and SetWpaPskSSID just before the post that sends it.
        /// </summary>
        private string newSSID;
        private PSKMode newPskMode;
        private CipherMode newCipherMode;
        
        /// <summary>
        /// Label written before each post; nothing in this class reads it.
        /// </summary>
        public string processName;
        /// <summary>
        /// Request body shared with generic_Callback, which reads it on a thread-pool thread. It is
        /// overwritten by whichever setter is about to post.
        /// </summary>
        private string postString;

        /// <summary>
        /// Stamped by PreparePost each time a post is prepared.
        /// </summary>
        private System.DateTime lastLoginTime = System.DateTime.MinValue;
        private double LOGINEXPIRETIMEPERIODINSECONDS = 60.0;

        /// <summary>
        /// Eleven entries, for channels 1 to 11. SupportedChannels returns this array itself rather
        /// than a copy.
        /// </summary>
        private string[] mySupportedChannels = new string[11]{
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
            "Channel 11 (2462 MHz)"};

        /// <summary>
        /// Stores the login, swaps in the custom Basic authentication module, builds the credential
        /// and creates the event and the SSID, radio and association lists. No page is read here.
        /// </summary>
        public NetgearWGT624(string ip, string user, string pass)
            : base(ip)
        {
            username = user;
            password = pass;

            vendorName = "Netgear";
            modelName = "WGT624v4";

            CustomBasic customAuth = new CustomBasic();
            // AuthenticationManager is process-wide. Replacing the Basic module here therefore
            // changes Basic authentication for every WebRequest in the process, and each new
            // instance repeats the swap.
            AuthenticationManager.Unregister("Basic");
            AuthenticationManager.Register(customAuth);

            // One credential object serves both the page reads and the posts.
            netCredential = new NetworkCredential(username, password);

            // Created unsignalled, so the first WaitOne after a post blocks until generic_Callback
            // sets it.
            allDone = new ManualResetEvent(false);

            defaultTimeout = 30000;//ms

            mySSIDs = new System.Collections.ArrayList();
            myRadios = new System.Collections.ArrayList();
            mySSIDs.Add(this);
            myRadios.Add(this);
            myAssociatedStas = new ArrayList();
        }

        /// <summary>
        /// Every page read in this class goes through here, passing the stored credentials to the
        /// base class's GetContentNoPreAuth.
        /// </summary>
        public string GetMyContent(string url)
        {
            return GetContentNoPreAuth(url, netCredential);
        }

        /// <summary>
        /// Fetches the status page and marks the device HttpAccessible only when the model string
        /// is found past the first character. Otherwise status is left unchanged rather than
        /// lowered. PreparePost calls this before every post.
        /// </summary>
        public override void CheckDeviceHttpAccess()
        {
            string str = GetMyContent(@"http://" + ipAddress + @"/RST_status.htm");
            int sPos = str.IndexOf(@"WGT624v4");

            if (sPos > 0)
            {
                status = NetworkDeviceStatus.HttpAccessible; //already log on
            }
        }

        /// <summary>
        /// The loop body runs at most once: a hit sets foundIt and a miss breaks out. Only the 70
        /// characters after the label are searched, and Substring throws
        /// ArgumentOutOfRangeException when fewer remain. If the regex does not match,
        /// firmwareVersion keeps its previous value, though status is still set to HttpAccessible.
        /// </summary>
        private void GetFirmwareInfo()
        {
            bool foundIt = false;
            string str = GetMyContent(@"http://" + ipAddress + @"/RST_status.htm");

            int sPos = 0;
            int len = str.Length;
            int lenRemaining = len - sPos;
            while (foundIt == false)
            {
                int tagnamePos = str.IndexOf(@"Firmware Version", sPos, lenRemaining);
                if (tagnamePos > -1)
                {
                    status = NetworkDeviceStatus.HttpAccessible; //either got access or already log on
                    foundIt = true;
                    string verStr = str.Substring(tagnamePos + @"Firmware Version".Length, 70);

                    // Group 1 starts at a V followed by a digit and a dot, and runs to the last
                    // </td> on that line of the slice. For example, a slice holding <td
                    // width="50%">V1.2.3</td> yields V1.2.3.
                    Regex rx = new Regex(@".*<td width=.*>(V\d\..*)</td>.*");
                    Match matchres = rx.Match(verStr);
                    if (matchres.Success == true)
                    {
                        firmwareVersion = matchres.Groups[1].Captures[0].Value;
                    }
                }
                else
                {
                    break;
                }
            }

        }

        /// <summary>
        /// Reads the 50 characters after the lan_proto field and sets bUseDhcp from whether static
        /// or dhcp appears there, testing static first. A match at the slice's first character is
        /// not counted. A slice with neither word, or a page without the field, throws.
        /// </summary>
        private void GetDHCPSettings(string str)
        {
            int sPos = 0;
            int len = str.Length;
            int lenRemaining = len - sPos;
            int tagnamePos = str.IndexOf(@"name=lan_proto", sPos, lenRemaining);
            if (tagnamePos > -1)
            {
                // 14 is the length of name=lan_proto, so the slice begins right after it.
                // Substring throws if fewer than 50 characters follow.
                string tmpstr = str.Substring(tagnamePos + 14, 50);
                if (tmpstr.IndexOf("static") > 0)
                {
                    bUseDhcp = false;
                    return;
                }
                else
                {
                    if (tmpstr.IndexOf("dhcp") > 0)
                    {
                        bUseDhcp = true;
                        return;
                    }
                    else
                    {
                        throw new Exception(@"Error parsing for DHCP server setting information, no DHCP information!");
                    }
                }
            }
            else
            {
                throw new Exception(@"Error parsing for DHCP server setting information, no such variable found!");
            }

        }


        /// <summary>
        /// Only the firmware version is refreshed here. Wireless settings are read through the
        /// properties or through GetWirelessParameters.
        /// </summary>
        public override void GetDeviceInfo()
        {
            GetFirmwareInfo();
        }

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
        /// Fixed answers: the device is handled as a single SSID, with no VLAN and no automatic
        /// channel switching.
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
            get { return false; }
        }

        public bool CanAutoSwitchChannel
        {
            get { return false; }
        }

        /// <summary>
        /// Returns false; SetPSK posts the SSID and the passphrase in one form.
        /// </summary>
        public bool SetSSIDandPSKSeparately
        {
            get { return false; }
        }

        /// <summary>
        /// Both accessors throw for Closed, OffLine and OnLine and go ahead for any other status.
        /// The getter fetches WLG_wireless2.htm on every call, so each read costs one HTTP round
        /// trip and overwrites the cached ssid.
        /// </summary>
        public string SSID
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to SSID: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"SSID not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless2.htm");
                    GetSSID(str);

                    return ssid;
                }
            }

            // Returns without posting when the value already matches. Otherwise it refreshes the
            // channel and security fields that the form resends, posts through SetSSID, waits a
            // further 10 seconds and reads the page again, throwing CDeviceCfgException if the
            // SSID differs. A change takes at least 21 seconds: 1 in PreparePost, 10 in SetSSID
            // and 10 here.
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to SSID: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"SSID can not be set: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless2.htm");
                    GetSSID(str);

                    if (ssid.Equals(value) == false)
                    {
                        //enter a new ssid
                        channelNumber = ChannelNumber;//refresh channel in case it is auto, should not be
                        // The AuthType getter runs GetSecuritySettings, which also refreshes
                        // securityType, the value SetSSID actually posts as security_type.
                        authenticationState = AuthType;//refresh security, the post resends it
                        SetSSID(value);
                    }
                    else
                    {
                        return;//do nothing
                    }

                    //wait until device reset ssid in some models
                    Thread.Sleep(10000);

                    str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless2.htm");
                    GetSSID(str);
                    if (ssid.Equals(value) == false)
                    {
                        throw new CDeviceCfgException(@"Could not set SSID to " + value +
                            @", the current SSID is " + ssid);
                    }
                }

            }
        }

        /// <summary>
        /// Builds the full wireless form: the URL-escaped SSID, the two-digit channel, a fixed mode
        /// of g and b, the security type last read and a passphrase of asterisks. For example, SSID
        /// my net on channel 6 gives ssid=my%20net&amp;w_channel=06 followed by the fixed fields.
        /// The cached ssid is updated after the wait whether or not the device answered.
        /// </summary>
        private void SetSSID(string id)
        {
            newSSID = id;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(@"http://" + ipAddress + @"/wireless.cgi");
            req.Referer = @"http://" + ipAddress + @"/WLG_wireless.htm";
            req.Method = @"POST";
            PreparePost();

            req.Credentials = netCredential;
            req.ContentType = @"application/x-www-form-urlencoded";

            RequestState myState = new RequestState();
            myState.request = req;

            // Pads to two digits: 6 becomes 06 and 11 stays 11, and an automatic channel of 0 is
            // sent as 00.
            string str_chan = (channelNumber < 10) ? @"0" + channelNumber.ToString() : channelNumber.ToString();

            processName = "Netgear WGT624v3 set SSID";
            // start the asynchronous request
            postString = @"ssid=" + Uri.EscapeDataString(newSSID) +
                @"&w_channel=" + str_chan +
                @"&opmode=g+and+b&security_type=" + securityType + @"&passphrase=**********&Apply=Apply";

            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);

            // keep the main thread from continuing while the asynchronous
            // operation completes. A real world application
            // could do something useful such as updating its user interface.
            allDone.WaitOne();

            // Reset re-arms the event so the next post blocks again; without it the next WaitOne
            // would return at once.
            allDone.Reset();
            req.Abort();//to close the connection

            Thread.Sleep(10000);//give sometime to device reboot
            ssid = id;
        }

        public string[] SupportedChannels
        {
            get { return mySupportedChannels; }
        }

        /// <summary>
        /// The getter reports the cached frequency, which GetChannelNumber leaves unchanged on an
        /// automatic channel. The setter converts the frequency with ChannelFrequencyConverter and
        /// hands the channel to the ChannelNumber setter, which does the read, the post and the
        /// check.
        /// </summary>
        public int Frequency
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to Frequency: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Frequency not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless2.htm");
                    GetChannelNumber(str);
                    return frequency;
                }
            }

            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to Frequency: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Frequency can not be set: Device not accessible.");
                }

                int ch = ChannelFrequencyConverter.FreqToChannelNumber(value);
                ChannelNumber = ch;
            }
        }

        /// <summary>
        /// Fetches WLG_wireless2.htm and returns the parsed channel, which is 0 when the device
        /// selects automatically. If the page lacks the channel field, a message box is shown and
        /// the previous cached value is returned.
        /// </summary>
        public int ChannelNumber
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to Channel: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Channel not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless2.htm");
                    GetChannelNumber(str);
                    return channelNumber;
                }
            }

            // Reads the channel and the SSID from one fetch because the post resends the SSID, and
            // returns early if the channel is already set. After SetChannel it checks against
            // WLG_wireless1.htm, a different page from the one read before the post, and throws
            // CDeviceCfgException on a mismatch.
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to Channel: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Channel can not be set: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless2.htm");
                    GetChannelNumber(str);
                    GetSSID(str);//refresh ssid info first, the post resends it

                    if (channelNumber != value)
                    {
                        authenticationState = AuthType;//refresh security, the post resends it
                        SetChannel(value);
                    }
                    else
                    {
                        return;//do nothing
                    }

                    str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless1.htm");
                    GetChannelNumber(str);
                    if (channelNumber != value)
                    {
                        throw new CDeviceCfgException(@"Could not set channel to " + value +
                            @", the current channel is " + channelNumber.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Posts the same wireless form as SetSSID, but with the cached SSID and the new channel
        /// padded to two digits. It then waits 15 seconds, longer than the other posts. The
        /// response is not checked here; the ChannelNumber setter verifies by reading back.
        /// </summary>
        private void SetChannel(int chan)
        {
            string chanStr;
            newChannel = chan;

            chanStr = (chan < 10) ? @"0" + chan.ToString() : chan.ToString();

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(@"http://" + ipAddress + @"/wireless.cgi");
            req.Referer = @"http://" + ipAddress + @"/WLG_wireless.htm";
            req.Method = @"POST";
            PreparePost();

            req.Credentials = netCredential;
            req.ContentType = @"application/x-www-form-urlencoded";

            RequestState myState = new RequestState();
            myState.request = req;

            processName = "Netgear WGT624v3 set channel";
            // start the asynchronous request
            postString = @"ssid=" + Uri.EscapeDataString(ssid) +
                @"&w_channel=" + chanStr +
                @"&opmode=g+and+b&security_type=" + securityType + @"&passphrase=**********&Apply=Apply";
            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);

            // keep the main thread from continuing while the asynchronous
            // operation completes. A real world application
            // could do something useful such as updating its user interface.
            allDone.WaitOne();

            allDone.Reset();
            req.Abort();//to close the connection

            Thread.Sleep(15000);//give sometime to device reboot
        }

        /// <summary>
        /// Each call fetches WLG_wireless.htm and parses secuType. When the field is missing or
        /// holds an unrecognised value, the previously cached state is returned, which before any
        /// successful read is the enum's default.
        /// </summary>
        public EncryptionType EncryptionState
        {
            get 
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to Encryption State: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Encryption State not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless.htm");
                    GetSecuritySettings(str);

                    return encryptionState;
                }

            }
        }

        /// <summary>
        /// Uses the same fetch and parse as EncryptionState. The SSID and channel setters call it
        /// to refresh securityType before posting.
        /// </summary>
        public AuthenticationType AuthType
        {
            get 
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to Authentication State: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Authentication State not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless.htm");
                    GetSecuritySettings(str);

                    return authenticationState;
                }
            }
        }

        /// <summary>
        /// Returns the cached field without reading any page.
        /// </summary>
        public WEPKey WepKeyValue
        {
            get 
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to wep keys: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Wep keys not updated: Device not accessible.");
                }
                else
                {
                    return wepKey;
                }
            }
        }

        /// <summary>
        /// Returns null for an accessible device; the passphrase is not read back from the device.
        /// </summary>
        public WPAPSKKey WpaPskKeyValue
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to WPA PSK keys: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"WPA PSK keys not updated: Device not accessible.");
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The getter fetches WLG_adv.htm. Broadcasting counts as on only when the checked
        /// attribute sits directly before the ssid_bc field name.
        /// </summary>
        public bool IsSSIDBroadcasting
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to SSID broadcasting Status: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Wireless SSID broadcasting can not be get: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_adv.htm");
                    GetSSIDBroadcasting(str);
                    return ssidBroadcasting;
                }
            }

            // Also reads the radio state from the same page, because the advanced form resends it.
            // Returns early when the flag already matches; otherwise it posts, waits 10 seconds,
            // reads again and throws CDeviceCfgException on a mismatch.
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to SSID broadcasting Status: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Wireless SSID broadcasting status can not be set: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_adv.htm");
                    GetSSIDBroadcasting(str);
                    GetPowerStatus(str);//the post resends the radio state as read

                    if (ssidBroadcasting.Equals(value) == false)
                    {
                        SetSSIDBroadcastingStatus(value);
                    }
                    else
                    {
                        return;//do nothing
                    }

                    //wait until device reset ssid in some models
                    Thread.Sleep(10000);

                    str = GetMyContent(@"http://" + ipAddress + @"/WLG_adv.htm");
                    GetSSIDBroadcasting(str);
                    if (ssidBroadcasting.Equals(value) == false)
                    {
                        throw new CDeviceCfgException(@"Could not set SSID broadcasting status to " + value.ToString() +
                            @", the current SSID broadcasting status is " + ssidBroadcasting.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The parameter named status hides the device status field inside this method and is not
        /// read. The body comes from the cached ssidBroadcasting and wirelessPowerStatus fields
        /// instead.
        /// </summary>
        private void SetSSIDBroadcastingStatus(bool status)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(@"http://" + ipAddress + @"/wlg_adv.cgi");
            req.Referer = @"http://" + ipAddress + @"/WLG_adv.htm";
            req.Method = @"POST";
            PreparePost();

            req.Credentials = netCredential;
            req.ContentType = @"application/x-www-form-urlencoded";

            RequestState myState = new RequestState();
            myState.request = req;

            processName = "Netgear WGT624 set SSID Broadcasting";

            // The adv form sends checkboxes only when they are ticked; leaving ssid_bc out turns
            // broadcasting off. The post is built from the cached ssidBroadcasting that the setter
            // just read, so the current state is flipped rather than the argument being sent.
            // enable_ap follows the radio state the setter read, so the radio stays as it was.
            // Fragmentation and RTS thresholds and the preamble and XR options are resubmitted
            // with fixed values.
            if (ssidBroadcasting)
            {
                // With the radio on and broadcasting currently on, the body is
                // enable_ap=enable_ap&frag=2346&rts=2346 followed by the fixed options. It has no
                // ssid_bc, so broadcasting is turned off.
                postString = ((wirelessPowerStatus == PowerStatus.Off) ? @"" : @"enable_ap=enable_ap&") +
                    @"frag=2346&rts=2346" +
                    @"&enable_shortpreamble=enable_shortpreamble&enable_xr=enable_xr&Apply=Apply";
            }
            else
            {
                postString = ((wirelessPowerStatus == PowerStatus.Off) ? @"" : @"enable_ap=enable_ap&") +
                    @"ssid_bc=ssid_bc&frag=2346&rts=2346" +
                    @"&enable_shortpreamble=enable_shortpreamble&enable_xr=enable_xr&Apply=Apply";
            }

            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);

            // keep the main thread from continuing while the asynchronous
            // operation completes. A real world application
            // could do something useful such as updating its user interface.
            allDone.WaitOne();

            allDone.Reset();
            req.Abort();//to close the connection

            Thread.Sleep(10000);//give sometime to device reboot

        }

        /// <summary>
        /// Fixed false; 802.1X is not read from the device.
        /// </summary>
        public bool Is8021XEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// The getter fetches WLG_adv.htm and reports On only when the enable_ap checkbox is marked
        /// checked.
        /// </summary>
        public PowerStatus WirelessPower
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to SSID broadcasting Status: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Wireless SSID broadcasting can not be get: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_adv.htm");
                    GetPowerStatus(str);
                    return wirelessPowerStatus;
                }
            }

            // On a change it first refreshes the broadcast state through the IsSSIDBroadcasting
            // getter, a second page fetch, because the advanced form resends it. After the post it
            // waits 10 seconds, reads again and throws CDeviceCfgException if the state differs.
            // Passing Unknown never equals a read value, so it posts a form without enable_ap and
            // then throws.
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to SSID broadcasting Status: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"Wireless SSID broadcasting can not be get: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/WLG_adv.htm");
                    GetPowerStatus(str);

                    if (wirelessPowerStatus.Equals(value) == false)
                    {
                        ssidBroadcasting = IsSSIDBroadcasting;
                        SetWirelessPowerStatus(value);
                    }
                    else
                    {
                        return;//do nothing
                    }

                    //wait until device reset ssid in some models
                    Thread.Sleep(10000);

                    str = GetMyContent(@"http://" + ipAddress + @"/WLG_adv.htm");
                    GetPowerStatus(str);
                    if (wirelessPowerStatus.Equals(value) == false)
                    {
                        throw new CDeviceCfgException(@"Could not set wireless power to the intended state");
                    }
                }
            }
        }

        /// <summary>
        /// On only when the exact text checked name="enable_ap" value="enable_ap" appears past the
        /// first character. Any other markup, such as a different attribute order, reads as Off.
        /// </summary>
        private void GetPowerStatus(string str)
        {
            int sPos = 0;
            int len = str.Length;
            int tagnamePos = str.IndexOf("checked name=\"enable_ap\" value=\"enable_ap\"");
            if (tagnamePos > 0)
            {
                wirelessPowerStatus = PowerStatus.On;
            }
            else
            {
                wirelessPowerStatus = PowerStatus.Off;
            }
        }

        /// <summary>
        /// Builds the advanced form from the requested state and the cached broadcast flag, placing
        /// &amp; only between fields that are present. For example, Off with broadcasting on gives
        /// ssid_bc=ssid_bc&amp;frag=2346&amp;rts=2346 plus the fixed options, and On with
        /// broadcasting off starts enable_ap=enable_ap&amp;frag=2346. The parameter hides the
        /// device status field.
        /// </summary>
        private void SetWirelessPowerStatus(PowerStatus status)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(@"http://" + ipAddress + @"/wlg_adv.cgi");
            req.Referer = @"http://" + ipAddress + @"/wlg_adv.cgi";
            req.Method = @"POST";
            PreparePost();

            req.Credentials = netCredential;
            req.ContentType = @"application/x-www-form-urlencoded";

            RequestState myState = new RequestState();
            myState.request = req;

            processName = "Netgear WGT624 set wireless router power state";

            if (status == PowerStatus.On)
            {
                postString = @"enable_ap=enable_ap";
            }
            else
            {
                postString = @"";
            }

            if (ssidBroadcasting)
            {
                // A length above 1 means enable_ap was already written, so the next field needs a
                // leading &.
                if (postString.Length > 1)
                {
                    postString += @"&ssid_bc=ssid_bc";
                }
                else
                {
                    postString = @"ssid_bc=ssid_bc";
                }
            }

            if (postString.Length > 1)
            {
                postString += @"&frag=2346&rts=2346" +
                    @"&enable_shortpreamble=enable_shortpreamble&enable_xr=enable_xr&Apply=Apply";
            }
            else
            {
                postString = @"frag=2346&rts=2346" +
                    @"&enable_shortpreamble=enable_shortpreamble&enable_xr=enable_xr&Apply=Apply";
            }


            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);

            // keep the main thread from continuing while the asynchronous
            // operation completes. A real world application
            // could do something useful such as updating its user interface.
            allDone.WaitOne();

            allDone.Reset();
            req.Abort();//to close the connection

            Thread.Sleep(10000);//give sometime to device reboot
        }

        public System.Collections.ArrayList RadiosUsed
        {
            get { return myRadios; }
        }

        public RadioTypes TypeOfRadio
        {
            get { return RadioTypes.GRadio; }
            // Assignments are ignored, so the radio type stays G.
            set { ; }
        }

        public System.Collections.ArrayList AllSsids
        {
            get { return mySSIDs; }
        }

        public System.Collections.ArrayList AllRadios
        {
            get { return myRadios; }
        }

        public WirelessBand BandInUse
        {
            get { return band; }
        }

        /// <summary>
        /// Fetches the filter page on each call through GetMACFilteringInfo, which also clears the
        /// local MAC list, so local additions not yet sent are lost.
        /// </summary>
        public bool IsUsingMACFiltering
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to MAC filtering info: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                        status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"MAC filtering info not updated: Device not accessible.");
                }
                else
                {
                    GetMACFilteringInfo();
                    return useMACFiltering;
                }

            }
        }

        /// <summary>
        /// Same fetch as IsUsingMACFiltering, with the same loss of unsent local list changes.
        /// </summary>
        public bool IsUsingMACFilterForwarding
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to MAC filtering info: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                        status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"MAC filtering info not updated: Device not accessible.");
                }
                else
                {
                    GetMACFilteringInfo();
                    return useMACFilterForwarding;
                }
            }
        }

        /// <summary>
        /// Posts a disable form to /Advanced/MAC_Address_Filter.shtml, a different path from the
        /// sdfads.asp page the filter state is read from. Throws CDeviceCfgException when no
        /// response came back and otherwise waits 10 seconds. Neither the local list nor the cached
        /// filter flags are changed.
        /// </summary>
        public void DisableMacFForwarding()
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(@"http://" + ipAddress + @"/Advanced/MAC_Address_Filter.shtml");
            req.Referer = @"http://" + ipAddress + @"/Advanced/MAC_Address_Filter.shtml";
            req.Method = @"POST";
            PreparePost();
            req.Credentials = netCredential;
            req.ContentType = @"application/x-www-form-urlencoded";

            RequestState myState = new RequestState();
            myState.request = req;

            processName = "D-link DIR655 disable MAC filtering";

            postString = @"config.mac_filter_enabled=false&config.mac_allow_deny=0&mode=0";

            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);

            // keep the main thread from continuing while the asynchronous
            // operation completes. A real world application
            // could do something useful such as updating its user interface.
            allDone.WaitOne();

            allDone.Reset();
            req.Abort();//to close the connection
            if (myState.response == null)
            {
                throw new CDeviceCfgException(@"Could not disable MAC filtering: the device did not take the post");
            }

            Thread.Sleep(10000);//give sometime to device reboot

        }

        /// <summary>
        /// Does not read the device; it decides from the cached forwarding flag, so the answer is
        /// only as current as the last filter read. It returns null in allow mode and otherwise the
        /// shared macList itself, including when filtering is off.
        /// </summary>
        public MACList BlockList
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to MAC filtering info: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                        status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"MAC filtering info not updated: Device not accessible.");
                }
                else
                {
                    if (useMACFilterForwarding == true)
                    {
                        return null;
                    }
                    else
                    {
                        return macList;
                    }

                }
            }
        }

        /// <summary>
        /// Reads the filter page first, then returns null only when filtering is on in deny mode.
        /// With filtering off it returns the shared list, which that read has just emptied.
        /// </summary>
        public MACList ForwardList
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to MAC filtering info: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                        status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"MAC filtering info not updated: Device not accessible.");
                }
                else
                {
                    GetMACFilteringInfo();

                    if (useMACFilterForwarding == false && useMACFiltering == true)
                    {
                        return null;
                    }
                    else
                    {
                        return macList;
                    }

                }
            }
        }

        /// <summary>
        /// The getter fetches LAN_lan.htm and parses lan_proto; the setter ignores the value.
        /// </summary>
        public bool IsDhcpServerOn
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException(@"Invalid access to DHCP server settings: Device not opened.");
                }
                else if (status == NetworkDeviceStatus.OffLine ||
                        status == NetworkDeviceStatus.OnLine)
                {
                    throw new CDeviceWebAccessException(@"DHCP server settings not updated: Device not accessible.");
                }
                else
                {
                    string str = GetMyContent(@"http://" + ipAddress + @"/LAN_lan.htm");
                    GetDHCPSettings(str);
                    return bUseDhcp;
                }

            }

            set
            {
                ;//nothing to do
            }
        }

        /// <summary>
        /// Runs before every post: a status-page fetch through CheckDeviceHttpAccess, which can
        /// raise status to HttpAccessible, then the timestamp, then a one-second pause.
        /// </summary>
        private void PreparePost()
        {
            CheckDeviceHttpAccess();
            lastLoginTime = System.DateTime.Now;

            System.Threading.Thread.Sleep(1000);//can not do post without pausing
        }

        /// <summary>
        /// Refreshes the SSID, channel and security settings from one wireless page, then the MAC
        /// filter state and list. A parser that throws stops the rest, so later fields keep their
        /// old values.
        /// </summary>
        public void GetWirelessParameters()
        {
            if (status == NetworkDeviceStatus.Closed)
            {
                throw new CDeviceInvalidAccessException(@"Invalid access to get wireless parameters: Device not opened.");
            }
            else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
            {
                throw new CDeviceWebAccessException(@"wireless parameters not updated: Device not accessible.");
            }
            else
            {
                this.GetWireless11gPage();
                GetMACFilteringInfo();
            }
        }

        /// <summary>
        /// One fetch of WLG_wireless2.htm feeds three parsers. Here the security settings are
        /// parsed from this page, while the security properties parse them from WLG_wireless.htm.
        /// </summary>
        private void GetWireless11gPage()
        {
            string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless2.htm");
            GetSSID(str);
            GetChannelNumber(str);
            GetSecuritySettings(str);
        }

        /// <summary>
        /// Takes the text between the ssid value attribute and the next double quote, as it appears
        /// in the markup with no entity decoding. An empty value yields an empty string. A missing
        /// field, or one at index 0, throws CDeviceCfgException.
        /// </summary>
        private void GetSSID(string str)
        {
            int sPos = 0;
            int len = str.Length;
            bool foundIt = false;

            string tagname = "name=\"ssid\" value=\"";
            int taglen = tagname.Length;
            int tagnamePos = str.IndexOf(tagname, sPos, len - sPos);
            if (tagnamePos > 0)
            {
                int fqEnd = str.IndexOf("\"", tagnamePos + taglen);
                if (fqEnd > tagnamePos)
                {
                    ssid = str.Substring(tagnamePos + taglen, fqEnd - tagnamePos - taglen);
                    foundIt = true;//it is essid
                }
            }

            if (foundIt == false)
            {
                throw new CDeviceCfgException(@"problem in searching for wireless ESSID");
            }
        }

        /// <summary>
        /// Broadcasting is on only when the checked attribute directly precedes the ssid_bc name;
        /// every other page reads as off.
        /// </summary>
        private void GetSSIDBroadcasting(string str)
        {
            int sPos = 0;
            int len = str.Length;
            int tagnamePos = str.IndexOf("checked name=\"ssid_bc\" value=\"ssid_bc\"");
            if (tagnamePos > 0)
            {
                ssidBroadcasting = true;
                return;
            }
            else
            {
                ssidBroadcasting = false;
                return;
            }
        }

        /// <summary>
        /// Reads the hidden initChannel field. A value of "00" means the router picks the channel
        /// itself, so the text of the first selected option is used instead, if there is one. Leading
        /// zeros are then stripped, so "06" becomes 6, "11" stays 11 and "00" becomes 0.
        /// </summary>
        private void GetChannelNumber(string str)
        {
            int sPos = 0;
            int len = str.Length;

            string tagname = "name=\"initChannel\" value=\"";
            // Searches the whole page; a field at index 0 is treated as missing.
            int tagnamePos = str.IndexOf(tagname, sPos, len);
            if (tagnamePos > 0)
            {
                // The closing quote and bracket must fit within the 6 characters that begin one
                // past the value's first character, so the value must be 1 to 5 characters long.
                // For example, 06 ends at offset 2.
                int fqEnd = str.IndexOf("\">", tagnamePos + tagname.Length + 1, 6);
                if (fqEnd > tagnamePos)
                {
                    string intStr = str.Substring(tagnamePos + tagname.Length, fqEnd - tagnamePos - tagname.Length);

                    if (intStr.CompareTo("00") == 0)
                    {
                        // For automatic selection, the first <option selected> anywhere on the
                        // page is used, and its text must close within 12 characters. If either is
                        // missing, intStr stays 00 and the channel becomes 0.
                        int autoPos = str.IndexOf("<option selected>", 0, len);
                        if (autoPos > 0)
                        {
                            int endPos = str.IndexOf("</option>", autoPos + "<option selected>".Length, 12);
                            if (endPos > autoPos)
                            {
                                intStr = str.Substring(autoPos + "<option selected>".Length, endPos - autoPos - "<option selected>".Length);
                            }
                        }
                    }

                    // Zero-padded values such as "01" through "09" come from the form, and the
                    // padding is removed before int.Parse; the last digit stays.
                    while (intStr.Length > 1 && intStr.StartsWith("0"))
                    {
                        intStr = intStr.Remove(0, 1);
                    }

                    // int.Parse throws FormatException if the selected option's text is not a
                    // plain number.
                    channelNumber = int.Parse(intStr);
                }
                else
                {
                    throw new CDeviceCfgException(@"wrong searching pattern in finding channel number");
                }
            }
            else
            {
                // A missing field shows a modal message box, which blocks the calling thread until
                // it is dismissed, and leaves channelNumber and frequency unchanged.
                MessageBox.Show("Did not find auto channel setting information on Netgear WRT624!", "Alert", MessageBoxButtons.OK);
                return;
            }

            // Only a fixed channel updates the frequency; 0 marks automatic selection instead.
            if (channelNumber != 0)
            {
                frequency = ChannelFrequencyConverter.ChannelToFreqMHz(channelNumber);
            }
            else
            {
                useChannelAutoSelect = true;
            }
        }

        /// <summary>
        /// Maps the secuType script variable to authentication and encryption. None is open with no
        /// encryption, WEP is open with WEP, WPA-PSK is TKIP, WPA2-PSK is AES-CCMP and WPA-AUTO-PSK
        /// is either. No later name contains an earlier one, so each value reaches its own branch.
        /// A missing tag changes only use8021x, and an unknown value also updates securityType.
        /// </summary>
        private void GetSecuritySettings(string str)
        {
            int sPos = 0;
            int len = str.Length;
            int lenRemaining = len - sPos;
            string strtmp = string.Empty;

            use8021x = false;

            string tagname = "var secuType=\"";
            int taglen = tagname.Length;
            int tagnamePos = str.IndexOf(tagname, sPos, lenRemaining);
            if (tagnamePos > 0)
            {
                // The value must close within 16 characters of its start, which leaves room for
                // WPA-AUTO-PSK.
                int fqEnd = str.IndexOf("\";", tagnamePos + taglen, 16);
                if (fqEnd > tagnamePos)
                {
                    strtmp = str.Substring(tagnamePos + taglen, fqEnd - tagnamePos - taglen);
                    // The form names open "Disable" and the automatic mode "AUTO-PSK"; the other
                    // values are posted back as the page shows them.
                    securityType = strtmp.Replace("None", "Disable").Replace("WPA-AUTO-PSK", "AUTO-PSK");

                    if (strtmp.Contains("None") == true)
                    {
                        authenticationState = AuthenticationType.OpenSystem;
                        encryptionState = EncryptionType.NoEncryption;

                        return;
                    }
                    else if (strtmp.Contains("WEP") == true)
                    {
                        authenticationState = AuthenticationType.OpenSystem;
                        encryptionState = EncryptionType.WEP40or128;

                        //Set wep not implemented, or information not picked up from the devices.

                        return;
                    }
                    else if (strtmp.Contains("WPA-PSK") == true)
                    {
                        authenticationState = AuthenticationType.WPAPSK;
                        encryptionState = EncryptionType.TKIPOnly;

                        return;
                    }
                    else if (strtmp.Contains("WPA2-PSK") == true)
                    {
                        authenticationState = AuthenticationType.WPA2PSK;
                        encryptionState = EncryptionType.AESCCMP;

                        return;
                    }
                    else if (strtmp.Contains("WPA-AUTO-PSK") == true)
                    {
                        authenticationState = AuthenticationType.WPAPSKorWPA2PSK;
                        encryptionState = EncryptionType.TKIPOrAESCCMP;

                        return;
                    }
                }
            }

        }

        private void GetPskInfo(string str)
        {
        }

        /// <summary>
        /// Empties the local list, or recreates it if null, then reads the filter page and refills
        /// the list only when filtering is on. Every caller therefore discards local additions that
        /// UpdateMacFilterForwarding has not yet sent.
        /// </summary>
        private void GetMACFilteringInfo()
        {
            if (macList == null)
            {
                macList = new MACList(MAXNUMBEROFADDRESSES);
            }
            else
            {
                macList.Clear();
            }

            // The filter state and the address list are both parsed from this one fetch.
            string str = GetMyContent(@"http://" + ipAddress + @"/sdfads.asp");

            GetMACFilterStatus(str);
            if (useMACFiltering == true)
            {
                GetMACList(str);
            }
        }

        /// <summary>
        /// Looks within 100 characters after the mac_filter_enabled field for value false, then for
        /// value true. False clears both flags. True sets filtering on and then reads the
        /// mac_allow_deny field after it: 0 means forwarding, 1 means blocking, and anything else
        /// throws. If that policy field is missing, useMACFilterForwarding keeps its earlier value.
        /// </summary>
        private void GetMACFilterStatus(string str)
        {
            int sPos = 0;
            int len = str.Length;
            int lenRemaining = len - sPos;

            int tagnamePos = str.IndexOf("id=\"mac_filter_enabled\"", sPos, lenRemaining);
            if (tagnamePos > -1)
            {
                // IndexOf with a count of 100 throws ArgumentOutOfRangeException when fewer than
                // 100 characters remain after the field.
                int sPtn = str.IndexOf("value=\"false\"", tagnamePos, 100);
                if (sPtn > tagnamePos)
                {
                    useMACFiltering = false;
                    useMACFilterForwarding = false;
                    return;
                }
                else
                {
                    sPtn = str.IndexOf("value=\"true\"", tagnamePos, 100);
                    if (sPtn > tagnamePos)
                    {
                        useMACFiltering = true;
                    }
                    else
                    {
                        throw new CDeviceCfgException(@"Incorrect searching MAC filtering not enable nor disabled!");
                    }

                    // The policy field is searched from the true match through the rest of the
                    // page.
                    int policyTagnamePos = str.IndexOf("id=\"mac_allow_deny\"", sPtn, len - sPtn);
                    if (policyTagnamePos > sPtn)
                    {
                        int sPtn1 = str.IndexOf("value=\"0\"", policyTagnamePos, 100);
                        if (sPtn1 > policyTagnamePos)
                        {
                            useMACFilterForwarding = true;
                            return;
                        }
                        else
                        {
                            int sPtn2 = str.IndexOf("value=\"1\"", policyTagnamePos, 100);
                            if (sPtn2 > policyTagnamePos)
                            {
                                useMACFilterForwarding = false;
                                return;
                            }
                            else
                            {
                                throw new CDeviceCfgException(@"Incorrect searching for mac filtering status");
                            }
                        }
                    }
                }

            }
            else
            {
                throw new CDeviceCfgException(@"could not find related information for mac filtering status");
            }
        }

        /// <summary>
        /// Walks slots 0 to 23, each search starting where the previous slot was found, so slots
        /// must appear on the page in ascending order. A slot's address is the 17 characters after
        /// its mac_addr value attribute, the length of six colon-separated hex pairs. Missing slots
        /// are skipped, but an enabled slot with no address throws.
        /// </summary>
        private void GetMACList(string str)
        {
            int sPos = 0;
            int len = str.Length;
            string preStr = "id=\"enabled_";
            string macIDStr = "name=\"config.mac_filter_rules[";
            string macValueStr = "].mac_addr\" value=\"";
            int macValueLen;

            macList.Clear();
            
            for (int i = 0; i <= 23; i++)
            {
                int tagnamePos = str.IndexOf(preStr + i.ToString(), sPos, len - sPos);

                if (tagnamePos > 0)
                {
                    sPos = tagnamePos;

                    // value true must appear within 80 characters of the enabled field. A slot
                    // whose flag is not true is skipped without reading its address.
                    int sPtn = str.IndexOf("value=\"true\"", tagnamePos, 80);
                    if (sPtn > 0)
                    {
                        //get the mac address 
                        string searchStr = macIDStr + i.ToString() + macValueStr;
                        macValueLen = searchStr.Length;

                        int tn2 = str.IndexOf(searchStr, sPos, len - sPos);
                        if (tn2 > sPos)
                        {
                            string tmpStr = str.Substring(tn2 + macValueLen, 17);
                            macList.Add(new MACAddress(tmpStr));
                        }
                        else
                        {
                            throw new CDeviceCfgException(@"Could not find the expected MAC address!");
                        }
                    }

                }
            }
        }

        /// <summary>
        /// No-op; the radio list is not changed.
        /// </summary>
        public void UseRadio(IRadio radio)
        {
            ;//dummy
        }

        public void RemoveRadio(IRadio radio)
        {
        }

        /// <summary>
        /// Returns true at once if the page already shows open with no encryption. Otherwise it
        /// refreshes the SSID, posts the disable form and returns whether a fresh read of
        /// WLG_wireless.htm shows open with no encryption. The first read has no status check but
        /// the SSID getter does, so a device that is not open can throw partway through.
        /// </summary>
        public bool SetNoEncryption()
        {
            //first check the current status
            string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless.htm");
            GetSecuritySettings(str);

            if ((authenticationState == AuthenticationType.OpenSystem) && (encryptionState == EncryptionType.NoEncryption))
            {
                return true; //already done
            }

            ssid = SSID;//refresh ssid, the post resends it
            OpenNoEncryption();

            //Now check whether the settings actually took effect
            str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless.htm");
            GetSecuritySettings(str);

            if ((authenticationState != AuthenticationType.OpenSystem) || (encryptionState != EncryptionType.NoEncryption))
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Sends only the SSID and security_type=Disable, with no channel or mode fields, then
        /// waits 10 seconds. The response is not checked; SetNoEncryption reads back instead.
        /// </summary>
        private void OpenNoEncryption()
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(@"http://" + ipAddress + @"/wireless.cgi");
            req.Referer = @"http://" + ipAddress + @"/wireless.cgi";
            req.Method = @"POST";
            PreparePost();
            req.Credentials = netCredential;
            req.ContentType = @"application/x-www-form-urlencoded";

            RequestState myState = new RequestState();
            myState.request = req;

            processName = "Netgear WGT624 set wireless open and no encryption";
            // start the asynchronous request
            postString = @"ssid=" + Uri.EscapeDataString(ssid) + @"&security_type=Disable&Apply=Apply";
            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);

            // keep the main thread from continuing while the asynchronous
            // operation completes. A real world application
            // could do something useful such as updating its user interface.
            allDone.WaitOne();

            allDone.Reset();
            req.Abort();//to close the connection

            Thread.Sleep(10000);//give sometime to device reboot
        }

        /// <summary>
        /// Runs on a thread-pool thread once the request stream is ready. It writes the shared
        /// postString, waits for the reply, keeps it in the request state and then sets allDone,
        /// which releases the caller blocked in WaitOne. So postString must be fully built before
        /// BeginGetRequestStream is called, and only one post may be in flight at a time.
        /// </summary>
        private void generic_Callback(IAsyncResult asynchronousResult)
        {
            RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;

            HttpWebRequest webRequest = myRequestState.request;

            try
            {
                // End the Asynchronous request.
                Stream streamResponse = webRequest.EndGetRequestStream(asynchronousResult);

                // Convert the POST data into a byte array.
                ASCIIEncoding encoding = new ASCIIEncoding();
                // ASCII maps each character to one byte, which is why the Write below can use
                // postString.Length as the byte count. Any non-ASCII character becomes a question
                // mark.
                byte[] postBytes = encoding.GetBytes(postString);

                // Write POST data into the stream and close it when done.
                streamResponse.Write(postBytes, 0, postString.Length);
                streamResponse.Close();


                HttpWebResponse httpWebResponse;
                // GetResponse throws WebException for error statuses such as 401 or 500, and the
                // catch below absorbs it.
                httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                int n = 0;
                // A reply other than 302 Found or 200 OK is asked for again once a second, at most 15
                // more times (about 15 s), and then given up on silently.
                while (httpWebResponse.StatusCode != HttpStatusCode.Found && httpWebResponse.StatusCode != HttpStatusCode.OK && n < 15)
                {
                    Thread.Sleep(1000);
                    ++n;
                    httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                }
                // Stored whatever the final status is. Posters such as SetPSK and
                // UpdateMACForwardListOnDevice treat only a null response as failure.
                myRequestState.response = httpWebResponse;
            }
            catch (WebException)
            {
                // A failed connection or an error status leaves the response null for the poster.
            }
            finally
            {
                // allDone is set in every case, so the caller never stays blocked in WaitOne.
                allDone.Set();
            }
        }

        /// <summary>
        /// Posts the given SSID together with the PSK; SetWpaPskSSID does the wait and the check.
        /// </summary>
        public bool SetWpaPskWithSSID(string ssid1, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            return SetWpaPskSSID(ssid1, psk, psk_mode, cipher);
        }

        /// <summary>
        /// The SSID property adds its status checks and one page read before anything is posted.
        /// </summary>
        public bool SetWpaPsk(WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            return SetWpaPskSSID(SSID, psk, psk_mode, cipher);//the post resends the ssid as read
        }

        /// <summary>
        /// Reads the channel first so the post keeps it, stores the request in the new fields and
        /// returns false if SetPSK got no response. Otherwise, after about 22 seconds in all, it
        /// rereads the security and SSID pages and returns true only when both the mode and the
        /// SSID match. The passphrase itself is not verified.
        /// </summary>
        private bool SetWpaPskSSID(string ssid2, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
        {
            //get the current channel number so that it will not change
            channelNumber = ChannelNumber;
            newPskKey = psk;
            newCipherMode = cipher;
            newPskMode = psk_mode;
            newSSID = ssid2;

            if (SetPSK() == false)
            {
                return false;//the device did not take the post
            }

            //wait until device reset ssid in some models
            Thread.Sleep(10000);

            //first check the current WPA PSK status
            string str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless.htm");
            GetSecuritySettings(str);

            //check psk mode
            if (AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authenticationState].CompareTo(PSKModeStringConverter.PSKModeString[(int)psk_mode]) != 0)
            {
                return false;//not set yet
            }

            //check SSID
            str = GetMyContent(@"http://" + ipAddress + @"/WLG_wireless2.htm");
            GetSSID(str);
            // CompareTo is culture-sensitive, and the SSID read back is the raw markup value.
            if (ssid.CompareTo(ssid2) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Chooses security_type from the cipher alone: AES gives WPA2-PSK, TKIP gives WPA-PSK and
        /// AESandTKIP gives AUTO-PSK, and any other cipher sends an empty value. The SSID and
        /// passphrase are URL-escaped and the channel is padded to two digits. Returns whether a
        /// response arrived, after an 11-second wait in either case.
        /// </summary>
        private bool SetPSK()
        {
            string authentication = string.Empty;

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(@"http://" + ipAddress + @"/wireless.cgi");
            req.Referer = @"http://" + ipAddress + @"/wireless.cgi";
            req.Method = @"POST";
            PreparePost();

            req.Credentials = netCredential;
            req.ContentType = @"application/x-www-form-urlencoded";

            RequestState myState = new RequestState();
            myState.request = req;

            if (newCipherMode == CipherMode.AES)
            {
                authentication = @"WPA2-PSK";
            }
            else if (newCipherMode == CipherMode.TKIP)
            {
                authentication = @"WPA-PSK";
            }
            else if (newCipherMode == CipherMode.AESandTKIP)
            {
                authentication = @"AUTO-PSK";
            }

            string str_chan;
            if (channelNumber < 10)
            {
                str_chan = @"0" + channelNumber.ToString();
            }
            else
            {
                str_chan = channelNumber.ToString();
            }

            processName = "Netgear WGT624 set WPA PSK";
            // start the asynchronous request
            postString = @"ssid=" + Uri.EscapeDataString(newSSID) +
                @"&w_channel=" + str_chan +
                @"&security_type=" + authentication +
                @"&passphrase=" + Uri.EscapeDataString(newPskKey.PSKKey) +
                @"&Apply=Apply";
            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);

            // keep the main thread from continuing while the asynchronous
            // operation completes. A real world application
            // could do something useful such as updating its user interface.
            allDone.WaitOne();

            allDone.Reset();
            req.Abort();//to close the connection

            Thread.Sleep(11000);//give sometime to device reboot
            return myState.response != null;
        }

        /// <summary>
        /// Only changes the local list. UpdateMacFilterForwarding must be called to send it. The
        /// device's list is read only while the local list is empty, so earlier additions stay.
        /// Adding a duplicate counts as success, and a full list returns false.
        /// </summary>
        public bool AddMacFilterForwardToList(MACAddress macAddress)
        {
            if (macList.count == 0)
            {
                GetMACFilteringInfo();
            }
            if (macList.Contains(macAddress) == true)
            {
                return true;
            }

            // maxCount is fixed when the list is built, at 24 for both constructions in this
            // class.
            if (macList.count == macList.maxCount)
            {
                return false;
            }

            macList.Add(macAddress);
            return true;
        }

        /// <summary>
        /// Applies the status checks and then sends the whole local list; a null list throws
        /// CDeviceCfgException.
        /// </summary>
        public void UpdateMacFilterForwarding()
        {
            if (status == NetworkDeviceStatus.Closed)
            {
                throw new CDeviceInvalidAccessException(@"Invalid access to set MAC filters: Device not opened.");
            }
            else if (status == NetworkDeviceStatus.OffLine ||
                    status == NetworkDeviceStatus.OnLine)
            {
                throw new CDeviceWebAccessException(@"MAC filter settings can not be changed: Device not accessible.");
            }
            else
            {
                if (macList == null)
                {
                     throw new CDeviceCfgException(@"MAC List not created, how can this happen?");
                }

                UpdateMACForwardListOnDevice();
            }
        }

        /// <summary>
        /// Posts the filter page with filtering on in allow mode. Each local address fills one rule
        /// slot with used=1, enabled=true and its six byte pairs joined by %3A, the escaped colon;
        /// %5B and %5D are escaped brackets. For example, a single address 00:11:22:33:44:55 gives
        /// slot 0 mac_addr=00%3A11%3A22%3A33%3A44%3A55 and slots 1 to 23 with used=0. Throws
        /// CDeviceCfgException if no response arrived.
        /// </summary>
        private void UpdateMACForwardListOnDevice()
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(@"http://" + ipAddress + @"/Advanced/MAC_Address_Filter.shtml");
            req.Referer = @"http://" + ipAddress + @"/Advanced/MAC_Address_Filter.shtml";
            req.Method = @"POST";
            PreparePost();
            req.Credentials = netCredential;
            req.ContentType = @"application/x-www-form-urlencoded";

            RequestState myState = new RequestState();
            myState.request = req;

            string paraStr = @"config.mac_filter_enabled=true&config.mac_allow_deny=0&mode=1";

            int count = 0;
            for (count = 0; count < macList.count; count++)
            {
                MACAddress mac = (MACAddress)macList[count];
                // Indexes 0 to 5 are read below, so the string needs six colon-separated parts.
                string[] strArray = mac.ToStringWithFiveColons().Split(':');
                paraStr = paraStr + @"&config.mac_filter_rules%5B" + count.ToString() + @"%5D.used=1" +
                    @"&config.mac_filter_rules%5B" + count.ToString() + @"%5D.enabled=true" +
                    @"&config.mac_filter_rules%5B" + count.ToString() + @"%5D.mac_addr=" + strArray[0] + @"%3A" +
                    strArray[1] + @"%3A" + strArray[2] + @"%3A" + strArray[3] + @"%3A" + strArray[4] + @"%3A" +
                    strArray[5];
            }

            // Continues from the first unused slot, so with fewer than 24 addresses all 24 slots
            // appear in the body and the extra slots are sent cleared.
            for (int i = count; i < 24; i++)
            {
                paraStr = paraStr + @"&config.mac_filter_rules%5B" + i.ToString() + @"%5D.used=0" +
                    @"&config.mac_filter_rules%5B" + i.ToString() + @"%5D.enabled=false" +
                    @"&config.mac_filter_rules%5B" + i.ToString() + @"%5D.mac_addr=";
            }

            postString = paraStr;
            processName = "Update MAC Filtering list on Dlink 655";

            req.BeginGetRequestStream(new AsyncCallback(generic_Callback), myState);

            // keep the main thread from continuing while the asynchronous
            // operation completes. A real world application
            // could do something useful such as updating its user interface.
            allDone.WaitOne();

            allDone.Reset();
            req.Abort();//to close the connection
            if (myState.response == null)
            {
                throw new CDeviceCfgException(@"Could not update the MAC filter list: the device did not take the post");
            }

            Thread.Sleep(10000);//give sometime to device reboot

        }

        /// <summary>
        /// Changes only the local list and always returns true, whether or not the address was
        /// present. UpdateMacFilterForwarding sends the result.
        /// </summary>
        public bool DropMacFilterForwardFromList(MACAddress macAddress)
        {
            if (macList.count == 0)
            {
                return true;//nothing to drop
            }

            if (macList.Contains(macAddress) == false)
            {
                return true;//nothing to drop
            }

            macList.Delete(macAddress);
            return true;
        }

        public IApBss GetTheOnlyBss()
        {
            return this;
        }

        /// <summary>
        /// Refreshes the SSID, channel and security fields from the wireless page, then compares
        /// the requested name with the cached SSID using culture-sensitive CompareTo. The parameter
        /// hides the field, hence this.ssid.
        /// </summary>
        public IApBss GetBssBySsid(string ssid)
        {

            GetWireless11gPage();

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
            ; //nothing to do
        }

        public void RemoveBssByName(string ssid)
        {
            ;//nothing to do
        }

        /// <summary>
        /// Parses the attached-devices table on DEV_device.htm. The text between the header row
        /// ending in MAC Address and the next &lt;/table&gt; is split into rows at each
        /// &lt;/tr&gt;. In each row the first ttext span is the IP, the second is skipped and the
        /// third is the MAC. The list is cleared first and comes back empty if the header or table
        /// end is missing.
        /// </summary>
        public ArrayList GetAssociationMacAddresses()
        {
            string str = GetMyContent(@"http://" + ipAddress + @"/DEV_device.htm");

            int len = str.Length;
            int pos = 0;

            string ipstr = string.Empty;
            string macstr = string.Empty;
            string tmpstr = string.Empty;

            if (myAssociatedStas == null)
            {
                myAssociatedStas = new ArrayList();
            }
            else if (myAssociatedStas.Count > 0)
            {
                myAssociatedStas.Clear();
            }

            //Start from "MAC Address</span></td></tr>"
            int startPos = str.IndexOf("MAC Address</span></td></tr>", pos, len - pos);
            if (startPos >= pos)
            {
                //ends at </table>"
                int endPos = str.IndexOf("</table>", startPos + "MAC Address</span></td></tr>".Length, len - startPos - "MAC Address</span></td></tr>".Length);
                if (endPos > startPos)
                {
                    string buf = str.Substring(startPos + "MAC Address</span></td></tr>".Length, endPos - startPos - "MAC Address</span></td></tr>".Length);

                    int bLen = buf.Length;
                    int rowEndPos = buf.IndexOf("</tr>", 0, bLen);
                    int bPos = 0;

                    string startBookMarkStr = "<span class=\"ttext\">";
                    int startBookMarkLen = "<span class=\"ttext\">".Length;
                    // A row whose spans are not found still adds an entry. It reuses ipstr and
                    // macstr from the previous row or, for the first row, the empty strings they
                    // start with.
                    while (rowEndPos > 0)
                    {
                        //first item, should be IP address
                        int tmpPos1 = buf.IndexOf(startBookMarkStr, bPos, rowEndPos - bPos);
                        // bPos advances past each span found, so the next search starts after it
                        // and stays inside the current row.
                        if (tmpPos1 > 0)
                        {
                            bPos = tmpPos1 + startBookMarkLen;
                            int tmpPos2 = buf.IndexOf("</span></td>", tmpPos1 + startBookMarkLen, rowEndPos - tmpPos1 - startBookMarkLen);
                            if (tmpPos2 > tmpPos1)
                            {
                                ipstr = buf.Substring(tmpPos1 + startBookMarkLen, tmpPos2 - tmpPos1 - startBookMarkLen);
                            }
                        }


                        //second item, should be mac address
                        int tmpPos3 = buf.IndexOf(startBookMarkStr, bPos, rowEndPos - bPos);
                        if (tmpPos3 > 0)
                        {
                            bPos = tmpPos3 + startBookMarkLen;
                        }

                        int tmpPos4 = buf.IndexOf(startBookMarkStr, bPos, rowEndPos - bPos);
                        if (tmpPos4 > 0)
                        {
                            bPos = tmpPos4 + startBookMarkLen;

                            int tmpPos5 = buf.IndexOf("</span></td>", tmpPos4 + startBookMarkLen, rowEndPos - tmpPos4 - startBookMarkLen);
                            if (tmpPos5 > tmpPos4)
                            {
                                macstr = buf.Substring(tmpPos4 + startBookMarkLen, tmpPos5 - tmpPos4 - startBookMarkLen);
                            }
                        }

                        string[] tmpAry = macstr.Split(':');
                        tmpstr = string.Empty;
                        foreach (string subStr in tmpAry)
                        {
                            tmpstr += subStr;
                        }

                        {
                            AssociationInformation ifo = new AssociationInformation();
                            ifo.IP = ipstr;
                            ifo.MAC = new MACAddress(macstr);
                            // Uses the cached SSID from the last wireless read; this method does
                            // not refresh it.
                            ifo.SSID = ssid;
                            myAssociatedStas.Add(ifo);

                            // Moves past this row's </tr>; the loop ends when no further </tr> is
                            // found.
                            bPos = rowEndPos + "</tr>".Length;

                            //next association row
                            rowEndPos = buf.IndexOf("</tr>", bPos, bLen - bPos);
                        }


                    }
                }
            }

            return myAssociatedStas;

        }

        /// <summary>
        /// Returns null; DHCP client lists are not read from this device.
        /// </summary>
        public ArrayList GetDhcpClients()
        {
            return null;//not supported
        }

    }

}
