/*
 * Loads saved wireless settings from XML, checks them against the access points shown in the tree,
 * and rebuilds the queue of scheduled future settings. It also holds the menu handlers for
 * accounts, clients, export and window state, plus small data holder classes. LoadWlanFromFile
 * fills dsWlanSettings and the UsedSSIDs ring buffer. CheckWlanSettings returns at once while
 * dsWlanSettings is null, so the dataset must be created first, for example by LoadWlanFromFile.
 * CheckWlanSettings then sets the passPhraseSwitch fields, the mode fields and the presetting
 * flags, and it may start DoSettingUpdate on its own thread.
 */
#region

using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using WirelessNetworks;
#endregion

namespace WirelessWizard
{
	#region Classes
	public partial class WWizard : Form
	{
		/// <summary>
		/// Merges a settings file into dsWlanSettings and records its SSIDs in the UsedSSIDs ring
		/// buffer. The current setting's SSID is stored first. Each queued setting's SSID is then
		/// added only if it is not already in the buffer.
		/// </summary>
		private void LoadWlanFromFile(string fileLoad)
		{
			// The dataset is created before the file check, so it exists even when the file is
			// missing and CheckWlanSettings does not stop on null.
			if (dsWlanSettings == null)
				dsWlanSettings = new EncDec.DataSetWlanSettings();

			if (!File.Exists(fileLoad))
				return;

			// Reads into the existing dataset object rather than replacing it, so other holders of
			// dsWlanSettings see the loaded rows.
			DsUtil.ReadDataSetFromXmlFile(dsWlanSettings, fileLoad, true);

			if (dsWlanSettings.DTCurrentSettings.Count > 0)
			{
				EncDec.DataSetWlanSettings.DTCurrentSettingsRow myCurSettings = (EncDec.DataSetWlanSettings.DTCurrentSettingsRow)dsWlanSettings.DTCurrentSettings.Rows[0];
			    // indexUsedSSID can sit one past the end after the previous increment, so it is
			    // wrapped just before each write. With a capacity of 4, index 4 becomes 0 and the
			    // fifth SSID overwrites the oldest slot.
			    if (indexUsedSSID >= NUMBEROFUSEDSSIDS)
			        indexUsedSSID %= NUMBEROFUSEDSSIDS;
				// The current SSID is written without the duplicate scan used for queued rows
				// below, so it can appear in the buffer twice.
				UsedSSIDs[indexUsedSSID] = myCurSettings.SSID;
				indexUsedSSID++;
				// A stored header replaces the form's header and the generator's header only when
				// it is non-empty, so an empty value keeps the existing one.
				if (myCurSettings.SSIDHeader != null && myCurSettings.SSIDHeader.Length > 0)
				{
					ssidHeader = myCurSettings.SSIDHeader;
					ppGenerator.SSIDHeader = myCurSettings.SSIDHeader;
				}
			}

			if (dsWlanSettings.DTWlanSetting.Count > 0)
			{
				bool existed;
				foreach (EncDec.DataSetWlanSettings.DTWlanSettingRow myWlanSettingRow in dsWlanSettings.DTWlanSetting)
				{
					existed = false;
				    if (indexUsedSSID >= NUMBEROFUSEDSSIDS)
				        indexUsedSSID %= NUMBEROFUSEDSSIDS;
					// Linear scan over every slot. Empty (null) slots are skipped, and CompareTo
					// uses a culture-sensitive comparison, not an ordinal one.
					for (int i = 0; i < NUMBEROFUSEDSSIDS; i++)
					{
						if (UsedSSIDs[i] != null && UsedSSIDs[i].CompareTo(myWlanSettingRow.SSID) == 0)
						{
							existed = true;
							break;
						}
					}
					if (!existed)
					{
						UsedSSIDs[indexUsedSSID] = myWlanSettingRow.SSID;
						indexUsedSSID++;
					}
				}
			}
		}


