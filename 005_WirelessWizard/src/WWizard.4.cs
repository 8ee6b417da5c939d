/*
 * Rotates the wireless SSID and passphrase on the access points shown in the tree view on a timed
 * schedule, and also switches AP radios on or off at set hours and runs the Query and Configure
 * commands. On each tick, wwTimeTick checks the radio hours and watches any running update thread.
 * When the scheduled switch time is a few seconds away, it starts DoSettingUpdate on a worker
 * thread, which pushes the settings through SwitchPassPhraseOnAPs and then moves the schedule on
 * with GenNextSettings. The timer and the worker share bUpdatingAP, which stops a second update
 * from starting while one is running. DTWlanSetting holds the queue of future settings, with
 * switch times spaced autoUpdateIntervalInMinutes apart. Whenever the queue is retimed or
 * refilled, it is written to futurePresetString and newPresettingAvailable is set, so that later
 * ticks resend presets to clients.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;                                                                  // StringWriter
using System.ServiceProcess;
using System.Threading;                                                           // Thread
using System.Windows.Forms;

using EncDec;
using MWCommon;
using MWControls;
using VistaApi;
using WirelessNetworks;
using PowerStatus = WirelessNetworks.PowerStatus;

namespace WirelessWizard
{
   public partial class WWizard
   : System.Windows.Forms.Form
   {
      /// <summary>
      /// Acts only after the update thread has run longer than MaxApUpdatingAllowedTimeInSeconds.
      /// Before that, bUpdatingAP stays set and each tick calls this again. After the limit the
      /// flag is cleared in every case, whether the thread finished, was stopped, or is still
      /// alive.
      /// </summary>
      private void CheckApUpdatingStatus()
      {
         if ((DateTime.Now - myAPUpdatingStartedTime).TotalSeconds > MaxApUpdatingAllowedTimeInSeconds) // We don't know wheter the APS will be done, so we will need to examine the threat, and reset flag bApUpdating accordingly
         {
            // DoSettingUpdate also clears bUpdatingAP in its own finally block, so this branch
            // covers a flag that is still set after the thread has already ended.
            if (myApUpdatingThread.IsAlive == false)  // The thread has completed
            {
               m_log.Write("The AP Setting updating thread has completed.");
               bUpdatingAP = false;
            }
            else // The thread hasn't completed
            {
               m_log.Warn("The time takes for the AP to update to the new settings is more than " + MaxApUpdatingAllowedTimeInSeconds.ToString() + ". It is likely failed at somewhere. We will need to stop the process.");
               var myThreadState = myApUpdatingThread.ThreadState;
               // Abort is tried up to six times (count 0 through 5), half a second apart, so this
               // blocks the caller for up to about three seconds. The loop runs only while the
               // state reads Running; a thread in WaitSleepJoin leaves the loop without any Abort
               // call.
               int count = 0;
               try
               {
                  while (count <= 5 && myThreadState == System.Threading.ThreadState.Running)
                  {
                     myApUpdatingThread.Abort();
                     ++count;
                     Thread.Sleep(500);
                     myThreadState = myApUpdatingThread.ThreadState;
                  }
               }
               catch (Exception e)
               {
                  m_log.Warn("There is an exception when trying to stop the AP Setting update thread. Exception message is: " + e.Message);
               }
               finally
               {
                  if (myApUpdatingThread.IsAlive == true)
                  {
                     m_log.Warn("Looks like the AP Setting updating thread can not be stopped, this is unusual, please report this problem.");
                  }
                  bUpdatingAP = false;  // Whatever happens, we are setting this flag to false. As other threads with wait with this flag off, eventually time out waiting.
               }
            }

         }
      }

      /// <summary>
      /// Timer handler with a fixed order: radio hours, then the update watchdog, then the
      /// switch-time schedule, and last connection verification or preset sending. That last step
      /// runs only when no switch is pending and no update is in progress.
      /// </summary>
      private void wwTimeTick(object sender, EventArgs e)
      {
         CheckRadioOnOff();

         if (this.bUpdatingAP == true)  // If new setting has been set and we haven't received confirmations from the AP, check whether the update has completed or timed out
            CheckApUpdatingStatus();


         // If the current time is close to the switch time, start updating the APs with the new settings
         TimeSpan ts = passPhraseSwitchTime - System.DateTime.Now;
         // Positive before the scheduled switch and negative after it. For example, a switch set
         // 30 seconds ago gives -30.
         double remainSeconds = ts.TotalSeconds;

         if (bAutoUpdateInFuture)
         {
            // The switch counts as pending only while remainSeconds lies from -60 up to
            // MaxApUpdatingAllowedTimeInSeconds. Outside that range, the pending flag is cleared
            // so that CheckRadioOnOff and the verification steps below can run.
            if (remainSeconds > MaxApUpdatingAllowedTimeInSeconds || remainSeconds < -60)// The next switchTime is again set to 5 minutes ahead
            {
               passPhraseSwitchPending = false;
               if (DEBUG) m_log.WriteLog("No phrase switching pending, switch time is:" + passPhraseSwitchTime.ToString());
               // The switch time passed more than a minute ago without an update. The schedule is
               // rebuilt around a new switch time five minutes from now.
               if (remainSeconds < -60)
               {
                  // We need to do another resetting of the several settings due to the switch of settings didn't happend during the expected time of the setting's switchTime, due to the inactive of the MiniWizard service while the previous setting's switchTime passed.
                  // After we reset them, the MiniWizard service will again use the logic based on the switchTime to perform necessary procedures.
                  DateTime prevSwitchTime = passPhraseSwitchTime;
                  passPhraseSwitchTime = DateTime.Now.AddMinutes(5);          // We may need to give User some time to respond.
                  // Keeps the future switch after the missed one. If it lies earlier, it is set to
                  // the missed time plus one interval.
                  if (passPhraseSwitchTimeFuture < prevSwitchTime) // m_switchTimeFuture is the previous setting, not yet the third setting
                     passPhraseSwitchTimeFuture = prevSwitchTime.AddMinutes(autoUpdateIntervalInMinutes);
                  TimeSpan tsFuture = passPhraseSwitchTimeFuture - DateTime.Now;
                  double minutesToFutureSwitchTime = tsFuture.TotalSeconds;
                  // The variable holds seconds despite its name, so 600 means ten minutes. The
                  // queue is retimed only when the future switch would fall within ten minutes of
                  // now.
                  if (minutesToFutureSwitchTime < 600)  // 10 minutes
                  {
                     // The step is the interval capped at 1440 minutes (one day). The loop finds
                     // the smallest multiple, starting at one, that puts the future switch at
                     // least ten minutes after the new switch time. Example: interval 60, future 3
                     // minutes from now, switch 5 minutes from now gives a gap of 58 minutes at
                     // time 1, so the future moves 60 minutes ahead. Each pass must add time, so
                     // the loop expects a positive interval.
                     int intervalAtLeast = 24 * 60;
                     if (autoUpdateIntervalInMinutes < intervalAtLeast) intervalAtLeast = autoUpdateIntervalInMinutes;
                     int time = 1;
                     while ((passPhraseSwitchTimeFuture.AddMinutes(intervalAtLeast * time) - passPhraseSwitchTime).TotalSeconds < 600) time++;
                     passPhraseSwitchTimeFuture = passPhraseSwitchTimeFuture.AddMinutes(intervalAtLeast * time);
                     int iCount = dsWlanSettings.DTWlanSetting.Count;
                     int indexOfNextSetting = -1;
                     // Finds the first queued row whose SSID equals the pending switch SSID, using
                     // a case-sensitive comparison, and gives that row the new switch time. If no
                     // row matches, the queue is left untimed.
                     for (int i = 0; i < iCount; ++i)
                     {
                        DataSetWlanSettings.DTWlanSettingRow currentSetting = (DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[i];
                        if (string.Compare(currentSetting.SSID, passPhraseSwitchSSID) == 0)
                        {
                           indexOfNextSetting = i;
                           currentSetting.SwitchTime = passPhraseSwitchTime;
                           dsWlanSettings.DTWlanSetting.AcceptChanges();
                           break;
                        }
                     }
                     if (indexOfNextSetting >= 0)
                     {
                        // Rows after the matched one are retimed from the future switch onward.
                        // Example: rows A, B, C, D with a match at B give B the switch time, C the
                        // future time, and D the future time plus one interval. Rows before the
                        // match keep their times.
                        int temp1 = indexOfNextSetting + 1;
                        if (temp1 < iCount)
                        {
                           DataSetWlanSettings.DTWlanSettingRow nextSetting = (DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[temp1];
                           nextSetting.SwitchTime = passPhraseSwitchTimeFuture;
                        }
                        // j starts at 1, so row temp1+j gets the future time plus j intervals,
                        // which continues the spacing after row temp1.
                        for (int j = 1; temp1 + j < iCount; ++j)
                        {
                           DataSetWlanSettings.DTWlanSettingRow nextSetting = (DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[temp1 + j];
                           nextSetting.SwitchTime = passPhraseSwitchTimeFuture.AddMinutes(autoUpdateIntervalInMinutes * j);
                        }
                        dsWlanSettings.DTWlanSetting.AcceptChanges();
                     }

                     foreach (DataSetClientInfo.DTAllowedClientsRow clientRow in dsClients.DTAllowedClients)  // Need to set to false, otherwise, the InitializeForm will return, not populating settings column
                        clientRow.KeyUpdated = false;
                     // The serialized queue is refreshed only when future keys are configured. In
                     // every case, the presets are marked available and newPresettingCounts is set
                     // to 7 for the resend loop in wwTimeTick.
                     if (autoUpdateNumberOfFutureKeys > 0)
                     {
                        var writerA = new StringWriter();
                        dsWlanSettings.WriteXml(writerA);
                        futurePresetString = writerA.ToString();
                        writerA.Close();
                     }
                     newPresettingAvailable = true;
                     newPresettingCounts = 7;
                  }
                  if (DEBUG) m_log.WriteLog("Changed phrase switch time to " + passPhraseSwitchTime.ToString() + " due to last expired switch time.");
               }
            }

            else  // If we are under the backshift period, we start the preset process if it hasn't been initiated
            {
               passPhraseSwitchPending = true;
               // The update window runs from 10 seconds before to 9 seconds after the switch time.
               // A remainSeconds of exactly zero falls outside both ranges.
               if ((remainSeconds < 10 && remainSeconds > 0) || (remainSeconds > -9 && remainSeconds < 0))  // From 10 seconds before to 9 seconds after the switch time
               {
                  // The flag is set before the thread starts. Later ticks that land in the same
                  // window then see it and do not start a second update.
                  if (!bUpdatingAP)
                  {
                     bUpdatingAP = true;

                     var myProceduresToDo = new ThreadStart(DoSettingUpdate);
                     var myThread = new Thread(myProceduresToDo);
                     myThread.Priority = ThreadPriority.AboveNormal;
                     // CheckApUpdatingStatus uses this reference and start time to decide when to
                     // give up on the thread.
                     myApUpdatingThread = myThread;
                     myAPUpdatingStartedTime = DateTime.Now;
                     myThread.Start();
                  }
               }
            }
         }

         TimeSpan timeSinceLastWirelessConnCheck = System.DateTime.Now - lastCheckWirelessConnection;
         if (!passPhraseSwitchPending && !bUpdatingAP)
         {
            if (needVerifyConnectedSSIDAfterSwitch)
            {

               // After a switch over wireless, the check is spaced out so that it runs only once
               // the update time limit has passed since the last wireless connection check.
               if (timeSinceLastWirelessConnCheck.TotalSeconds > MaxApUpdatingAllowedTimeInSeconds)
               {
                  FindCurrentConnectedSSIDAndVerify();
               }
            }
            else
            {
               TimeSpan timeSinceStaPreset = System.DateTime.Now - lastCheckStaPreset;
               // A new preset is sent at most once per MaxApUpdatingAllowedTimeInSeconds.
               // Otherwise presets are resent each time CHECKPRESETINTERVAL elapses.
               if (newPresettingAvailable && timeSinceStaPreset.TotalSeconds > MaxApUpdatingAllowedTimeInSeconds)
               {
                  SendPresetToStas();
                  // The count is tested before it is decremented. Starting from 7, presets are
                  // sent at counts 7 down to 0, which is eight sends. The flag clears on the
                  // eighth send and the count ends at -1.
                  if (newPresettingCounts == 0)
                     newPresettingAvailable = false;
                  newPresettingCounts--;
               }
               else
               {
                  if (timeSinceStaPreset > CHECKPRESETINTERVAL)
                  {
                     SendPresetToStas();
                  }
               }
            }

         }
      }

      /// <summary>
      /// Row i should switch no earlier than passPhraseSwitchTimeFuture plus i intervals. Rows are
      /// only moved later, never earlier. Example: future 12:00 and interval 60 give row 2 a target
      /// of 14:00, so a row at 13:30 moves to 14:00 while a row at 14:30 stays. Presets are
      /// republished only if some row moved.
      /// </summary>
      private void CheckAllFutureSettings()
      {
         bool changed = false;
         if (bAutoUpdateInFuture)
         {
            int count = dsWlanSettings.DTWlanSetting.Count;
            if (count > 0)
            {
               for (int i = 0; i < count; ++i)
               {
                  DataSetWlanSettings.DTWlanSettingRow wlanSettingRow = (DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[i];
                  var newSwitchTime = passPhraseSwitchTimeFuture.AddMinutes(i * autoUpdateIntervalInMinutes);
                  var existingSwitchTime = wlanSettingRow.SwitchTime;
                  if (existingSwitchTime < newSwitchTime)
                  {
                     wlanSettingRow.SwitchTime = newSwitchTime;
                     changed = true;
                  }
               }
               dsWlanSettings.DTWlanSetting.AcceptChanges();
               if (changed)
               {
                  foreach (DataSetClientInfo.DTAllowedClientsRow clientRow in dsClients.DTAllowedClients)  // Need to set to false, otherwise, the InitializeForm will return, not populating settings column
                     clientRow.KeyUpdated = false;
                  if (autoUpdateNumberOfFutureKeys > 0)
                  {
                     var writerA = new StringWriter();
                     dsWlanSettings.WriteXml(writerA);
                     futurePresetString = writerA.ToString();
                     writerA.Close();
                  }
                  newPresettingAvailable = true;
                  newPresettingCounts = 7;
               }
            }
         }
      }

      /// <summary>
      /// Does nothing while a passphrase switch is pending, so the radios are not toggled during a
      /// switch. An hour or minute of -1 disables that rule. Each rule matches a window of two or
      /// three minutes, so the same call repeats on every tick inside the window.
      /// </summary>
      private void CheckRadioOnOff()
      {
         if (passPhraseSwitchPending)
            return;

         DateTime now = DateTime.Now;
         int currentHour = now.Hour;
         int currentMinute = now.Minute;

         if (OffHour != -1 && OffMinute != -1)
         {
            // For midnight the window is 23:59 and 00:00; 00:01 does not match.
            if (OffHour == 0 && OffMinute == 0)         // midnight
            {
               if ((currentHour == 23 && currentMinute == 59) || (currentHour == 0 && currentMinute == 0))
               {
                  RadioAllOff();
               }
            }
            else
            {
               // On the hour, the window is minute 59 of the hour before, plus minutes 0 and 1.
               // For example, OffHour 7 matches 6:59, 7:00 and 7:01.
               if (OffMinute == 0)
               {
                  if ((currentHour == OffHour - 1 && currentMinute == 59) || (currentHour == OffHour && (currentMinute == 0 || currentMinute == 1)))
                  {
                     RadioAllOff();
                  }
               }
               else
               {
                  // Otherwise the hour must be the same and the minute within one. OffMinute 30
                  // matches :29 to :31, while OffMinute 59 matches only :58 and :59, because
                  // minute 0 of the next hour has a different hour.
                  if ((OffHour == currentHour) && (Math.Abs(currentMinute - (OffMinute)) <= 1))
                  {
                     RadioAllOff();
                  }
               }
            }
         }

         // The on rule is checked after the off rule. When both windows match on the same tick,
         // RadioAllOn runs last.
         if (OnHour != -1)
         {
            if (OnMinute == -1)
               return;

            if (OnHour == 0 && OnMinute == 0)         // midnight
            {
               if ((currentHour == 23 && currentMinute == 59) || (currentHour == 0 && currentMinute == 0))
               {
                  RadioAllOn();
                  return;
               }
            }
            else
            {
               if (OnMinute == 0)
               {
                  if ((currentHour == OnHour - 1 && currentMinute == 59) || (currentHour == OnHour && (currentMinute == 0 || currentMinute == 1)))
                  {
                     RadioAllOn();
                     return;
                  }
               }
               else
               {
                  if ((OnHour == currentHour) && (Math.Abs(currentMinute - (OnMinute)) <= 1))
                  {
                     RadioAllOn();
                  }
               }
            }
         }
      }

      /// <summary>
      /// Body of the worker thread started by wwTimeTick. Exceptions from the switch are swallowed
      /// here. The finally block clears bUpdatingAP and numberOfClients on success, on failure, and
      /// also on a ThreadAbortException from CheckApUpdatingStatus, which lets the schedule move
      /// on.
      /// </summary>
      private void DoSettingUpdate()
      {
         m_log.Write("Start a thread to update settings on APs.");
         try
         {
            bool result = DoPassPhraseSwitch();
            if (!result)
               m_log.Error("Not able to update APs with new settings, or APs not available.");
         }
         catch (Exception)
         {
            ;
         }
         finally
         {
            bUpdatingAP = false;
            numberOfClients = 0;
         }
         m_log.Write("Finished updating settings on APs.");
         if (bAutoUpdateInFuture)
         {
            // A successful switch has already advanced passPhraseSwitchTime through
            // GenNextSettings, so this logs the next switch. After a failure it still shows the
            // old time.
            m_log.Write("The next time to do setting updatings on AP is at: " + passPhraseSwitchTime.ToLongDateString() + " " + passPhraseSwitchTime.ToLongTimeString());
         }
      }

      /// <summary>
      /// The APs are updated first. If that reports failure, no ValidFutureKeys are used up, no
      /// next setting is generated and nothing is saved, so the schedule does not advance.
      /// </summary>
      private bool DoPassPhraseSwitch()
      {
         bool bStatus = SwitchPassPhraseOnAPs();
         if (bStatus == false)
            return false;
         foreach (DataSetClientInfo.DTAllowedClientsRow clientRow in dsClients.DTAllowedClients)
         {
            // Each client's remaining future-key count drops by one and does not go below zero.
            if (clientRow.ValidFutureKeys > 0)
               clientRow.ValidFutureKeys -= 1;
         }
         dsClients.DTAllowedClients.AcceptChanges();

         // Generate pass phrase PSK and write in memory
         if (!bAutoUpdateInFuture)
            needToDoPresetting = false;
         else
            GenNextSettings();

         // Save modified information to file
         var worker = new ThreadStart(WWAutoSaveSettings);
         // The save runs on a background thread at below-normal priority. Because it is a
         // background thread, it does not keep the process alive, and a save still running at exit
         // is cut off.
         var myThread = new Thread(worker);
         myThread.Priority = ThreadPriority.BelowNormal;
         myThread.IsBackground = true;
         myThread.Start();

         return true;
      }

      /// <summary>
      /// Moves the schedule one step on. With a queue, the first queued row becomes the pending
      /// switch and the queue is refilled up to autoUpdateNumberOfFutureKeys rows. Without a queue,
      /// a new random key, and an SSID if enabled, is created directly.
      /// </summary>
      private void GenNextSettings()
      {
         // First advances the times by one interval. When the queue has rows, these values are
         // replaced by row 0's values below.
         passPhraseSwitchTime = passPhraseSwitchTimeFuture;
         if (autoUpdateIntervalInMinutes > 0)
            passPhraseSwitchTimeFuture = passPhraseSwitchTime.AddMinutes(autoUpdateIntervalInMinutes);
         if (bAutoUpdateInFuture && dsWlanSettings.DTWlanSetting.Count > 0)  // Take the first settings to the CurrentSettings section, plus generate new settings until count reaches autoUpdateNumberOfFutureKeys
         {
            // SwitchPassPhraseOnAPs has already removed the queued rows up to and including the
            // one just applied. Row 0 is therefore the next setting to use.
            DataSetWlanSettings.DTWlanSettingRow wlanSettingRow = (DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[0];
            passPhraseSwitchKey = wlanSettingRow.Key;
            pskModeToUseString = wlanSettingRow.AuthType;
            cipherModeToUseString = wlanSettingRow.Cipher;
            passPhraseSwitchSSID = wlanSettingRow.SSID;
            passPhraseSwitchTime = wlanSettingRow.SwitchTime;
            passPhraseSwitchTimeFuture = passPhraseSwitchTime.AddMinutes(autoUpdateIntervalInMinutes);  // This is 2nd row's switch time, the timer will go to this switch time if bAutoUpdateInFuture is true

            // Appends rows until the count reaches autoUpdateNumberOfFutureKeys, and each new row
            // switches one interval after the current last row. Example: two rows left with four
            // wanted, last row at 14:00 and interval 60, adds rows at 15:00 and 16:00.
            for (int i = dsWlanSettings.DTWlanSetting.Count; i < autoUpdateNumberOfFutureKeys; i++)
            {
               DataSetWlanSettings.DTWlanSettingRow settingRow = dsWlanSettings.DTWlanSetting.NewDTWlanSettingRow();
               ppGenerator.CreateRandomPassword();
               settingRow.Key = ppGenerator.PSK;
               settingRow.AuthType = pskModeToUseString;
               settingRow.Cipher = cipherModeToUseString;
               if (bAutoGenerateSSID)
               {
                  bool bunique = false;
                  // Draws random SSIDs until isUniqueSSID accepts one. That call also records the
                  // accepted SSID among the recently used ones.
                  while (!bunique)
                  {
                     ppGenerator.CreateRandomSSID();
                     var ssidnew = ppGenerator.SSID;

                     bunique = isUniqueSSID(ssidnew);
                     settingRow.SSID = ppGenerator.SSID;
                  }
               }
               else
               {
                  settingRow.SSID = passPhraseSwitchSSID;
               }
               int count = dsWlanSettings.DTWlanSetting.Count;
               if (count > 0)
               {
                  DataSetWlanSettings.DTWlanSettingRow lastRow = (DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[count - 1];
                  settingRow.SwitchTime = lastRow.SwitchTime.AddMinutes(autoUpdateIntervalInMinutes);
               }
               else
                  settingRow.SwitchTime = passPhraseSwitchTimeFuture;
               settingRow.MacAddress = "GG:HH:II:JJ:KK:LL";

               dsWlanSettings.DTWlanSetting.AddDTWlanSettingRow(settingRow);
               dsWlanSettings.DTWlanSetting.AcceptChanges();

            }
            existingForwardPreSettings--;        // Every time to replace the setting in CurrentSetting section with setting from first row of DTWlanSetting setcion, reduce existingForwardPreSettings by 1

            if (existingForwardPreSettings < 0)  // Make sure to not set it to negative number
               existingForwardPreSettings = 0;
            // When fewer forward settings remain than MINFORWARDSETTINGSTOKEEP, the refreshed
            // queue is republished for the clients.
            if (existingForwardPreSettings < MINFORWARDSETTINGSTOKEEP)
            {

               foreach (DataSetClientInfo.DTAllowedClientsRow clientRow in dsClients.DTAllowedClients)  // Need to set to false, otherwise, the InitializeForm will return, not populating settings column
                  clientRow.KeyUpdated = false;
               if (autoUpdateNumberOfFutureKeys > 0)
               {
                  var writerA = new StringWriter();
                  dsWlanSettings.WriteXml(writerA);
                  futurePresetString = writerA.ToString();
                  writerA.Close();
               }
               this.newPresettingAvailable = true;
               this.newPresettingCounts = 7;
            }
         }
         else // If we are not using SSID settings list and FutureSwitch logic ...
         {
            // The key and SSID here take the times set at the top of this method. With an interval
            // of zero or less, the future time is not moved.
            ppGenerator.CreateRandomPassword();
            passPhraseSwitchKey = ppGenerator.PSK;
            if (bAutoGenerateSSID)
            {
               bool bunique = false;
               while (!bunique)
               {
                  ppGenerator.CreateRandomSSID();
                  var ssidnew = ppGenerator.SSID;

                  bunique = isUniqueSSID(ssidnew);
                  passPhraseSwitchSSID = ppGenerator.SSID;
               }
            }
         }
      }

      /// <summary>
      /// Walks the tree from adapter to AP to group, and updates only group nodes whose image marks
      /// them as an AP, through interfaces cast from the node's Tag. An AP that lists this host's
      /// wireless MAC among its associated clients is updated after all others, because changing
      /// its SSID and key ends the host's own link. Returns false if any AP fails, but the settings
      /// are committed whenever at least one AP succeeded.
      /// </summary>
      private bool SwitchPassPhraseOnAPs()
      {
         bool bStatus = true;
         TreeNode updateNode = null;
         bHavePerformedUpdating = false;
         // When the host reaches an AP over wireless, the connected SSID must be known before the
         // switch. It is looked up only when it is still empty.
         if (bUsingWirelessConnectionToAP && currentConnectedSSID.Length == 0)
            FindCurrentConnectedSSIDAndVerify();

         foreach (TreeNode adapterNode in treeViewWizard.Nodes)
         {
            foreach (TreeNode APNode in adapterNode.Nodes)
            {
               foreach (TreeNode GroupNode in APNode.Nodes)
               {
                  if (GroupNode.ImageIndex == (int)MWTreeView.ImageIndices.AP)
                  {
                     try
                     {
                        bool isCurrentInterfaceAP = false;
                        if (bUsingWirelessConnectionToAP)
                        {
                           IAssociation apAssociatedClients = (IAssociation)GroupNode.Tag;
                           ArrayList arMacs = apAssociatedClients.GetAssociationMacAddresses();
                           if (arMacs != null)
                           {
                              foreach (AssociationInformation aInfo in arMacs)
                              {
                                 // The host's MAC is compared with each associated client MAC,
                                 // formatted with colons and ignoring case.
                                 if (wirelessMACAddress.Equals(aInfo.MAC.ToStringWithFiveColons(), StringComparison.CurrentCultureIgnoreCase))
                                    isCurrentInterfaceAP = true;
                              }
                           }
                        }
                        ISetByWireless apControl = (ISetByWireless)GroupNode.Tag;
                        if (isCurrentInterfaceAP)
                        {
                           updateNode = GroupNode;
                           // The matched node is skipped here and handled after the loops.
                           continue;
                        }

                        // A missing SSID stops the whole switch at once. The remaining APs and the
                        // deferred local AP are not updated, and the current settings are not
                        // changed.
                        if (passPhraseSwitchSSID != null && passPhraseSwitchSSID.Length > 0)
                        {
                           // A false return fails the switch, as an exception does.
                           if (apControl.SetWpaPskWithSSID(passPhraseSwitchSSID, new WPAPSKKey(true, passPhraseSwitchKey), pskModeToUse, cipherModeToUse) == true)
                           {
                              bHavePerformedUpdating = true;
                              m_log.Write("Change SSID on AP " + GroupNode.Text + " to: " + passPhraseSwitchSSID + ". PSK on AP changed.");
                           }
                           else
                           {
                              m_log.Write("There is error in updating AP settings");
                              // One failing AP does not stop the rest. The overall result becomes
                              // false, but any earlier or later success still sets
                              // bHavePerformedUpdating.
                              bStatus = false;
                           }
                        }
                        else
                        {
                           m_log.Write("No value for the SSID of the next setting!");
                           return false;
                        }
                     }
                     catch (Exception e)
                     {
                        m_log.Warn("There is exception in updating AP settings, exception message is: " + e.Message);
                        bStatus = false;
                     }
                  }
               }
            }
         }

         if (updateNode != null)
         {
            try
            {
               ISetByWireless apControl = (ISetByWireless)updateNode.Tag;
               IApBss currentAp = (IApBss)updateNode.Tag;
               m_log.Write("Using wireless connection, try to change SSID on AP to: " + passPhraseSwitchSSID + " and change its PSK.");
               // APs that need the SSID and the encryption set in separate steps are refused, and
               // the local AP is left unchanged.
               if (apControl.SetSSIDandPSKSeparately == true)
               {
                  m_log.Warn("The AP requires setting SSID and encryption settings separately, We are NOT supporting such AP currently.");
                  m_log.Warn("Please use AP in the supported list for this application");
                  bStatus = false;
               }
               // The local AP counts as updated only when it took the new SSID and key.
               else if (apControl.SetWpaPskWithSSID(passPhraseSwitchSSID, new WPAPSKKey(true, passPhraseSwitchKey), pskModeToUse, cipherModeToUse) == true)
               {
                  bHavePerformedUpdating = true;
               }
               else
               {
                  m_log.Write("There is error in updating AP settings");
                  bStatus = false;
               }
            }
            catch (Exception e)
            {
               m_log.Warn("There is exception when updating the node " + updateNode.Text + ". The exception message is: " + e.Message);
               bStatus = false;
            }
         }

         // Once any AP has taken the new settings, row 0 of DTCurrentSettings, which must exist,
         // is overwritten with them. The queue is then trimmed.
         if (bHavePerformedUpdating == true)
         {
            DataSetWlanSettings.DTCurrentSettingsRow cRow = (DataSetWlanSettings.DTCurrentSettingsRow)dsWlanSettings.DTCurrentSettings.Rows[0];  // Below save the new current settings to the config file

            cRow.Cipher = cipherModeToUseString;
            cRow.AuthType = pskModeToUseString;
            cRow.Key = passPhraseSwitchKey;
            cRow.SSID = passPhraseSwitchSSID;
            cRow.SwitchTime = passPhraseSwitchTime;

            dsWlanSettings.DTCurrentSettings.AcceptChanges();

            int count = dsWlanSettings.DTWlanSetting.Count;
            int i = 0;
            int indexOfSettingsToDelete = -1;
            // Trimming removes rows 0 through the first row matching the applied SSID. Example:
            // with queue A, B, C and B applied, A and B are removed and C becomes row 0. With a
            // fixed SSID, every row matches at index 0, so only row 0 goes. If nothing matches, no
            // rows are removed.
            for (; i < count; ++i)
            {
               DataSetWlanSettings.DTWlanSettingRow wlanSettingRow = (DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[i];
               if (string.Compare(wlanSettingRow.SSID, passPhraseSwitchSSID) == 0)
               {
                  indexOfSettingsToDelete = i;
                  break;
               }
            }
            // delete all the passPreSettings before the one we are going to use for next settings
            while (indexOfSettingsToDelete >= 0)
            {
               DataSetWlanSettings.DTWlanSettingRow settingRowToDelete = (DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[0];
               dsWlanSettings.DTWlanSetting.RemoveDTWlanSettingRow(settingRowToDelete);
               dsWlanSettings.DTWlanSetting.AcceptChanges();
               indexOfSettingsToDelete--;
            }
         }

         // Case of using Wireless connection
         if (bUsingWirelessConnectionToAP && bHavePerformedUpdating)
         {
            // Only FindCurrentConnectedSSIDAndVerify sets this back to true, once the host is on
            // the new SSID.
            bConfirmedWirelessUpdateSuccessful = false;
            WlanCfgApi myWlanCfg = new WlanCfgApi();
            myWlanCfg.EnumerateDevices();
            myWlanCfg.EnableAutoConfig();
            myWlanCfg.UseDeviceByName(wirelessInterfaceDesc);
            // The profile position of the currently connected SSID is passed as SetWZC's last
            // argument. It stays 0 when no connected SSID is known.
            int positionOfEmpBCST = 0;
            if (currentConnectedSSID != null && currentConnectedSSID.Length > 0)
            {
               positionOfEmpBCST = myWlanCfg.GetProfileNumberInList(currentConnectedSSID);
            }

            // Creates a profile named after the new SSID with the new key, connects with it and
            // scans. The flags below make later ticks verify the connection.
            myWlanCfg.SetWZC(passPhraseSwitchSSID, passPhraseSwitchSSID, "ESS", pskModeToUseString, cipherModeToUseString, passPhraseSwitchKey, 0, false, false, positionOfEmpBCST);
            myWlanCfg.ConnectUseProfile(passPhraseSwitchSSID, passPhraseSwitchSSID);

            myWlanCfg.DoScan();
            needVerifyConnectedSSIDAfterSwitch = true;
            ssidToSwitchTo = passPhraseSwitchSSID;
         }
         return bStatus;
      }

      private void FindCurrentConnectedSSIDAndVerify()
      {
         // With no current settings, the connected SSID is reset to empty and nothing is checked.
         if (dsWlanSettings == null || dsWlanSettings.DTCurrentSettings.Count == 0)
         {
            currentConnectedSSID = "";
            return;
         }
         DataSetWlanSettings.DTCurrentSettingsRow rowCurrSettings = (DataSetWlanSettings.DTCurrentSettingsRow)dsWlanSettings.DTCurrentSettings.Rows[0];
         string ssidShouldBeConnected = rowCurrSettings.SSID;

         WlanCfgApi myWlanCfg = new WlanCfgApi();
         myWlanCfg.EnableAutoConfig();
         myWlanCfg.EnumerateDevices();
         myWlanCfg.UseDeviceByName(wirelessInterfaceDesc);
         string ssid = myWlanCfg.AssociatedSsid;
         if (ssid == null)
         {
            myWlanCfg.ConnectUseProfile(ssidToSwitchTo, ssidToSwitchTo);
            myWlanCfg.DoScan();
            return;
         }
         string ip = WindowsNetworkWMI.GetDeviceFirstIPAddressFromDesc(wirelessInterfaceDesc);

         if (ssid.Equals(ssidShouldBeConnected) && ip.CompareTo("0.0.0.0") != 0 && !ip.StartsWith("169.")
         )       // The SSID we are switching is found as current connected SSID. The correct next key has already switched to the AP
         {
            // The old profile is removed only during post-switch verification and only when its
            // SSID is known. The connected SSID is then cleared so it can be replaced below.
            if (needVerifyConnectedSSIDAfterSwitch == true && currentConnectedSSID != null && currentConnectedSSID.Length > 0)
            {
               myWlanCfg.RemoveProfile(currentConnectedSSID);
               currentConnectedSSID = "";

            }
            // Associated with the expected SSID but not the switch target, so a scan is started
            // and a later tick checks again.
            if (ssid.CompareTo(ssidToSwitchTo) == 0)
            {
               currentConnectedSSID = ssid;
               needVerifyConnectedSSIDAfterSwitch = false;
               bConfirmedWirelessUpdateSuccessful = true;
            }
            else
               myWlanCfg.DoScan();
         }
      }

      #region Turn off Wireless during off hours

      /// <summary>
      /// Same tree walk as the switch, setting each AP's radio power. There is no exception
      /// handling, so an exception from one AP stops the walk and reaches the caller.
      /// </summary>
      private void DisableAllRadios()
      {
         foreach (TreeNode tnAdapter in treeViewWizard.Nodes)
            foreach (TreeNode tnAP in tnAdapter.Nodes)
               foreach (TreeNode tnGroup in tnAP.Nodes)
               {
                  if (tnGroup.ImageIndex == (int)MWTreeView.ImageIndices.AP)
                  {
                     IRadio apControl = (IRadio)tnGroup.Tag;
                     apControl.WirelessPower = PowerStatus.Off;
                  }
               }

      }

      private void EnableAllRadios()
      {
         foreach (TreeNode tnAdapter in treeViewWizard.Nodes)
            foreach (TreeNode tnAP in tnAdapter.Nodes)
               foreach (TreeNode tnGroup in tnAP.Nodes)
               {
                  if (tnGroup.ImageIndex == (int)MWTreeView.ImageIndices.AP)
                  {
                     IRadio apControl = (IRadio)tnGroup.Tag;
                     apControl.WirelessPower = PowerStatus.On;
                  }
               }
      }
      #endregion // Turn off Wireless during off hours

      #region Query AP

      void WWQuery(object sender, System.EventArgs e)
      {
         QueryOfAP();
      }

      /// <summary>
      /// Runs only when the selected node's selected image marks an AP, and refuses to start while
      /// overlapping AP work is in progress. The display list is cleared before the worker fills
      /// it. UpdateGrid is attached and the worker is set up before the query thread starts.
      /// </summary>
      private void QueryOfAP()
      {
         TreeNode selNode = treeViewWizard.SelNode;
         if (selNode.SelectedImageIndex == (int)MWTreeView.ImageIndices.AP)
         {
            if (OverlappingAPUnderWork())
            {
               MessageItemInProcessing();
               return;
            }
            AVforDisplay.Clear();

            APWorker apWorker1 = new APWorker(this, m_log, true, AVforDisplay);
            APWorker.WorkCompletePostProcess myDelegate = new APWorker.WorkCompletePostProcess(UpdateGrid);
            apWorker1.APQueryEventWorkComplete += myDelegate;
            this.InitializeWorkerThread(ref apWorker1, 1);
            this.LogNodesToBeWorked();

            var myThreadDelegate = new ThreadStart(apWorker1.APQuery);
            var queryThread = new Thread(myThreadDelegate);
            queryThread.Start();
            // The label is set right after the thread starts, without waiting for the query to
            // finish.
            labelDataGrid.Text = "Access Point Information for " + selNode.Text;
         }
      }
      #endregion // Query AP

      #region Configure AP

      void WWConfigure(object sender, System.EventArgs e)
      {
         ConfigOfAP();
      }

      /// <summary>
      /// The dialog is modal, so the chosen item is read only after the form closes. Miscellaneous
      /// does nothing on purpose, and any other unknown value is logged as an error.
      /// </summary>
      private void ConfigOfAP()
      {
         if (OverlappingAPUnderWork())
         {
            MessageItemInProcessing();
            return;
         }

         ArrayList conf_selectedItems = new ArrayList();
         conf_selectedItems.Add(conf_ssid);
         conf_selectedItems.Add(conf_authenc);
         conf_selectedItems.Add(conf_broadcasting);
         conf_selectedItems.Add(conf_channel);
         conf_selectedItems.Add(conf_radiopower);

         // Popup the configure form
         var configForm = new ConfigureForm(conf_selectedItems);
         configForm.ShowDialog(this);

         switch (configForm.ItemToConfig)
         {
            case ConfigItemIds.ssid:
               Cssid();
               break;
            case ConfigItemIds.authenc:
               CauthenticationEncryption();
               break;
            case ConfigItemIds.broadcasting:
               CssidBroadcast();
               break;
            case ConfigItemIds.channel:
               CchannelFrequency();
               break;
            case ConfigItemIds.radiopower:
               CradioPower();
               break;
            case ConfigItemIds.Miscellaneous:
               break;
            default:
               m_log.Error("Configuration option not available");
               break;
         }

      }
      #endregion // Configure AP

      #region dsWlanSettings Datafile Section

      void ClearDTWlanSettings()
      {
         // Returns quietly when the data set or the table is missing, or when the table is already
         // empty.
         if (null == dsWlanSettings || null == dsWlanSettings.DTWlanSetting)
            return;

         if (dsWlanSettings.DTWlanSetting.Count == 0)
            return;
         dsWlanSettings.DTWlanSetting.Clear();
      }

      /// <summary>
      /// Checks an SSID against a ring of the last NUMBEROFUSEDSSIDS accepted SSIDs, with empty
      /// slots skipped. A true result also stores the SSID, so checking the same value twice
      /// returns true and then false. The index wraps by modulo before use; for example, with a
      /// ring of 4, index 4 becomes 0.
      /// </summary>
      private bool isUniqueSSID(string ssid1)
      {
         bool bInUse = false;
         if (indexUsedSSID >= NUMBEROFUSEDSSIDS)
         {
            indexUsedSSID %= NUMBEROFUSEDSSIDS;
         }
         for (int i = 0; i < NUMBEROFUSEDSSIDS; ++i)
         {
            if (UsedSSIDs[i] != null && UsedSSIDs[i].CompareTo(ssid1) == 0)
            {
               bInUse = true;
               break;
            }
         }
         if (!bInUse)
         {
            UsedSSIDs[indexUsedSSID] = ssid1;
            indexUsedSSID++;
         }
         return !bInUse;
      }

      #endregion // dsWlanSettings Datafile Section

   }
}
