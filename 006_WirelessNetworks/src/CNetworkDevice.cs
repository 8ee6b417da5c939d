/*
 * Keeps a network device's status and provides the ping, HTTP and text-scanning helpers that
 * derived device classes use. Open and UpdateDeviceInfo move the shared status field through three
 * checks: ping, then the derived HTTP check, then the derived info read. The scanners walk a
 * response string with an index that the caller owns, pulling out words, quoted values and
 * numbers. The GetContent overloads fetch a page synchronously and retry on failure. The Verify
 * family fetches through RespCallback and ReadCallBack, blocks on allDone, and then matches a
 * regex against stringContent.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;
using System.Net;

using System.Windows.Forms;

namespace WirelessNetworks
{
    /// <summary>
    /// Base abstract class for all network device
    /// </summary>
    public abstract class CNetworkDevice : MarshalByRefObject
    {
        /// <summary>
        /// device status
        /// </summary>
        protected NetworkDeviceStatus status = NetworkDeviceStatus.NotInitialized;

        /// <summary>
        /// The host that CheckDeviceOnline passes to ping. It must be non-empty and must be one
        /// token made of letters, digits, dots, colons and hyphens, starting with a letter or
        /// digit; any other value makes the device OffLine without running ping.
        /// </summary>
        protected string ipAddress = string.Empty;
        protected string macAddress = string.Empty;
        protected string username = string.Empty;
        protected string password = string.Empty;
        protected string vendorName = string.Empty;
        protected string modelName = string.Empty;
        protected string firmwareVersion = string.Empty;

        // Asynchronous calls
        public const int BUFFER_SIZE = 4096;
        /// <summary>
        /// Signals the end of one asynchronous fetch. Verify, VerifyWithRefer and MultiVerify wait
        /// on it, and RespCallback or ReadCallBack set it when the fetch ends. The whole object
        /// shares this one event and stringContent, so only one of those fetches may run per device
        /// at a time.
        /// </summary>
        protected ManualResetEvent allDone = null;
        /// <summary>
        /// Page text of the last completed asynchronous fetch. ReadCallBack writes it and the
        /// Verify family matches against it. The Verify family empties it before fetching, so a
        /// fetch that stores nothing leaves the match running on an empty string.
        /// </summary>
        protected string stringContent = string.Empty;
        /// <summary>
        /// The number of milliseconds the Verify family waits for a response before TimeoutCallback
        /// aborts the request; 30000 is 30 seconds.
        /// </summary>
        protected int defaultTimeout = 30000;
        
        /// <summary>
        /// When this is non-null, every request of the Verify family carries it. The GetContent
        /// overloads ignore it and take credentials as a parameter instead.
        /// </summary>
        protected NetworkCredential netCredential = null;
        protected CustomBasic customBasicModule = null;

        public ListBox.ObjectCollection logs;//for recording the commands executed

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CNetworkDevice()
        {
            // ipAddress stays empty here, and CheckDeviceOnline treats an empty address as offline
            // without running ping, until an address is assigned.
            this.status = NetworkDeviceStatus.NotInitialized;
            stringContent = string.Empty;
            // The event starts unsignaled, so the first WaitOne in a Verify call blocks until a
            // callback sets it.
            allDone = new ManualResetEvent(false);
            defaultTimeout = 30000;
        }

        /// <summary>
        /// Parametered constructor.
        /// </summary>
        /// <param name="ip">ip of the device</param>
        public CNetworkDevice(string ip)
        {
            // The address is not checked here. It is only checked when CheckDeviceOnline runs, and
            // a bad address simply ends as OffLine.
            ipAddress = ip;
            status = NetworkDeviceStatus.NotInitialized;
            stringContent = string.Empty;
            allDone = new ManualResetEvent(false);
            defaultTimeout = 30000;
        }

        /// <summary>
        /// Derived classes supply every accessor. The shown base-class code reads and writes the
        /// protected fields directly and never goes through these properties.
        /// </summary>
        public abstract string IPAddress
        {
            get;
            set;
        }

        public abstract string MacAddress
        {
            get;
        }

        public abstract string UserName
        {
            get;
            set;
        }

        public abstract string PassWord
        {
            get;
            set;
        }

        /// <summary>
        /// Callers can only read the status. Inside the class hierarchy it changes through Open,
        /// Close, UpdateDeviceInfo, the retry path of GetContent(url), and code in derived classes,
        /// which can write the protected field.
        /// </summary>
        public abstract NetworkDeviceStatus Status
        {
            get;
        }

        public abstract string VendorName
        {
            get;
        }

        public abstract string ModelName
        {
            get;
        }

        public abstract string Firmware
        {
            get;
        }

        /// <summary>
        /// Runs the three probes in order, and each one is gated on the status the previous one
        /// left. Ping sets OffLine or OnLine; only OnLine leads to the HTTP check, and only
        /// HttpAccessible leads to GetDeviceInfo. Nothing in this class sets HttpAccessible, so the
        /// derived CheckDeviceHttpAccess has to set it before device info is read. An unreachable
        /// device ends here as OffLine, and no exception is raised for it.
        /// </summary>
        private void Initialization()
        {
            //only initialize when the APStatus is NotInitialized
            if (this.status != NetworkDeviceStatus.NotInitialized)
            {
                return;
            }
            this.CheckDeviceOnline();
            if (this.status == NetworkDeviceStatus.OnLine)
            {
                // An exception from the derived HTTP check is shown to the user and then
                // swallowed, so Open returns normally. Status keeps whatever value the check left,
                // and GetDeviceInfo below runs only if that value is HttpAccessible.
                try
                {
                    this.CheckDeviceHttpAccess();
                }
                catch (Exception)
                {
                    MessageBox.Show("There is exception when trying to check if the device is http accessible. " +
                                    "Possibly the IP address of the device is not correct, or the device is in fault"
                                    , "Alert", MessageBoxButtons.OK);

                }
            }

            if (this.status == NetworkDeviceStatus.HttpAccessible)
            {
                this.GetDeviceInfo();
            }
        }

        
        /// <summary>
        /// This method will do the ping test,
        /// then: 1. if the device is unreachable, set the ap status to be offline
        ///       2. if the device is reachable, set apstatus to be online
        /// </summary>
        private void CheckDeviceOnline()
        {
            // Starts from the pessimistic value, so any early return leaves the device OffLine.
            // This also overwrites whatever status was there before, including HttpAccessible.
            status = NetworkDeviceStatus.OffLine;
            // The pattern accepts a single token such as ap-01, and the dots and colons let dotted
            // and colon-separated forms through as well. Input such as -n 1 ap fails twice over,
            // on its leading hyphen and on its spaces, so ping's argument string never holds an
            // option or a second argument.
            if (string.IsNullOrEmpty(this.ipAddress) || !Regex.IsMatch(this.ipAddress, @"^[A-Za-z0-9][A-Za-z0-9.:\-]*$"))
            {
                return;
            }
            // Blocks this thread until ping exits, and gets back its whole standard output as one
            // string.
            string result = this.SysCmd("ping.exe",this.ipAddress);
            // Reachability is judged by the text and not by an exit code. The device counts as
            // online unless the output contains one of the three phrases, and the search is
            // case-sensitive.
            if ((result.IndexOf("timed out") == -1) && (result.IndexOf("invalid") == -1) && (result.IndexOf("could not find") == -1))
            {
                status = NetworkDeviceStatus.OnLine;
            }
        }

        /// <summary>
        /// Each derived class must have this method to check if the device can be accessed using http request. e.g. for AirLink AP, it is to verify if the device can be access via
        /// the webpage "http://" + ip + "/RevInfo.htm
        /// </summary>
        public abstract void CheckDeviceHttpAccess();

        /// <summary>
        /// Each derived class must have this method to retrieve information from the device.
        /// </summary>
        public abstract void GetDeviceInfo();

        /// <summary>
        /// Update device information including: device status; etc
        /// </summary>
        public virtual void UpdateDeviceInfo()
        {
            // Unlike Open, this refuses a device that was never opened or has been closed. The
            // checks below fall through in one call: an OffLine device that now answers ping goes
            // on to the HTTP check and, if that yields HttpAccessible, to GetDeviceInfo. A device
            // that is already HttpAccessible skips both probes and goes straight to GetDeviceInfo.
            if (status == NetworkDeviceStatus.NotInitialized)
            {
                throw new CDeviceInvalidAccessException("Invalid access to update device information: Device not opened.");
            }

            if (status == NetworkDeviceStatus.OffLine)
            {
                this.CheckDeviceOnline();
            }

            if (status == NetworkDeviceStatus.OnLine)
            {
                try
                {
                    this.CheckDeviceHttpAccess();

                }
                catch (Exception)
                {
                    MessageBox.Show("There is exception when trying to check if the device is http accessible. Possibly the IP address of the device is not correct, or the device is in fault"
                                    , "Alert", MessageBoxButtons.OK);
                }
            }

            if (status == NetworkDeviceStatus.HttpAccessible)
            {
                this.GetDeviceInfo();
            }
        }

        /// <summary>
        /// Make the device valid for working on.
        /// </summary>
        public virtual void Open()
        {
            // Open does nothing on any status other than NotInitialized, so a second Open does not
            // probe again. Call Close first to run the full ping, HTTP check and info sequence
            // again. An unreachable device does not make Open throw; it ends as OffLine, which
            // callers read from Status.
            if (status != NetworkDeviceStatus.NotInitialized)
            {
                return;
            }
            this.Initialization();
        }

        /// <summary>
        /// Reset the status of the device.
        /// </summary>
        public virtual void Close()
        {
            // Only the status is reset. Addresses, credentials and the allDone event are kept, so
            // Open can run again on the same object. UpdateDeviceInfo throws until it does.
            this.status = NetworkDeviceStatus.NotInitialized;
        }

        /// <summary>
        /// Extract the next word delimited by white space, skipping the --More-- paging marker
        /// </summary>
        /// <param name="str"></param>
        /// <param name="s11"></param>
        /// <returns></returns>
        public string GetNextWord(string str, ref int s11)
        {
            // s11 must be a valid index into str. Whitespace here means space, tab, line feed,
            // carriage return and backspace. Example: for "  ab cd" with s11 = 0, the code skips
            // to index 2, scans j up to 4, returns ab and leaves s11 at 4 on the space, so the
            // next call starts by skipping that space.
            char c = char.Parse(str.Substring(s11, 1));
            while (c == ' ' || c == 9 || c == 10 || c == 13 || c == 8)
            {
                s11++;
                c = char.Parse(str.Substring(s11, 1));
            }

            int j = s11;
            // The scan needs a delimiter after the word. If the word, or a run of whitespace,
            // reaches the end of str, Substring past the end throws ArgumentOutOfRangeException,
            // so the text must end in whitespace.
            while (c != ' ' && c != 9 && c != 10 && c != 13 && c != 8)
            {
                j++;
                c = char.Parse(str.Substring(j, 1));
            }

            string s = str.Substring(s11, j - s11);
            s11 = j;

            //Netgear return this string \n <--- More ---> \r  \s \s\s\s,\s\s\s\s ..\r  \n <----- vip3  port name ------> \r  \n <-- port id-> \r
            //we need to skip the <---More---> part
            if (s.CompareTo("--More--") == 0)
            {
                s = GetNextWord(str, ref s11);
            }
            return s;
        }

        /// <summary>
        /// Extract the string inbetween ";
        /// </summary>
        /// <param name="str"></param>
        /// <param name="s11"></param>
        /// <returns></returns>
        public string GetNextWordInsideDoubleQuotes(string str, ref int s11)
        {
            // Finds the next double quote at or after s11, returns the text up to the following
            // double quote, and leaves s11 on the closing quote. Example: in x="ab" y="cd" from
            // index 0 this returns ab with s11 = 5. Called again from 5, it would take that
            // closing quote as an opening one and return the text between the two quotes, so
            // callers advance s11 past the closing quote first. Two adjacent quotes give an empty
            // string, and a missing quote makes Substring throw.
            char c = char.Parse(str.Substring(s11, 1));
            while (c != '\"')
            {
                s11++;
                c = char.Parse(str.Substring(s11, 1));
            }
            s11++;
            int j = s11;
            c = char.Parse(str.Substring(j, 1));
            while (c != '\"')
            {
                j++;
                c = char.Parse(str.Substring(j, 1));
            }
            string s = str.Substring(s11, j - s11);
            s11 = j;

            return s;
        }

        /// <summary>
        /// Extract the string inbetween '
        /// </summary>
        /// <param name="str"></param>
        /// <param name="s11"></param>
        /// <returns></returns>
        public string GetNextWordInsideSingleQuotes(string str, ref int s11)
        {
            // Same walk as the double-quote version, with ' as the delimiter, and s11 again ends
            // on the closing quote. Example: for 'a' starting at 0, it returns a with s11 = 2.
            char c = char.Parse(str.Substring(s11, 1));
            while (c != '\'')
            {
                s11++;
                c = char.Parse(str.Substring(s11, 1));
            }
            s11++;
            int j = s11;
            c = char.Parse(str.Substring(j, 1));
            while (c != '\'')
            {
                j++;
                c = char.Parse(str.Substring(j, 1));
            }
            string s = str.Substring(s11, j - s11);
            s11 = j;

            return s;
        }

        /// <summary>
        /// Extract the string before ;
        /// </summary>
        /// <param name="str"></param>
        /// <param name="s11"></param>
        /// <returns></returns>
        public string GetNextWordBeforeSemiColon(string str, ref int s11)
        {
            // Skips spaces and tabs but not line breaks, then returns everything up to the next
            // ';', including any trailing spaces or line breaks, and leaves s11 on the ';'.
            // Example: for "  v1 ;" from 0, it returns "v1 " with s11 = 5. A second call without
            // advancing returns an empty string, and with no ';' ahead, Substring throws.
            char c = char.Parse(str.Substring(s11, 1));
            while (c == ' ' || c == 9)
            {
                s11++;
                c = char.Parse(str.Substring(s11, 1));
            }

            int j = s11;
            while (c != ';')
            {
                j++;
                c = char.Parse(str.Substring(j, 1));
            }
            string s = str.Substring(s11, j - s11);
            s11 = j;

            return s;
        }

        /// <summary>
        /// From the current position of the string, to move forward, until the first single digit shows up
        /// </summary>
        /// <param name="str"></param>
        /// <param name="s11"></param>
        /// <returns></returns>
        public int GetNextSingleDigit(string str, ref int s11)
        {
            // s11 is left on the digit, not past it, so calling again without advancing returns
            // the same digit. Subtracting 48, the character code of '0', turns the character into
            // its value, so '7' gives 7. If no digit follows, Substring throws.
            char c = char.Parse(str.Substring(s11, 1));

            while (!(c >= '0' && c <= '9'))
            {
                s11++;
                c = char.Parse(str.Substring(s11, 1));
            }

            return (int)c-48;
        }

        /// <summary>
        /// From the current position of the string, to move forward, until a number (sequence of digit) is encountered 
        /// </summary>
        /// <param name="str"></param>
        /// <param name="s11"></param>
        /// <returns></returns>
        public int GetNextNumber(string str, ref int s11)
        {
            // s11 must already be a valid index, and an empty str throws here. Signs and
            // separators are not part of a number: -12 yields 12, and 1,500 yields 1 with s11 left
            // on the comma. More digits than an int can hold make int.Parse throw
            // OverflowException.
            char c = char.Parse(str.Substring(s11, 1));

            // Both loops stop on the last character, so the index never runs past the end; a
            // digit there is taken into the number below.
            while (!(c >= '0' && c <= '9') && s11 < str.Length-1)
            {
                s11++;
                c = char.Parse(str.Substring(s11, 1));
            }
            int j = s11;

            while (c >= '0' && c <= '9' && s11 < str.Length-1 )
            {
                s11++;
                c = char.Parse(str.Substring(s11, 1));
            }
            if (c >= '0' && c <= '9')
            {
                s11++;
            }
            // When no digits are collected, this returns -1 instead of throwing. For example, with
            // "ch 11 x" and s11 = 0, this returns 11 and leaves s11 on the space after it, at 5;
            // with "ch 11" it returns 11 and leaves s11 at the end of the string.
            int length = s11 - j;
            if (length == 0)
            {
                return -1;
            }
            string s = str.Substring(j, length);

            int num = int.Parse(s);
            return num;
        }

        /// <summary>
        /// Get the content through http GET, one minute timeout
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetContent(string url)
        {
            // Unlike the other overloads, this one checks reachability after the first failure,
            // and on a later failure it returns null instead of throwing when the user declines.
            // success only records whether the quiet first retry has been used. It is never set
            // back, so every later failure goes straight to the prompt.
            bool success = true;

            string data = string.Empty;

            while (true)
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // A fresh request is built on each pass, so a retry sends a new request. Turning
                // keep-alive off and using HTTP/1.0 makes each fetch open and close its own
                // connection. No Timeout is set, so HttpWebRequest's default applies.
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version10;
                req.Method = "GET";

                try
                {
                    req.ContentType = "text/plain";

                    HttpWebResponse rsp = (HttpWebResponse)req.GetResponse();
                    Stream answer = rsp.GetResponseStream();
                    Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader sr = new StreamReader(answer, enc);
                    // Reads in chunks of up to 100000 characters, decoded as UTF-8, and appends
                    // each chunk to data until Read returns 0 at the end of the stream.
                    char[] chs = new Char[100000];
                    int n = sr.Read(chs, 0, 100000);
                    while (n > 0)
                    {
                        String s = new String(chs, 0, n);
                        data = data + s;
                        n = sr.Read(chs, 0, 100000);
                    }
                    rsp.Close();
                    sr.Close();
                }
                catch (WebException e)
                {
                    // On the first failure, the code waits 5 seconds, pings until the device
                    // answers or the rounds run out, and then retries the fetch either way.
                    if (success)
                    {
                        Thread.Sleep(5000);
                        success = false;

                        DateTime start = DateTime.Now;
                        // CheckDeviceOnline rewrites status, so after this block status is OnLine
                        // or OffLine even if it was HttpAccessible before. The later failure
                        // branch reads that value to choose its message.
                        this.CheckDeviceOnline();
                        // The loop runs while maximum is 0 or more. Without a clock cut it can
                        // make 13 more pings, entering with maximum 12, 11 and so on down to 0,
                        // and each round sleeps 5 seconds, so about 65 seconds of sleep plus ping
                        // time. The notice below appears in the 12th round, when maximum first
                        // reaches 0, and one more round follows it.
                        int maximum = 12;//wait as mininum 1 minute
                        while ((this.status != NetworkDeviceStatus.OnLine) && (maximum >= 0))
                        {
                            Thread.Sleep(5000);
                            maximum--;
                            this.CheckDeviceOnline();

                            //if already more than two minutes., refresh the start time and the maximum. 
                            if ((DateTime.Now - start).TotalSeconds > 120)
                            {
                                // After more than 120 seconds, maximum is cut to at most 6 and
                                // the clock restarts, so slow pings to a device that stays
                                // unreachable still end the loop within six more rounds.
                                maximum = (maximum < 6) ? maximum : 6;
                                start = DateTime.Now;
                            }

                            if (maximum == 0)
                            {
                                MessageBox.Show("Started at " + start.ToLongTimeString() + " to find if the AP is online. already tried 60 seconds. Current time is " + DateTime.Now.ToLongTimeString(),
                                    "Alert", MessageBoxButtons.OK);
                            }
                        }
                        // Retries the fetch whether or not ping succeeded. The next WebException
                        // takes the prompting branch.
                        continue;
                    }
                    else
                    {
                        string text = "";
                        // The message depends on the status left by the ping loop: OffLine gives
                        // the unreachable message, and any other status gives the retry question.
                        // Only Yes continues; any other answer returns null, so callers must
                        // handle a null page.
                        if (this.status == NetworkDeviceStatus.OffLine)
                        {
                            text = "Device with IP " + ipAddress + " is not reachable. Retried for 60 seconds. Possible cause can be: the network is not connected; or the device is not powered on";
                        }
                        else
                        {
                            text = "WebException received, check the connection to the access point manually. If you are using wirless connection to control the APs, this maybe due to wireless disconnected after a change to the settings of the AP. Do you want to try again?\n" + e.Message;
                        }
                        string caption = "WebException";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                        DialogResult result = MessageBox.Show(text, caption, buttons);
                        if (result == DialogResult.Yes)
                        {
                            continue;
                        }
                        return null;
                    }
                }
                // Reached only after a full read, when data holds the whole body.
                break;
            }
            return data;
        }

        /// <summary>
        /// Get the content through http GET, one minute timeout, refered by
        /// </summary>
        /// <param name="url"></param>
        /// <param name="referer"></param>
        /// <returns></returns>
        public string GetContent(string url, string referer)
        {
            // Uses a simpler retry policy than GetContent(url). There is one silent retry after 5
            // seconds with no ping, and then a Yes/No prompt on each later failure. No rethrows
            // the WebException, so this overload never returns null. The Referer header goes with
            // every attempt.
            bool success = true;

            string data = string.Empty;

            while (true)
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version10;
                req.Referer = referer;
                req.Method = "GET";
                
                try
                {
                    req.ContentType = "text/plain";

                    HttpWebResponse rsp = (HttpWebResponse)req.GetResponse();
                    Stream answer = rsp.GetResponseStream();
                    Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader sr = new StreamReader(answer, enc);
                    char[] chs = new Char[100000];
                    int n = sr.Read(chs, 0, 100000);
                    while (n > 0)
                    {
                        String s = new String(chs, 0, n);
                        data = data + s;
                        n = sr.Read(chs, 0, 100000);
                    }
                    rsp.Close();
                    sr.Close();
                }
                catch (WebException e)
                {
                    if (success)
                    {
                        Thread.Sleep(5000);
                        success = false;
                        continue;
                    }
                    else
                    {
                        string text = "WebException received, check the connection tothe access point manually, do you want to try again?\n" + e.Message;
                        string caption = "WebException";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                        DialogResult result = MessageBox.Show(text, caption, buttons);
                        if (result == DialogResult.Yes)
                        {
                            continue;
                        }
                        // The caller receives the most recent WebException.
                        throw e;
                    }
                }
                break;
            }
            return data;
        }

        /// <summary>
        /// Get the content through http GET, with credential info, referer, one minute timeout
        /// </summary>
        /// <param name="url"></param>
        /// <param name="referer"></param>
        /// <param name="cred"></param>
        /// <returns></returns>
        public string GetContent(string url, string referer, NetworkCredential cred)
        {
            // Same retry policy as the Referer overload. cred is attached to each request so that
            // an authentication challenge from the server can be answered.
            string data = String.Empty;
            bool success = true;
            HttpWebRequest req;
            HttpWebResponse rsp = null;

            while (true)
            {
                req = (HttpWebRequest)WebRequest.Create(url);
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version10;
                req.Referer = referer;
                req.Credentials = cred;
                req.Method = "GET";
                try
                {
                    req.ContentType = "text/plain";

                    rsp = (HttpWebResponse)req.GetResponse();
                    Stream answer = rsp.GetResponseStream();
                    Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader sr = new StreamReader(answer, enc);
                    char[] chs = new Char[100000];
                    int n = sr.Read(chs, 0, 100000);
                    while (n > 0)
                    {
                        String s = new String(chs, 0, n);
                        data = data + s;
                        n = sr.Read(chs, 0, 100000);
                    }
                    rsp.Close();
                    sr.Close();
                }
                catch (WebException e)
                {
                    if (success)
                    {
                        Thread.Sleep(5000);
                        success = false;
                        continue;
                    }
                    else
                    {
                        string text = "WebException received, check the connection tothe access point manually, do you want to try again?\n" + e.Message;
                        string caption = "WebException";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                        DialogResult result = MessageBox.Show(text, caption, buttons);
                        if (result == DialogResult.Yes)
                        {
                            continue;
                        }
                        throw e;
                    }
                }
                break;
            }
            // Reached only on the success path, because failures leave by throw. The request is
            // aborted after its body has been read and its response closed.
            req.Abort();

            return data;
        }

        /// <summary>
        /// Get the content through http GET, with credential info, one minute timeout
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cred"></param>
        /// <returns></returns>
        public string GetContent(string url, NetworkCredential cred)
        {
            // Same as the credential overload above, without a Referer header.
            string data = String.Empty;
            bool success = true;
            HttpWebRequest req;
            HttpWebResponse rsp = null;

            while (true)
            {
                req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version10;
                req.Credentials = cred;
                req.Method = "GET";
                try
                {
                    req.ContentType = "text/plain";

                    rsp = (HttpWebResponse)req.GetResponse();
                    Stream answer = rsp.GetResponseStream();
                    Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader sr = new StreamReader(answer, enc);
                    char[] chs = new Char[100000];
                    int n = sr.Read(chs, 0, 100000);
                    while (n > 0)
                    {
                        String s = new String(chs, 0, n);
                        data = data + s;
                        n = sr.Read(chs, 0, 100000);
                    }
                    rsp.Close();
                    sr.Close();
                }
                catch (WebException e)
                {
                    if (success)
                    {
                        Thread.Sleep(5000);
                        success = false;
                        continue;
                    }
                    else
                    {
                        string text = "WebException received, check the connection tothe access point manually, do you want to try again?\n" + e.Message;
                        string caption = "WebException";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                        DialogResult result = MessageBox.Show(text, caption, buttons);
                        if (result == DialogResult.Yes)
                        {
                            continue;
                        }
                        throw e;
                    }
                }
                break;
            }
            req.Abort();
            return data;
        }

        /// <summary>
        /// Get the content through http GET, with credential info and no pre-authentication, one minute timeout
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cred"></param>
        /// <returns></returns>
        public string GetContentNoPreAuth(string url, NetworkCredential cred)
        {
            // With PreAuthenticate false, later requests to the same URI do not send an
            // Authorization header up front; credentials are offered only after the server
            // challenges.
            string data = String.Empty;
            bool success = true;
            HttpWebRequest req;
            HttpWebResponse rsp = null;

            while (true)
            {
                req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version10;
                req.Credentials = cred;
                req.Method = "GET";
                req.PreAuthenticate = false;
                try
                {
                    req.ContentType = "application/x-www-form-urlencoded";

                    rsp = (HttpWebResponse)req.GetResponse();
                    Stream answer = rsp.GetResponseStream();
                    Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader sr = new StreamReader(answer, enc);
                    char[] chs = new Char[100000];
                    int n = sr.Read(chs, 0, 100000);
                    while (n > 0)
                    {
                        String s = new String(chs, 0, n);
                        data = data + s;
                        n = sr.Read(chs, 0, 100000);
                    }
                    rsp.Close();
                    sr.Close();
                }
                catch (WebException e)
                {
                    if (success)
                    {
                        Thread.Sleep(5000);
                        success = false;
                        continue;
                    }
                    else
                    {
                        string text = "WebException received, check the connection tothe access point manually, do you want to try again?\n" + e.Message;
                        string caption = "WebException";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                        DialogResult result = MessageBox.Show(text, caption, buttons);
                        if (result == DialogResult.Yes)
                        {
                            continue;
                        }
                        throw e;
                    }
                }
                break;
            }
            req.Abort();
            return data;
        }

        /// <summary>
        /// Get the content of a page
        /// </summary>
        /// <param name="url">base URL</param>
        /// <param name="postStr">extra parameters set after ?</param>
        /// <param name="vag">no use</param>
        /// <returns></returns>
        public string GetContent(string url,string postStr, bool vag)
        {
            // postStr is appended to url exactly as given, with no separator added, so it must
            // carry its own '?' or url must end with one. Example: p.cgi with ?a=1 requests
            // p.cgi?a=1. vag is never read.
            string data = String.Empty;
            bool success = true;
            HttpWebRequest req;
            HttpWebResponse rsp = null;

            while (true)
            {
                req = (HttpWebRequest)HttpWebRequest.Create(url + postStr);
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version10;
                req.Method = "GET";
                try
                {
                    req.ContentType = "text/plain";

                    rsp = (HttpWebResponse)req.GetResponse();
                    Stream answer = rsp.GetResponseStream();
                    Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader sr = new StreamReader(answer, enc);
                    char[] chs = new Char[100000];
                    int n = sr.Read(chs, 0, 100000);
                    while (n > 0)
                    {
                        String s = new String(chs, 0, n);
                        data = data + s;
                        n = sr.Read(chs, 0, 100000);
                    }
                    rsp.Close();
                    sr.Close();
                }
                catch (WebException e)
                {
                    if (success)
                    {
                        Thread.Sleep(5000);
                        success = false;
                        continue;
                    }
                    else
                    {
                        string text = "WebException received, check the connection tothe access point manually, do you want to try again?\n" + e.Message;
                        string caption = "WebException";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                        DialogResult result = MessageBox.Show(text, caption, buttons);
                        if (result == DialogResult.Yes)
                        {
                            continue;
                        }
                        throw e;
                    }
                }
                break;
            }
            req.Abort();
            return data;
        }

        /// <summary>
        /// Callback for asynchronous web response
        /// </summary>
        /// <param name="asynchronousResult"></param>
        protected void RespCallback(IAsyncResult asynchronousResult)
        {
            // Runs on a thread-pool thread once the response is available or the request has
            // failed, including after TimeoutCallback aborts it. On success it hands the stream to
            // ReadCallBack and returns without setting allDone, because ReadCallBack sets it when
            // the body is complete. Every path that leaves through break sets allDone below, so
            // the waiting Verify call wakes up.
            HttpWebRequest req = null;
            while (true)
            {
                try
                {
                    // State of request is asynchronous
                    RequestState t_RequestState = (RequestState)asynchronousResult.AsyncState;
                    req = t_RequestState.request;
                    req.KeepAlive = false;
                    req.ProtocolVersion = HttpVersion.Version10;
                    // EndGetResponse raises the WebException for a request that failed, was
                    // refused or was aborted, so a timeout abort shows up here as that exception.
                    t_RequestState.response = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                    // The body is read in chunks of at most BUFFER_SIZE bytes into the state's
                    // buffer, which must be at least that long. Each completed read goes to
                    // ReadCallBack with the same state object.
                    Stream t_Stream = t_RequestState.response.GetResponseStream();
                    t_RequestState.streamResponse = t_Stream;
                    // Begin reading response
                    t_Stream.BeginRead(t_RequestState.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), t_RequestState);
                    t_Stream.Flush();
                }
                catch (WebException e)
                {
                    // The user decides here on the callback thread, and the Verify call stays
                    // blocked on allDone until this callback finishes.
                    string text = e.Message + " Status: " + e.Status + "\nWebException received in RespCallBack, check the connection tothe access point manually, do you want to try again?\n";
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                    DialogResult result = MessageBox.Show(text, caption, buttons);
                    if (result == DialogResult.Yes)
                    {
                        continue;
                    }
                    // No breaks out to set allDone: Verify then matches its empty content and
                    // returns false.
                    break;
                }
                catch (Exception e)
                {
                    // Any other failure is shown and ends the fetch. break reaches allDone.Set,
                    // which releases the waiter, and stringContent is still empty.
                    string text = "RespCallBack Exception raised! Source: " + e.Source + "Exception message: " + e.Message;
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    MessageBox.Show(text, caption, buttons);
                    break;
                }
                return;
            }
            // Reached only through break. The success path returned above and leaves the signal to
            // ReadCallBack.
            allDone.Set();
        }

        /// <summary>
        /// Read the contents from the response
        /// </summary>
        /// <param name="asyncResult"></param>
        protected void ReadCallBack(IAsyncResult asyncResult)
        {
            // Called once for each completed read. Each non-empty chunk is appended, and another
            // read starts with this same method as its callback, so a chain of callbacks, not a
            // loop, gathers the body. Only the final empty read, or a failure, falls through to
            // set allDone.
            bool success = true;

            while (true)
            {
                try
                {
                    RequestState t_RequestState = (RequestState)asyncResult.AsyncState;
                    Stream responseStream = t_RequestState.streamResponse;
                    int read = responseStream.EndRead(asyncResult);
                    responseStream.Flush();
                    // Read the web contents
                    if (read > 0)
                    {
                        // Each chunk is decoded as ASCII, so any byte outside ASCII becomes '?' in
                        // the text. This differs from GetContent, which decodes UTF-8. Decoding
                        // chunk by chunk works because each ASCII character is a single byte.
                        t_RequestState.requestData.Append(Encoding.ASCII.GetString(t_RequestState.BufferRead, 0, read));
                        IAsyncResult t_Result = responseStream.BeginRead(t_RequestState.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), t_RequestState);
                        return;
                    }
                    else
                    {
                        // A body of zero or one character is not stored, which leaves
                        // stringContent as the Verify call emptied it. Longer text replaces
                        // stringContent whole.
                        if (t_RequestState.requestData.Length > 1)
                        {
                            this.stringContent = t_RequestState.requestData.ToString();
                        }
                        responseStream.Close();
                    }
                }
                catch (WebException e)
                {
                    // The first WebException waits 5 seconds and retries quietly. Later ones ask
                    // the user, and No breaks out to set allDone with whatever stringContent
                    // holds.
                    if (success)
                    {
                        Thread.Sleep(5000);
                        success = false;
                        continue;
                    }
                    else
                    {
                        string text = e.Message + " Status: " + e.Status + "\nWebException received in ReadCallBack, check the connection tothe access point manually, do you want to try again?\n";
                        string caption = "WebException";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                        DialogResult result = MessageBox.Show(text, caption, buttons);
                        if (result == DialogResult.Yes)
                        {
                            continue;
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    string text = "ReadCallBack Exception raised! Source: " + e.Source + "Exception message: " + e.Message;
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    MessageBox.Show(text, caption, buttons);
                }
                break;

            }
            // Every path that does not start another read ends here and wakes the Verify call that
            // is blocked on allDone.
            allDone.Set();
        }

        /// <summary>
        /// Call a dos command as a subprocess
        /// Capture and return the output to the main process
        /// </summary>
        /// <param name="DosCmd"></param>
        /// <param name="Args"></param>
        /// <returns></returns>
        public string SysCmd(string DosCmd, string Args)
        {
            // Runs the program directly rather than through the shell, with standard output
            // redirected and no window, and passes Args as the argument string unchanged. Standard
            // error is not captured, so only the standard output text comes back.
            string UQdata = "";
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = DosCmd;
            proc.StartInfo.Arguments = Args;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.CreateNoWindow = true;
            Console.WriteLine("Executing sys command.." + DosCmd + " " + Args);
            proc.Start();
            // All output is read before WaitForExit, because waiting first could block forever
            // once the child fills the output pipe and waits for it to be drained.
            UQdata = proc.StandardOutput.ReadToEnd();
            Console.WriteLine("Waiting to exit");
            proc.WaitForExit();
            Console.WriteLine("Done exeuting..");
            proc.Dispose();
            return UQdata;
        }

        /// <summary>
        /// callback when time out for web response, abort the http request
        /// </summary>
        /// <param name="state"></param>
        /// <param name="timedOut"></param>
        protected void TimeoutCallback(object state, bool timedOut)
        {
            // Registered once per fetch with executeOnlyOnce true. It runs with timedOut false
            // when the response's wait handle is signaled, and then does nothing, or with timedOut
            // true after defaultTimeout milliseconds without a signal. Aborting makes the pending
            // BeginGetResponse complete with a WebException, which RespCallback handles.
            if (timedOut)
            {
                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    request.Abort();
                    string text = "Abort the request already!\n";
                    string caption = "TimeOut";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    MessageBox.Show(text, caption, buttons);
                }
                else
                {
                    // The abort above makes the request's RespCallback end with a WebException, and
                    // that callback sets allDone; setting it for a request here as well would leave
                    // a signal that the next Verify, after its reset, takes for its own response.
                    // Only a state that is not a request is released here.
                    allDone.Set();
                }
            }
        }

        /// <summary>
        /// extract the match pat1 pat2 pat3 pattern 
        /// if the truth matchs expected
        /// return truth, matchs expected
        /// else return false, not match at pattern 2.3
        /// </summary>
        /// <param name="webpage"></param>
        /// <param name="pre1"></param>
        /// <param name="pre2"></param>
        /// <param name="pre3"></param>
        /// <param name="expected"></param>
        /// <returns></returns>
        protected bool Verify(string webpage, string pre1, string pre2, string pre3, string expected)
        {
            // Fetches webpage asynchronously and reports whether its text holds the four fragments
            // in order, with any text between them. The fragments are regex syntax, not literals,
            // so characters such as '.', '(' or '?' must be escaped by the caller. Example: pre1
            // Channel, pre2 value=, pre3 selected and expected 6 match a page with those words in
            // that order; since nothing bounds expected, 16 or 60 would match too.
            bool success = false;
            String pat;
            // The gap is written as (.|\n)* because '.' alone does not match a newline without
            // RegexOptions.Singleline, and this lets each gap span several lines of the page.
            pat = pre1 + "(.|\\n)*" + pre2 + "(.|\\n)*" + pre3 + "(.|\\n)*" + expected;
            HttpWebRequest request = null;
            
            
            stringContent = String.Empty;
            Regex t_Regex;

            //before every request, set stringContent to String.empty. So that it does not contain unwanted strings like .Redirect comments

            while (true)
            {
                try
                {
                    // request is non-null only on a retry pass. There the previous attempt's
                    // request is aborted before a new one replaces it.
                    if (request != null)
                    {
                        request.Abort();
                    }

                    request = (HttpWebRequest)WebRequest.Create(webpage);
                    if (netCredential != null)
                    {
                        request.Credentials = netCredential;
                    }
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version10;
                    request.SendChunked = false;
                    request.Pipelined = false;
                    RequestState t_RequestState = new RequestState();
                    t_RequestState.request = request;

                    // The request is asynchronous, but this thread blocks on allDone until
                    // RespCallback or ReadCallBack sets it (on a timeout, TimeoutCallback aborts
                    // the request and RespCallback sets it). It must not be the thread those
                    // callbacks need.
                    IAsyncResult t_Result = (IAsyncResult)request.BeginGetResponse(new AsyncCallback(RespCallback), t_RequestState);
                    // If the response's wait handle is not signaled within defaultTimeout,
                    // TimeoutCallback aborts the request. Exceptions raised inside the callbacks
                    // stay on their own threads and never reach the catch blocks below; only
                    // failures in this thread's own calls do.
                    ThreadPool.RegisterWaitForSingleObject(t_Result.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), request, defaultTimeout, true);
                    
                    allDone.WaitOne();
                    // Reset right after waking, so the next fetch, in this Verify call or another,
                    // waits for its own signal.
                    allDone.Reset();
                    // response is set only when EndGetResponse succeeded, so after a failed or
                    // aborted fetch there is nothing to close.
                    if (t_RequestState.response != null)
                    {
                        t_RequestState.response.Close();
                    }
                }
                catch (WebException e)
                {
                    // A WebException from this thread's own calls, such as BeginGetResponse, asks
                    // the user what to do. Yes builds a new request, and No returns false without
                    // matching.
                    string text = e.Message + " Status: " + e.Status + "\nWebException received in Verify1, check the connection tothe access point manually, do you want to try again?\n";
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                    DialogResult result = MessageBox.Show(text, caption, buttons);
                    if (result == DialogResult.Yes)
                    {
                        continue;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    // Any other exception is shown and then breaks out, so the match still runs on
                    // whatever stringContent holds.
                    string text = "Verify1 Exception raised! Source: " + e.Source + "Exception message: " + e.Message;
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    MessageBox.Show(text, caption, buttons);
                }
                break;
            }
            
            // Cheak the contents
            t_Regex = new Regex(pat);
            // Match searches anywhere in the text, so the first fragment need not be at the start
            // of the page.
            Match t_Match = t_Regex.Match(stringContent);
            if (t_Match.Success)
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Get the web content with refer, and return whether the match string.patter show the result. buidlt on top of verify1, with refer added.
        /// </summary>
        /// <param name="webpage"></param>
        /// <param name="referer"></param>
        /// <param name="pre1"></param>
        /// <param name="pre2"></param>
        /// <param name="pre3"></param>
        /// <param name="expected"></param>
        /// <returns></returns>
        protected bool VerifyWithRefer(string webpage, string referer, string pre1, string pre2, string pre3, string expected)
        {
            // Same fetch, wait and match as the five-argument Verify, with referer sent as the
            // Referer header on each attempt.
            bool success = false;
            String pat;
            pat = pre1 + "(.|\\n)*" + pre2 + "(.|\\n)*" + pre3 + "(.|\\n)*" + expected;
            HttpWebRequest request = null;


            stringContent = String.Empty;
            Regex t_Regex;

            //before every request, set stringContent to String.empty. So that it does not contain unwanted strings like .Redirect comments

            while (true)
            {
                try
                {
                    if (request != null)
                    {
                        request.Abort();
                    }

                    request = (HttpWebRequest)WebRequest.Create(webpage);
                    request.Referer = referer;
                    if (netCredential != null)
                    {
                        request.Credentials = netCredential;
                    }
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version10;
                    request.SendChunked = false;
                    request.Pipelined = false;
                    RequestState t_RequestState = new RequestState();
                    t_RequestState.request = request;

                    IAsyncResult t_Result = (IAsyncResult)request.BeginGetResponse(new AsyncCallback(RespCallback), t_RequestState);
                    ThreadPool.RegisterWaitForSingleObject(t_Result.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), request, defaultTimeout, true);

                    allDone.WaitOne();
                    allDone.Reset();
                    if (t_RequestState.response != null)
                    {
                        t_RequestState.response.Close();
                    }
                }
                catch (WebException e)
                {
                    string text = e.Message + " Status: " + e.Status + "\nWebException received in Verify1, check the connection tothe access point manually, do you want to try again?\n";
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                    DialogResult result = MessageBox.Show(text, caption, buttons);
                    if (result == DialogResult.Yes)
                    {
                        continue;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    string text = "Verify1 Exception raised! Source: " + e.Source + "Exception message: " + e.Message;
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    MessageBox.Show(text, caption, buttons);
                }
                break;
            }

            // Cheak the contents
            t_Regex = new Regex(pat);
            Match t_Match = t_Regex.Match(stringContent);
            if (t_Match.Success)
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Extract the match pat1 pat2 pat3 pattern if the three right after the post1, post1.pre1 pre2 pre3
        /// </summary>
        /// <param name="webpage"></param>
        /// <param name="pre1"></param>
        /// <param name="pre2"></param>
        /// <param name="pre3"></param>
        /// <param name="expected"></param>
        /// <param name="post1"></param>
        /// <returns></returns>
        protected bool Verify(string webpage, string pre1, string pre2, string pre3, string expected, string post1)
        {
            // Adds post1 after expected, again with any text allowed between them, so the page
            // must also hold post1 somewhere after expected. The request names webpage itself as
            // its Referer and carries a form content type.
            bool success = false;
            String pat;
            pat = pre1 + "(.|\\n)*" + pre2 + "(.|\\n)*" + pre3 + "(.|\\n)*" + expected + "(.|\\n)*" + post1;
            HttpWebRequest request = null;


            stringContent = String.Empty;
            Regex t_Regex;

            //before every request, set stringContent to String.empty. So that it does not contain unwanted strings like .Redirect comments


            while (true)
            {
                try
                {
                    if (request != null)
                    {
                        request.Abort();
                    }

                    request = (HttpWebRequest)WebRequest.Create(webpage);
                    if (netCredential != null)
                    {
                        request.Credentials = netCredential;
                    }
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version10;
                    request.SendChunked = false;
                    request.Pipelined = false;
                    request.Referer = webpage;
                    request.ContentType = "application/x-www-form-urlencoded";
                    RequestState t_RequestState = new RequestState();
                    t_RequestState.request = request;

                    IAsyncResult t_Result = (IAsyncResult)request.BeginGetResponse(new AsyncCallback(RespCallback), t_RequestState);
                    ThreadPool.RegisterWaitForSingleObject(t_Result.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), request, defaultTimeout, true);

                    allDone.WaitOne();
                    allDone.Reset();
                    if (t_RequestState.response != null)
                    {
                        t_RequestState.response.Close();
                    }
                }
                catch (WebException e)
                {
                    string text = e.Message + " Status: " + e.Status + "\nWebException received in Verify2, check the connection tothe access point manually, do you want to try again?\n";
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                    DialogResult result = MessageBox.Show(text, caption, buttons);
                    if (result == DialogResult.Yes)
                    {
                        continue;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    string text = "Verify2 Exception raised! Source: " + e.Source + "Exception message: " + e.Message;
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    MessageBox.Show(text, caption, buttons);
                }
                break;
            }


            // Cheak the contents
            t_Regex = new Regex(pat);
            Match t_Match = t_Regex.Match(stringContent);
            if (t_Match.Success)
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Extract the content from webpage, match the prerequistite patterns, stored in pat
        /// </summary>
        /// <param name="webpage"></param>
        /// <param name="pat"></param>
        /// <returns></returns>
        protected bool MultiVerify(string webpage, string[][] pat)
        {
            // Fetches the page once and then requires every row of pat to match, each row on its
            // own. The first row that does not match returns false.
            HttpWebRequest request = null;
            // The text is emptied once before the retries, so a fetch that stores nothing leaves
            // each row matching against an empty string.
            stringContent = String.Empty;

            while (true)
            {
                try
                {
                    if (request != null)
                    {
                        request.Abort();
                    }

                    request = (HttpWebRequest)WebRequest.Create(webpage);
                    if (netCredential != null)
                    {
                        request.Credentials = netCredential;
                    }
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version10;
                    request.SendChunked = false;
                    request.Pipelined = false;
                    RequestState t_RequestState = new RequestState();
                    t_RequestState.request = request;

                    IAsyncResult t_Result = (IAsyncResult)request.BeginGetResponse(new AsyncCallback(RespCallback), t_RequestState);
                    ThreadPool.RegisterWaitForSingleObject(t_Result.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), request, defaultTimeout, true);

                    // Uses allDone the same way Verify does, so this must not overlap another
                    // Verify-family call on the same device.
                    allDone.WaitOne();
                    allDone.Reset();
                    if (t_RequestState.response != null)
                    {
                        t_RequestState.response.Close();
                    }
                }
                catch (WebException e)
                {
                    string text = e.Message + " Status: " + e.Status + "\nWebException received in Verify1, check the connection tothe access point manually, do you want to try again?\n";
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                    DialogResult result = MessageBox.Show(text, caption, buttons);
                    if (result == DialogResult.Yes)
                    {
                        continue;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    string text = "Verify1 Exception raised! Source: " + e.Source + "Exception message: " + e.Message;
                    string caption = "WebException";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    MessageBox.Show(text, caption, buttons);
                }
                break;
            }

            for (int i = 0; i < pat.Length; i++)
            {
                String patTmp = String.Empty;
                // Joins each row in order with the any-text gap, and the j < Length - 1 test
                // leaves out the row's last element. Example: a, b, c, d, e yields
                // a(.|\n)*b(.|\n)*c(.|\n)*d(.|\n)*, so e takes no part in the match.
                for (int j = 0; j < pat[i].Length; j++)
                {
                    if (j < pat[i].Length - 1)
                    {
                        patTmp = patTmp + pat[i][j] + "(.|\\n)*";
                    }
                }
                Regex t_Regex;
                t_Regex = new Regex(patTmp);
                Match t_Match = t_Regex.Match(stringContent);
                if (!t_Match.Success)
                {
                    // Logs elements 2 and 3 of the failing row, so each row needs at least four
                    // elements or this line throws IndexOutOfRangeException instead of returning
                    // false.
                    Console.WriteLine("no match for " + pat[i][2] + " " + pat[i][3]);
                    return false;
                }
            }
            Console.WriteLine("match all the patterns");
            // The request is aborted only when every row matched; the false returns above leave it
            // as it is.
            if (request != null) request.Abort();
            return true;
        }
    }
}
