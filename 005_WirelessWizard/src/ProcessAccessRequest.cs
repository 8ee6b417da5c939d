/*
 * Handles one connection accepted by AccessListener. ARProcess reads a single message of up to
 * 5120 bytes, turns each byte into a char and dispatches on the text. A message ending in
 * </MACADDRESS> goes to CommandProcess, which checks the user and password against the wizard's
 * client data, replies with the wireless profile and records the client's MAC and IP. One starting
 * "What time is it?" gets the time and a grant count, and one starting "Setting update requesting"
 * is forwarded to the wizard. MAC lookups parse the output of "arp -a". The socket is then closed.
 */
using System;
using System.Text;    // byte to string converter
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Collections;
using WirelessNetworks;

namespace WirelessWizard
{
    public class ProcessAccessRequest
    {
        public const int PORTNUMBER = 13763;
        /// <summary>
        /// Assigned by AccessListener before the thread starts; ARProcess dereferences it
        /// immediately.
        /// </summary>
        public Socket socket;
        /// <summary>
        /// Only one Receive is made, so the message is whatever arrived in that call, at most 5120
        /// bytes.
        /// </summary>
        private byte[] receiveBuffer = new byte[5120];
        /// <summary>
        /// Static, so it counts open connections across all instances; it is incremented on entry
        /// and decremented on each exit path of ARProcess.
        /// </summary>
        private static int connections = 0;
        private WWizard theWizard;
        /// <summary>
        /// Filled by GetIPMacPairs from arp output; each connection gets a new instance, so it
        /// starts empty.
        /// </summary>
        private ArrayList ipMacPairs = new ArrayList();

        public ProcessAccessRequest(WWizard wiz)
        {
            theWizard = wiz;
        }

        public void ARProcess()
        {
            Console.WriteLine("Connection accepted from " + socket.RemoteEndPoint);
            // A Receive that waits longer than 10000 ms throws SocketException, which is handled
            // below.
            socket.ReceiveTimeout = 10000;  // 10 seconds
            connections++;
            StringBuilder strBuilder = new StringBuilder();
            string comm = string.Empty;
            int receivedBytes = 0;
            try
            {
                receivedBytes = 0;
                receiveBuffer.Initialize();
                receivedBytes = socket.Receive(receiveBuffer);
            }
            catch (SocketException)
            {
                // After a receive error, a zero-byte non-blocking Send probes the connection.
                // Success or native error 10035 counts as connected, and any other error counts as
                // disconnected. finally restores the previous blocking mode.
                bool blockingState = socket.Blocking;
                bool connected = true;
                try
                {
                    byte[] tmp = new byte[1];
                    socket.Blocking = false;
                    socket.Send(tmp, 0, SocketFlags.None);
                }
                catch (SocketException e2)
                {
                    if(!e2.NativeErrorCode.Equals(10035))
                    {
                        connected = false;
                    }
                }
                finally
                {
                    socket.Blocking = blockingState;
                }
                // A disconnected socket is closed here and the counter undone. A still-connected
                // one continues with receivedBytes 0 and is closed by the next check.
                if (!connected)
                {
                    Console.WriteLine("Socket disconnected!");
                    socket.Close();
                    connections--;
                    return;
                }
            }
            // Zero means the peer closed the connection, or a receive error left the count
            // unchanged.
            if(receivedBytes == 0)
            {
                Console.WriteLine("Socket disconnected!");
                socket.Close();
                connections--;	
			return;
            }

            for (int i = 0; i < receivedBytes; i++)
            {
                // Each byte becomes the char with the same value, so ASCII arrives intact but a
                // multi-byte UTF-8 character turns into several chars.
                strBuilder.Append(Convert.ToChar(receiveBuffer[i]));
            }
            comm = strBuilder.ToString();
            try
            {
                // The end-tag test runs first, so a message starting with one of the other phrases
                // but ending in </MACADDRESS> goes to CommandProcess. Comparisons ignore case
                // under the current culture. A message matching no branch gets no reply and is
                // simply closed.
                if (comm.EndsWith("</MACADDRESS>", StringComparison.CurrentCultureIgnoreCase))
                {
                    Console.WriteLine("Receiving command is: " + comm);
                    //reset string builder
                    strBuilder.Remove(0, strBuilder.Length);
                    CommandProcess(comm, ref socket);
                }
                else if (comm.StartsWith("What time is it?", StringComparison.CurrentCultureIgnoreCase))
                {
                    Console.WriteLine("Receiving command is: " + comm);
                    //reset string builder
                    strBuilder.Remove(0, strBuilder.Length);
                    CommandProcessTime(comm, ref socket);
                }
                else if (comm.StartsWith("Setting update requesting", StringComparison.CurrentCultureIgnoreCase))
                {
                    Console.WriteLine("Receiving command is: " + comm);
                    //reset string builder
                    strBuilder.Remove(0, strBuilder.Length);
                    CommandProcessRequest(comm, ref socket);
                }
            }
            catch (Exception e)
            {
                // Any exception from a handler, such as a failed Send or a missing profile, is
                // logged, and the socket is still closed below.
                theWizard.WizardLog.Write("Error in processing the request, the connection is closed: " + e.Message);
            }
            socket.Close();
            connections--;	
            
        }