		/// <summary>
		/// Reconciles the stored settings with the settings read from the access points. If the APs
		/// disagree, it chooses a setting and pushes it on a background thread. It then trims or
		/// regenerates the queue of future settings and sets the next switch time, key, SSID and
		/// modes.
		/// </summary>
		private void CheckWlanSettings()
		{
			if (dsWlanSettings == null)
				return;

			// check the wlan settings obtained by scanning APs
			string checkSsid = null;
			string checkCipher = null;
			string checkAuth = null;
			string checkPass = String.Empty;
			bool different = false;
			bool foundAnyAp = false;
			// Walks three tree levels and treats nodes with ImageIndex 2 as APs whose Tag is an
			// IApBss. Once an AP is found, the outer loops stop after the current parent, so only
			// APs under that first parent node are compared.
			foreach (TreeNode headNode in treeViewWizard.Nodes)
			{
				foreach (TreeNode myNode in headNode.Nodes)
				{
					foreach (TreeNode myWifiApNode in myNode.Nodes)
					{
						if (myWifiApNode.ImageIndex == 2)
						{
							try
							{
                                IApBss AP = (IApBss)myWifiApNode.Tag;
								// The first AP seeds each reference value. Any later AP that
								// differs in SSID, cipher, auth type or PSK sets different.
								if (checkSsid == null)
								{
									checkSsid = AP.SSID;
								}
								else if (checkSsid.CompareTo(AP.SSID) != 0)
								{
									different = true;
								}

								if (checkCipher == null)
								{
									// The enum value is cast to int and used as an index into the
									// converter's string table, so the string form is what gets
									// compared and stored.
									checkCipher = EncryptionTypeStringConverter.EncryptionTypeInString[(int)AP.EncryptionState];
								}
								else if (checkCipher.CompareTo(EncryptionTypeStringConverter.EncryptionTypeInString[(int)AP.EncryptionState]) != 0)
								{
									different = true;
								}

								if (checkAuth == null)
								{
									checkAuth = AuthenticationTypeStringConverter.AuthenticationTypeString[(int)AP.AuthType];
								}
								else if (checkAuth.CompareTo(AuthenticationTypeStringConverter.AuthenticationTypeString[(int)AP.AuthType]) != 0)
								{
									different = true;
								}


								WPAPSKKey ap = AP.WpaPskKeyValue;
								if (ap!= null)
								{
									// An empty checkPass means "not yet seeded". An AP without a
									// key object sets checkPass to null, which triggers the prompt
									// below.
									if (string.IsNullOrEmpty(checkPass))
									{
										checkPass = AP.WpaPskKeyValue.PSKKey;
									}
									else if (checkPass.CompareTo(AP.WpaPskKeyValue.PSKKey) != 0)
									{
										different = true;
									}
								}
								else
								{
									checkPass = null;
								}

								// When the key cannot be read, the user decides: Yes forces a full
								// push by marking the settings as different.
								if (ap == null || checkPass == null ||checkPass.Length == 0)
								{
									DialogResult res = MessageBox.Show("We are not able to read the WPA PSK encryption key on " + myWifiApNode.Text + ", this is a problem as the " + " Wi-Fi Access Manager needs to make sure all settings are up to date. Do you want all AP settings to be updated now?", "Alert", MessageBoxButtons.YesNo);
									if (res == DialogResult.Yes)
									{
										different = true;
									}
								}
								foundAnyAp = true;
								// This break leaves only the innermost loop. The foundAnyAp checks
								// below then stop the outer loops.
								if (different)
									break;
							}
							catch (Exception e)
							{
								// On failure the same Tag is cast to CNetworkDevice to report its
								// IP address, and foundAnyAp is reset for this node.
								CNetworkDevice nd = (CNetworkDevice)myWifiApNode.Tag;
								MessageBox.Show("Encountered problem trying to obtain information of AP " + nd.IPAddress +
									". The message is: " + e.Message, "Alert", MessageBoxButtons.OK);
								foundAnyAp = false;
							}
						}
					}
					if (foundAnyAp)
						break;
				}
				if (foundAnyAp)
					break;
			}

			// With no AP found, the user may wipe every table. Answering No continues with null
			// scanned values.
			if (!foundAnyAp)
			{
				DialogResult res;
				res = MessageBox.Show("Did not find any AP. We will clear up all the old wlan settings. This means " +
					" the old settings will be cleared. Do you want to proceed?", "Alert", MessageBoxButtons.YesNo);
				if (res.CompareTo(DialogResult.Yes) == 0)
				{
					dsWlanSettings.Clear();
					dsWlanSettings.AcceptChanges();
					return;
				}
			}

			// get the current settings including, getAutoupdate setting, and update time and preset number
			EncDec.DataSetWlanSettings.DTCurrentSettingsRow myCurSetting;
			// The auto-update options are read only when AutoGenKey is true. Otherwise those
			// fields keep whatever values they already held.
			if (dsWlanSettings.DTCurrentSettings.Count > 0)
			{
			    myCurSetting = (EncDec.DataSetWlanSettings.DTCurrentSettingsRow)dsWlanSettings.DTCurrentSettings.Rows[0];
				bAutoUpdateInFuture = myCurSetting.AutoGenKey;
				if (bAutoUpdateInFuture)
				{
					bAutoGenerateSSID = myCurSetting.AutoGenSSID;
					autoUpdateIntervalInMinutes = myCurSetting.UpdateIntervalInMinutes;
					autoUpdateNumberOfFutureKeys = myCurSetting.NumberOfSettings;
					ssidHeader = myCurSetting.SSIDHeader;
				}
			}
			else
			{
				// Creates and commits a blank current-settings row so later code always has a row
				// to work with. Auto-update is off, and the header is set to "Temporary".
				myCurSetting = dsWlanSettings.DTCurrentSettings.NewDTCurrentSettingsRow();
				dsWlanSettings.DTCurrentSettings.AddDTCurrentSettingsRow(myCurSetting);
				dsWlanSettings.DTCurrentSettings.AcceptChanges();
				bAutoUpdateInFuture = myCurSetting.AutoGenKey = false;
				bAutoGenerateSSID = myCurSetting.AutoGenSSID = false;
				autoUpdateIntervalInMinutes = myCurSetting.UpdateIntervalInMinutes = 0;
				autoUpdateNumberOfFutureKeys = myCurSetting.NumberOfSettings = 0;
				ssidHeader = "Temporary";
			}


			if (different)
			{
				m_log.WriteLog("There are APs using different settings!");
			}
			// If the stored setting is incomplete but all compared APs agree, the scanned values
			// are adopted as the current setting. Key auto-generation is turned off, and
			// SwitchTime is set to DateTime.MaxValue so no switch falls due.
			if (myCurSetting.SSID == null || myCurSetting.AuthType == null ||
					myCurSetting.Cipher == null || myCurSetting.Key == null)
			{
				if (!different)
				{
					MessageBox.Show("The setting from old config does not match the setting used now, change to the current setting!",
						"Alert", MessageBoxButtons.OK);
					myCurSetting.SSID = checkSsid;
					myCurSetting.Cipher = checkCipher;
					myCurSetting.AuthType = checkAuth;
					myCurSetting.Key = checkPass;
					myCurSetting.AutoGenKey = false;
					myCurSetting.SwitchTime = DateTime.MaxValue;
					dsWlanSettings.DTCurrentSettings.AcceptChanges();
				}
			}

			// When the APs differ, a complete stored setting is pushed. If the stored setting is
			// incomplete, a new random key and SSID are created and saved into the current row
			// before the push.
			if (different)
			{
				// get ssid and psk from old config
                if (myCurSetting != null && myCurSetting.SSID != null && myCurSetting.AuthType!=null
					&& myCurSetting.Cipher!=null && myCurSetting.Key!=null)
				{
					passPhraseSwitchSSID = myCurSetting.SSID;
					passPhraseSwitchKey = myCurSetting.Key;
                    pskModeToUse = PskCipherConverter.StrToPskMode(myCurSetting.AuthType);
                    cipherModeToUse = PskCipherConverter.StrToCipherMode(myCurSetting.Cipher);
				}
				else
				{
					//if the settings does not exist, create a random setting
					ppGenerator.CreateRandomPassword();
					passPhraseSwitchKey = ppGenerator.PSK;

					// Empty mode strings fall back to fixed defaults before they are converted
					// into the enum values used for the push.
					if (pskModeToUseString == null || pskModeToUseString.Length == 0)
					{
						pskModeToUseString = "WPAWPA2PSK";
					}
					pskModeToUse = PskCipherConverter.StrToPskMode(pskModeToUseString);

					if (cipherModeToUseString == null || cipherModeToUseString.Length == 0)
					{
						cipherModeToUseString = "AESTKIP";
					}
					cipherModeToUse = PskCipherConverter.StrToCipherMode(cipherModeToUseString);

					if (bAutoGenerateSSID)
					{
						// Random SSIDs are drawn until isUniqueSSID accepts one. The loop has no
						// upper bound.
						bool unique = false;
						while (!unique)
						{
							ppGenerator.CreateRandomSSID();
							string ssid = ppGenerator.SSID;//current ssid
							unique = isUniqueSSID(ssid);// is ssid unique
							passPhraseSwitchSSID = ppGenerator.SSID;
						}
					}
					else
					{
						// Setting the header here changes ppGenerator for every later
						// CreateRandomSSID call, including the queue fill-ins below.
						ppGenerator.SSIDHeader = "temporary";
						ppGenerator.CreateRandomSSID();
						passPhraseSwitchSSID = ppGenerator.SSID;
					}

					if (myCurSetting == null)
						myCurSetting = dsWlanSettings.DTCurrentSettings.NewDTCurrentSettingsRow();
					myCurSetting.SSID = passPhraseSwitchSSID;
					myCurSetting.AuthType = pskModeToUseString;
					myCurSetting.Cipher = cipherModeToUseString;
					myCurSetting.Key = passPhraseSwitchKey;
				}

				m_log.WriteLog("Since APs have different settings, we will start to push through a new AP settings to all APs");
				// The pending flag and the switch fields are assigned before Start, so they are in
				// place when DoSettingUpdate begins. The thread and its start time are kept in
				// fields.
				passPhraseSwitchPending = true;
				Thread myThread = new Thread(new ThreadStart(DoSettingUpdate));
				myThread.Priority = ThreadPriority.AboveNormal;
				myAPUpdatingStartedTime = DateTime.Now;
				myApUpdatingThread = myThread;
				myThread.Start();
			}
			{
				// An empty string means there is no current SSID, and the skip test below then
				// matches only the scanned SSID.
				string checkedCoPassPhraseSSID = string.Empty;
				if (myCurSetting.SSID != null)
				{
					checkedCoPassPhraseSSID = myCurSetting.SSID;
				}
				// The preset count must be in 1..6. Any other value, for example 0 or 9, becomes 3
				// in both the field and the current row.
				if (autoUpdateNumberOfFutureKeys < 1 || autoUpdateNumberOfFutureKeys > 6)
				{
					// something wrong
					MessageBox.Show("Value of number of future settings to preset is out of range, it is " +
						autoUpdateNumberOfFutureKeys.ToString() + ". Will set to 3. You can choose to " +
						"reset this later using \"Tools->Presetting\"", "Alert", MessageBoxButtons.OK);
					autoUpdateNumberOfFutureKeys = myCurSetting.NumberOfSettings = 3;
				}
				MessageBox.Show("The current setting for key updating is: \n \t" +
								(bAutoUpdateInFuture ? "Automatically " : "Not automatically ") + "update future settings. \n\t" +
								(bAutoGenerateSSID ? "Automatically generate a random SSID.\n\t" : "No change to SSID.\n\t")
								+ (bAutoUpdateInFuture ?
								("Automatically update settings in every " + autoUpdateIntervalInMinutes.ToString() +
								" minutes \n\tKeep " + autoUpdateNumberOfFutureKeys.ToString() + " forward settings\n") : "")
								, "Information", MessageBoxButtons.OK);
				// Finds the first queued setting whose SSID is neither the current one nor the one
				// seen on the APs. That row becomes the next pending switch, with missing key,
				// SSID, cipher and auth type filled in.
				int recordedCount = dsWlanSettings.DTWlanSetting.Count;
				int index = 0;
				{
					DateTime now = DateTime.Now;
					DateTime earlist = now.AddMinutes(5);// earlist time to updated configs
					while (index < recordedCount)
					{
						EncDec.DataSetWlanSettings.DTWlanSettingRow myWlanSetting =
							(EncDec.DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[index];
						string mySSID = myWlanSetting.SSID;
						// && binds tighter than ||, so a row is skipped when it matches the
						// non-empty current SSID, or when it matches the scanned SSID.
						if (checkedCoPassPhraseSSID.Length > 0 && mySSID == checkedCoPassPhraseSSID || mySSID == checkSsid)
						{
							// remove this one because it is adjacent to the current setting
							index++;
							continue;
						}
						if (myWlanSetting.Key == null || myWlanSetting.Key.Length == 0)
						{
							ppGenerator.CreateRandomPassword();
							myWlanSetting.Key = ppGenerator.PSK;
						}
						passPhraseSwitchKey = myWlanSetting.Key;


						if (myWlanSetting.SSID == null || myWlanSetting.SSID.Length == 0)
						{
							ppGenerator.CreateRandomSSID();
							myWlanSetting.SSID = ppGenerator.SSID;
						}
						passPhraseSwitchSSID = myWlanSetting.SSID;
						// A switch may be no sooner than five minutes from now. A row due at now+2
						// min is moved to now+5 min, and the row is updated as well.
						if (myWlanSetting.SwitchTime.CompareTo(earlist) < 0)
						{
							passPhraseSwitchTime = earlist;
							myWlanSetting.SwitchTime = earlist;
						}
						else
							passPhraseSwitchTime = myWlanSetting.SwitchTime;

						cipherModeToUseString = myWlanSetting.Cipher;
						if (cipherModeToUseString == null || cipherModeToUseString.Length == 0)
						{
							cipherModeToUseString = myWlanSetting.Cipher = "AESTKIP";
						}
						pskModeToUseString = myWlanSetting.AuthType;
						if (pskModeToUseString == null || pskModeToUseString.Length == 0)
						{
							pskModeToUseString = myWlanSetting.AuthType = "WPA2PSK";
						}
						pskModeToUse = PskCipherConverter.StrToPskMode(pskModeToUseString);
						cipherModeToUse = PskCipherConverter.StrToCipherMode(cipherModeToUseString);
						// The follow-up time is one interval later. With a switch at 10:05 and a
						// 60-minute interval, it is 11:05.
						passPhraseSwitchTimeFuture = passPhraseSwitchTime.AddMinutes(autoUpdateIntervalInMinutes);

						needToDoPresetting = true;

						// update the config data set for future comparison
						dsWlanSettings.DTWlanSetting.AcceptChanges();
						// break leaves index on the chosen row, so index equals the number of
						// skipped rows. If no row qualifies, index ends at recordedCount and every
						// row is removed below.
						break;
					}
				}

				// Always removes Rows[0], because each removal shifts the remaining rows forward.
				// After this loop the chosen row, if any, is row 0.
				while (index > 0)
				{
					EncDec.DataSetWlanSettings.DTWlanSettingRow r =
						(EncDec.DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[0];
					dsWlanSettings.DTWlanSetting.RemoveDTWlanSettingRow(r);
					dsWlanSettings.DTWlanSetting.AcceptChanges();
					index--;
				}

				int l = dsWlanSettings.DTWlanSetting.Count;
				// Starts at 1 because row 0 is the pending switch. Row i must be at least i
				// intervals from now. With a 60-minute interval, row 2 due in 90 minutes is moved
				// to passPhraseSwitchTime plus 120 minutes.
				for (int i = 1; l > i; i++)
				{
					EncDec.DataSetWlanSettings.DTWlanSettingRow myWlanSettings = (EncDec.DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[i];
					if ((myWlanSettings.SwitchTime - DateTime.Now).TotalMinutes <
						i * autoUpdateIntervalInMinutes)
					{
						myWlanSettings.SwitchTime = passPhraseSwitchTime.AddMinutes(i * autoUpdateIntervalInMinutes);
					}
					if (myWlanSettings.Key == null || myWlanSettings.Key.Length == 0)
					{
						ppGenerator.CreateRandomPassword();
						myWlanSettings.Key = ppGenerator.PSK;
					}
					if (myWlanSettings.SSID == null || myWlanSettings.SSID.Length == 0)
					{
						ppGenerator.CreateRandomSSID();
						myWlanSettings.SSID = ppGenerator.SSID;
					}
					if (myWlanSettings.AuthType == null || myWlanSettings.AuthType.Length == 0)
					{
						myWlanSettings.AuthType = "WPA2PSK";
					}
					if (myWlanSettings.Cipher == null || myWlanSettings.Cipher.Length == 0)
					{
						myWlanSettings.Cipher = "AESTKIP";
					}
					dsWlanSettings.DTWlanSetting.AcceptChanges();
				}

				// An empty queue with auto-update on is refilled with new random settings. Auth
				// type and cipher come from the scanned values or the defaults.
				if (l == 0 && bAutoUpdateInFuture)
				{
					DateTime now = DateTime.Now;
					DateTime earlist = now.AddMinutes(5);
					// generate a new config
					for (int i = 0; i < autoUpdateNumberOfFutureKeys; i++)
					{
						EncDec.DataSetWlanSettings.DTWlanSettingRow myWlanSettings = dsWlanSettings.DTWlanSetting.NewDTWlanSettingRow();
						ppGenerator.CreateRandomPassword();
						myWlanSettings.Key = ppGenerator.PSK;

						if (checkAuth == null || checkAuth.Length == 0)
						{
							checkAuth = "WPA2PSK";
						}
						myWlanSettings.AuthType = checkAuth;
						if (checkCipher == null || checkCipher.Length == 0)
						{
							checkCipher = "AESTKIP";
						}
						myWlanSettings.Cipher = checkCipher;
						if (bAutoGenerateSSID)
						{
							bool unique = false;
							while (!unique)
							{
								ppGenerator.CreateRandomSSID();
								string ssid = ppGenerator.SSID;//current ssid
								unique = isUniqueSSID(ssid);// is ssid unique
								myWlanSettings.SSID = ppGenerator.SSID;
							}
						}
						else if (string.IsNullOrEmpty(checkSsid))
						{
							ppGenerator.CreateRandomSSID();
							myWlanSettings.SSID = ppGenerator.SSID;
						}
						else
						{
							myWlanSettings.SSID = checkSsid;
						}


                        // Rows are spaced one interval apart from the earliest time. With 3 keys
                        // and 60 minutes they fall at now+5, now+65 and now+125 minutes.
                        myWlanSettings.SwitchTime = earlist.AddMinutes(autoUpdateIntervalInMinutes * i);
						// Every generated row gets the same fixed MacAddress string.
						myWlanSettings.MacAddress = "GG:HH:II:JJ:KK:LL";

						dsWlanSettings.DTWlanSetting.AddDTWlanSettingRow(myWlanSettings);
						dsWlanSettings.DTWlanSetting.AcceptChanges();
					}
					// The first generated row becomes the pending switch. Its time is pushed to
					// the earliest allowed time only if it has already passed.
					EncDec.DataSetWlanSettings.DTWlanSettingRow rr =
						(EncDec.DataSetWlanSettings.DTWlanSettingRow)dsWlanSettings.DTWlanSetting.Rows[0];
					passPhraseSwitchKey = rr.Key;
					passPhraseSwitchSSID = rr.SSID;
					if (rr.SwitchTime.CompareTo(DateTime.Now) < 0)
					{
						passPhraseSwitchTime = earlist;
						rr.SwitchTime = earlist;
					}
					else
					{
						passPhraseSwitchTime = rr.SwitchTime;
					}
					cipherModeToUseString = rr.Cipher;
					pskModeToUseString = rr.AuthType;
					cipherModeToUse = PskCipherConverter.StrToCipherMode(cipherModeToUseString);
					pskModeToUse = PskCipherConverter.StrToPskMode(pskModeToUseString);
					passPhraseSwitchTimeFuture = passPhraseSwitchTime.AddMinutes(autoUpdateIntervalInMinutes);
					needToDoPresetting = true;
					// One forward presetting is used up, and the count is kept at zero or above.
					existingForwardPreSettings--;
					if (existingForwardPreSettings < 0)
						existingForwardPreSettings = 0;
					if (existingForwardPreSettings < MINFORWARDSETTINGSTOKEEP)
					{
						//it is a new preseting when the settings are updated by the Wi-Fi Access Manager
						foreach (WirelessNetworks.DataSetClientInfo.DTAllowedClientsRow r in dsClients.DTAllowedClients)
						{
							r.KeyUpdated = false;
						}
						if (autoUpdateNumberOfFutureKeys > 0)
						{
							StringWriter myStringWriter = new StringWriter();
							dsWlanSettings.WriteXml(myStringWriter);
							futurePresetString = myStringWriter.ToString();
							myStringWriter.Close();
						}
						newPresettingAvailable = true;
						newPresettingCounts = 7;
					}
				}
			}
		}

		/// <summary>
		/// Opens the account dialog on the user/password table. AcceptChanges afterwards commits
		/// the dialog's edits across the whole client dataset.
		/// </summary>
		private void AccountsManage(object sender, EventArgs e)
		{
			WirelessNetworks.DataSetClientInfo.DTUserPasswordDataTable myDTUser = (WirelessNetworks.DataSetClientInfo.DTUserPasswordDataTable)(dsClients.DTUserPassword);
			AccountManage amgr = new AccountManage(ref myDTUser);
			amgr.ShowDialog();
			dsClients.AcceptChanges();
		}

	    private void WWCmacDisableFF(object sender, EventArgs e)
	    {
	        DisableMacF();
		}

		private void WWAbout(object sender, EventArgs e)
		{
		    MessageBox.Show(this, "Wi-Fi Access Manager is an application to generate strong encryption keys and \n" +
									"automatically update key settings. It also manages Wi-Fi network access by only \n" +
									"granting keys to authorized users. The application is designed for small-sized Wi-Fi Networks." +
									"\n Copyright©2008, 2009 Example Networks Corp.", "About Wi-Fi Access Manager");
		}

		/// <summary>
		/// Same pattern as AccountsManage, applied to the allowed-clients table.
		/// </summary>
		private void WWClientStatus(object sender, EventArgs e)
		{
			WirelessNetworks.DataSetClientInfo.DTAllowedClientsDataTable myDTClient = (WirelessNetworks.DataSetClientInfo.DTAllowedClientsDataTable)(dsClients.DTAllowedClients);
			ClientManage cmgr = new ClientManage(ref myDTClient);
			cmgr.ShowDialog();
			dsClients.AcceptChanges();
		}

		private void WWDataGridIgnore(object sender, EventArgs e)
		{
		}

		private void WWDataGridIgnore(object sender, DataGridViewCellEventArgs e)
		{
		}

		/// <summary>
		/// Data errors are only logged, and editing continues.
		/// </summary>
		private void WWDataGridIgnore(object sender, DataGridViewDataErrorEventArgs e)
		{
			m_log.Warn("DataGridView data error!");
		}

		private void WWGetLicense(object sender, EventArgs e)
		{
			// Process.Start hands the web address to the shell's default handler.
			Process garFormProcess = System.Diagnostics.Process.Start("http://www.vendor.example");
		}

		private void WW_resize(object sender, EventArgs e)
		{
			// Minimizing hides the form completely. WW_DoubleClick below shows it again and
			// restores the normal window state.
			if (WindowState == FormWindowState.Minimized)
			{
				Hide();
			}
		}

		private void WW_DoubleClick(Object sender, EventArgs e)
		{
			Show();
			WindowState = FormWindowState.Normal;
		}

		/// <summary>
		/// Exports the wireless profile as tag text: plain for all users, or encrypted with the
		/// selected user's password.
		/// </summary>
		private void WWExportSettings(object sender, EventArgs e)
		{
			// get a file name to save
			WirelessNetworks.DataSetClientInfo.DTUserPasswordDataTable myDTUser = (WirelessNetworks.DataSetClientInfo.DTUserPasswordDataTable)(dsClients.DTUserPassword);
			ExportWlanSetting wlanSetting = new ExportWlanSetting(ref myDTUser);
			wlanSetting.ShowDialog(this);
			if (wlanSetting.Canceled)
				return;

			string saveFileName = wlanSetting.SaveFileName;
			bool forAllUser = wlanSetting.ForAllUser;
			string selectedUserName = string.Empty;
			if (!forAllUser)
				selectedUserName = wlanSetting.SelectedUserName;
			SSIDProfile myProfile=null;
			DateTime nextTime =GetNextSwitchTime();
			TimeSpan diff = nextTime - DateTime.Now;
			// If the next switch is less than 29 seconds away, the next profile is exported so the
			// file does not go stale at once. Otherwise, or when no next profile exists, the
			// current one is used.
			if (diff.TotalSeconds < 29)
			{
				myProfile = GetNextProfile();
			}
			if (myProfile == null)
			{
				myProfile = GetCurrentProfile();
			}
			if (myProfile == null)
			{
				throw new Exception("Could not get the current profile! Get a null value!");
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<SSID>" + myProfile.SSID + "</SSID>");
			sb.Append("<AUTHTYPE>" + WZCAuthenticationTypeString.AuthenticationTypeString[(int)myProfile.AuthType]
				+ "</AUTHTYPE>");
			sb.Append("<CIPHER>" + WZCEncryptionTypeString.EncryptionTypeInString[(int)myProfile.EncType] + "</CIPHER>");
			// The key tag is written only for the three PSK authentication types and only when a
			// key is present.
			if (myProfile.AuthType == AuthenticationType.WPAPSK ||
				myProfile.AuthType == AuthenticationType.WPA2PSK ||
				myProfile.AuthType == AuthenticationType.WPAPSKorWPA2PSK)
			{
				if (myProfile.WPA_PSK_Key != null && myProfile.WPA_PSK_Key.PSKKey != null)
				{
					sb.Append("<KEY>" + myProfile.WPA_PSK_Key.PSKKey + "</KEY>");
				}
			}
			string resultString = sb.ToString();

			// A plain file is also written when no user name was returned. Any existing file is
			// deleted before writing.
			if (forAllUser || selectedUserName.Length == 0)
			{
				//just save this as plain-text
				if (File.Exists(saveFileName))
				{
					File.Delete(saveFileName);
				}
				File.WriteAllText(saveFileName, resultString);
			}
			else
			{
				//save this as a encrypted file to this user named file.
				string userPassword = string.Empty;
				foreach (WirelessNetworks.DataSetClientInfo.DTUserPasswordRow r in dsClients.DTUserPassword)
				{
					// Finds the first row with an exactly matching user name, using a
					// culture-sensitive comparison.
					if (r.Username.CompareTo(selectedUserName) == 0)
					{
						userPassword = r.Password;
						break;
					}
				}
				// A user with no match, or with an empty stored password, leads to the exception.
				if (userPassword == string.Empty)
				{
					throw new WWizardException("No matching user password pair in the dataset!");
				}
				else
				{
					// encrypt the string with the User-Password pair
					string encodeString = EncDec.EncDec.Encrypt(resultString, userPassword, "SALT_PLACEHOLDER", "SHA1", 1, "1234567890abcdef", 256);
					// save as a file
					if (File.Exists(saveFileName))
					{
						File.Delete(saveFileName);
					}
					// The file holds the string returned by EncDec.Encrypt for that user's
					// password, not the tag text.
					File.WriteAllText(saveFileName, encodeString);
				}
			}
		}

        /// <summary>
        /// Raised when the export cannot find a password for the chosen user.
        /// </summary>
        private class WWizardException : ApplicationException
		{
			public WWizardException(string str) : base(str)
			{
			}
		}
	}

    /// <summary>
    /// Carries one setting change: key, SSID, switch time and the PSK and cipher modes. ssid starts
    /// as an empty string, not null.
    /// </summary>
    public class UpdateSettingInfo
	{
		public string pskKey;
		public string ssid=string.Empty;
		public DateTime switchTime;
		public PSKMode pskModeToUse;
		public CipherMode cipherToUse;
		public UpdateSettingInfo()
		{
		}
	}

    /// <summary>
    /// Plain set of boolean flags. Every flag is false after construction.
    /// </summary>
    public class MenuState
	{
		public bool qssid, qchannel, qencryption, qauthentication, qssidBroadcast;
		public bool q8021x, qradioPower, qradius;
		public bool qmacfilter, qdeviceAccess, qdeviceSpecifc, qvlan;
		public bool cssid, cchannel, cencryption, cauthentication, cssidBroadcast;
		public bool c8021x, cradioPower, cradius;
		public bool cMacSetting, cfilterType, caddToList, cdropFromList, cvlan;
		public bool basicSettings, copyProfile, pasteProfile, loadProfile;
		public bool newNet, newWirelessNode, newSsid, removeSsid, removeWirelessNode, removeNetwork;

		public MenuState()
		{
		}
	}

    /// <summary>
    /// Holds an AP's name, address, login and class name. Each string starts as empty, so none is
    /// null after construction.
    /// </summary>
    public class APInfo
	{
		public string apName;
		public string apIpAddress;
		public string apUserName;
		public string apPassword;
		public string apClassName;

        public APInfo()
		{
			apClassName = String.Empty;
			apName = string.Empty;
			apUserName = string.Empty;
			apPassword = string.Empty;
			apIpAddress = string.Empty;
		}
	}
	#endregion
}
