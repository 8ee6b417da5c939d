/*
 * Drives a single wireless access point through its web administration pages. Reads fetch an HTML
 * page with the stored credential, cut the wanted value out with string searches and regular
 * expressions into a private field, and return that field. The SSID, channel, broadcast and power
 * setters read first, post only when the value differs, wait, read again and throw
 * CDeviceCfgException on a mismatch. Every post follows one pattern: build an HttpWebRequest, call
 * PreparePost, set the shared postString, start BeginGetRequestStream with generic_Callback, block
 * on the shared allDone event, then Reset it and Abort the request. Because postString and allDone
 * are shared fields, posts rely on running one at a time.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WirelessNetworks
{
	/// <summary>
	/// This class supports Netgear WPN824v3. 
	/// </summary>
	public class NetgearWPN824 : CNetworkDeviceExclusive , IAccessPoint , IApBss, IRadio,
		IMacFilter, IAssociation, ISetByWireless, IDhcpServer
	{
		// Members of the interface IAccessPoint
		public string[] SupportedChannels
		{
			// Returns the array field itself, not a copy, so a caller that writes to an element
			// changes the list for every later caller.
			get {	return mySupportedChannels;	}
		}

		public int Frequency
		{
			// Re-reads info.html on every call. GetChannelNumber updates frequency only for a
			// non-zero channel, so while the device reports channel 0 the last stored frequency is
			// returned, which is 0 if none was ever stored.
			get
			{
				// The same three-way gate opens most members here: Closed means the device was
				// never opened, OnLine and OffLine mean the web pages are not reachable, and any
				// other status, such as HttpAccessible set by CheckDeviceHttpAccess, lets the page
				// be read.
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Frequency not updated: Device not accessible.");
				}
					
				else
				{
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/info.html");
					GetChannelNumber(str);

					return frequency;
				}
			}

			set
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Frequency can not be set: Device not accessible.");
				}
					
				else
				{
					// Converts the frequency to a channel and hands it to the ChannelNumber
					// setter, which does the compare, post and verify. The label list in
					// mySupportedChannels pairs, for example, 2437 MHz with channel 6.
					int channel = ChannelFrequencyConverter.FreqToChannelNumber(value);
					this.ChannelNumber = channel;
				}
			}
		}

		public int ChannelNumber
		{
			get
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");
				}
					
				else
				{
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/info.html");
					GetChannelNumber(str);

					return channelNumber;
				}
			}

			set
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Channel can not be set: Device not accessible.");
				}
					
				else
				{
					// Reading first means no post is sent, and none of the 10 second waits happen,
					// when the device is already on the requested channel.
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/info.html");
					GetChannelNumber(str);

					if (this.channelNumber != value)
						SetChannel(value);
					else
						return;

					// SetChannel ignores whether the post was taken, so this second read is the
					// only check that the change happened. A device left on automatic selection
					// reads back as 0 and fails this comparison for any non-zero value.
					str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/info.html");
					GetChannelNumber(str);

					if (this.channelNumber != value)
						throw new CDeviceCfgException("Could not set channel to " + value + ", " +
							"the current channel is " + this.channelNumber.ToString());
				}
			}
		}

		public EncryptionType EncryptionState
		{
			get
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Encryption State: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Encryption State not updated: Device not accessible.");
				}
					
				else
				{
					// GetSecuritySettings leaves both security fields unchanged when the sectype
					// marker is missing or its number is outside 1 to 5, so the value from the
					// previous read is returned in that case.
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/wlan.html");
					GetSecuritySettings(str);

					return encryptionState;
				}
			}
		}

		public AuthenticationType AuthType
		{
			get
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Authentication State: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Authentication State not updated: Device not accessible.");
				}
					
				else
				{
					// Authentication and encryption both come from the same sectype number on
					// wlan.html, so this getter and EncryptionState always agree after a read.
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/wlan.html");
					GetSecuritySettings(str);

					return authenticationState;
				}
			}
		}

		public WEPKey WepKeyValue
		{
			get
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to wep keys: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Wep keys not updated: Device not accessible.");
				}
					
				else
				{
					// Returns the cached field without reading any page.
					return wepKey;
				}
			
			}
		}

		public WPAPSKKey WpaPskKeyValue
		{
			get
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to WPA PSK keys: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("WPA PSK keys not updated: Device not accessible.");
				}
					
				else
				{
					return null;
				}
			
			}
		}

		public string SSID
		{
			get
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");
				}
					
				else
				{
					// GetSSID throws CDeviceCfgException when the ssid script variable is not on
					// the page, so a successful return is always freshly parsed.
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/info.html");
					GetSSID(str);

					return ssid;
				}
			}

			set
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("SSID can not be set: Device not accessible.");
				}
					
				else
				{
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/info.html");
					GetSSID(str);

					// The comparison is exact and case-sensitive; an SSID that differs only in
					// letter case is posted again.
					if (!ssid.Equals(value))
						SetSSID(value);
					else
						return;

					// SetSSID already stores the requested name in the ssid field, so this re-read
					// after a further 10 seconds is what replaces it with the device's real value
					// before the check below.
					Thread.Sleep(10000);

					str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/info.html");
					GetSSID(str);

					if (!ssid.Equals(value))
						throw new CDeviceCfgException("Could not set SSID to " + value + ", " +
							"the current SSID is " + this.ssid);
				}
			}
		}

		public bool IsSSIDBroadcasting
		{
			get
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");
				}
					
				else
				{
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/wladv.html");
					GetSSIDBroadcasting(str);

					return ssidBroadcasting;
				}
			}

			set
			{
				if (status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
				}

				else if (status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Wireless SSID broadcasting status can not be set: Device not accessible.");
				}
					
				else
				{
					// Power status is read as well because SetSSIDBroadcastingStatus posts the
					// radio state along with the broadcast flag, and it must send back the state
					// it found.
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/wladv.html");
					GetSSIDBroadcasting(str);
					GetPowerStatus(str);

					// The post inverts the cached broadcast flag, which equals value only because
					// this branch runs when the two differ.
					if (!ssidBroadcasting.Equals(value))
						SetSSIDBroadcastingStatus(value);
					else
						return;

					Thread.Sleep(10000);

					str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/wladv.html");
					GetSSIDBroadcasting(str);

					if (!ssidBroadcasting.Equals(value))
						throw new CDeviceCfgException("Could not set SSID broadcasting status to " + value.ToString() + ", " +
							"the current SSID broadcasting status is " + ssidBroadcasting.ToString());
				}
			}
		}

		public bool Is8021XEnabled
		{
			// Always false; the device page is not read.
			get { return false; }
		}

		// Members of the interface ISetByWireless
		private string ssid;
		/// <summary>
		/// newSSID, newPskMode and newCipherMode carry the requested values from SetWpaPskSSID or
		/// SetSSID into the posting methods, which read them rather than taking parameters.
		/// </summary>
		private string newSSID;
		private PSKMode newPskMode;
		private CipherMode newCipherMode;
		public string processName;
		/// <summary>
		/// Body written by generic_Callback for whichever post is in flight; each posting method
		/// assigns it before BeginGetRequestStream, and the callback reads it only when the request
		/// stream is ready.
		/// </summary>
		private string postString;

		public bool CanSwitchOnOffWirelessPower
		{
			// Each capability getter returns a field that starts true and is not changed anywhere
			// in this class.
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


		// if the current Ap supports setting the NavSsid separately from the 
		// PSK, return true else return false.
		public bool SetSSIDandPSKSeparately
		{
			// False because SetPSK always sends wlan_ssid in the same post as the passphrase.
			get { return false; }
		}

		public bool SetWpaPskWithSSID(string ssid, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
		{
			return this.SetWpaPskSSID(ssid, psk, psk_mode, cipher);
		}

		public bool SetWpaPsk(WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
		{
			// Reads the SSID first, so the current network name is sent along with the new key.
			return SetWpaPskSSID(SSID, psk, psk_mode, cipher);
		}

		/// <summary>
		/// Stores the requested values in fields for SetPSK, posts them, waits, and then reads back
		/// the security mode and the SSID. It returns false rather than throwing when the device did
		/// not take the post or either one differs.
		/// </summary>
		private bool SetWpaPskSSID(string ssid, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
		{
			// A null ssid makes Uri.EscapeDataString throw ArgumentNullException inside SetPSK
			// before anything is sent.
			newPskKey = psk;
			newCipherMode = cipher;
			newPskMode = psk_mode;
			newSSID = ssid;

			if(!SetPSK())
				return false;

			// This wait comes on top of the 10 seconds SetPSK already waited, so a successful call
			// takes more than 20 seconds.
			System.Threading.Thread.Sleep(10000);

			string content = GetMyContent("http://" + ipAddress + "/cgi-bin/wlan.html");
			GetSecuritySettings(content);

			// Compares the display strings of the parsed authentication type and the requested PSK
			// mode, each looked up by enum value in its converter table; the call fails unless the
			// two tables give the same text for matching modes.
			if(AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authenticationState].CompareTo(
				PSKModeStringConverter.PSKModeString[(int)psk_mode]) != 0)
				return false;

			// The SSID is checked on info.html, while the security mode was checked on wlan.html.
			content = GetMyContent("http://" + ipAddress + "/cgi-bin/info.html");
			GetSSID(content);

			if(this.ssid.CompareTo(ssid) != 0)
				return false;

			return true;
		}

		private bool SetPSK()
		{
			HttpWebRequest myHttpWebRequest2;
			string sec_type = string.Empty;
			string wpaPress = "0";
			string wep_press = "0";
			string wpa2_press = "0";
			// Posts go to setobject.cgi with the form page's path as the query, and the Referer
			// names the same page.
			string url = "http://"+ipAddress+"/cgi-bin/setobject.cgi?/cgi-bin/wlan.html";
			myHttpWebRequest2=(HttpWebRequest)WebRequest.Create(url);
			myHttpWebRequest2.Referer = "http://"+ipAddress+"/cgi-bin/wlan.html";
			myHttpWebRequest2.Method="POST";
			// PreparePost fetches info.html and sleeps a second before the body is sent; see its
			// own comment.
			PreparePost();
			myHttpWebRequest2.Credentials = netCredential;
			myHttpWebRequest2.ContentType = "application/x-www-form-urlencoded";
			RequestState myRequestState2= new RequestState();
			myRequestState2.request = myHttpWebRequest2;

			// Maps the cipher to the device's security type number and press flag: AES gives 4
			// with the WPA2 flag, TKIP gives 3 with the WPA1 flag, and AES with TKIP gives 5 with
			// the wpas flag. These are the same numbers GetSecuritySettings decodes. Any other
			// cipher leaves sec_type empty and every flag "0".
			if (newCipherMode == CipherMode.AES)
			{
				sec_type = "4"; 
				wpa2_press = "1";
			}
			else if (newCipherMode == CipherMode.TKIP)
			{
				sec_type = "3"; 
				wpaPress = "1";
			}

			else if (newCipherMode == CipherMode.AESandTKIP)
			{
				sec_type = "5";
				wep_press = "1";
			}


			processName = "Netgear WPN824 set WPA PSK";
			// The SSID and passphrase are URL-encoded. sec_wpaphrase_len is
			// the passphrase's character count; for example, a 12-character phrase sends 12.
			postString = "submit_flag=wlan&generate_flag=&old_length=&sec_wpaphrase_len=" + 
				newPskKey.PSKKey.Length + 
				"&hidden_sec_type=" + sec_type +
				"&wep_press_flag=&wpa1_press_flag=" + wpaPress +
				"&wpa2_press_flag="+ wpa2_press +"&wpas_press_flag="+ wep_press +
				"&wlan_ssid="+ Uri.EscapeDataString(newSSID) + "&wlan_mode=3&sec_type="+ sec_type +
				"&sec_wpaphrase="+ Uri.EscapeDataString(newPskKey.PSKKey);

			// generic_Callback runs on a thread-pool thread, writes postString and always sets
			// allDone, so WaitOne below has no timeout yet still returns.
			myHttpWebRequest2.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState2);
			allDone.WaitOne();
			// allDone is a ManualResetEvent and stays signalled until reset; without Reset the
			// next post's WaitOne would return at once.
			allDone.Reset();
			myHttpWebRequest2.Abort();

			Thread.Sleep(10000);
			// The response is non-null only when the callback wrote the body and got an answer
			// without a WebException. After 15 retries it may still hold a status other than OK or
			// Found.
			return myRequestState2.response != null;
		}

		// The functions here are specific to Netgear WPN824v3
		public WirelessBand BandInUse
		{
			// Always the 2.4 GHz band: the field is set at construction and not changed.
			get { return band; }
		}

		// Members of the class NetgearWPN824
		
		private const int MAXMACADDRESSES = 32;
		/// <summary>
		/// Capacity used when GetMACFilteringInfo has to recreate macList; it matches the 24 rule
		/// slots that GetMACList reads and UpdateMACForwardListOnDevice posts.
		/// </summary>
		private int MAXNUMBEROFADDRESSES = 24;
		private WirelessBand band = WirelessBand.Band2GHz;
		int[] macTable = new int[MAXMACADDRESSES];
		string[] macAddressTable = new string[MAXMACADDRESSES];

		//member variables of interface ISetByWireless
		private bool canDoMACFilterBlock = true;
		private bool canDoMACFilterForward = true;
		private bool canDoWirelessPowerSwitch = true;
		private PowerStatus wirelessPowerStatus = PowerStatus.Unknown;
		private bool canDoSSIDHiding = true;
		private bool canDo8021xReauthentication = true;
		private bool canDoRadiusSettings = true;
		private bool canDoWPA = true;
		/// <summary>
		/// Shared local list of filter addresses. Reads clear and refill it, and the add and drop
		/// methods edit it; it is sent to the device only by UpdateMacFilterForwarding.
		/// </summary>
		private MACList macList = new MACList(24); 
		/// <summary>
		/// Stamped by PreparePost before each post.
		/// </summary>
		private DateTime lastLoginTime = DateTime.MinValue;

		private double LOGINEXPIRETIMEPERIODINSECONDS = 60;
		private EncryptionType encryptionState;
		private int frequency;
		private int channelNumber;
		private int newChannel;
		WEPKey wepKey;
		private WPAPSKKey wpaPskKey;
		private WPAPSKKey newPskKey;
		private bool useMACFiltering;
		private bool useMACFilterForwarding;
		private bool ssidBroadcasting;
		private bool use8021x;
		private bool useChannelAutoSelect;
		private AuthenticationType authenticationState;
		private ArrayList mySSIDs;
		private ArrayList myRadios;
		private ArrayList myRadiusServers;
		private ArrayList myAssociatedStas;
		private ArrayList myDhcpClients;
		/// <summary>
		/// Index 0 is automatic selection and index n is channel n, for channels 1 to 11.
		/// </summary>
		private string[] mySupportedChannels = { "auto", "Channel 1 (2412 MHz)", 
				 "Channel 2 (2417 MHz)" , "Channel 3 (2422 MHz)" , "Channel 4 (2427 MHz)",
				 "Channel 5 (2432 MHz)" , "Channel 6 (2437 MHz)" , "Channel 7 (2442 MHz)",
				 "Channel 8 (2447 MHz)" , "Channel 9 (2452 MHz)" , "Channel 10 (2457 MHz)",
				 "Channel 11 (2462 MHz)" };
		/// <summary>
		/// Set by GetDHCPSettings: true only when the DHCP cell reads exactly "ON".
		/// </summary>
		private bool bUseDhcp;

		public NetgearWPN824(string ip, string user, string pass) : base(ip)
		{
			username = user;
			password = pass;

			vendorName = "Netgear";
			modelName = "WPN824v3";

			// AuthenticationManager is static, so this swaps the Basic module for the whole
			// process, and each new instance unregisters and registers it again.
			CustomBasic myAuth = new CustomBasic();
			AuthenticationManager.Unregister("Basic");
			AuthenticationManager.Register(myAuth);

			netCredential = new NetworkCredential(username, password);
			// Starts unsignalled so the first WaitOne blocks until generic_Callback sets it.
			allDone = new ManualResetEvent(false);
			// Timeout of 30,000 ms.
			defaultTimeout = 30000;

			mySSIDs = new ArrayList();
			myRadios = new ArrayList();

			// The object serves as its own only BSS and only radio, so each list holds exactly
			// this one entry.
			mySSIDs.Add(this);
			myRadios.Add(this);

			myRadiusServers = new ArrayList();
			myAssociatedStas = new ArrayList();

		}


		public string GetMyContent(string url)
		{
			// Every page read in this class goes through here with the credential built in the
			// constructor.
			return GetContentNoPreAuth(url, netCredential);
		}

		
		/// <summary>
		/// The information needed is: deviceType, hardwareVersion, firmwareVersion.
		/// Check from the first page and that is about it.
		/// </summary>
		public override void CheckDeviceHttpAccess()
		{
			// PreparePost also calls this before each post, so every post re-reads info.html.
			string res = GetMyContent("http://" + ipAddress + "/cgi-bin/info.html");
			
			int i = res.IndexOf("WPN824v3");

			// Status is raised to HttpAccessible only when the model string is found past index 0.
			// Otherwise it is left as it was, so this check never lowers the status.
			if(i > 0)
			{
				status = NetworkDeviceStatus.HttpAccessible;
			}
		}

		private void GetFirmwareInfo()
		{
			bool done = false;
			string myContent = GetMyContent("http://"+ipAddress+"/cgi-bin/info.html");
			int start = 0;
			int end = myContent.Length;
			int len = end - start;
			// The loop runs once either way, since both branches set done.
			while(!done)
			{
				int i = myContent.IndexOf("Firmware Version", start, len);
				if(i > -1)
				{
					status = NetworkDeviceStatus.HttpAccessible;
					done = true;

					// Takes the 70 characters after the label; Substring throws
					// ArgumentOutOfRangeException if fewer remain. The regex then captures cell
					// text starting with V, a digit and a dot.
					string substr1 = myContent.Substring(i + "Firmware Version".Length, 70);

					Regex reg1 = new Regex(@".*<td nowrap>(V\d\..*)</td>.*");
					Match match1 = reg1.Match(substr1);

					if(match1.Success)
					{
						firmwareVersion = match1.Groups[1].Captures[0].Value;
					}
				}
				else
				{
					done = true;
				}
			}
		}

		private void GetDHCPSettings(string str)
		{
			int start = 0;
			int end = str.Length;
			int len = end - start;

			int it = str.IndexOf("'landhcp'", start, len);
			if(it > -1)
			{
				// Takes 50 characters after the marker, so the cell must close inside that window.
				// Substring throws if fewer than 50 characters follow.
				string substr = str.Substring(it + "'landhcp'".Length, 50);
				Regex reg1 = new Regex(@".*<td nowrap>(.*)</td>.*");

				Match match = reg1.Match(substr);
				if(match.Success)
				{
					string settingStr = match.Groups[1].Captures[0].Value;
					// Only the exact text "ON" counts; any other cell text, including "on", means
					// the server is off.
					if(settingStr.CompareTo("ON") ==0 )
					{
						bUseDhcp = true;
					}
					else
					{
						bUseDhcp = false;
					}
				}
				else
				{
					throw new System.Exception("Error parsing for DHCP server setting information, no DHCP information!");
				}
			}
			else
			{
				throw new System.Exception("Error parsing for DHCP server setting information, no such variable found!");
			}
		}

		public override void GetDeviceInfo()
		{
			// Only firmware is refreshed here; the wireless and filter values are refreshed by
			// their own getters or GetWirelessParameters.
			GetFirmwareInfo();
		}

		public ArrayList RadiosUsed
		{
			get { return myRadios; }
		}

		public RadioTypes TypeOfRadio
		{
			get { return RadioTypes.GRadio;}
			set{} // no way this device set its radio type, it is fixed
		}

		public ArrayList AllSsids
		{
			get { return mySSIDs; }
		}

		public ArrayList AllRadios
		{
			get { return myRadios; }
		}

		public bool IsUsingMACFiltering
		{
			get 
			{
				if(status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}

				else if(status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
					
				else
				{
					// GetMACFilteringInfo clears macList before reading, so local additions from
					// AddMacFilterForwardToList that were not yet posted are lost when this runs.
					GetMACFilteringInfo();
					
					return useMACFiltering;
				}
			}
		}

		public bool IsUsingMACFilterForwarding
		{
			get 
			{
				if(status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}

				else if(status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
					
				else
				{
					GetMACFilteringInfo();
					
					return useMACFilterForwarding;
				}
			}
		}

		// The functions here are remnants of D-link DIR655's.
		public void DisableMacFForwarding()
		{
			HttpWebRequest myHttpWebRequest2;
			myHttpWebRequest2=(HttpWebRequest)WebRequest.Create("http://"+ipAddress+"/Advanced/MAC_Address_Filter.shtml");

			myHttpWebRequest2.Referer = "http://"+ipAddress+"/Advanced/MAC_Address_Filter.shtml";
			myHttpWebRequest2.Method="POST";
			PreparePost();
			myHttpWebRequest2.Credentials = netCredential;
			myHttpWebRequest2.ContentType = "application/x-www-form-urlencoded";
			RequestState myRequestState2= new RequestState();
			myRequestState2.request = myHttpWebRequest2;

			processName = "D-link DIR655 disable MAC filtering";
			// Sends filtering disabled with mode 0. A post the device did not take throws before
			// the 10 second wait.
			postString ="config.mac_filter_enabled=false&config.mac_allow_deny=0&mode=0"; 

			myHttpWebRequest2.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState2);
			allDone.WaitOne();
			allDone.Reset();
			myHttpWebRequest2.Abort();
			if(myRequestState2.response == null)
				throw new CDeviceCfgException("Could not disable MAC filtering: the device did not take the post");

			Thread.Sleep(10000);
			
		}

		public MACList BlockList
		{
			get
			{
				if(status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}

				else if(status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
					
				else
				{
					// Uses the forwarding flag from the last read without reading the page again,
					// and returns the shared list object rather than a copy.
					if(useMACFilterForwarding == true)
						return null;

					return this.macList; 
				}
			}
		}

		public MACList ForwardList
		{
			get
			{
				if(status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}

				else if(status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
					
				else
				{
					// Re-reads first: null only when filtering is on in deny mode. With filtering
					// off the list was cleared and not refilled, so an empty list is returned.
					GetMACFilteringInfo();

					if(useMACFilterForwarding == false && this.useMACFiltering == true)
						return null;

					return this.macList; 
				}
			}
		}

		public bool IsDhcpServerOn
		{
			get 
			{
				if(status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to DHCP server settings: Device not opened.");
				}

				else if(status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("DHCP server settings not updated: Device not accessible.");
				}
					
				else
				{
					// The DHCP cell is taken from info.html, the same page used for the SSID and
					// channel.
					string res = GetMyContent("http://"+ipAddress+"/cgi-bin/info.html");
					
					GetDHCPSettings(res);
						
					return bUseDhcp;				
				}
			}

			set
			{
			}
		}

		private void PreparePost()
		{
			// CheckDeviceHttpAccess performs a GET of info.html, which also refreshes the session,
			// then the thread sleeps one second before the post body is sent.
			CheckDeviceHttpAccess();

			lastLoginTime = DateTime.Now;
			
			Thread.Sleep(1000);
		}

		public void GetWirelessParameters()
		{
			if(status == NetworkDeviceStatus.Closed)
			{
				throw new CDeviceInvalidAccessException("Invalid access to get wireless parameters: Device not opened.");
			}

			else if(status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
			{
				throw new CDeviceWebAccessException("wireless parameters not updated: Device not accessible.");
			}
					
			else
			{
				// Reads wlan.html for the SSID, channel and security, then the filter page, which
				// also clears and rebuilds macList.
				GetWireless11gPage();

				GetMACFilteringInfo();
			}
		}

		private void GetWireless11gPage()
		{
			string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/wlan.html");

			// gather information
			GetSSID(str);
			// GetSSID throws when its marker is missing, so the channel and security parses are
			// skipped in that case.
			GetChannelNumber(str);
			GetSecuritySettings(str);	
		}

		private void GetSSID(string str)
		{
			int start = 0;
			int end = str.Length;
			bool bessid = false;

			string ssidnote = "var ssid=\"";
			int ssidnotelen = ssidnote.Length;
			// Only a match past index 0 counts. For a page holding var ssid="lab"; the text
			// between the marker and the next "; is "lab". An empty name, var ssid="";, gives an
			// empty string and still counts as found.
			int iSsid = str.IndexOf(ssidnote, start, end-start);
			if(iSsid > 0)
			{
				int jSsid = str.IndexOf("\";", iSsid+ssidnotelen);
				if(jSsid > iSsid)
				{
					ssid = str.Substring(iSsid + ssidnotelen, jSsid-iSsid-ssidnotelen);
					bessid = true;
				}
			}

			if(!bessid)
			{
				throw new CDeviceCfgException("problem in searching for wireless ESSID");
			}
		}

		private void GetSSIDBroadcasting(string str)
		{
			int start = 0;
			int end = str.Length;

			string getBroadcasting = "form.endis_ssid_broadcast.checked = true;";

			int i = str.IndexOf(getBroadcasting);
			if(i > 0)
			{
				// check the previous 20 characters for the hide or not
				string sstem = str.Substring(i-20, 20);
				// The broadcast flag is off only when the 20 characters before the checkbox line
				// contain the condition if('0'=='1'); any other text there means broadcasting is
				// on.
				if(sstem.IndexOf("if('0'=='1')") > -1)
				{
					ssidBroadcasting = false;
				}
				else
				{
					ssidBroadcasting = true;
				}
			}
			else
			{
				throw new CDeviceCfgException("searching in finding ssid broadcasting, did not find matching");
			}
		}

		private void GetChannelNumber(string str)
		{
			int start = 0;
			int end = str.Length;

			string ideciphergetchannel= "<b>Channel</b>";
			int ideciphergetchannellen = ideciphergetchannel.Length;
			int i = str.IndexOf(ideciphergetchannel, start, end);
			
			// get first, channel number
			if(i > 0)
			{
				// Takes the 40 characters after the label; Substring throws if fewer remain, and
				// the cell must close inside that window.
				string ssstr = str.Substring(i + ideciphergetchannellen, 40);

				Regex regsecmode = new Regex(@".*<td nowrap>(.*)</td>.*");
				Match matchsecmode = regsecmode.Match(ssstr);

				if(matchsecmode.Success)
				{
					Capture c1 = matchsecmode.Groups[1].Captures[0];
					string retSt = c1.Value;

					// An empty cell means automatic selection and is stored as 0. Any non-empty
					// text goes to int.Parse, which throws FormatException when it is not a
					// number.
					if(retSt.Length > 0)
					{
						this.channelNumber = int.Parse(retSt);
					}
					else
					{
						this.channelNumber = 0;
					}
				}
				else 
				{
					throw new CDeviceCfgException("wrong searching pattern in finding channel number");
				}
			}
			else
			{
				// Shows a modal message box, which blocks the calling thread until dismissed, and
				// returns without changing channelNumber or frequency, so callers get the previous
				// values.
				MessageBox.Show("Did not find auto channel setting information on Linksys WRT310N!", "Alert", 
					MessageBoxButtons.OK);
				return;
			}

			if(this.channelNumber != 0)
			{
				this.frequency = ChannelFrequencyConverter.ChannelToFreqMHz(this.channelNumber);
			} 
			else
			{
				this.useChannelAutoSelect = true;
			}

		}

		private void GetSecuritySettings(string str)
		{
			// The content of wlan.html
			int start = 0;
			int end = str.Length;
			int len = end - start;
			string val = String.Empty;

			// Initialization of use 8021x status: definitely not used
			this.use8021x = false;

			// get first, authentication status:
			string secmodenote = "var sectype='";
			int secmodenotelen = secmodenote.Length;
			// Only a match past index 0 counts; with no marker both security fields keep their
			// previous values.
			int iseciphermode = str.IndexOf(secmodenote, start, len);
			
			if(iseciphermode > 0)
			{
				// The closing quote is searched for only within the next 6 characters, so a longer
				// value leaves the fields unchanged. The search throws ArgumentOutOfRangeException
				// when fewer than 6 characters follow.
				int iseciphermodeend = str.IndexOf("'", iseciphermode + secmodenotelen, 6);
				if(iseciphermodeend > iseciphermode)
				{
					val = str.Substring(iseciphermode + secmodenotelen,
						iseciphermodeend-iseciphermode-secmodenotelen);
					// An empty value, sectype='', reaches int.Parse as "" and throws
					// FormatException. For sectype='4' the value is 4, which selects WPA2 PSK with
					// AES CCMP below.
					int iaddseciphermode = int.Parse(val);

					if(iaddseciphermode == 1)
					{
						this.authenticationState = AuthenticationType.OpenSystem;
						this.encryptionState = EncryptionType.NoEncryption;
					}

					else if(iaddseciphermode == 2)
					{
						this.authenticationState = AuthenticationType.OpenSystem;
						this.encryptionState = EncryptionType.WEP40or128;
					}

					else if(iaddseciphermode == 3)
					{
						this.authenticationState = AuthenticationType.WPAPSK;
						this.encryptionState = EncryptionType.TKIPOnly;
					}

					else if(iaddseciphermode == 4)
					{
						this.authenticationState = AuthenticationType.WPA2PSK;
						this.encryptionState = EncryptionType.AESCCMP;
					}
					
					else if(iaddseciphermode == 5)
					{
						this.authenticationState = AuthenticationType.WPAPSKorWPA2PSK;
						this.encryptionState = EncryptionType.TKIPOrAESCCMP;
					}
				}			// end of if block: secmodes
			}			// end of if block: find sectype
		}

		private void GetPskInfo(string str)
		{
		}

		private void GetMACFilteringInfo()
		{
			// The list is cleared before the page is read, so a read that throws leaves it empty.
			if( macList == null )
			{
				macList = new MACList(this.MAXNUMBEROFADDRESSES);
			}
			else
			{
				macList.Clear();
			}

			string mystring = GetMyContent("http://" + ipAddress + "/sdfads.asp");

			this.GetMACFilterStatus(mystring);

			// Addresses are read only when filtering is on; with filtering off the list stays
			// empty.
			if(useMACFiltering == true)
			{
				this.GetMACList(mystring);
			}
		}


		private void GetMACFilterStatus(string str)
		{
			int start = 0;
			int end = str.Length;
			int len = end - start;

			int indexIndicator = str.IndexOf("id=\"mac_filter_enabled\"", start, len);

			if(indexIndicator > -1 )
			{
				// MAC filter not enabled:
				int i1 = str.IndexOf("value=\"false\"", indexIndicator, 100);
				if( i1 > indexIndicator )
				{
					this.useMACFiltering = false;
					this.useMACFilterForwarding = false;
					return;
				}
				else
				{
					i1 = str.IndexOf("value=\"true\"", indexIndicator, 100);
					if(i1 > indexIndicator)
					{
						this.useMACFiltering = true;
					}
					else
					{
						throw new CDeviceCfgException("Incorrect searching MAC filtering not enable nor disabled!"); ;
					}
				}

				// MAC filter enabled:
				int indexForward = str.IndexOf("id=\"mac_allow_deny\"", i1, end-i1);
				if( indexForward > i1)
				{
					// check if forwarding is on	
					int i2 = str.IndexOf("value=\"0\"", indexForward, 100);
					if( i2 > indexForward )
					{
						this.useMACFilterForwarding = true;
						return;
					}
					else
					{
						int i3 = str.IndexOf("value=\"1\"", indexForward, 100);
						if( i3 > indexForward )
						{
							this.useMACFilterForwarding = false;
						}
						else
						{
							throw new CDeviceCfgException("Incorrect searching for mac filtering status");
						}
					}				
				}
			}
			else
			{
				throw new CDeviceCfgException("could not find related information for mac filtering status");
			}
		}


		private void GetMACList(string str)
		{
			int start = 0;
			int end = str.Length;

			string maclistindicator = "id=\"enabled_";
			string maclistenabled = "name=\"config.mac_filter_rules[";
			string maclist = "].mac_addr\" value=\"";

			this.macList.Clear();
			// Walks rule slots 0 to 23. start moves to each slot found, so every later search
			// begins at the last slot seen, and a missing slot is skipped.
			for(int i=0; i<=23; i++)
			{
				int e = str.IndexOf(maclistindicator + i.ToString(), start, end-start);

				if( e > 0)
				{
					start = e;

					// A slot counts as enabled when value="true" appears within 80 characters of
					// its marker.
					if( str.IndexOf("value=\"true\"", e, 80) > 0 )
					{
						string searchstring = maclistenabled + i.ToString() + maclist;
						int searchstringlen = searchstring.Length;

						int j = str.IndexOf(searchstring, start, end-start);

						if( j > start)
						{
							// Takes 17 characters, the length of six two-digit hex groups joined
							// by five colons. An enabled slot with no address field throws.
							string strmacaddress = str.Substring(j+searchstringlen, 17);
							this.macList.Add(new MACAddress(strmacaddress));
						}
						else
						{
							throw new CDeviceCfgException("Could not find the expected MAC address!");
						}
					}
				}
			}
		}

		public IApBss GetTheOnlyBss()
		{
			return this;
		}

		public IApBss GetBssBySsid(string ssid)
		{
			// Re-reads wlan.html every call, so the comparison uses the device's current SSID. A
			// null ssid argument throws NullReferenceException.
			this.GetWireless11gPage();

			if(ssid.CompareTo(this.ssid) == 0 )
				return this;

			return null;
		}

		public void AddApBss(IApBss bss)
		{
		}

		public void RemoveBssByName(string ssid)
		{
		}

		public void UseRadio(IRadio radio)
		{
		}

		public void RemoveRadio(IRadio radio)
		{
		}

		public ArrayList GetAssociationMacAddresses()
		{
			return null;
		}

		public ArrayList GetDhcpClients()
		{
			return null;
		}

		public bool SetNoEncryption()
		{
			string str = this.GetMyContent("http://" + ipAddress + "/cgi-bin/wlan.html");
			GetSecuritySettings(str);

			// Returns at once without posting when the device already reports open authentication
			// with no encryption.
			if(authenticationState.Equals(AuthenticationType.OpenSystem) &&
				encryptionState.Equals(EncryptionType.NoEncryption) )
			{
				return true;
			}

			OpenNoEncryption();

			str = this.GetMyContent("http://" + ipAddress + "/cgi-bin/wlan.html");
			GetSecuritySettings(str);

			// The success check is this re-read alone; OpenNoEncryption does not look at whether
			// its post was taken.
			if(!authenticationState.Equals(AuthenticationType.OpenSystem) ||
				!encryptionState.Equals(EncryptionType.NoEncryption) )
			{
				return false;
			}

			return true;
		}


		private void OpenNoEncryption()
		{
			HttpWebRequest myHttpWebRequest2;
			string url = "http://"+ipAddress+"/cgi-bin/setobject.cgi?/cgi-bin/wlan.html";
			myHttpWebRequest2=(HttpWebRequest)WebRequest.Create(url);

			myHttpWebRequest2.Referer = "http://"+ipAddress+"/cgi-bin/wlan.html";
			myHttpWebRequest2.Method="POST";
			PreparePost();
			myHttpWebRequest2.Credentials = netCredential;
			myHttpWebRequest2.ContentType = "application/x-www-form-urlencoded";
			RequestState myRequestState2= new RequestState();
			myRequestState2.request = myHttpWebRequest2;
			
			processName = "Netgear WPN824 set wireless open and no encryption";

			// sec_type 1 with every WPA press flag 0 is the value GetSecuritySettings reads back
			// as open system with no encryption.
			postString ="submit_flag=wlan&generate_flag=&old_length=&sec_wpaphrase_len=&hidden_sec_type=1&wep_press_flag=&wpa1_press_flag=0&wpa2_press_flag=0&wpas_press_flag=0&sec_type=1"; 
			
			myHttpWebRequest2.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState2);
			allDone.WaitOne();
			allDone.Reset();

			myHttpWebRequest2.Abort();

			Thread.Sleep(10000);
		}

		/// <summary>
		/// Completion callback shared by every POST here: writes the current postString, then polls
		/// GetResponse up to 15 times, one second apart, until the device answers OK or Found, and
		/// keeps the answer in the request state. It always sets allDone, so the caller's WaitOne
		/// returns even when the connection fails or the device answers with an error status.
		/// </summary>
		private void generic_Callback(IAsyncResult asynchronousResult)
		{
			RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;

			try
			{
				// End the Asynchronous request.
				HttpWebRequest myHttpWebRequest = myRequestState.request;
				Stream requestStream = myHttpWebRequest.EndGetRequestStream(asynchronousResult); 

				ASCIIEncoding encoding = new ASCIIEncoding();
				// ASCII gives one byte per character, so postString.Length equals the byte count
				// written. The posts URL-escape SSIDs and passphrases, which keeps them within
				// ASCII.
				byte[] bytes = encoding.GetBytes(postString);

				requestStream.Write(bytes, 0, postString.Length);
				requestStream.Close();

				// Wait until the device accepts the post
				HttpWebResponse response = (HttpWebResponse)myHttpWebRequest.GetResponse();
				int retries = 0;
				// Retries stop after 15 one-second waits, so a device that never answers OK or
				// Found adds about 15 seconds before the last response is stored anyway.
				while(response.StatusCode != HttpStatusCode.Found && response.StatusCode != HttpStatusCode.OK && retries < 15)
				{
					Thread.Sleep(1000);
					retries++;
					response = (HttpWebResponse)myHttpWebRequest.GetResponse();
				}
				myRequestState.response = response;
			}
			catch(WebException)
			{
				// A failed connection or an error status leaves the response null for the poster.
			}
			finally
			{
				allDone.Set();
			}
		}

		/// <summary>
		/// Changes only the local list. UpdateMacFilterForwarding must be called to post it. The
		/// device's list is read only while the local list is empty, so earlier additions stay.
		/// Returns false when the list is full and true when the address is already present.
		/// </summary>
		public bool AddMacFilterForwardToList(MACAddress macAddress)
		{
			if(macList.count == 0)
				GetMACFilteringInfo();

			if(macList.Contains(macAddress))
				return true;

			if(macList.count == macList.maxCount)
				return false;

			macList.Add(macAddress);

			return true;
		}
		
		public void UpdateMacFilterForwarding()
		{
			if(status == NetworkDeviceStatus.Closed)
			{
				throw new CDeviceInvalidAccessException("Invalid access to set MAC filters: Device not opened.");
			}

			else if(status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
			{
				throw new CDeviceWebAccessException("MAC filter settings can not be changed: Device not accessible.");
			}
					
			else
			{
				// The check runs only after the status gate, so a Closed or unreachable device
				// throws its access exception first.
				if(this.macList == null)
					throw new CDeviceCfgException("MAC List not created, how can this happen?");

				UpdateMACForwardListOnDevice();
			}

		}

		private void UpdateMACForwardListOnDevice()
		{
			HttpWebRequest myHttpWebRequest2;
			myHttpWebRequest2=(HttpWebRequest)WebRequest.Create("http://"+ipAddress+"/Advanced/MAC_Address_Filter.shtml");

			myHttpWebRequest2.Referer = "http://"+ipAddress+"/Advanced/MAC_Address_Filter.shtml";
			myHttpWebRequest2.Method="POST";
			PreparePost();
			myHttpWebRequest2.Credentials = netCredential;
			myHttpWebRequest2.ContentType = "application/x-www-form-urlencoded";
			RequestState myRequestState2= new RequestState();
			myRequestState2.request = myHttpWebRequest2;

			// Starts with filtering enabled, allow/deny 0 and mode 1. The brackets and colons in
			// field names and addresses are sent pre-encoded as %5B, %5D and %3A.
			string baseString = "config.mac_filter_enabled=true&config.mac_allow_deny=0&mode=1";
			int i = 0;
			string[] strArrMac;
			string resMac ="";
			for(i=0; i<macList.count; i++)
			{
				MACAddress thisMAC = (MACAddress)macList[i];
				// Splits the address into its six colon-separated groups; an address that yields
				// fewer parts throws IndexOutOfRangeException.
				strArrMac = thisMAC.ToStringWithFiveColons().Split(':');
				resMac = baseString + 
					"&config.mac_filter_rules%5B" + i.ToString() +
					"%5D.used=1&config.mac_filter_rules%5B" + i.ToString() +
					"%5D.enabled=true&config.mac_filter_rules%5B" + i.ToString() + "%5D.mac_addr=" +
					strArrMac[0] + "%3A" + strArrMac[1] + "%3A" + strArrMac[2] + "%3A" +
					strArrMac[3] + "%3A" + strArrMac[4] + "%3A" + strArrMac[5] ;
				baseString = resMac;
			}
			int index = i;
			// Pads the body to 24 rule slots: each slot past the list is posted unused and
			// disabled with an empty address. With two addresses, slots 0 and 1 are filled and 2
			// to 23 cleared; with 24 this loop does not run.
			for(i=index; i<24; i ++)
			{
				resMac = baseString + 
					"&config.mac_filter_rules%5B" + i.ToString() +
					"%5D.used=0&config.mac_filter_rules%5B" + i.ToString() +
					"%5D.enabled=false&config.mac_filter_rules%5B" + i.ToString() +
					"%5D.mac_addr=" ;
				baseString = resMac;
			}
			this.postString = resMac;
			this.processName = "Update MAC Filtering list on Dlink 655";
			myHttpWebRequest2.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState2);
			allDone.WaitOne();
			allDone.Reset();
			myHttpWebRequest2.Abort();
			if(myRequestState2.response == null)
				throw new CDeviceCfgException("Could not update the MAC filter list: the device did not take the post");

			Thread.Sleep(10000);
		}

		public bool DropMacFilterForwardFromList(MACAddress macAddress)
		{
			// Changes only the local list and always returns true. Unlike
			// AddMacFilterForwardToList, it does not read the device when the list is empty.
			if(macList.count == 0)
				return true;

			if(!macList.Contains(macAddress))
				return true;

			macList.Delete(macAddress);
			return true;
		}

		public PowerStatus WirelessPower
		{
			get { 
				if(status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
				}

				else if(status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");
				}
					
				else
				{
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/wladv.html");
					GetPowerStatus(str);

					return wirelessPowerStatus;
				}
			}

			set {
				if(status == NetworkDeviceStatus.Closed)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
				}

				else if(status == NetworkDeviceStatus.OnLine || status == NetworkDeviceStatus.OffLine)
				{
					throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");
				}
					
				else
				{
					// Broadcast state is read too because SetWirelessPowerStatus posts it back
					// unchanged alongside the power flag.
					string str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/wladv.html");
					GetPowerStatus(str);
					GetSSIDBroadcasting(str);

					if(!wirelessPowerStatus.Equals(value))
						SetWirelessPowerStatus(value);
					else
						return;

					// SetWirelessPowerStatus ignores whether its post was taken, so this re-read
					// after a further wait is the only check.
					Thread.Sleep(10000);

					str = this.GetMyContent("http://"+ipAddress+"/cgi-bin/wladv.html");
					GetPowerStatus(str);

					if(!wirelessPowerStatus.Equals(value))
						throw new CDeviceCfgException("Could not set wireless power to the intended state");
				}
			}
		}

		private void GetPowerStatus(string str)
		{
			int start = 0;
			int end = str.Length;

			// static pattern of code for both "off" and "on"
			string wirelessOff = "var old_endis_wl_radio=\"0\"";
			string wirelessOn = "var old_endis_wl_radio=\"1\"";
			// The off marker is checked first, so if both appear the status is Off. A marker at
			// index 0 is ignored, and with neither marker the status is Unknown.
			int i0 = str.IndexOf(wirelessOff);
			int i1 = str.IndexOf(wirelessOn);

			if(i0 > 0)
				wirelessPowerStatus = PowerStatus.Off;
			else if (i1 > 0)
				wirelessPowerStatus = PowerStatus.On;
			else
				wirelessPowerStatus = PowerStatus.Unknown;
		}

		private void SetWirelessPowerStatus(PowerStatus status)
		{
			HttpWebRequest myHttpWebRequest2;
			string url = "http://"+ipAddress+"/cgi-bin/setobject.cgi?/cgi-bin/wladv.html";
			myHttpWebRequest2=(HttpWebRequest)WebRequest.Create(url);
			myHttpWebRequest2.Referer = "http://"+ipAddress+"/cgi-bin/wladv.html";
			myHttpWebRequest2.Method="POST";
			PreparePost();
			myHttpWebRequest2.Credentials = netCredential;
			myHttpWebRequest2.ContentType = "application/x-www-form-urlencoded";
			RequestState myRequestState2= new RequestState();
			myRequestState2.request = myHttpWebRequest2;
			
			processName = "Netgear WPN824 set wireless router power state";

			// Sends "1" in both power fields when the requested enum's numeric value is 0 and "0"
			// otherwise. The broadcast fields repeat the cached ssidBroadcasting, so broadcasting
			// stays as it was read.
			postString = "submit_flag=wlan_adv&wds_change_ip=still_lanip&enable_router=" + 
				((int)status==0 ? "1" :"0") +
				"&enable_ssid_broadcast=" + 
				((ssidBroadcasting) ? "1" : "0") +
				"&endis_router=" + 
				((int)status==0 ? "1" :"0") +
				"&endis_ssid_broadcast=" + 
				((ssidBroadcasting) ? "1" : "0");
			
			myHttpWebRequest2.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState2);
			allDone.WaitOne();
			allDone.Reset();

			myHttpWebRequest2.Abort();

			Thread.Sleep(10000);
		}

		private void SetSSID(string id)
		{
			this.newSSID = id;

			HttpWebRequest myHttpWebRequest2;
			string url = "http://"+ipAddress+"/cgi-bin/setobject.cgi?/cgi-bin/wlan.html";
			myHttpWebRequest2=(HttpWebRequest)WebRequest.Create(url);
			myHttpWebRequest2.Referer = "http://"+ipAddress+"/cgi-bin/wlan.html";
			myHttpWebRequest2.Method="POST";
			PreparePost();
			myHttpWebRequest2.Credentials = netCredential;
			myHttpWebRequest2.ContentType = "application/x-www-form-urlencoded";
			RequestState myRequestState2= new RequestState();
			myRequestState2.request = myHttpWebRequest2;
			
			processName = "Netgear WPN824v3 set SSID";

			// The SSID is URL-escaped, so spaces and symbols in the name reach the device as
			// typed.
			postString = "submit_flag=wlan&generate_flag=&old_length=&wlan_ssid=" + Uri.EscapeDataString(newSSID);
			
			myHttpWebRequest2.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState2);
			allDone.WaitOne();
			allDone.Reset();

			myHttpWebRequest2.Abort();

			Thread.Sleep(10000);
			
			// Stores the requested name whether or not the device took the post; the SSID setter
			// re-reads the page to replace it with the real value.
			this.ssid = id;
		}

		private void SetSSIDBroadcastingStatus(bool status)
		{

			HttpWebRequest myHttpWebRequest2;
			string url = "http://"+ipAddress+"/cgi-bin/setobject.cgi?/cgi-bin/wladv.html";
			myHttpWebRequest2=(HttpWebRequest)WebRequest.Create(url);
			myHttpWebRequest2.Referer = "http://"+ipAddress+"/cgi-bin/wladv.html";
			myHttpWebRequest2.Method="POST";
			PreparePost();
			myHttpWebRequest2.Credentials = netCredential;
			myHttpWebRequest2.ContentType = "application/x-www-form-urlencoded";
			RequestState myRequestState2= new RequestState();
			myRequestState2.request = myHttpWebRequest2;
			
			processName = "Netgear WPN824 set SSID Broadcasting";

			// Posts the opposite of the cached broadcast state instead of the requested value.
			// This relies on the setter having just read the state and found that it differs. The
			// radio state the setter read is posted back, so the radio stays as it was.
			postString = "submit_flag=wlan_adv&wds_change_ip=still_lanip&enable_router=" +
				((wirelessPowerStatus == PowerStatus.Off) ? "0" : "1") +
				"&enable_ssid_broadcast=" + 
				((ssidBroadcasting) ? "0" : "1") +
				"&endis_router=" +
				((wirelessPowerStatus == PowerStatus.Off) ? "0" : "1") +
				"&endis_ssid_broadcast=" + 
				((ssidBroadcasting) ? "0" : "1");
			
			// The response is not checked; the IsSSIDBroadcasting setter re-reads wladv.html to
			// confirm the change.
			myHttpWebRequest2.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState2);
			allDone.WaitOne();
			allDone.Reset();

			myHttpWebRequest2.Abort();

			Thread.Sleep(10000);
		}

		private void SetChannel(int chan)
		{
			this.newChannel = chan;

			HttpWebRequest myHttpWebRequest2;
			string url = "http://"+ipAddress+"/cgi-bin/setobject.cgi?/cgi-bin/wlan.html";
			myHttpWebRequest2=(HttpWebRequest)WebRequest.Create(url);
			myHttpWebRequest2.Referer = "http://"+ipAddress+"/cgi-bin/wlan.html";
			myHttpWebRequest2.Method="POST";
			PreparePost();
			myHttpWebRequest2.Credentials = netCredential;
			myHttpWebRequest2.ContentType = "application/x-www-form-urlencoded";
			RequestState myRequestState2= new RequestState();
			myRequestState2.request = myHttpWebRequest2;

			processName = "Netgear WPN824v3 set channel";

			// Only the channel field is sent. The ChannelNumber setter reads the page again
			// afterwards to confirm the change.
			postString = "submit_flag=wlan&generate_flag=&old_length=&wlan_chan=" +
				this.newChannel ;

			myHttpWebRequest2.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState2);
			allDone.WaitOne();
			allDone.Reset();
			myHttpWebRequest2.Abort();

			Thread.Sleep(10000);
		}
	}
}