        /// <summary>
        /// Expects &lt;USER&gt;…&lt;/USER&gt; followed by &lt;PASSWORD&gt;…&lt;/PASSWORD&gt;. With
        /// a valid pair it sends the current time as text followed by the grant count in
        /// NUMBEROFGRANTS tags, UTF-8 encoded, then refreshes the stored IP for the caller's MAC. A
        /// bad pair is logged and gets no reply, and malformed text only prints to the console.
        /// </summary>
        private void CommandProcessTime(string comm, ref Socket s2)
        {
            int len = comm.Length;
            int startUser = comm.IndexOf("<USER>", 0, len);
            if (startUser >= 0)
            {
                int endUser = comm.IndexOf("</USER>", 0, len);
                if (endUser >= 0)
                {
                    int userStart = ("<USER>").Length;
                    // For "What time is it?<USER>abc</USER>…", startUser is 16 and endUser 25, so
                    // the user starts at 22 and is 25-6-16 = 3 characters: "abc". If </USER> came
                    // before <USER>, the length would be negative and Substring would throw, which
                    // ARProcess catches and logs.
                    string user = comm.Substring(startUser+userStart,endUser-userStart - startUser);
                    // Each search begins at the previous tag, so the password tag must follow the
                    // user tag to be found.
                    int startPass = comm.IndexOf("<PASSWORD>", endUser, len - endUser);
                    if (startPass >= 0)
                    {
                        int endPass = comm.IndexOf("</PASSWORD>", startPass, len - startPass);
                        if (endPass >= 0)
                        {
                            int passStartPos = ("<PASSWORD>").Length;
                            string pass = comm.Substring(startPass + passStartPos, endPass - startPass - passStartPos);
                            if (!ValidUserPass(user, pass))
                            {
                                theWizard.WizardLog.Write("Received request of time, but no matched user/pass pair, the received user is " + user);
                                return;
                            }
                            string timenow = DateTime.Now.ToString();
                            // Grant count the wizard reports for this user, sent back inside the
                            // NUMBEROFGRANTS tags.
                            int given = theWizard.GetNumberOfGrantedSettings(user);
                            timenow += "<NUMBEROFGRANTS>" + given.ToString() + "</NUMBEROFGRANTS>";
                            byte[] quickReply = new byte[512];
                            quickReply = Encoding.UTF8.GetBytes(timenow);
                            s2.Send(quickReply);
                            IPEndPoint ipEP = (IPEndPoint)s2.RemoteEndPoint;
                            IPAddress iPAddress = ipEP.Address;
                            string ipaddress = iPAddress.ToString();
                            theWizard.WizardLog.Write("Received request of time from " + ipaddress + " Aceepted and sent time.");
                            // Uses arp to find the caller's MAC and updates that client's stored
                            // IP in the allowed-clients table.
                            DoIpMacPairCheck(ipaddress);
                            return;
                        }
                    }
                }
            }
            Console.WriteLine("Wrong format received for time request, the message is " + comm);
            Console.WriteLine("will skip and do nothing");
        }

