/*
 * Builds new wireless passphrase and SSID presettings, sends them to client stations, and loads
 * the AP tree and client list from XML. WWPassPreset records the current setting and any future
 * settings in dsWlanSettings, serializes them into futurePresetString and marks every allowed
 * client as not updated. SendPresetToStas then starts SendPresetToStasEx on a worker thread. That
 * thread walks the AP nodes of treeViewWizard, matches associated stations against dsClients and
 * sends each station its own copy over TCP through SendFutureSettingToSta. GetDhcpClientInfo
 * refreshes client IP addresses from an AP's DHCP server before sending and before the association
 * report. LoadFromFile builds the tree whose AP nodes, tagged with device objects created by
 * reflection, all these walks depend on.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Reflection;
using System.Drawing.Imaging;
using System.Threading;
using System.Net.Sockets;
using System.Net;

using MWControls;
using WirelessNetworks;
using EncDec;
using MWCommon;

using Microsoft.Win32;

namespace WirelessWizard
{
    #region WWizard Class
    public partial class WWizard : Form
    {
        #region Methods - Event Handlers

        /// <summary>
        /// Collects a new preset from the PresetPassPhrase dialog. It records the preset as a
        /// current row plus optional future rows in dsWlanSettings and flags every allowed client
        /// for resending. Nothing is sent here; SendPresetToStas acts on needToDoPresetting later.
        /// </summary>
        private void WWPassPreset(object sender, System.EventArgs e)
        {
            // Refuses to start while an AP update is running or a passphrase switch is already
            // queued, so pending settings are not overwritten in the middle of a change.
            if ((bUpdatingAP) || (passPhraseSwitchPending == true))
            {
                m_log.Warn("Will not make passphrase presetting now, since there is AP setting being changed or about to be changed.");
                return;
            }

            PresetPassPhrase ppP = new PresetPassPhrase();
            ppP.ShowDialog(this);
            // A cancelled dialog returns before any field changes, so the previous preset and its
            // flags stay as they were.
            if (ppP.Cancelled == true)
                return;

            // plan a timer stop
            passPhraseSwitchTime = ppP.NextTime;
            // The dialog's choices are copied into form fields because later steps, and the send
            // thread, read these fields rather than the dialog.
            pskModeToUse = ppP.PskModeToUse;
            cipherModeToUse = ppP.CipherModeToUse;
            bAutoGenerateSSID = ppP.AutoGenerateSSID;
            bAutoGenerateKey = ppP.AutoGeneratePassphrase;
            bAutoUpdateInFuture = ppP.AutoUpdatePassphrasePeriodically;
            autoUpdateIntervalInMinutes = ppP.AutoUpdatePeriodInMinutes;
            autoUpdateNumberOfFutureKeys = ppP.NumberOfKeysToSendAhead;
            if (bAutoGenerateSSID == false)
            {
                passPhraseSwitchSSID = ppP.SSID;
            }
            else
            {
                // The header is pushed into the generator before CreateRandomSSID so that each
                // SSID it generates here uses it.
                ssidHeader = ppP.SsidHeader;
                ppGenerator.SSIDHeader = this.ssidHeader;
                bool ssidOK = false;
                // Keeps generating random SSIDs until isUniqueSSID accepts one; the value kept is
                // the last one generated.
                while (ssidOK == false)
                {
                    ppGenerator.CreateRandomSSID();
                    string pSsid = ppGenerator.SSID;
                    ssidOK = isUniqueSSID(pSsid);
                    passPhraseSwitchSSID = pSsid;
                }
            }
            // A null or empty SSID from the dialog falls back to the SSID currently in use, so the
            // switch row always names a network.
            if ((passPhraseSwitchSSID == null) || (passPhraseSwitchSSID.Length < 1))
            {
                passPhraseSwitchSSID = CurrentSSID;
            }
            // The enum values index directly into the string tables, so each enum's order must
            // match its table's order.
            pskModeToUseString = StringOfPskModes[(int)pskModeToUse];
            cipherModeToUseString = StringOfCipher[(int)cipherModeToUse];

            if (bAutoGenerateKey == false)
            {
                this.passPhraseSwitchKey = ppP.Passphrase;
            }
            else
            {
                ppGenerator.CreateRandomPassword();
                this.passPhraseSwitchKey = ppGenerator.PSK;
            }

            // The options table is kept to a single row: a row is created only when the table is
            // empty, and otherwise the first existing row is reused and overwritten.
            if (dsWlanSettings == null)
            {
                dsWlanSettings = new EncDec.DataSetWlanSettings();
            }
            DataSetWlanSettings.DTCurrentSettingsRow newDtrow;
            if (dsWlanSettings.DTCurrentSettings.Count == 0)
            {
                newDtrow = dsWlanSettings.DTCurrentSettings.NewDTCurrentSettingsRow();
                dsWlanSettings.DTCurrentSettings.AddDTCurrentSettingsRow(newDtrow);
            }
            newDtrow = (DataSetWlanSettings.DTCurrentSettingsRow)dsWlanSettings.DTCurrentSettings.Rows[0];
            newDtrow.AutoGenKey = this.bAutoUpdateInFuture;
            newDtrow.AutoGenSSID = this.bAutoGenerateSSID;
            newDtrow.UpdateIntervalInMinutes = this.autoUpdateIntervalInMinutes;
            newDtrow.NumberOfSettings = this.autoUpdateNumberOfFutureKeys;
            newDtrow.SSIDHeader = ssidHeader;

            // Old switch rows are discarded so that the table holds only the current setting,
            // followed by the future ones generated below.
            ClearDTWlanSettings();
            DataSetWlanSettings.DTWlanSettingRow dr = dsWlanSettings.DTWlanSetting.NewDTWlanSettingRow();

            dr.AuthType = pskModeToUseString;
            dr.Cipher = cipherModeToUseString;
            dr.Key = this.passPhraseSwitchKey;
            dr.SSID = passPhraseSwitchSSID;
            dr.SwitchTime = this.passPhraseSwitchTime;
            // This fixed MacAddress text is what SendPresetToStasEx searches for and replaces with
            // each station's own MAC before sending, so both literals must stay identical.
            dr.MacAddress = "GG:HH:II:JJ:KK:LL";
            dsWlanSettings.DTWlanSetting.AddDTWlanSettingRow(dr);
            dsWlanSettings.DTWlanSetting.AcceptChanges();

            if (this.bAutoUpdateInFuture == true)
            {
                // Future switch times step by the interval from the current switch time. With a
                // switch at 10:00, a 60-minute interval and 3 keys, the rows switch at 11:00,
                // 12:00 and 13:00, and passPhraseSwitchTimeFuture becomes 11:00.
                this.passPhraseSwitchTimeFuture = this.passPhraseSwitchTime.AddMinutes(this.autoUpdateIntervalInMinutes);
                if (this.autoUpdateNumberOfFutureKeys > 0)
                {
                    for (int i = 0; i < this.autoUpdateNumberOfFutureKeys; i++)
                    {
                        DataSetWlanSettings.DTWlanSettingRow newDr = dsWlanSettings.DTWlanSetting.NewDTWlanSettingRow();
                        if (bAutoGenerateSSID == true)
                        {
                            bool ssidOK = false;
                            while (ssidOK == false)
                            {
                                ppGenerator.CreateRandomSSID();
                                string pSsid = ppGenerator.SSID;
                                ssidOK = isUniqueSSID(pSsid);
                                newDr.SSID = pSsid;
                            }
                        }
                        else
                        {
                            newDr.SSID = passPhraseSwitchSSID;
                        }
                        ppGenerator.CreateRandomPassword();
                        newDr.Key = ppGenerator.PSK;
                        // The multiplier (1 + i) makes the first future row switch one interval
                        // after the current switch rather than at the same moment.
                        newDr.SwitchTime = this.passPhraseSwitchTime.AddMinutes(this.autoUpdateIntervalInMinutes * (1 + i));
                        newDr.AuthType = StringOfPskModes[(int)this.pskModeToUse];
                        newDr.Cipher = StringOfCipher[(int)cipherModeToUse];
                        newDr.MacAddress = "GG:HH:II:JJ:KK:LL";
                        dsWlanSettings.DTWlanSetting.AddDTWlanSettingRow(newDr);
                        dsWlanSettings.AcceptChanges();
                    }
                    // Serializes the whole dataset into the XML that stations receive, so it
                    // includes the DTCurrentSettings options and the current row as well as the
                    // future rows.
                    System.IO.TextWriter tr = new System.IO.StringWriter();
                    dsWlanSettings.WriteXml(tr);
                    this.futurePresetString = tr.ToString();
                    tr.Close();
                }
                else
                {
                    // With auto-update on but zero future keys, even the current row just added is
                    // removed, and futurePresetString is empty, so stations are sent no settings
                    // body.
                    dsWlanSettings.DTWlanSetting.Clear();
                    this.existingForwardPreSettings = 0;
                    this.futurePresetString = "";
                }
            }
            else
            {
                // Without auto-update, no future switch is scheduled and futurePresetString is
                // empty, so a send carries only the framing markers.
                this.passPhraseSwitchTimeFuture = DateTime.MinValue;
                this.futurePresetString = "";
            }

            // Clearing KeyUpdated makes every allowed client a target again for SendPresetToStas,
            // including clients that received an earlier preset.
            foreach (DataSetClientInfo.DTAllowedClientsRow row in dsClients.DTAllowedClients)
            {
                row.KeyUpdated = false;
            }

            newPresettingAvailable = true;
            newPresettingCounts = 7;

            // needToDoPresetting is the gate that SendPresetToStas checks before looking for
            // clients; until it is set, no send thread starts.
            needToDoPresetting = true;
        }

        /// <summary>
        /// Starts a background send of the current preset when at least one allowed station has not
        /// yet received it.
        /// </summary>
        private void SendPresetToStas()
        {
            // After an update over a wireless link to the AP that has not yet been confirmed, no
            // presets are sent and lastCheckStaPreset is not advanced.
            if ((this.bHavePerformedUpdating) && (this.bUsingWirelessConnectionToAP) && (this.bConfirmedWirelessUpdateSuccessful == false))
                return;

            // The check time is recorded before the needToDoPresetting test, so it advances even
            // when there is nothing to send.
            this.lastCheckStaPreset = DateTime.Now;

            if (needToDoPresetting == false)
                return;

            bool unConfiguredSta = false;
            // Looks for any allowed client that has not been updated, ignoring this host's own
            // wireless MAC, which never receives a preset. If there is none, no thread is started.
            foreach (DataSetClientInfo.DTAllowedClientsRow row in dsClients.DTAllowedClients)
            {
                if ((!row.KeyUpdated) && (!row.MacAddress.Equals(wirelessMACAddress, StringComparison.CurrentCultureIgnoreCase)))
                {
                    unConfiguredSta = true;
                    break;
                }
            }
            if (!unConfiguredSta)
                return;

            // Only one send thread runs at a time. A still-running thread is aborted before a new
            // one starts again from the top of the client list.
            if (this.presetThread != null && this.presetThread.IsAlive)
            {
                this.presetThread.Abort();
            }
            this.presetThread = new Thread(new ThreadStart(this.SendPresetToStasEx));
            this.presetThread.Start();
        }

        private string GetIpAddressFromRecordByMac(string mac1)
        {
            foreach (DataSetClientInfo.DTAllowedClientsRow row in dsClients.DTAllowedClients)
            {
                if (mac1.Equals(row.MacAddress, StringComparison.CurrentCultureIgnoreCase))
                {
                    return row.IPAddress;
                }
            }
            return "0.0.0.0";
        }

        /// <summary>
        /// Worker-thread body that sends the serialized preset to each allowed station associated
        /// with an accessible AP, and records the outcome in that station's client row.
        /// </summary>
        private void SendPresetToStasEx()
        {
            // Stops once 8 clients have been served. The alert is shown only once while at the
            // limit; a later call below the limit resets bSentMessageOfMaxClients so the alert can
            // appear again.
            if (this.numberOfClients >= 8)
            {
                if (!this.bSentMessageOfMaxClients)
                {
                    MessageBox.Show("Can not support more than " + 8.ToString() + " clients in this version of software.", "Alert", MessageBoxButtons.OK);
                    this.bSentMessageOfMaxClients = true;
                }
                return;
            }
            else
            {
                this.bSentMessageOfMaxClients = false;
            }

            DateTime startTime = DateTime.Now;
            this.GetDhcpClientInfo();
            bool bFirstError = false;
            foreach (System.Windows.Forms.TreeNode node in treeViewWizard.Nodes)
            {
                foreach (System.Windows.Forms.TreeNode subNode in node.Nodes)
                {
                    foreach (System.Windows.Forms.TreeNode anode in subNode.Nodes)
                    {
                        // LoadFromFile gives image index 2 only to AP nodes whose device reported
                        // HttpAccessible, so nodes for unreachable APs are skipped here.
                        if (anode.ImageIndex == 2)
                        {
                            IApBss apbs = (IApBss)anode.Tag;
                            string ssid = apbs.SSID;
                            string apName = anode.Text;
                            // The same Tag object is used both as an IApBss, for the SSID, and as
                            // an IAssociation, for the station list.
                            IAssociation assoc = (IAssociation)anode.Tag;
                            ArrayList info = assoc.GetAssociationMacAddresses();
                            if (info == null || info.Count == 0)
                            {
                                continue;
                            }
                            foreach (AssociationInformation ai in info)
                            {
                                try
                                {
                                    string ssid1 = ai.SSID;
                                    string ip1 = ai.IP;
                                    MACAddress mac1 = ai.MAC;
                                    string s = mac1.ToString();
                                    string newMacToCompare = mac1.ToStringWithFiveColons();

                                    if (ip1.CompareTo("0.0.0.0") == 0)
                                    {
                                        bool bFound = false;
                                        if (dsClients.DTAllowedClients == null || dsClients.DTAllowedClients.Count == 0)
                                        {
                                            continue;
                                        }
                                        foreach (DataSetClientInfo.DTAllowedClientsRow row in dsClients.DTAllowedClients)
                                        {
                                            if (row.MacAddress.Equals(newMacToCompare, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                ip1 = row.IPAddress;
                                                bFound = true;
                                                break;
                                            }
                                        }
                                        if (ip1.CompareTo("0.0.0.0") == 0 || (!bFound))
                                        {
                                            continue;
                                        }
                                    }
                                    // This host's own wireless adapter is never sent a preset,
                                    // matching the exclusion in SendPresetToStas.
                                    if (newMacToCompare.Equals(this.wirelessMACAddress, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        continue;
                                    }

                                    string sendString = "";

                                    DataSetClientInfo.DTAllowedClientsRow updateRow = null;
                                    bool bMacFound = false;
                                    // Finding the client row also records which AP the station is
                                    // currently associated with.
                                    foreach (DataSetClientInfo.DTAllowedClientsRow row in dsClients.DTAllowedClients)
                                    {
                                        if (row.MacAddress.Equals(newMacToCompare, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            updateRow = row;
                                            updateRow.AssociatedAP = apName;
                                            bMacFound = true;
                                            break;
                                        }
                                    }
                                    // An unknown station is added to macNotInList the first time
                                    // it is seen. Later sightings log a warning only when
                                    // DateTime.Now.Minute % RADIOUNDERWORKIMAGE equals 5, which
                                    // limits how often the warning repeats.
                                    if (!bMacFound)
                                    {
                                        if (macNotInList.Contains(newMacToCompare))
                                        {
                                            if (DateTime.Now.Minute % RADIOUNDERWORKIMAGE == 5)
                                            {
                                                m_log.Warn("This station with MAC address: " + newMacToCompare + " is not an allowed STA, but it is associated with AP");
                                            }
                                        }
                                        else
                                        {
                                            macNotInList.Add(newMacToCompare);
                                        }

                                        continue;
                                    }
                                    if (updateRow.KeyUpdated == false)
                                    {
                                        // A row gets the preset only when its FutureSettingLimit
                                        // is -1 or at least the number of future keys. With 3
                                        // keys, limits of -1, 3 or 5 qualify, while a limit of 2
                                        // does not and that row stays KeyUpdated false.
                                        bool bSendAllFuturePresetting = ((updateRow.FutureSettingLimit == -1) || (updateRow.FutureSettingLimit >= this.autoUpdateNumberOfFutureKeys) ? true : false);
                                        if (bSendAllFuturePresetting)
                                        {
                                            // The shared XML carries the fixed MAC text written by
                                            // WWPassPreset; each station gets a copy that names
                                            // its own MAC instead. When no XML exists, only the
                                            // begin and end markers are sent.
                                            if (futurePresetString.Length > 1)
                                            {
                                                sendString = this.futurePresetString.Replace("<MacAddress>GG:HH:II:JJ:KK:LL</MacAddress>",
                                                    "<MacAddress>" + newMacToCompare + "</MacAddress>");
                                            }
                                            bool retVal = false;
                                            if (this.numberOfClients < 8)
                                            {
                                                // The payload is the settings XML framed by the
                                                // begin and end marker strings.
                                                string sendString1 = "<BeginWlanSettingStrings>" + sendString + "<EndWlanSettingStrings>";
                                                retVal = SendFutureSettingToSta(sendString1, ip1);
                                            }
                                            else
                                            {
                                                retVal = false;
                                            }

                                            if (retVal)
                                            {
                                                // Only a confirmed send counts toward
                                                // numberOfClients and updates
                                                // existingForwardPreSettings. A failed send leaves
                                                // KeyUpdated false, so a later SendPresetToStas call
                                                // tries that station again.
                                                this.existingForwardPreSettings = this.autoUpdateNumberOfFutureKeys;
                                                this.numberOfClients++;
                                            }
                                            updateRow.KeyUpdated = retVal;
                                            // The update time and ValidFutureKeys are recorded
                                            // whether or not the send succeeded.
                                            updateRow.TimeOfUpdate = System.DateTime.Now;

                                            updateRow.ValidFutureKeys = this.autoUpdateNumberOfFutureKeys;
                                            dsClients.AcceptChanges();
                                            // Gives up once more than 40 seconds have passed since
                                            // the thread started. Stations not yet reached still
                                            // have KeyUpdated false, so a later run picks them up.
                                            TimeSpan duration = DateTime.Now - startTime;
                                            if (duration.TotalSeconds > 40)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // A failed send for one station lands here. Only the first
                                    // failure in each run is logged, and the loop continues with
                                    // the next station.
                                    if (!bFirstError)
                                    {
                                        m_log.Warn("There is problem in key pre-setting, the setting can not reach client at IP address " + ai.IP 
                                            + ", Please make sure the WAService service is running on client hosts.");
                                        bFirstError = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocking TcpClient variant of the send. It connects to the settings listener port, waits
        /// 2 seconds between attempts and gives up once nWaitCount passes 3. It then writes the
        /// UTF-8 payload and reads a single reply of up to 500 bytes.
        /// </summary>
        private bool SendFutureSettingToStaOriginal(string sendString, string ipAdr)
        {
            const int MaxWaitCount = 3;
            int nWaitCount = 0;
            bool bRet = false;
            TcpClient tcpClient = null;
            NetworkStream theStream = null;
            try
            {
                tcpClient = new TcpClient();
                IPAddress ip = IPAddress.Parse(ipAdr);
                if (ip == null)
                {
                    m_log.Warn("Invalid IP Address!");
                    return false;
                }

                while (true)
                {
                    tcpClient.Connect(ip, WWizard.SETTINGLISTENERPORTNUMBER);
                    if (tcpClient.Connected)
                        break;
                    nWaitCount++;
                    if (nWaitCount > MaxWaitCount)
                    {
                        m_log.Warn("Not able to connect to host at " + ipAdr + " to send future settings!");
                        return false;
                    }
                    System.Threading.Thread.Sleep(2000);
                }

                // The reply is read from the same stream the payload was written to, after the
                // whole payload has been written.
                theStream = tcpClient.GetStream();

                Byte[] outStream = Encoding.UTF8.GetBytes(sendString);
                int numberSent = outStream.Length;
                theStream.Write(outStream, 0, numberSent);

                // We may need to wait for the client a little while to decrypt and reconfigu the settings. Therefore, we do not impose a send time-out for this version.

                Byte[] reply = new Byte[500];
                int numberReceived;
                numberReceived = theStream.Read(reply, 0, 500);

                StringBuilder sb = new StringBuilder();
                int ii;
                // Each reply byte becomes one char, so the reply is treated as single-byte text.
                for (ii = 0; ii < numberReceived; ii++)
                {
                    sb.Append(Convert.ToChar(reply[ii]));
                }
                string result = sb.ToString();
                // We just check the basic indication that the receiving is OK.
                if (result.CompareTo("SUCCESS") == 0)
                {
                    bRet = true;
                }
                else if (result.CompareTo("FAILED") == 0)
                {
                    bRet = false;
                }
            }
            catch (Exception exc)
            {
                // Any exception is logged and leaves the result false; the finally block closes
                // the stream and the client on every path.
                m_log.Warn("There is exception during this operation! Message: " + exc.Message);
            }
            finally
            {
                if (theStream != null)
                    theStream.Close();
                if (tcpClient != null)
                    tcpClient.Close();
            }
            return bRet;
        }

        /// <summary>
        /// Non-blocking variant of the send, with a 5-second wait for the connection. It returns
        /// true only when the station replies with exactly "SUCCESS".
        /// </summary>
        private bool SendFutureSettingToSta(string sendString, string ipAdr)
        {            
            bool bRet = false;
            Socket tcpClient = null;
            try
            {
                tcpClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress ip = IPAddress.Parse(ipAdr);
                if (ip == null)
                {
                    m_log.Warn("Invalid IP Address!");
                    return false;
                }
                IPEndPoint remoteEP = new IPEndPoint(ip, WirelessWizard.WWizard.SETTINGLISTENERPORTNUMBER);
                // With Blocking false, Connect does not wait for the connection and throws a
                // SocketException instead. The rest of the exchange therefore happens in the catch
                // block below.
                tcpClient.Blocking = false;
                tcpClient.Connect(remoteEP);
             }
            catch (SocketException se)
            {
                // Error 10035 is the only case treated as a connection still in progress. Any
                // other socket error closes the socket and is rethrown to the caller, whose catch
                // logs it.
                if (se.ErrorCode == 10035)
                {
                    // Poll takes microseconds, so 5000000 waits up to 5 seconds for the socket to
                    // become writable, that is, for the connection to complete.
                    int ticksWaiting = 5000000;
                    if (tcpClient.Poll(ticksWaiting, SelectMode.SelectWrite) == false)
                    {
                        tcpClient.Close();
                        m_log.Warn("Not able to connect to " + ipAdr + " to send presettings!");
                        return false;
                    }
                    // Switching back to blocking mode makes Send and Receive wait. No timeout is
                    // set, so Receive waits until the station answers or closes the connection.
                    tcpClient.Blocking = true;
                    byte[] buffer = Encoding.UTF8.GetBytes(sendString);
                    int numberSent = buffer.Length;
                    tcpClient.Send(buffer);
                    byte[] response = new byte[500];
                    int numberReceived;
                    // A single Receive of up to 500 bytes is taken as the whole reply, and the
                    // socket is closed before the reply is parsed.
                    numberReceived = tcpClient.Receive(response);
                    tcpClient.Close();
                    StringBuilder sb = new StringBuilder();
                    int ii;
                    for (ii = 0; ii < numberReceived; ii++)
                    {
                        sb.Append(Convert.ToChar(response[ii]));
                    }
                    string result = sb.ToString();
                    // We just check the basic indication that the receiving is OK.
                    if (result.CompareTo("SUCCESS") == 0)
                    {
                        bRet = true;
                    }
                    else if (result.CompareTo("FAILED") == 0)
                    {
                        bRet = false;
                    }
                }
                else
                {
                    if (tcpClient != null)
                    {
                        tcpClient.Close();
                    }
                    throw;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Handles a station's request for settings. It marks the matching allowed client for a
        /// resend and updates its stored IP, so the next SendPresetToStas run includes that client.
        /// </summary>
        public void UserRequestSettings(string mac1, string ip1, string user, string pass)
        {
            // Requests are ignored until ClientInfo has been set.
            if (ClientInfo == null)
                return;

            m_log.Write("Received setting request from user " + user + " with MAC address: " + mac1 + " and IP address: " + ip1);

            bool bFound = false;
            foreach (DataSetClientInfo.DTAllowedClientsRow row in dsClients.DTAllowedClients)
            {
                if (mac1.Equals(row.MacAddress, StringComparison.CurrentCultureIgnoreCase))
                {
                    bFound = true;
                    if ((ip1 != null) && (ip1.CompareTo("0.0.0.0") != 0))
                    {
                        if (row.IPAddress.CompareTo(ip1) != 0)
                        {
                            row.IPAddress = ip1;
                        }
                    }
                    m_log.WriteLog("Setting the status of client with IP address " + ip1 + " to be updated.");
                    // Resetting KeyUpdated lets SendPresetToStas find this client again, even
                    // though needToDoPresetting is not changed here.
                    row.KeyUpdated = false;
                    newPresettingAvailable = true;
                    newPresettingCounts = 7;
                    break;
                }
            }
            // A MAC that is not in the allowed list only produces a warning; no row is added for
            // it.
            if (!bFound)
            {
                m_log.Warn("This station with MAC address: " + mac1 + " is not an allowed STA, but it is associated with AP");
            }
        }

        /// <summary>
        /// Finds and caches the AP whose DHCP server is on, then copies the IP addresses from its
        /// client list into the matching allowed-client rows.
        /// </summary>
        private void GetDhcpClientInfo()
        {
            // The search runs only until a DHCP server is found. After that, myDhcpServer is
            // reused on every call and the tree is not searched again.
            if (!bHasDhcpServer)
            {
                foreach (System.Windows.Forms.TreeNode node in treeViewWizard.Nodes)
                {
                    // The inner break leaves only the innermost loop, so these flag checks are
                    // what end the outer loops.
                    if (bHasDhcpServer)
                        break;
                    foreach (System.Windows.Forms.TreeNode subNode in node.Nodes)
                    {
                        if (bHasDhcpServer)
                            break;
                        foreach (System.Windows.Forms.TreeNode anode in subNode.Nodes)
                        {
                            if (anode.ImageIndex == 2)
                            {
                                // A Tag that does not implement IDhcpServer throws on the cast and
                                // is skipped silently.
                                try
                                {
                                    IDhcpServer idhcpsvr = (IDhcpServer)anode.Tag;
                                    if (idhcpsvr.IsDhcpServerOn)
                                    {
                                        myDhcpServer = idhcpsvr;
                                        bHasDhcpServer = true;
                                        break;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }

            if (!bHasDhcpServer)
                return;

            if (myDhcpServer == null)
                return;
            // Each entry in the list is expected to be a MacIPAddressPair, as the foreach cast
            // below requires.
            ArrayList clientsArrayList = myDhcpServer.GetDhcpClients();
            if (clientsArrayList == null || clientsArrayList.Count == 0)
                return;

            foreach (MacIPAddressPair pair in clientsArrayList)
            {
                string macFromDhcp = pair.MacAddress;
                foreach (DataSetClientInfo.DTAllowedClientsRow row in dsClients.DTAllowedClients)
                {
                    string strMacAddress = row.MacAddress;
                    // Stored MACs are colon-separated, while DHCP MACs are compared without
                    // separators. For example, "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF" before
                    // the case-insensitive comparison.
                    string[] strMacParts = strMacAddress.Split(':');
                    string newMacToCompare = strMacParts[0] + strMacParts[1] + strMacParts[2] + strMacParts[3] + strMacParts[4] + strMacParts[5];
                    if (newMacToCompare.Equals(macFromDhcp, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A DHCP entry without a usable address leaves the stored IP unchanged,
                        // and the search moves on to the next row.
                        if (pair.IpAddress != null && pair.IpAddress.CompareTo("0.0.0.0") != 0)
                        {
                            row.IPAddress = pair.IpAddress;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the association report on a worker thread. If an AP is being worked on,
        /// MessageItemInProcessing is shown instead and no report is built.
        /// </summary>
        private void WWAssociationReport(object sender, System.EventArgs e)
        {
            if (AnyAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            // This is a local thread, separate from the presetThread field, so it neither aborts
            // nor is aborted by SendPresetToStas.
            Thread presetThread = new Thread(new ThreadStart(this.AssociationReportEx));
            presetThread.Start();
        }

        /// <summary>
        /// Rebuilds dsAssoc with one row per station associated with each accessible AP, then binds
        /// the table to dataGridView1.
        /// </summary>
        private void AssociationReportEx()
        {
            // The table is created once and emptied on later runs, so the grid never shows stale
            // rows alongside new ones.
            if (dsAssoc == null)
            {
                dsAssoc = new DataSetAssociationInformation();
            }
            else if (dsAssoc.DataTableAssocation.Count > 0)
            {
                dsAssoc.DataTableAssocation.Clear();
                dataGridView1.Update();
            }

            // Refreshes IPs from DHCP so the fallback below sees current addresses.
            GetDhcpClientInfo();

            foreach (System.Windows.Forms.TreeNode node in treeViewWizard.Nodes)
            {
                foreach (System.Windows.Forms.TreeNode subNode in node.Nodes)
                {
                    foreach (System.Windows.Forms.TreeNode anode in subNode.Nodes)
                    {
                        if (anode.ImageIndex == 2)
                        {
                            try
                            {
                                IAssociation assoc = (IAssociation)anode.Tag;
                                ArrayList info = assoc.GetAssociationMacAddresses();
                                if (info == null)
                                {
                                    continue;
                                }
                                if (info.Count == 0)
                                {
                                    continue;
                                }
                                foreach (AssociationInformation ai in info)
                                {
                                    string ssid1 = ai.SSID;
                                    string ip1 = ai.IP;
                                    MACAddress mac1 = ai.MAC;
                                    string s = mac1.ToString();
                                    string newMacToCompare = mac1.ToStringWithFiveColons();

                                    if (ip1.CompareTo("0.0.0.0") == 0)
                                    {
                                        foreach (DataSetClientInfo.DTAllowedClientsRow row in dsClients.DTAllowedClients)
                                        {
                                            if (row.MacAddress.Equals(newMacToCompare, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                if (row.IPAddress != null && row.IPAddress.CompareTo("0.0.0.0") != 0)
                                                {
                                                    ip1 = row.IPAddress;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    DataSetAssociationInformation.DataTableAssocationRow dtRow 
                                        = dsAssoc.DataTableAssocation.NewDataTableAssocationRow();
                                    dtRow.SSID = ssid1;
                                    dtRow.IPAddress = ip1;
                                    dtRow.MacAddress = newMacToCompare;
                                    dsAssoc.DataTableAssocation.AddDataTableAssocationRow(dtRow);
                                    dsAssoc.DataTableAssocation.AcceptChanges();
                                }
                            }
                            catch (Exception e0)
                            {
                                // A failure on one AP shows a message, and the walk continues with
                                // the next node.
                                MessageBox.Show("Exception in finding association information, message: " + e0.Message);
                            }
                        }
                    }
                }
            }
            try
            {
                // An empty report leaves the grid as it was, including its current data source.
                if (dsAssoc.DataTableAssocation.Count == 0)
                    return;
                // this runs on its own thread: the grid is updated on the form's thread
                Invoke(new MethodInvoker(delegate
                {
                    dataGridView1.Visible = false;
                    dataGridView1.DataSource = (object)(dsAssoc.DataTableAssocation);
                    dataGridView1.PerformLayout();
                    dataGridView1.UpdateRowHeightInfo(0, true);
                    dataGridView1.Visible = true;
                    dataGridView1.Refresh();
                    labelDataGrid.Text = "Associated clients information";
                }));
            }
            catch (Exception exc)
            {
                MessageBox.Show("There is an exception when trying to update gridview! Message is: " + exc.Message);
            }
        }

        /// <summary>
        /// Lets the user pick an XML file, starting in the application's base directory, and
        /// rebuilds the network tree from it; cancelling the dialog changes nothing.
        /// </summary>
        private void WWLoadSettings(object sender, System.EventArgs e)
        {
            string fileLoad = String.Empty;
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            openFileDialog1.Filter = "xml files (*.xml)|*.xml";
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                fileLoad = openFileDialog1.FileName;
            }
            else
            {
                return;
            }

            this.LoadFromFile(fileLoad);
        }
        #endregion

        /// <summary>
        /// Rebuilds treeViewWizard from a NetSetting XML file. The tree gets a root node, one node
        /// per subnet and one node per AP, and each AP node's Tag is a device object created by
        /// reflection.
        /// </summary>
        private void LoadFromFile(string fileLoad)
        {
            // The tree and the AP count are reset before the file check, so a missing or empty
            // file leaves only the root "My Network" node.
            treeViewWizard.Nodes.Clear();
            numberOfAps = 0;

            TreeNode tn = new TreeNode("My Network", 0, 0);
            tn.Tag = new CMyNetworks();
            treeViewWizard.Nodes.Add(tn);

            TreeNode subNet = null;
            TreeNode ap = null;

            NetSetting netSetting1 = new NetSetting();
            if (!File.Exists(fileLoad))
                return;

            DsUtil.ReadDataSetFromXmlFile(netSetting1, fileLoad, true);

            if (netSetting1.NetSettings.Count == 0)
            {
                return;
            }
            foreach (EncDec.NetSetting.NetSettingsRow row in netSetting1.NetSettings)
            {
                // Subnet nodes are added even when they contain no AP rows.
                EncDec.NetSetting.SubNetRow[] subnetRow = row.GetSubNetRows();
                if (subnetRow.Length != 0)
                {
                    foreach (EncDec.NetSetting.SubNetRow subRow in subnetRow)
                    {
                        string subName = subRow.Name;
                        subNet = new TreeNode(subName, 1, 1);
                        subNet.Tag = new CSubNetworks(subName);
                        tn.Nodes.Add(subNet);

                        EncDec.NetSetting.APRow[] apRow = subRow.GetAPRows();
                        if (apRow.Length != 0)
                        {
                            foreach (EncDec.NetSetting.APRow apr in apRow)
                            {
                                APInfo apInfo = new APInfo();
                                apInfo.apName = apr.Name;
                                apInfo.apClassName = apr.Class;
                                apInfo.apIpAddress = apr.IPAdress;
                                apInfo.apUserName = apr.UserName;
                                apInfo.apPassword = apr.Password;

                                //Instance of new class been creted and aded to the tag as the already opened object.

                                Object obj = null;
                                // Scans every DLL in the current working directory, which can
                                // differ from the application base directory that WWLoadSettings
                                // opens.
                                foreach (string strClassName in System.IO.Directory.GetFiles(System.IO.Directory.GetCurrentDirectory().ToString()))
                                {
                                    // Only the part after the last dot is compared. A stored class
                                    // "A.B.C" matches any type whose name ends in ".C", and the
                                    // first such type found wins.
                                    string className = apInfo.apClassName.Remove(0, apInfo.apClassName.LastIndexOf(".") + 1);
                                    if (strClassName.EndsWith(".dll"))
                                    {
                                        try
                                        {
                                            // DLLs that fail to load or to list their types are
                                            // skipped by the empty catch below.
                                            Assembly assembly = System.Reflection.Assembly.LoadFile(strClassName);

                                            foreach (Type type in assembly.GetTypes())
                                            {
                                                string shortName = type.ToString();
                                                shortName = shortName.Remove(0, shortName.LastIndexOf(".") + 1);
                                                if (shortName.CompareTo(className) == 0)
                                                {
                                                    // At most 3 APs get device objects. The constructor
                                                    // is called with IP address, user name and password
                                                    // in that order, so a matched type needs a
                                                    // constructor that takes those three arguments.
                                                    if (this.numberOfAps < 3)
                                                    {
                                                        Object[] typeArgs = { apInfo.apIpAddress, apInfo.apUserName, apInfo.apPassword };
                                                        obj = Activator.CreateInstance(type, typeArgs);
                                                        this.numberOfAps++;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show("Can not support more than " + 3.ToString()
                                                            + " APs. Will not enable AP at IP address " + apInfo.apIpAddress, "Alert", MessageBoxButtons.OK);
                                                        obj = null;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                        // Stops scanning further DLLs as soon as an object has
                                        // been created.
                                        if (obj != null)
                                            break;
                                    }
                                }
                                if (obj != null)
                                {
                                    CNetworkDevice netDev = (CNetworkDevice)obj;
                                    try
                                    {
                                        // A failed Open only shows a warning; the node is still
                                        // added, with its image chosen from Status.
                                        netDev.Open();
                                    }
                                    catch (Exception)
                                    {
                                        MessageBox.Show("There is exception when trying to open the device", "Warning", MessageBoxButtons.OK);
                                    }
                                    // Image 5 marks a device that is not reachable over HTTP. Only
                                    // image 2 nodes are used by the send, DHCP and report walks.
                                    if (netDev.Status != NetworkDeviceStatus.HttpAccessible)
                                    {
                                        ap = new TreeNode(apInfo.apName, 5, 5);
                                    }
                                    else
                                    {
                                        ap = new TreeNode(apInfo.apName, 2, 2);
                                    }
                                    ap.Tag = obj;
                                    subNet.Nodes.Add(ap);
                                }
                                else
                                {
                                    // An AP with no matching type, or beyond the limit, is
                                    // reported through DisplayErrors and gets no node.
                                    DisplayErrors(apInfo);
                                }

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads the allowed-client list into dsClients. The dataset is created first, so it is
        /// non-null afterwards even when the file does not exist.
        /// </summary>
        private void LoadAcctFromFile(string fileLoad)
        {
            if (dsClients == null)
            {
                dsClients = new DataSetClientInfo();
            }
            if (!File.Exists(fileLoad))
                return;

            DsUtil.ReadDataSetFromXmlFile(dsClients, fileLoad, true);
        }
    }

    #endregion

}
