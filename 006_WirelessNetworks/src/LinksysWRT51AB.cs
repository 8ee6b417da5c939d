/*
 * Drives the device's web admin pages over HTTP to read firmware, RADIUS and MAC filter settings
 * and to change MAC filtering. Reads fetch a page with the stored credential and cut values out by
 * searching for fixed text markers; writes post form data built from the cached fields.
 * GetMACFilteringInfo is the hub: it refreshes the filter status and mode and, with filtering on,
 * gathers all five ten-entry pages into macList and writes them back packed from page 0. Guarded
 * members refuse Closed, OffLine and OnLine status, so a different one, such as the HttpAccessible
 * that CheckDeviceHttpAccess sets, must be reached first. The two flips share allDone and block
 * until their callback ends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;

namespace WirelessNetworks
{
    /// <summary>
    /// Each instance talks to one device at ipAddress; the MAC filter fields and macList act as a
    /// cache that every public filter member refreshes from the device before using it.
    /// </summary>
    public class LinksysWRT51AB : CNetworkDevice
    {
        #region Instance variables
        /// <summary>
        /// Capacity of macList: 50 entries, handled as five pages of ten, since MAXMACADDRESSES /
        /// 10 gives the page count 5 in FindMACList. The add methods refuse a new entry once the
        /// list holds this many.
        /// </summary>
        private static int MAXMACADDRESSES = 50;
        #endregion

        #region Constructors
        /// <summary>
        /// Only stores settings and prepares objects; no request is sent here, and status is not
        /// touched, so CheckDeviceHttpAccess has to run before the guarded members will work.
        /// </summary>
        public LinksysWRT51AB(string ip, string user, string pass)
            : base(ip)
        {

            username = user;
            password = pass;

            vendorName = "Cisco-LinkSys";
            modelName = "WRT51AB";

            // authentication with Linksys AP
            CustomBasic basicLinksysAP = new CustomBasic();

            // AuthenticationManager is process-wide, so removing the built-in Basic module and
            // registering CustomBasic changes how every HttpWebRequest in the process answers
            // Basic challenges, not only requests to this device.
            AuthenticationManager.Unregister("Basic");
            AuthenticationManager.Register(basicLinksysAP);

            // Built from the values just stored; the UserName and PassWord setters only change the
            // strings, so later reads keep using this credential.
            netCredential = new NetworkCredential(username, password);

            // Starts unsignaled; each flip waits on it and resets it after its callback sets it,
            // so the one event serves both flips in turn.
            allDone = new ManualResetEvent(false);
            defaultTimeout = 30000;

        }
        #endregion

        #region Instance properties
        public override string IPAddress
        {
            get
            {
                return ipAddress;
            }
            set
            {
                ipAddress = value;
            }
        }
        /// <summary>
        /// The same three-way status check guards every device member below: Closed throws
        /// CDeviceInvalidAccessException, OffLine or OnLine throws CDeviceWebAccessException, and
        /// any other status passes. An empty macAddress is reported as the placeholder text instead
        /// of an empty string.
        /// </summary>
        public override string MacAddress
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC address: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC address not updated: Device not accessible.");
                }

                if (macAddress.Length == 0)
                {
                    return ("Unknown MAC Address");
                }

                return (macAddress);
            }
        }
        public override string UserName
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }
        public override string PassWord
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
        public override NetworkDeviceStatus Status
        {
            get
            {
                return status;
            }
        }
        /// <summary>
        /// vendorName is set to a fixed name by the constructor, so past the status checks this
        /// returns that name unless the field is changed elsewhere.
        /// </summary>
        public override string VendorName
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Vendor name: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Vendor name not updated: Device not accessible.");
                }

                if (vendorName.Length == 0)
                {
                    return ("Unknown Vendor Name");
                }
                return (vendorName);
            }
        }
        public override string ModelName
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Model name: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Model name not updated: Device not accessible.");
                }

                if (modelName.Length == 0)
                {
                    return ("Unknown Model name");
                }
                return (modelName);
            }
        }
        /// <summary>
        /// firmwareVersion is filled by GetDeviceInfo through GetFirmwareInfo; while it is still
        /// empty this returns the placeholder text.
        /// </summary>
        public override string Firmware
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Firmware version information: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Firmware version information not updated: Device not accessible.");
                }

                if (firmwareVersion.Length == 0)
                {
                    return ("Unknown Firmware version information");
                }

                return (firmwareVersion);
            }
        }

        /// <summary>
        /// Each get goes to the device through GetMACFilteringInfo, which with filtering on also
        /// reposts the MAC list pages, so reading this property sends posts to the device, not only
        /// reads.
        /// </summary>
        public bool IsUsingMACFiltering
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");
                }

                GetMACFilteringInfo();

                return useMACFiltering;
            }
            // The set runs read, compare, flip, read back: a value that already matches returns
            // without posting, and a mismatch after the flip throws CDeviceCfgException naming
            // both the wanted and the current value.
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");
                }

                GetMACFilteringInfo();

                if (useMACFiltering.Equals(value))
                {
                    return;
                }

                FlipIsUsingMACFiltering();

                GetMACFilteringInfo(); // read it back to verify

                if (!useMACFiltering.Equals(value))
                {
                    throw new CDeviceCfgException("Could not set MAC Filtering to " + value.ToString() + ", the current MAC filtering status is " + useMACFiltering.ToString());
                }
            }
        }

        /// <summary>
        /// Posts the Filters form with macA inverted and waits on allDone until the callback has
        /// sent it and received a reply, or has failed to. Reset re-arms the event for the next
        /// call. The one-second sleep gives the device time to apply the change before the next
        /// read, which verifies it.
        /// </summary>
        private void FlipIsUsingMACFiltering()
        {
            // The form is posted back to the same Filters page it is read from, with Referer
            // pointing at that page as well.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + ipAddress + "/Filters.htm");
            request.Referer = "http://" + ipAddress + "/Filters.htm";
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            RequestState state = new RequestState();
            state.request = request;

            // The request stream is fetched asynchronously, but the caller blocks on allDone right
            // after, so for the caller the flip is synchronous; the callback sets allDone in its
            // finally, even after an exception.
            request.BeginGetRequestStream(new AsyncCallback(flip_mac_Callback), state);
            allDone.WaitOne();
            allDone.Reset();
            // Runs only after the callback has finished with the request, so aborting here cannot
            // cut off the post it made.
            request.Abort();
            Thread.Sleep(1000);
        }

        private void flip_mac_Callback(IAsyncResult asynchronousResult)
        {
            try
            {
                processName = "Linksys AP Flip MAC Filtering";
                RequestState state = (RequestState)asynchronousResult.AsyncState;
                HttpWebRequest request = state.request;

                // EndGetRequestStream completes the stream request begun in
                // FlipIsUsingMACFiltering; everything from here runs on the callback thread while
                // the caller waits on allDone.
                Stream requeststream = request.EndGetRequestStream(asynchronousResult);
                // IsUsingMACFiltering is the getter, so this re-reads the device state in the middle
                // of the callback and posts its inverse. A current value of 1 posts macA=0, and 0
                // posts 1. macNota keeps the mode just read (0 forwarding, 1 blocking). The other
                // filter fields are posted with fixed values, so applying this form also resets them
                // on the device.
                string postData = "Save=yes&filter_proto=0&filter_port_start=0&filter_port_end=0&filter_proto=0&filter_port_start=0&filter_port_end=0&filter_proto=0&filter_port_start=0&filter_port_end=0&filter_proto=0&filter_port_start=0&filter_port_end=0&filter_proto=0&filter_port_start=0&filter_port_end=0&ip=0&ipNot=1&macA="
                    + (IsUsingMACFiltering ? "0" : "1")
                    + "&macNota=" + (macFilterForwarding ? "0" : "1")
                    + "&blockWANRequest=1&IPSecPassThru=1&PPTPPassThru=1&Remote=0&remotePort=8080&mtuEnable=0&mtuSize=1400&Submit=+Apply";
                // postData holds only ASCII characters, so its byte count equals postData.Length,
                // which the Write call below uses as the count.
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                byte[] bytes = encoding.GetBytes(postData);
                requeststream.Write(bytes, 0, postData.Length);
                requeststream.Close();

                // GetResponse sends the buffered body; an error status makes it throw
                // WebException, which the catch below absorbs so that only the setter's read-back
                // reports the outcome.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                int retry = 0;
                // After the first reply, up to 15 more attempts are made one second apart. Only 302
                // Found or 200 OK ends the loop early. Either way allDone is set afterwards, so the
                // waiting thread continues even when no success status was seen; an error status
                // throws and ends the callback there.
                while ((response.StatusCode != HttpStatusCode.Found) && (response.StatusCode != HttpStatusCode.OK) && (retry < 15))
                {
                    Thread.Sleep(1000);
                    retry++;
                    response = (HttpWebResponse)request.GetResponse();
                }
            }
            catch (Exception)
            {
                // a failed post (unreachable device, error status) or read; the setter's read-back reports it
            }
            finally
            {
                allDone.Set();
            }
        }

        /// <summary>
        /// True means forwarding mode (form value 0 for macNota), false means blocking (value 1);
        /// the mode is read fresh from the device on every access.
        /// </summary>
        public bool IsUsingMACFilterForwarding
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
                }

                GetMACFilteringInfo();

                return macFilterForwarding;
            }
            // Unlike IsUsingMACFiltering, this always does the read-back, even when no flip was
            // needed, so a value that already matches still costs two full filter reads.
            set
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to MAC Filtering: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("MAC Filtering can not be set: Device not accessible.");
                }

                GetMACFilteringInfo();

                if (!macFilterForwarding.Equals(value))
                {
                    // The flip posts values derived from the useMACFiltering and
                    // macFilterForwarding just read by the preceding GetMACFilteringInfo, so that
                    // read must come first.
                    FlipIsUsingMACFilterForwarding();
                }

                GetMACFilteringInfo(); // read it back to verify

                if (!macFilterForwarding.Equals(value))
                {
                    throw new CDeviceCfgException("Could not set MAC Filter Forwardinging to " + value.ToString() + ", the current MAC filter forwarding status is " + macFilterForwarding.ToString());
                }
            }
        }

        /// <summary>
        /// Same post-and-wait sequence as FlipIsUsingMACFiltering but with the forwarding callback;
        /// allDone is shared, so the two flips must not run at the same time on one instance.
        /// </summary>
        private void FlipIsUsingMACFilterForwarding()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + ipAddress + "/Filters.htm");
            request.Referer = "http://" + ipAddress + "/Filters.htm";
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            RequestState state = new RequestState();
            state.request = request;

            request.BeginGetRequestStream(new AsyncCallback(flip_macFilterForwarding_Callback), state);
            allDone.WaitOne();
            allDone.Reset();
            request.Abort();
            Thread.Sleep(1000);
        }

        private void flip_macFilterForwarding_Callback(IAsyncResult asynchronousResult)
        {
            try
            {
                processName = "Linksys AP Flip MAC Filtering";
                RequestState state = (RequestState)asynchronousResult.AsyncState;
                HttpWebRequest request = state.request;

                Stream requeststream = request.EndGetRequestStream(asynchronousResult);
                // Unlike the filtering flip, this uses the cached fields without re-reading: macA
                // keeps the current status (1 on, 0 off) and macNota posts the opposite mode,
                // since 0 means forwarding. With forwarding true, macNota=1 is posted, asking for
                // blocking. The other filter fields carry fixed values, as in the filtering flip,
                // so they are reset on the device too.
                string postData = "Save=yes&filter_proto=0&filter_port_start=0&filter_port_end=0&filter_proto=0&filter_port_start=0&filter_port_end=0&filter_proto=0&filter_port_start=0&filter_port_end=0&filter_proto=0&filter_port_start=0&filter_port_end=0&filter_proto=0&filter_port_start=0&filter_port_end=0&ip=0&ipNot=1&macA="
                    + (useMACFiltering ? "1" : "0")
                    + "&macNota="
                    + (macFilterForwarding ? "1" : "0")
                    + "&blockWANRequest=1&IPSecPassThru=1&PPTPPassThru=1&Remote=0&remotePort=8080&mtuEnable=0&mtuSize=1400&Submit=+Apply";
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                byte[] bytes = encoding.GetBytes(postData);
                requeststream.Write(bytes, 0, postData.Length);
                requeststream.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                int retry = 0;
                // Same bounded retry as the filtering flip: at most 15 further GetResponse calls
                // one second apart, ending early on 302 Found or 200 OK.
                while ((response.StatusCode != HttpStatusCode.Found) && (response.StatusCode != HttpStatusCode.OK) && (retry < 15))
                {
                    Thread.Sleep(1000);
                    retry++;
                    response = (HttpWebResponse)request.GetResponse();
                }
            }
            catch (Exception)
            {
                // a failed post (unreachable device, error status); the setter's read-back reports it
            }
            finally
            {
                allDone.Set();
            }
        }

        #region Obsolete properties
        /// <summary>
        /// Both list properties read the filter state and list from the device first. BlockList
        /// returns null in forwarding mode, and ForwardList returns null in blocking mode.
        /// </summary>
        public MACList BlockList
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to BlockList: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Block List not updated: Device not accessible.");
                }

                GetMACFilteringInfo();

                if (macFilterForwarding)
                {
                    return null;
                }

                return macList;
            }
        }
        public MACList ForwardList
        {
            get
            {
                if (status == NetworkDeviceStatus.Closed)
                {
                    throw new CDeviceInvalidAccessException("Invalid access to Forward List: Device not opened.");
                }

                if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
                {
                    throw new CDeviceWebAccessException("Forward List not updated: Device not accessible.");
                }

                GetMACFilteringInfo();

                if (!macFilterForwarding)
                {
                    return null;
                }

                return macList;
            }
        }
        #endregion
        #endregion

        /*
         *  This is the place to do some specialized jobs for this device.
         *  For example, flip MAC filtering state
         *      get (discover) information of 802.1x authentication settings
         *      get (discover) information of MAC filtering state and lists
         */

        #region Instance variables
        public RadiusServer radius;

        /// <summary>
        /// Cached filter status from the Filters page: true when the digit before the selected macA
        /// option is 1. Refreshed by FindFilterStatus on each GetMACFilteringInfo.
        /// </summary>
        public bool useMACFiltering;
        /// <summary>
        /// True when the checked macNota option is 0 (forwarding), false for 1 (blocking); it
        /// decides which of BlockList and ForwardList returns macList and which add and drop
        /// methods act.
        /// </summary>
        public bool macFilterForwarding;
        public string macAddressToAdd;
        public string macAddressToDrop;

        public int reAuthenticate1xInSeconds;
        public int sessionIdleTimeout;
        public int quietPeriod;

        public int[] macTable = new int[MAXMACADDRESSES];
        public string[] macAddressTable = new string[MAXMACADDRESSES];
        /// <summary>
        /// All filter entries gathered from every page, selected page first; created once, then
        /// cleared and refilled by FindMACList. The add and drop methods edit it and write it back
        /// with ReArrangeMACList.
        /// </summary>
        public MACList macList;
        public string processName;

        public bool canDoMACFilterBlock = true;
        public bool canDoMACFilterForward = true;
        public bool canDoRadiusSettings = true;

        #endregion 

        #region Instance methods
        /// <summary>
        /// Sets status to HttpAccessible only when the page holds 'Firmware Version:' with 'Domain
        /// Name:' somewhere after it; otherwise status is left as it was rather than lowered.
        /// HttpAccessible is one of the states the guarded members accept.
        /// </summary>
        public override void CheckDeviceHttpAccess()
        {
            string summary_str;
            summary_str = GetContent("http://" + ipAddress + "/general_setup_pppoe.htm", netCredential);
            int i = 0;
            int end = summary_str.Length;
            int len = end - i;
            int s1 = summary_str.IndexOf("Firmware Version:", i, len);
            if (s1 > -1)
            {
                int s2 = summary_str.IndexOf("Domain Name:", s1, end - s1);
                if (s2 > s1)
                {
                    status = NetworkDeviceStatus.HttpAccessible;
                }
            }
        }
        public override void GetDeviceInfo()
        {
            string sitemap_str;
            // Reads the same page as CheckDeviceHttpAccess and takes only the firmware version
            // from it; vendor and model stay the fixed names set in the constructor.
            sitemap_str = GetContent("http://" + ipAddress + "/general_setup_pppoe.htm", "", netCredential);
            GetFirmwareInfo(sitemap_str);
        }
        /// <summary>
        /// Takes the text inside the first &lt;b&gt;...&lt;/b&gt; after a 'Firmware Version:'
        /// marker. For 'Firmware Version: &lt;b&gt;1.0&lt;/b&gt;', s2 points at '&lt;', s2 + 3 at
        /// '1', and the substring stops before s3, giving '1.0'. If no marker yields a match,
        /// firmwareVersion is left unchanged.
        /// </summary>
        private void GetFirmwareInfo(string str)
        {
            bool found = false;
            int i = 0;
            int end = str.Length;
            int len = end - i;
            while (!found)
            {
                int s1 = str.IndexOf("Firmware Version:", i, len);
                if (s1 > -1)
                {
                    int s2 = str.IndexOf("<b>", s1, end - s1);
                    if (s2 > 0)
                    {
                        int s3 = str.IndexOf("</b>", s2 + 2, end - s2 - 2);
                        if (s3 > 0)
                        {
                            firmwareVersion = str.Substring(s2 + 3, s3 - s2 - 3);
                            found = true;
                        }
                    }
                    // When <b> or </b> is missing after this marker, the search resumes 16
                    // characters further on and tries the next occurrence; the loop ends once no
                    // marker remains.
                    i = s1 + 16;
                    len = end - i;
                }
                else
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Wraps GetContent with the credential built in the constructor; the RADIUS and filter
        /// page reads in this class go through it.
        /// </summary>
        public string GetMyContent(string url)
        {
            return GetContent(url, netCredential);
        }
        /// <summary>
        /// Fills radius from radius.htm in the order IP, port, key. Each finder throws
        /// CDeviceCfgException when a marker is missing, and the port parse can throw
        /// FormatException or OverflowException, so a failure part way leaves earlier fields
        /// updated and later ones as they were.
        /// </summary>
        public void Get8021xInfo()
        {
            string content_str = GetMyContent("http://" + ipAddress + "/radius.htm");
            if (radius == null)
            {
                radius = new RadiusServer();
            }


            FindRadiusIPAddress(content_str);
            FindRadiusPort(content_str);
            FindRadiusSharedKey(content_str);
        }
        /// <summary>
        /// Joins the four parts with dots, so parts a, b, c and d give 'a.b.c.d'. The parts are
        /// copied as text, with no check that they are numbers in range.
        /// </summary>
        private void FindRadiusIPAddress(string str)
        {
            string ip1 = FindRadiusIP1(str);
            string ip2 = FindRadiusIP2(str);
            string ip3 = FindRadiusIP3(str);
            string ip4 = FindRadiusIP4(str);
            string fullIP = ip1 + "." + ip2 + "." + ip3 + "." + ip4;
            radius.IPAddress = fullIP;
        }
        /// <summary>
        /// Returns everything between 'value=' and the next '&gt;' after the name=IpAddr1 marker,
        /// so value=12&gt; yields '12'; any quote or further attribute in that span is kept. The
        /// marker counts as found only past position 0, and each failed step throws the same
        /// message.
        /// </summary>
        private string FindRadiusIP1(string str)
        {
            int i = 0;
            int end = str.Length;
            int len = end - i;
            int s1 = str.IndexOf("name=IpAddr1", i, len);
            if (s1 > 0)
            {
                int s2 = str.IndexOf("value=", s1, end - s1);
                if (s2 > 0)
                {
                    int s3 = str.IndexOf(">", s2, end - s2);
                    if (s3 > s2)
                    {
                        return str.Substring(s2 + 6, s3 - s2 - 6);
                    }
                    throw new CDeviceCfgException("incorrect search pattern for radius ip address part 1");
                }
                throw new CDeviceCfgException("incorrect search pattern for radius ip address part 1");
            }
            throw new CDeviceCfgException("incorrect search pattern for radius ip address part 1");
        }
        /// <summary>
        /// Same search as FindRadiusIP1, keyed on the name=IpAddr2 marker.
        /// </summary>
        private string FindRadiusIP2(string str)
        {
            int i = 0;
            int end = str.Length;
            int len = end - i;
            int s1 = str.IndexOf("name=IpAddr2", i, len);
            if (s1 > 0)
            {
                int s2 = str.IndexOf("value=", s1, end - s1);
                if (s2 > 0)
                {
                    int s3 = str.IndexOf(">", s2, end - s2);
                    if (s3 > s2)
                    {
                        return str.Substring(s2 + 6, s3 - s2 - 6);
                    }
                    throw new CDeviceCfgException("incorrect search pattern for radius ip address part 2");
                }
                throw new CDeviceCfgException("incorrect search pattern for radius ip address part 2");
            }
            throw new CDeviceCfgException("incorrect search pattern for radius ip address part 2");
        }
        /// <summary>
        /// Same search as FindRadiusIP1, keyed on the name=IpAddr3 marker.
        /// </summary>
        private string FindRadiusIP3(string str)
        {
            int i = 0;
            int end = str.Length;
            int len = end - i;
            int s1 = str.IndexOf("name=IpAddr3", i, len);
            if (s1 > 0)
            {
                int s2 = str.IndexOf("value=", s1, end - s1);
                if (s2 > 0)
                {
                    int s3 = str.IndexOf(">", s2, end - s2);
                    if (s3 > s2)
                    {
                        return str.Substring(s2 + 6, s3 - s2 - 6);
                    }
                    throw new CDeviceCfgException("incorrect search pattern for radius ip address part 3");
                }
                throw new CDeviceCfgException("incorrect search pattern for radius ip address part 3");
            }
            throw new CDeviceCfgException("incorrect search pattern for radius ip address part 3");
        }
        /// <summary>
        /// Same search as FindRadiusIP1, keyed on the name=IpAddr4 marker.
        /// </summary>
        private string FindRadiusIP4(string str)
        {
            int i = 0;
            int end = str.Length;
            int len = end - i;
            int s1 = str.IndexOf("name=IpAddr4", i, len);
            if (s1 > 0)
            {
                int s2 = str.IndexOf("value=", s1, end - s1);
                if (s2 > 0)
                {
                    int s3 = str.IndexOf(">", s2, end - s2);
                    if (s3 > s2)
                    {
                        return str.Substring(s2 + 6, s3 - s2 - 6);
                    }
                    throw new CDeviceCfgException("incorrect search pattern for radius ip address part 4");
                }
                throw new CDeviceCfgException("incorrect search pattern for radius ip address part 4");
            }
            throw new CDeviceCfgException("incorrect search pattern for radius ip address part 4");
        }
        /// <summary>
        /// Same value= ... &gt; extraction as the IP parts, then Int32.Parse: value=1812&gt; sets
        /// radius.Port to 1812. Text that is not a plain integer raises the parse exceptions rather
        /// than CDeviceCfgException.
        /// </summary>
        private void FindRadiusPort(string str)
        {
            int i = 0;
            int end = str.Length;
            int len = end - i;
            int s1 = str.IndexOf("name=\"radiusServerPort\"", i, len);
            if (s1 > 0)
            {
                int s2 = str.IndexOf("value=", s1, end - s1);
                if (s2 > 0)
                {
                    int s3 = str.IndexOf(">", s2, end - s2);
                    if (s3 > s2)
                    {
                        int port;
                        string s = str.Substring(s2 + 6, s3 - s2 - 6);
                        port = Int32.Parse(s);
                        radius.Port = port;
                    }
                    else
                    {
                        throw new CDeviceCfgException("incorrect search pattern for radius port number");
                    }
                }
                else
                {
                    throw new CDeviceCfgException("incorrect search pattern for radius port number");
                }
            }
            else
            {
                throw new CDeviceCfgException("incorrect search pattern for radius port number");
            }
        }
        /// <summary>
        /// Stores the raw text between value= and the next &gt; as radius.SecretKey, located the
        /// same way as the port but with no parsing or trimming.
        /// </summary>
        private void FindRadiusSharedKey(string str)
        {
            int i = 0;
            int end = str.Length;
            int len = end - i;
            int s1 = str.IndexOf("name=\"radiusSharedSecret\"", i, len);   // this should be the begin of shared key
            if (s1 > 0)
            {
                int s2 = str.IndexOf("value=", s1, end - s1);
                if (s2 > 0)
                {
                    int s3 = str.IndexOf(">", s2, end - s2);
                    if (s3 > s2)
                    {
                        string secret_key = str.Substring(s2 + 6, s3 - s2 - 6);
                        radius.SecretKey = secret_key;
                    }
                    else
                    {
                        throw new CDeviceCfgException("incorrect search pattern for radius secret key");
                    }
                }
                else
                {
                    throw new CDeviceCfgException("incorrect search pattern for radius secret key");
                }
            }
            else
            {
                throw new CDeviceCfgException("incorrect search pattern for radius secret key");
            }
        }
        /// <summary>
        /// Always re-reads filter status and mode. The MAC list is refreshed only while filtering
        /// is on. When it is off, macList keeps whatever a previous read left in it.
        /// </summary>
        public void GetMACFilteringInfo()
        {
            // Filters.htm holds both the macA status and the macNota mode, so this one read serves
            // both finders below.
            string content_str = GetMyContent("http://" + ipAddress + "/Filters.htm");

            if (macList == null)
            {
                macList = new MACList(MAXMACADDRESSES);
            }

            // Either finder throws CDeviceCfgException when its marker or digit is missing, and
            // the cached fields then keep their previous values.
            FindFilterStatus(content_str);
            FindIsUsingMACFilterForwarding(content_str);

            if (useMACFiltering)
            {
                // FilterMAC.htm shows one page of ten entries; FindMACList fetches the other pages
                // itself, and ReArrangeMACList then writes the whole list back packed from page 0,
                // so every read with filtering on also reposts the list to the device.
                string content_str_mac = GetMyContent("http://" + ipAddress + "/FilterMAC.htm");
                FindMACList(content_str_mac);
                ReArrangeMACList();
            }
            // else nothing will happen since not using it
        }
        /// <summary>
        /// Reads the digit two characters before the first 'SELECTED&gt;' after name="macA": in
        /// 'value=1 SELECTED&gt;' that is '1', setting useMACFiltering true. A non-digit makes
        /// Int32.Parse throw; a digit other than 0 or 1 fails the 0xFE mask (2 &amp; 0xFE is 2) and
        /// throws CDeviceCfgException.
        /// </summary>
        private void FindFilterStatus(string str)
        {
            int i = 0;
            int end = str.Length;
            int len = end - i;
            int s1 = str.IndexOf("name=\"macA\"", i, len);
            if (s1 > 0)
            {
                int s2 = str.IndexOf("SELECTED>", s1, end - s1);
                if (s2 > s1)
                {
                    int filter_status = Int32.Parse(str.Substring(s2 - 2, 1));
                    if ((filter_status & 0xFE) != 0)
                    {
                        throw new CDeviceCfgException("Got wrong content when trying to figure out mac filter enabled or disabled");
                    }
                    if (filter_status == 0)
                    {
                        useMACFiltering = false;
                    }
                    else
                    {
                        useMACFiltering = true;
                    }
                }
                else
                {
                    throw new CDeviceCfgException("incorrect search pattern for MAC filtering status");
                }
            }
            else
            {
                throw new CDeviceCfgException("incorrect search pattern for MAC filtering status");
            }
        }
        /// <summary>
        /// Same scheme as FindFilterStatus, but for the first 'CHECKED&gt;' after NAME="macNota"
        /// and three characters back, which fits a quoted value such as value="0" CHECKED&gt;.
        /// IndexOf here is case-sensitive, so the upper-case NAME must match the page text exactly.
        /// </summary>
        private void FindIsUsingMACFilterForwarding(string str)
        {
            int i = 0;
            int end = str.Length;
            int len = end - i;
            int s1 = str.IndexOf("NAME=\"macNota\"", i, len);
            if (s1 > 0)
            {
                int s2 = str.IndexOf("CHECKED>", s1, end - s1);
                if (s2 > s1)
                {
                    int filter_status = Int32.Parse(str.Substring(s2 - 3, 1));
                    if ((filter_status & 0xFE) != 0)
                    {
                        throw new CDeviceCfgException("Got wrong content when trying to figure out mac filter forwarding or blocking");
                    }
                    if (filter_status == 0)
                    {   // 0 for selecting forwarding
                        macFilterForwarding = true;
                    }
                    else
                    {
                        macFilterForwarding = false;
                    }
                }
                else
                {
                    throw new CDeviceCfgException("incorrect search pattern for MAC filtering forwarding or blocking");
                }
            }
            else
            {
                throw new CDeviceCfgException("incorrect search pattern for MAC filtering forwarding or blocking");
            }
        }
        /// <summary>
        /// Rebuilds macList from all five pages. The given page tells which ID is selected and
        /// shows its ten slots; the other four IDs are fetched one by one, so the order is the
        /// selected page first, then the rest by ascending ID. With page 2 selected the order is 2,
        /// 0, 1, 3, 4, and ReArrangeMACList writes them back in that order from page 0.
        /// </summary>
        private void FindMACList(string str)
        {
            int selected_id = 0;
            int i = 0;
            int end = str.Length;
            int len = end - i;

            if (macList == null)
            {
                macList = new MACList(MAXMACADDRESSES);
            }
            else
            {
                macList.Clear();
            }

            int s1 = str.IndexOf("name=MACFilterID", i, len);
            if (s1 > 0)
            {
                int s2 = str.IndexOf("SELECTED>", s1, end - s1);
                if (s2 > s1)
                {
                    // A single digit two characters before SELECTED>, read like the filter status;
                    // only 0 to 4 are accepted, matching five pages of ten.
                    selected_id = Int32.Parse(str.Substring(s2 - 2, 1));
                    if ((selected_id < 0) || (selected_id > 4))
                    {
                        throw new CDeviceCfgException("Got wrong content when trying to figure out which segment of MAC filters are chosen");
                    }
                    i = s2; // update start position for searching
                    // Every page must show ten macFilterAddr inputs in a row; a missing one throws
                    // CDeviceCfgException even though earlier entries are already in macList.
                    for (int j = 0; j < 10; j++)
                    {
                        int s3 = str.IndexOf("input name=\"macFilterAddr\"", i, end - i); // get next macAddressStart
                        if (s3 > i)
                        {
                            int s4 = str.IndexOf("value=\"", s3, end - s3);
                            if (s4 > s3)
                            {
                                int s5 = str.IndexOf("\"", s4 + 7, end - s4 - 7);
                                if (s5 >= s4 + 7)
                                {   // found a closed pair of quotation
                                    if (s5 > s4 + 7)
                                    {//found a non-empty macAddress
                                        string macStr = str.Substring(s4 + 7, s5 - s4 - 7);
                                        // A value such as 'aa:bb:cc:dd:ee:ff' splits into six
                                        // parts joined as 'aabbccddeeff'; a value with fewer than
                                        // six parts makes the indexing throw
                                        // IndexOutOfRangeException.
                                        string[] macSegs = macStr.Split(':');
                                        string goodMacStr = macSegs[0] + macSegs[1] + macSegs[2] + macSegs[3] + macSegs[4] + macSegs[5];
                                        MACAddress oneMac = new MACAddress(goodMacStr);
                                        macList.Add(oneMac);
                                    }
                                    i = s5; // update position for searching for next "input name=\"macFilterAddr...
                                }
                                else
                                {
                                    throw new CDeviceCfgException("unable to find a \" in locating MAC address");
                                }

                            }
                            else
                            {
                                throw new CDeviceCfgException("unable to find value after macFilterAdd");
                            }
                        }
                        else
                        {
                            throw new CDeviceCfgException("unable to find macFilterAddr in searching for the 10 MAC addresses");
                        }
                    }
                }
                else
                {
                    throw new CDeviceCfgException("incorrect search pattern for MAC filtering list of selected ID number");
                }
            }
            else
            {
                throw new CDeviceCfgException("incorrect search pattern for MAC filtering list ID number");
            }
            // MAXMACADDRESSES / 10 is 5, so IDs 0 to 4 are visited, skipping the one already
            // parsed above.
            for (int j = 0; j < MAXMACADDRESSES / 10; j++)
            {
                if (j != selected_id)
                {
                    DiscoverMACList(j);
                }
            }
            // Posts the originally selected ID last, with the same empty-field refresh form the
            // fetches use, so the final page requested from the device is the one selected at the
            // start.
            ClearLastList(selected_id);
        }
        /// <summary>
        /// Requests page id by posting its ID with ten empty address fields and the
        /// RefreshMACFilter action, reads the reply page and appends its entries to macList through
        /// PckUpDiscoveredMAC.
        /// </summary>
        private void DiscoverMACList(int id)
        {
            HttpWebRequest request;
            string content_str = string.Empty;

            request = (HttpWebRequest)WebRequest.Create("http://" + ipAddress + "/FilterMAC.htm");
            request.Referer = "http://" + ipAddress + "/FilterMAC.htm";
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // The stream is opened synchronously and outside the try, so only a WebException while
            // getting or reading the response becomes CDeviceWebAccessException.
            Stream requeststream = request.GetRequestStream();
            string postData = "MACFilterID=" + id.ToString() + "&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&RefreshMACFilter=RefreshMACFilter&Submit=+Apply+";
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(postData);
            requeststream.Write(bytes, 0, postData.Length);
            requeststream.Close();

            try
            {
                HttpWebResponse responses = (HttpWebResponse)request.GetResponse();
                Stream responsestream = responses.GetResponseStream();
                System.Text.Encoding ec = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader readstream = new StreamReader(responsestream, ec);

                // The reply is read in chunks of up to 100000 characters and concatenated until
                // Read returns 0, so a page longer than one chunk is still read whole.
                int init_size = 100000;
                Char[] read = new Char[init_size];
                int count = readstream.Read(read, 0, init_size);

                while (count > 0)
                {
                    String str_buff = new String(read, 0, count);
                    content_str = content_str + str_buff;
                    count = readstream.Read(read, 0, init_size);
                }
                responses.Close();
                readstream.Close();
            }
            catch (WebException)
            {
                throw new CDeviceWebAccessException("reading back content after posting had problem");
            }
            PckUpDiscoveredMAC(content_str);
        }

        /// <summary>
        /// Same ten-slot parse as in FindMACList, but starting at the top of the page; entries are
        /// appended after those already in macList, which is not cleared here.
        /// </summary>
        private void PckUpDiscoveredMAC(string str)
        {
            int i = 0;
            int end = str.Length;
            for (int j = 0; j < 10; j++)
            {
                int s3 = str.IndexOf("input name=\"macFilterAddr\"", i, end - i); // get next macAddressStart
                if (s3 > i)
                {
                    int s4 = str.IndexOf("value=\"", s3, end - s3);
                    if (s4 > s3)
                    {
                        int s5 = str.IndexOf("\"", s4 + 7, end - s4 - 7);
                        if (s5 >= s4 + 7)
                        {   // found a closed pair of quotation
                            if (s5 > s4 + 7)
                            {//found a non-empty macAddress
                                string macStr = str.Substring(s4 + 7, s5 - s4 - 7);
                                string[] macSegs = macStr.Split(':');
                                string goodMacStr = macSegs[0] + macSegs[1] + macSegs[2] + macSegs[3] + macSegs[4] + macSegs[5];
                                MACAddress oneMac = new MACAddress(goodMacStr);
                                macList.Add(oneMac);
                            }
                            i = s5; // update position for searching for next "input name=\"macFilterAddr...
                        }
                        else
                        {
                            throw new CDeviceCfgException("unable to find a \" in locating MAC address");
                        }

                    }
                    else
                    {
                        throw new CDeviceCfgException("unable to find value after macFilterAdd");
                    }
                }
                else
                {
                    throw new CDeviceCfgException("unable to find macFilterAddr in searching for the 10 MAC addresses");
                }
            }

        }

        /// <summary>
        /// Sends one empty-field refresh post for page id and closes the reply unread; nothing is
        /// parsed and macList is not touched.
        /// </summary>
        private void ClearLastList(int id)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + ipAddress + "/FilterMAC.htm");
            request.Referer = "http://" + ipAddress + "/FilterMAC.htm";
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            Stream requeststream = request.GetRequestStream();
            string postData = "MACFilterID=" + id.ToString() + "&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&macFilterAddr=&RefreshMACFilter=RefreshMACFilter&Submit=+Apply+";
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(postData);
            requeststream.Write(bytes, 0, postData.Length);
            requeststream.Close();
            request.GetResponse().Close(); // the buffered post goes out only when the response is asked for
        }
        /// <summary>
        /// Writes macList back to the device packed from page 0, 10 entries per page. For example,
        /// 23 entries post page 0 with 10, page 1 with 10 and page 2 with 3 followed by empty
        /// slots. A list that ends on a full page (or is empty) also posts the next page empty, so
        /// an entry a drop moved off that page does not stay behind on the device. Pages past the
        /// last one written are not posted, so entries left on them by the device stay in place.
        /// </summary>
        private void ReArrangeMACList()
        {
            string content_str;
            // entries counts the items not yet placed; it drops by ten per page, and the loop runs
            // while it is 0 or more, so an empty list still posts page 0 once.
            int entries = macList.Count;
            int visitID = 0;

            while (entries >= 0)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + ipAddress + "/FilterMAC.htm");
                request.Referer = "http://" + ipAddress + "/FilterMAC.htm";
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                Stream requeststream = request.GetRequestStream();

                string postData;
                postData = "MACFilterID=" + visitID.ToString();
                for (int i = 0; i < 10; i++)
                {
                    // Slot i of page visitID carries list item visitID * 10 + i while i < entries,
                    // and slots past the end post empty. With 23 items, page 2 sees entries 3, so
                    // its slots 0 to 2 carry items 20 to 22.
                    if (i < entries)
                    {
                        // The entry's string form is cut into six two-character pairs below, so it
                        // must hold at least 12 characters.
                        content_str = macList[i + visitID * 10].ToString();
                        postData = postData
                            + "&macFilterAddr=" + content_str.Substring(0, 2) // first pair of char, encode ":"
                            + "%3A" + content_str.Substring(2, 2) // need ":"&2 more bytes, encode ":" for ":"
                            + "%3A" + content_str.Substring(4, 2)
                            + "%3A" + content_str.Substring(6, 2)
                            + "%3A" + content_str.Substring(8, 2)
                            + "%3A" + content_str.Substring(10, 2);

                    }
                    else
                    {
                        postData = postData + "&macFilterAddr=";
                    }
                }
                // After the ten slots, two more empty macFilterAddr fields and the refresh and
                // submit actions are appended to every page post.
                postData = postData + "&macFilterAddr=&macFilterAddr=&RefreshMACFilter=RefreshMACFilter&Submit=+Apply+";
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                byte[] bytes = encoding.GetBytes(postData);
                requeststream.Write(bytes, 0, postData.Length);
                requeststream.Close();
                request.GetResponse().Close(); // the buffered post goes out only when the response is asked for
                Thread.Sleep(1000);
                visitID++;
                entries = entries - 10;
            }
        }
        /// <summary>
        /// Returns false in forwarding mode, when the list already holds 50 entries, or when the
        /// read-back lacks the address; true when it was already listed or the read-back shows it.
        /// Contains and Add use MACList's own comparison.
        /// </summary>
        public bool AddMacFilterBlock(MACAddress macAddress)
        {
            if (status == NetworkDeviceStatus.Closed)
            {
                throw new CDeviceInvalidAccessException("Invalid access to add MAC Filter block: Device not opened.");
            }

            if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
            {
                throw new CDeviceWebAccessException("MAC filter block not updated: Device not accessible.");
            }
            GetMACFilteringInfo(); // we must update the list status from unit first.
            if (macFilterForwarding)
            {   // we are in the forwarding mode
                return false;
            }
            // else we are in the blocking mode
            if (macList.Contains(macAddress))
            {
                return true; // it is in the list, no need to add it
            }

            if (macList.Count < MAXMACADDRESSES)
            {
                // Add appends to the cached list, and ReArrangeMACList rewrites every page from 0,
                // so on the device the new entry lands after the existing ones.
                macList.Add(macAddress);
                ReArrangeMACList();
            }
            else
            {
                return false; // no space to add
            }

            // With filtering off, this read leaves macList as it was, so the check below then sees
            // the locally added entry; with filtering on, the read also reposts the list once
            // more.
            GetMACFilteringInfo();

            if (macList.Contains(macAddress))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of AddMacFilterBlock for forwarding mode: false in blocking mode, when the list
        /// is full, or when the read-back lacks the address.
        /// </summary>
        public bool AddMacFilterForward(MACAddress macAddress)
        {
            if (status == NetworkDeviceStatus.Closed)
            {
                throw new CDeviceInvalidAccessException("Invalid access to add MAC Filter forward: Device not opened.");
            }

            if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
            {
                throw new CDeviceWebAccessException("MAC filter forward not updated: Device not accessible.");
            }

            GetMACFilteringInfo(); // we must update the list status from unit first.

            if (!macFilterForwarding)
            {   // we are in blocking mode
                return false;
            }
            // else we are in the forwarding mode
            if (macList.Contains(macAddress))
            {
                return true; // it is already in the Forward list, no need to add it
            }

            if (macList.Count < MAXMACADDRESSES)
            {
                macList.Add(macAddress);
                ReArrangeMACList();
            }
            else
            {
                return false; // no space to add
            }

            GetMACFilteringInfo();

            if (macList.Contains(macAddress))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns true when the address is absent, either before the drop or in the read-back;
        /// false in forwarding mode or when the read-back still lists it.
        /// </summary>
        public bool DropMacFilterBlock(MACAddress macAddress)
        {
            if (status == NetworkDeviceStatus.Closed)
            {
                throw new CDeviceInvalidAccessException("Invalid access to add MAC Filter block: Device not opened.");
            }

            if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
            {
                throw new CDeviceWebAccessException("MAC filter block not updated: Device not accessible.");
            }
            GetMACFilteringInfo(); // we must update the list status from unit first.
            if (macFilterForwarding)
            {   // we are in the forwarding mode
                return false;
            }
            // else we are in the blocking mode
            if (!macList.Contains(macAddress))
            {
                return true; // it is not in the list, no need to delete it
            }

            if (macList.Count > 0)
            {
                // Delete removes it from the cached list; the rewrite shifts later entries back
                // one slot, and ReArrangeMACList's extra empty page post covers the case where the
                // count lands on a multiple of ten.
                macList.Delete(macAddress);
                ReArrangeMACList();
            }
            else
            {
                return false; // nothing to delete
            }

            GetMACFilteringInfo();

            if (!macList.Contains(macAddress))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of DropMacFilterBlock for forwarding mode; returns false while the device is in
        /// blocking mode.
        /// </summary>
        public bool DropMacFilterForward(MACAddress macAddress)
        {
            if (status == NetworkDeviceStatus.Closed)
            {
                throw new CDeviceInvalidAccessException("Invalid access to add MAC Filter forward: Device not opened.");
            }

            if ((status == NetworkDeviceStatus.OffLine) || (status == NetworkDeviceStatus.OnLine))
            {
                throw new CDeviceWebAccessException("MAC filter forward not updated: Device not accessible.");
            }

            GetMACFilteringInfo(); // we must update the list status from unit first.

            if (!macFilterForwarding)
            {   // we are in blocking mode
                return false;
            }
            // else we are in the forwarding mode
            if (!macList.Contains(macAddress))
            {
                return true; // it is not in the Forward list, no need to delete it
            }

            if (macList.Count > 0)
            {
                macList.Delete(macAddress);
                ReArrangeMACList();
            }
            else
            {
                return false; // nothing to delete
            }

            GetMACFilteringInfo();

            if (!macList.Contains(macAddress))
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