        /// <summary>
        /// Parses the user and password the same way as CommandProcessTime. The caller's MAC is
        /// looked up from its IP before the credentials are checked. With a valid pair, the MAC in
        /// five-colon form, the IP, user and password go to UserRequestSettings. Nothing is sent
        /// back on the socket either way.
        /// </summary>
        private void CommandProcessRequest(string comm, ref Socket s2)
        {
            int len = comm.Length;
            int startUser = comm.IndexOf("<USER>", 0, len);
            if (startUser >= 0)
            {
                int endUser = comm.IndexOf("</USER>", 0, len);
                if (endUser >= 0)
                {
                    int userStart = ("<USER>").Length;
                    string user = comm.Substring(startUser + userStart, endUser - userStart - startUser);
                    int startPass = comm.IndexOf("<PASSWORD>", endUser, len - endUser);
                    if (startPass >= 0)
                    {
                        int endPass = comm.IndexOf("</PASSWORD>", startPass, len - startPass);
                        if (endPass >= 0)
                        {
                            int passStartPos = ("<PASSWORD>").Length;
                            string pass = comm.Substring(startPass + passStartPos, endPass - startPass - passStartPos);
                            IPEndPoint ipEP = (IPEndPoint)s2.RemoteEndPoint;
                            IPAddress iPAddress = ipEP.Address;
                            string ipaddress = iPAddress.ToString();
                            // GetIPMacAddress returns the 12 hex digits without dashes, or null
                            // when arp lists no entry for this IP.
                            string macaddress = GetIPMacAddress(ipaddress);
                            theWizard.WizardLog.Write("Received request of setting update from " + ipaddress);
                            if (ValidUserPass(user, pass))
                            {
                                theWizard.UserRequestSettings(new MACAddress(macaddress).ToStringWithFiveColons(),ipaddress,user,pass);
                            }
                            return;
                        }
                    }
                }
            }
            theWizard.WizardLog.Write("Wrong format received for time request, the message is " + comm);
            theWizard.WizardLog.Write("will skip and do nothing");
        }

        /// <summary>
        /// Reads every arp entry and, for each MAC found in DTAllowedClients, copies the arp IP
        /// into the first matching row when they differ.
        /// </summary>
        private void DoIpMacPairCheck()
        {
            GetIPMacPairs();
            if (ipMacPairs.Count == 0)
                return;

            foreach (MacIPAddressPair pair in ipMacPairs)
            {
                foreach (DataSetClientInfo.DTAllowedClientsRow row in theWizard.dsClients.DTAllowedClients)
                {
                    if (pair.MacAddress.Equals(row.MacAddress,StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (pair.IpAddress.CompareTo(row.IPAddress) != 0)
                        {
                            row.IPAddress = pair.IpAddress;
                        }
                        // Commits the whole data set on every match, even when the IP was
                        // unchanged; break stops at the first matching row.
                        theWizard.dsClients.AcceptChanges();
                        break;
                    }
                }

            }
            
        }

        /// <summary>
        /// Keeps theWizard.associatedStaIpMacPairs in step with all arp entries. An unknown MAC is
        /// appended, a known MAC with a different IP gets the new IP, and an unchanged pair is left
        /// alone.
        /// </summary>
        private void DoIpMacPairCheck__OLD()
        {
            GetIPMacPairs();
            if (ipMacPairs.Count == 0)
                return;
            foreach (MacIPAddressPair pair in ipMacPairs)
            {
                Boolean isExist = false;
                MacIPAddressPair tpPair = null;
                foreach (MacIPAddressPair listPair in theWizard.associatedStaIpMacPairs)
                {
                    if (pair.MacAddress.Equals(listPair.MacAddress,StringComparison.CurrentCultureIgnoreCase))
                    {
                        isExist = true;
                        if (pair.IpAddress.CompareTo(listPair.IpAddress) == 0)
                        {
                            break;
                        }
                        tpPair = listPair;
                        break;
                    }
                }
                if (!isExist)
                {
                    theWizard.associatedStaIpMacPairs.Add(pair);
                }
                if(tpPair != null)
                {
                    tpPair.IpAddress = pair.IpAddress;
                }
            }

        }

        /// <summary>
        /// Finds the caller's MAC through arp, converts it to the five-colon form used for the
        /// table comparison, and updates the IP of the first DTAllowedClients row with that MAC.
        /// Both the lookup result and any IP change go to the log file only.
        /// </summary>
        private void DoIpMacPairCheck(string ip)
        {
            string macaddress = GetIPMacAddress(ip);
            if (macaddress == null)
            {
                theWizard.m_log.WriteLog("Did not find the MAC address for IP address: " + ip);
                return;
            }
            MACAddress macAdd = new MACAddress(macaddress);
            string macAdd5 = macAdd.ToStringWithFiveColons();
            theWizard.m_log.WriteLog("Found the MAC address for IP address: " + ip + " is " + macAdd5);

            foreach (DataSetClientInfo.DTAllowedClientsRow row in theWizard.dsClients.DTAllowedClients)
            {
                if (macAdd5.Equals(row.MacAddress,StringComparison.CurrentCultureIgnoreCase))
                {
                    if(ip.CompareTo(row.IPAddress) != 0)
                    {
                        row.IPAddress = ip;
                        theWizard.m_log.WriteLog("change ip address to " + ip);
                    }
                    // Commits only DTAllowedClients here, whereas the parameterless overload
                    // commits the whole data set.
                    theWizard.dsClients.DTAllowedClients.AcceptChanges();
                    break;
                }
            }
        }

        /// <summary>
        /// Single-IP form of the list update: an unknown MAC is appended as a new pair, and a known
        /// MAC whose IP differs gets the new IP.
        /// </summary>
        private void DoIpMacPairCheck__OLD(string ip)
        {
            string macaddress = GetIPMacAddress(ip);
            if (macaddress == null)
            {
                theWizard.m_log.WriteLog("Did not find the MAC address for IP address: " + ip);
                return;
            }
            Boolean isExist = false;
            MacIPAddressPair tpPair = null;
            foreach (MacIPAddressPair listPair in theWizard.associatedStaIpMacPairs)
            {
                if (macaddress.Equals(listPair.MacAddress, StringComparison.CurrentCultureIgnoreCase))
                {
                    isExist = true;
                    if (ip.CompareTo(listPair.IpAddress) == 0)
                    {
                        break;
                    }
                    tpPair = listPair;
                    break;
                }
            }
            if (!isExist)
            {
                MacIPAddressPair pair = new MacIPAddressPair();
                pair.IpAddress = ip;
                pair.MacAddress = macaddress;
                theWizard.associatedStaIpMacPairs.Add(pair);
            }
            if (tpPair != null)
            {
                tpPair.IpAddress = ip;
            }
            
        }

        /// <summary>
        /// Runs "cmd /c arp -a", reads all of its output, and appends one MacIPAddressPair per
        /// matching line with the dashes removed from the MAC. Any exception is swallowed, for
        /// example when cmd fails to start, leaving whatever pairs were added so far.
        /// </summary>
        private void GetIPMacPairs()
        {
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo("cmd", "/c arp -a");
                processInfo.RedirectStandardOutput = true;
                processInfo.UseShellExecute = false;
                processInfo.CreateNoWindow = true;
                Process process = new Process();
                process.StartInfo = processInfo;
                process.Start();

                string result = process.StandardOutput.ReadToEnd();
                string[] lines = result.Split('\n');
                System.Text.RegularExpressions.Regex names = new System.Text.RegularExpressions.Regex(@"(?<ip>(\d|\.)+)" // 192.168.1.10
                                                                                                      + @"\s+" // whitespace
                                                                                                      + @"(?<mac>((\d|a|b|c|d|e|f)(\d|a|b|c|d|e|f)-*)+)" // aa-bb-cc-00-11-22
                                                                                                      + @"\s+");

                foreach (string line in lines)
                {
                    System.Text.RegularExpressions.Match match = names.Match(line);
                    if (match.Success)
                    {
                        MacIPAddressPair pair = new MacIPAddressPair();
                        pair.IpAddress = match.Groups["ip"].Value;
                        string mac = match.Groups["mac"].Value;
                        string[] mac6;
                        // Splitting on '-' and joining the pieces removes the dashes:
                        // "aa-bb-cc-00-11-22" becomes "aabbcc001122".
                        mac6 = mac.Split('-');
                        string macres = string.Empty;
                        foreach (string temp in mac6)
                            macres += temp;
                        pair.MacAddress = macres;
                        ipMacPairs.Add(pair);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the same arp run and pattern as GetIPMacPairs, but returns the dashless MAC of the
        /// first line whose ip text equals ipaddress. It returns null when no line matches or
        /// anything throws.
        /// </summary>
        private string GetIPMacAddress(string ipaddress)
        {
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo("cmd", "/c arp -a");
                processInfo.RedirectStandardOutput = true;
                processInfo.UseShellExecute = false;
                processInfo.CreateNoWindow = true;
                Process process = new Process();
                process.StartInfo = processInfo;
                process.Start();

                string result = process.StandardOutput.ReadToEnd();
                string[] lines = result.Split('\n');
                System.Text.RegularExpressions.Regex names = new System.Text.RegularExpressions.Regex(@"(?<ip>(\d|\.)+)" // 192.168.1.10
                                                                                                      + @"\s+" // whitespace
                                                                                                      + @"(?<mac>((\d|a|b|c|d|e|f)(\d|a|b|c|d|e|f)-*)+)" // aa-bb-cc-00-11-22
                                                                                                      + @"\s+");

                foreach (string line in lines)
                {
                    System.Text.RegularExpressions.Match match = names.Match(line);
                    if (match.Success)
                    {
                        string ip = match.Groups["ip"].Value;
                        string mac = match.Groups["mac"].Value;
                        // Returns at the first match, so an IP listed under several interfaces
                        // yields the MAC from its first listing.
                        if (ip.CompareTo(ipaddress) == 0)
                        {
                            string[] mac6 = mac.Split('-');
                            string macres = string.Empty;
                            foreach (string temp in mac6)
                                macres += temp;
                            return macres;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// True only when the first DTUserPassword row whose Username equals user also has Password
        /// equal to pass. A null ClientInfo, an unknown user or a wrong password gives false, and
        /// later rows with the same username are never checked.
        /// </summary>
        private bool ValidUserPass(string user, string pass)
        {
            DataSetClientInfo userpass = theWizard.ClientInfo;
            if (userpass == null)
                return false;
            bool res = false;
            foreach (DataSetClientInfo.DTUserPasswordRow row in userpass.DTUserPassword)
            {
                if (row.Username.CompareTo(user) == 0)
                {
                    if (row.Password.CompareTo(pass) != 0)
                    {
                        break;
                    }
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Handles the credential message, which must start with &lt;USER&gt; and carry PASSWORD
        /// and MACADDRESS tags in that order. Valid credentials get SUCCESS, then a second message
        /// with SSID, AUTHTYPE and CIPHER tags, plus KEY for WPA types that have a key; the
        /// client's MAC and IP are then recorded in DTAllowedClients. Invalid credentials get
        /// FAILED. A missing tag falls through to an error log line with no reply.
        /// </summary>
        private void CommandProcess(string comm, ref Socket s2)
        {
            int len = comm.Length;
            // handling <USER> </USER> strings
            if (comm.StartsWith("<USER>", StringComparison.CurrentCultureIgnoreCase))
            {
                int endUser = comm.IndexOf("</USER>", 0, len);
                if (endUser >= 0)
                {
                    // 6 is the length of "<USER>", known here to sit at index 0;
                    // "<USER>abc</USER>" has endUser 9, giving 3 characters from index 6.
                    string user = comm.Substring(6, endUser - 6);
                    int startPass = comm.IndexOf("<PASSWORD>", endUser, len - endUser);
                    if (startPass >= 0)
                    {
                        int endPass = comm.IndexOf("</PASSWORD>", startPass, len - startPass);
                        if (endPass >= 0)
                        {
                            int passStartPos = ("<PASSWORD>").Length;
                            string pass = comm.Substring(startPass + passStartPos, endPass - startPass - passStartPos);
                            // Searching from endPass enforces that the MAC tag follows the
                            // password tag.
                            int startMac = comm.IndexOf("<MACADDRESS>", endPass, len - endPass);
                            if (startMac >= 0)
                            {
                                int endMac = comm.IndexOf("</MACADDRESS>", startMac, len - startMac);
                                if (endMac >= 0)
                                {
                                    // cutting string as I can
                                    int macStart = ("<MACADDRESS>").Length;
                                    string macAdd = comm.Substring(startMac+macStart, endMac - startMac - macStart);
                                    bool userPassValid = ValidUserPass(user, pass);
                                    if (userPassValid)
                                    {
                                        byte[] quickReply = new byte[512];
                                        quickReply = Encoding.UTF8.GetBytes("SUCCESS");
                                        s2.Send(quickReply);
                                        SSIDProfile prof = null;
                                        // If the next switch is 20 s away, 20 < 29 and
                                        // GetNextProfile is tried first. If it is 40 s away, or
                                        // the next profile is null, the current profile is used. A
                                        // null current profile throws, which ARProcess logs.
                                        DateTime next = theWizard.GetNextSwitchTime();
                                        TimeSpan timetonext = next - DateTime.Now;
                                        if (timetonext.TotalSeconds < 29) // 29 seconds is the time allowed to switch
                                        {
                                            prof = theWizard.GetNextProfile();
                                        }
                                        if (prof == null)
                                        {
                                            prof = theWizard.GetCurrentProfile();
                                        }
                                        if (prof == null)
                                        {
                                            throw new Exception("Could not get the current profile for the Wizard! Get a null value!");
                                        }
                                        StringBuilder str = new StringBuilder(60);
                                        str.Append("<SSID>" + prof.SSID + "</SSID>");
                                        // The enum values are cast to int to index the string
                                        // tables, so each value must be a valid index into its
                                        // table.
                                        str.Append("<AUTHTYPE>" + WZCAuthenticationTypeString.AuthenticationTypeString[(int)prof.AuthType] + "</AUTHTYPE>");
                                        str.Append("<CIPHER>" + WZCEncryptionTypeString.EncryptionTypeInString[(int)prof.EncType] + "</CIPHER>");
                                        // A key is sent only for these three authentication types,
                                        // and only when both the key object and its PSKKey are
                                        // non-null.
                                        if (prof.AuthType == AuthenticationType.WPA || prof.AuthType == AuthenticationType.WPAPSK || prof.AuthType == AuthenticationType.WPA2PSK)
                                        {
                                            if (prof.WPA_PSK_Key != null)
                                            {
                                                if (prof.WPA_PSK_Key.PSKKey != null)
                                                {
                                                    str.Append("<KEY>" + prof.WPA_PSK_Key.PSKKey + "</KEY>"); 
                                                }
                                            }
                                        }
                                        // Sent as a separate Send after SUCCESS; TCP may still
                                        // deliver both to the client in one read.
                                        quickReply = Encoding.UTF8.GetBytes(str.ToString());
                                        s2.Send(quickReply);
                                        string ip = ((IPEndPoint)s2.RemoteEndPoint).Address.ToString();
                                        Boolean macExists = false;
                                        DataSetClientInfo userpass = theWizard.ClientInfo;
                                        if(userpass == null)
                                        {
                                            userpass = new DataSetClientInfo();
                                        }
                                        // Finds the first row with this MAC, ignoring case. If
                                        // that row's IP is null or differs, it gets the caller's
                                        // IP; otherwise the loop stops without changes.
                                        foreach(DataSetClientInfo.DTAllowedClientsRow row in theWizard.ClientInfo.DTAllowedClients)
                                        {
                                            if (row.MacAddress.Equals(macAdd, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                macExists = true;

                                                if ((row.IPAddress != null)
                                                    && (row.IPAddress.CompareTo(ip) == 0))
                                                {
                                                    break;
                                                }
                                                row.IPAddress = ip;

                                                break;
                                            }
                                        }
                                        // An unknown MAC gets a new row with the caller's IP and
                                        // user, KeyUpdated false and ValidFutureKeys 0, committed
                                        // at once with AcceptChanges. An existing row updated
                                        // above is not committed here.
                                        if (!macExists)
                                        {
                                            DataSetClientInfo.DTAllowedClientsRow row;
                                            row = userpass.DTAllowedClients.NewDTAllowedClientsRow();
                                            row.MacAddress = macAdd;
                                            row.IPAddress = ip;
                                            row.KeyUpdated = false;
                                            row.Username = user;
                                            row.ValidFutureKeys = 0;
                                            userpass.DTAllowedClients.AddDTAllowedClientsRow(row);
                                            userpass.AcceptChanges();
                                        }


                                        theWizard.WizardLog.Write("Received request of from user " + user + " and IP address: " + ip + " Aceepted and sent wireless setting information.");
                                        return;
                                    }
                                    // Not a valid username or pass word
                                    else
                                    {
                                        byte[] quickReply = new byte[512];
                                        quickReply = Encoding.UTF8.GetBytes("FAILED");
                                        s2.Send(quickReply);
                                        theWizard.WizardLog.Write("Received request of from user " + user + ", rejected since there is no match.");
                                        return;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                Console.WriteLine("Command not implemented! Skip.");
                return;
            }
            // Reached when the message starts with <USER> but a closing or later tag is missing.
            theWizard.WizardLog.Write("Received incorrect request of user/password string");
        }

    }
}
