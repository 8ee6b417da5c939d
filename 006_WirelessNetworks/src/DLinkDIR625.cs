/*
 * Drives a wireless router's web administration pages over HTTP to read and change its SSID,
 * channel, radio power, SSID broadcasting, security and MAC filter settings, and to list
 * associated stations, DHCP clients and DHCP server state. Reads go through GetDlinkWebContent,
 * which logs in again through CheckDeviceHttpAccess once 60 seconds have passed since the last
 * fetch. The page text is then scanned with IndexOf for element ids and value attributes, and the
 * results are cached in fields. Public setters read the current value, post only on a difference,
 * then read again and throw CDeviceCfgException if the device did not take it. Every post logs in
 * through PreparePost, puts the form body in the shared postString field, starts
 * BeginGetRequestStream and blocks on allDone until a callback writes the body and signals, so
 * posts must not overlap. Property accessors that reach the device first refuse to run in the
 * NotOpened, OffLine and OnLine states.
 */
using System.Collections;
using System.Threading;
using System;
using System.Windows.Forms;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography ;


namespace WirelessNetworks

{
	/// <summary>
	/// Acts at once as access point, as its only BSS and as its only radio, which is why
	/// GetTheOnlyBss returns this object and mySSIDs and myRadios each hold it. Settings live in
	/// fields that each page parse overwrites, so a field is only as fresh as the last read that
	/// touched it.
	/// </summary>
	public class DLinkDIR625 : CNetworkDeviceExclusive, IAccessPoint, IApBss, IRadio, IMacFilter, IAssociation,
		ISetByWireless, IDhcpServer

	{
		/// <summary>
		/// Number of MAC filter rule slots that GetMACList scans. macList is created with the same
		/// capacity of 24, and UpdateMACForwardListOnDevice writes 24 slots through its own
		/// literal, so all three must change together.
		/// </summary>
		private int MAXNUMBEROFADDRESSES = 24;
        private const int MAXMACADDRESSES = 32;

		
		/// <summary>
		/// Never reassigned in the shown code, so BandInUse always reports the 2.4 GHz band.
		/// </summary>
		private WirelessBand band = WirelessBand.Band2GHz;
		private int[] macTable = new int [MAXMACADDRESSES];
		private string[] macAddressTable = new string[MAXMACADDRESSES];
		private EncryptionType encryptionState;
		private int frequency;
		private int channelNumber;
		private int newChannel;
		private WEPKey wepKey;
		private WPAPSKKey wpaPskKey;
		private WPAPSKKey newPskKey;


		private bool canDoMACFilterBlock = true;
		private bool canDoMACFilterForward = true;
		private bool useMACFiltering;
		private bool useMACFilterForwarding;


		
		private bool canDoWirelessPowerSwitch = true;
		private PowerStatus wirelessPowerStatus = PowerStatus.Unknown;

		private bool canDoSSIDHiding = true;
		private bool ssidBroadcasting;

		private bool use8021x;
		private bool canDo8021xReauthentication = true;
		
		private bool useChannelAutoSelect;
		private bool canDoRadiusSettings = true;

		private bool canDoWPA = true;
		private AuthenticationType authenticationState;

		/// <summary>
		/// Each list holds just this object, added by the constructor, so callers that enumerate
		/// SSIDs or radios get the device itself.
		/// </summary>
		private ArrayList mySSIDs;
		private ArrayList myRadios;
		
		/// <summary>
		/// Holds the MAC filter entries last read from the device plus any local edits not yet
		/// posted; GetMACFilteringInfo clears it before each read.
		/// </summary>
		private MACList macList =new MACList(24);
		

		private ArrayList myRadiusServers;
		private ArrayList myAssociatedStas;
		private ArrayList myDhcpClients;
		/// <summary>
		/// Set only by GetDHCPSettings from the network page.
		/// </summary>
		private bool bUseDhcp;


		/// <summary>
		/// Last SSID parsed from the wireless page. GetAssociationMacAddresses copies it onto each
		/// station without reading the page, so it is null until some read has run.
		/// </summary>
		private string ssid;
		/// <summary>
		/// Staged value for the next post: SetSSID and SetWpaPskWithSSID fill newSSID, and
		/// SetWpaPsk and SetWpaPskWithSSID fill the PSK mode, cipher and key before postString is
		/// built from them.
		/// </summary>
		private string newSSID;

		private PSKMode newPskMode;
		private CipherMode newCipherMode;

		/// <summary>
		/// Index matches channel number: entry 0 is automatic selection, which is channel 0 in
		/// SetChannel and GetChannelNumber, and entries 1 to 11 cover the 2.4 GHz channels in 5 MHz
		/// steps from 2412 MHz.
		/// </summary>
		private string [] mySupportedChannels = new string[12] {"auto","Channel 1 (2412 MHz)","Channel 2 (2417 MHz)","Channel 3 (2422 MHz)","Channel 4 (2427 MHz)","Channel 5 (2432 MHz)","Channel 6 (2437 MHz)", "Channel 7 (2442 MHz)","Channel 8 (2447 MHz)","Channel 9 (2452 MHz)","Channel 10 (2457 MHz)","Channel 11 (2462 MHz)"};


		/// <summary>
		/// Time of the last page fetch or login, not only of the last login; starting at MinValue
		/// makes the first fetch log in.
		/// </summary>
		DateTime lastLoginTime = DateTime.MinValue;
		/// <summary>
		/// Idle period after which the next fetch logs in again before reading a page.
		/// </summary>
		double LOGINEXPIRETIMEPERIODINSECONDS = 60.0;


		public string processName;
		/// <summary>
		/// Body of the next form post. The callbacks read it on the request thread, so it must not
		/// change until allDone is signalled.
		/// </summary>
		string postString;

		/// <summary>
		/// Only stores credentials and model names and builds the lists; no HTTP traffic happens
		/// until a login or read is made.
		/// </summary>
		public DLinkDIR625(string ip, string user, string pass): base(ip)
		{
			username = user;
			password = pass;
			vendorName = "D-Link";
			modelName = "DIR-625";


			mySSIDs = new ArrayList();
			myRadios = new ArrayList();
			mySSIDs.Add(this);
			myRadios.Add(this);

			myRadiusServers = new ArrayList();
			myAssociatedStas = new ArrayList();
		}



		/// <summary>
		/// Logs in to the web interface with a salted MD5 hash instead of sending the password. It
		/// fetches the root page, takes the 8-character salt the page embeds, hashes salt plus
		/// password padded to 64 characters, and requests post_login.xml with hash set to the salt
		/// followed by the hex digest. It throws when the salt marker is missing, and every caller
		/// in this class catches that and shows a message box.
		/// </summary>
		public override void CheckDeviceHttpAccess()
		{
			string content = GetContent("http://" + this.ipAddress);
			
			//search for  var salt = "0046747F";
			string salt;

			int c_pos;
			// The page must contain the salt assignment literally, with single spaces around the
			// equals sign; any other spacing makes IndexOf miss and the method throw.
			c_pos = content.IndexOf(@"var salt = """, 0,content.Length);

			if (c_pos < 0)
			{
				throw new Exception ("Exception, did not get the initial login page!");
			}
			

			// Status is raised to HttpAccessible as soon as the login page is recognised, before
			// the hash is posted.
			this.status = NetworkDeviceStatus.HttpAccessible ;
			// Takes exactly 8 characters after the opening quote of the salt value.
			salt = content.Substring (c_pos + @"var salt = """.Length,8);

			string s = salt+password;

			// Pads with the character of code 1 until the string is 64 characters long. Example:
			// an 8-character salt and a 6-character password make 14 characters, so 50 padding
			// characters are added; input already 64 characters or longer is hashed as it is.
			for (int i = s.Length ; i < 64 ;i ++)
			{
				s +=   Convert.ToChar(1); 
			}

			System.Security.Cryptography.MD5CryptoServiceProvider   md = new MD5CryptoServiceProvider();
			// Encoding.Default is the system ANSI code page, so ASCII passwords give the same
			// bytes on every machine while other characters depend on the machine's code page.
			byte[] m =  System.Text.Encoding.Default.GetBytes(s);
			byte[] hashResult = md.ComputeHash(m);

			StringBuilder hasherResult = new StringBuilder();
			foreach (byte b in hashResult)
			{
                // Each of the 16 digest bytes becomes two lowercase hex digits, giving 32
                // characters; with the 8-character salt in front, the hash parameter is 40
                // characters long.
                hasherResult.Append(b.ToString("x2").ToLower()); 
			}
            string hashString = hasherResult.ToString(); 

		

			// The three-argument GetContent call performs the login request; its returned text is
			// not examined.
			this.GetContent(@"http://" + this.ipAddress,"/post_login.xml?hash="+salt+hashString , true);
			return;

		}

		/// <summary>
		/// Builds firmwareVersion as a major digit, a dot and a two-digit minor number from the
		/// device information page. The minor number comes from a script variable and the major
		/// digit from the first of 1.&lt;span or 2.&lt;span found after the firmware_version
		/// element, with 3 assumed otherwise. Example: minor value 7 and a page showing 2.&lt;span
		/// give 2.07.
		/// </summary>
		private void GetFirmwareInfo()
		{
			bool status_g = false;
			// Retry budget: with 2 the page is fetched up to three times, the first fetch plus two
			// more while the version variable is missing.
			int request = 2;
			string html = GetDlinkWebContent("http://" + ipAddress + "/Status/Device_Info.shtml" ,"http://"+ipAddress+"/");
			while (true)
			{
				// search_len covers the whole page because begin_pos stays 0.
				int begin_pos=0,len=html.Length,search_len=len-begin_pos;
				int ver_num_int=0;

				while (status_g == false)
				{
					int pos;
					pos = html.IndexOf(@"global_fw_minor_version = """, begin_pos, search_len);
					if (pos <=-1)
					{
						break;
					}
					status = NetworkDeviceStatus.HttpAccessible ;
					status_g = true;
				
					int end_pos;
					// Looks for the closing quote in the three characters after the first digit,
					// so minor numbers of one to three digits are accepted; otherwise ver_num
					// stays empty and the minor part becomes 00.
					end_pos = html.IndexOf(@"""",pos + @"global_fw_minor_version = """.Length+1,3);
					string ver_num = "";
				

					if (end_pos  > pos)
					{
						ver_num = html.Substring(pos+@"global_fw_minor_version = """.Length,end_pos-pos-@"global_fw_minor_version = """.Length);
						ver_num_int = int.Parse(ver_num);
					}

					// If the firmware_version element is missing, the loop ends with status_g
					// already true, so no retry happens and firmwareVersion keeps its earlier
					// value.
					pos = html.IndexOf(@"id=""firmware_version"" class=""output"">", pos, len-pos );
					if (pos <= 0)
					{
						break;
					}

					// The searches run to the end of the page, so a 1.<span anywhere after the
					// element wins over 2.<span.
					if ( html.IndexOf(@"1.<span", pos)  > 0)
					{
						firmwareVersion = "1.";
					}
					else if ( html.IndexOf(@"2.<span", pos)  > 0)
					{
						firmwareVersion = "2.";
					}
					else
					{
						firmwareVersion = "3.";
					}
			
					// Pads to two digits: 5 becomes 05 and 12 stays 12.
					if (ver_num_int  < 10)
					{
						firmwareVersion +=  "0"+ver_num_int.ToString(); 
					}
					else
					{
						firmwareVersion +=  ver_num_int.ToString(); 
					}
				}// while (status == false)

				// Stops after a successful parse or when the retry budget is spent.
				if (status_g == true || request <= 0)
				{
					break;
				}
				request  --;
				html =  GetDlinkWebContent("http://" + ipAddress + "/Status/Device_info.shtml" ,"http://" + ipAddress+"/");
			}// while request

			return ;


		}

		/// <summary>
		/// Sets bUseDhcp from the value attribute that sits between the dhcp_server_enabled name
		/// and the next checkbox input: 0 means off, 1 means on. Every other layout throws, with a
		/// message telling whether the name, the checkbox or the value was missing.
		/// </summary>
		private void GetDHCPSettings(string str)
		{
			int begin_pos=0,len=str.Length,search_len=len-begin_pos;

			int pos=0;
			pos = str.IndexOf(@"name=""config.dhcp_server_enabled""", begin_pos,search_len );
			if (pos > -1)
			{
				int checkbox;
				checkbox = str.IndexOf(@"<input type=""checkbox""", pos, len-pos );
				if (checkbox > 0)
				{
					// Both searches are bounded by checkbox - pos, so a value attribute of the
					// checkbox itself or of later markup is not seen.
					if(str.IndexOf(@"value=""0""/>", pos, checkbox - pos) > pos)
					{
						bUseDhcp =  false;
						return;
					}
					if(str.IndexOf(@"value=""1""/>", pos, checkbox - pos) > pos)
					{
						bUseDhcp =  true;
						return;
					}
					bUseDhcp = false;
					throw new Exception("Error parsing for DHCP server setting information!");
				}
				throw new Exception("Error parsing for DHCP server setting information, no DHCP checkbox!");

			}
			throw new Exception("Error parsing for DHCP server setting information, no such variable found!");
		}

		/// <summary>
		/// Reads only firmware information; wireless and filter settings are read on demand by
		/// their accessors.
		/// </summary>
		public override  void GetDeviceInfo()
		{
			GetFirmwareInfo();

		}


		/// <summary>
		/// The capability flags return fields set at construction that the shown code never
		/// changes, so they describe fixed abilities and never contact the device.
		/// </summary>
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
			get
			{
				return canDoMACFilterBlock;
			}
		}
		public bool CanDoMACForward
		{
			get
			{
				return canDoMACFilterForward;
			}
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
		/// False, in line with every posted and parsed field addressing only ssid_profiles index 0.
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
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Automatic selection is requested by setting ChannelNumber to 0.
		/// </summary>
		public bool CanAutoSwitchChannel
		{
			get
			{
				return true;
			}
		}
		public bool SetSSIDandPSKSeparately
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Every get fetches the wireless page, so each read costs a page request and at least a
		/// one-second pause.
		/// </summary>
		public string SSID
		{
			get
			{
				
				// Only a state other than NotOpened, OffLine and OnLine, such as the
				// HttpAccessible state set by CheckDeviceHttpAccess, lets the accessor proceed.
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");
				}
				
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml" ,"http://"+ipAddress);
				GetSSID(str);
				return ssid;
			}
			set
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("SSID can not be set: Device not accessible.");
				}
				
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetSSID(str);
				// Posting is skipped when the device already has the value, which also skips the
				// verification read.
				if (!ssid.Equals(value))
				{
					SetSSID(value);
				}
				else
				{
					return;
				}
				
				// Reads back to confirm; a device that ignored the post is reported as
				// CDeviceCfgException with both values in the message.
				str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetSSID(str);
				if (!ssid.Equals(value))
				{
					throw new CDeviceCfgException ("Could not set SSID to " + value + ", the current SSID is " + ssid );
				}
			}
		}
		/// <summary>
		/// Posts only the SSID field of the wireless form; other wireless settings are not part of
		/// the body.
		/// </summary>
		private void SetSSID(string id)
		{
		
			// The new value is kept in newSSID and copied into postString URL-encoded, so characters
			// reserved in form encoding, such as '&', '=' or '+', arrive as given.
			newSSID = id;
			HttpWebRequest req;
			req = (HttpWebRequest) WebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			req.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			req.Method = "POST";
			// Logs in again just before the post, so the session cannot have expired between the
			// earlier read and this request.
			PreparePost();
			req.ContentType = "application/x-www-form-urlencoded";


			RequestState rs = new RequestState();
			rs.request = req;
			processName = "D-link DIR625 set SSID";
			postString = "config.wireless%5B0%5D.ssid_profiles%5B0%5D.ssid=" + Uri.EscapeDataString(newSSID) ;

			// The callback runs on another thread; WaitOne holds this thread until the callback
			// has sent the body and signalled.
			req.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
			//Wait until the process has finished
			allDone.WaitOne();
			// Reset re-arms the shared event, so the next post waits for its own callback instead
			// of passing straight through.
			allDone.Reset();
			// Abort releases the request once the callback is done with it.
			req.Abort();

			System.Threading.Thread.Sleep(1000);// give some time to let web page update
		}

		


		/// <summary>
		/// Returns the internal array itself, so a caller that writes to it changes the list for
		/// every later caller.
		/// </summary>
		public string [] SupportedChannels
		{
			get
			{
				return mySupportedChannels;		
			}
		}


		/// <summary>
		/// Frequency is derived from the channel by GetChannelNumber; writes are converted to a
		/// channel and handled by ChannelNumber, which does the compare, post and verify.
		/// </summary>
		public int Frequency
		{
			get
			{
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Frequency not updated: Device not accessible.");
				}
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetChannelNumber(str);
				return frequency;
			}
			set
			{	
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Frequency can not be set: Device not accessible.");
				}
				// ChannelFrequencyConverter maps the requested frequency to a channel number, and
				// the ChannelNumber setter does the rest.
				int chan = ChannelFrequencyConverter.FreqToChannelNumber(value);
				this.ChannelNumber = chan;
				return;
 			}
		}
		/// <summary>
		/// Channel 0 stands for automatic selection both when read and when written.
		/// </summary>
		public int ChannelNumber
		{
			get
			{
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");
				}
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetChannelNumber(str);
				return channelNumber;

			}
			set
			{	
 
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Channel can not be set: Device not accessible.");
				}
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetChannelNumber(str);
				// Example: a device on automatic selection reads 0; with value 6 the two differ,
				// so SetChannel posts auto_channel=false with channel=6, and the read-back must
				// show 6.
				if (channelNumber != value)
				{
					SetChannel(value);
				}
				else
				{
					return;
				}
				
				str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetChannelNumber(str);
				if (channelNumber != value)
				{
					throw new CDeviceCfgException ("Could not set channel to " + value + ", the current channel is " + channelNumber.ToString());
				}
			}
		}
		/// <summary>
		/// Posts either a fixed channel with automatic selection turned off, or automatic selection
		/// alone when the requested channel is 0.
		/// </summary>
		private void SetChannel(int chan)
		{

			newChannel = chan;
			HttpWebRequest req;
			req = (HttpWebRequest) WebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			req.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			req.Method = "POST";
			PreparePost();
			req.ContentType = "application/x-www-form-urlencoded";

			RequestState rs = new RequestState();
			rs.request = req;
			processName = "D-link DIR625 set Channel";
			if (newChannel != 0)
			{
				postString = "config.wireless%5B0%5D.auto_channel=false&config.wireless%5B0%5D.channel=" + newChannel.ToString();
			}
			else
			{
				postString = "config.wireless%5B0%5D.auto_channel=true";
			}

			req.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
			
			//Wait until the process has finished
			allDone.WaitOne();
			allDone.Reset();
			req.Abort();

			System.Threading.Thread.Sleep(1000);// give some time to let web page update
		}



		/// <summary>
		/// EncryptionState, AuthType, WpaPskKeyValue and Is8021XEnabled each fetch the wireless
		/// page and run the full GetSecuritySettings parse, then return the one field they expose.
		/// </summary>
		public EncryptionType EncryptionState
		{
			get
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Encryption State: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Encryption State not updated: Device not accessible.");
				}
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetSecuritySettings(str);
				return encryptionState;
			}
		}
		public AuthenticationType AuthType
		{
			get
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Authentication State: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Authentication State not updated: Device not accessible.");
				}
				
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetSecuritySettings(str);
				return authenticationState;
			}
		}
		/// <summary>
		/// Returns the stored wepKey field without fetching a page.
		/// </summary>
		public  WEPKey WepKeyValue
		{
			get
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to wep keys: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Wep keys not updated: Device not accessible.");
				}
				return wepKey;
			}
		}
		public WPAPSKKey WpaPskKeyValue
		{
			get
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to WPA PSK keys: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("WPA PSK keys not updated: Device not accessible.");
				}
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetSecuritySettings(str);
				return wpaPskKey;
			}
		}

		/// <summary>
		/// Broadcasting is read from the invisibility input, where value 0 means the SSID is
		/// visible.
		/// </summary>
		public bool IsSSIDBroadcasting
		{
			get
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");
				}
				
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetSSIDBroadcasting(str);
				return ssidBroadcasting;
			}
			set
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Wireless SSID broadcasting status can not be set: Device not accessible.");
				}
				
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetSSIDBroadcasting(str);
				if (!ssidBroadcasting.Equals(value))
				{
					SetSSIDBroadcastingStatus(value);
				}
				else
				{
					return;
				}
				
				str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetSSIDBroadcasting(str);
				if (!ssidBroadcasting.Equals(value))
				{
					throw new CDeviceCfgException("Could not set SSID broadcasting status to " + value.ToString() + ", the current SSID broadcasting status is " + ssidBroadcasting.ToString());
				}
			}
		}
		private void SetSSIDBroadcastingStatus(bool status)
		{
			HttpWebRequest request;

			request = (HttpWebRequest) WebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
			PreparePost();
			request.ContentType = "application/x-www-form-urlencoded";


			RequestState rs = new RequestState();
			rs.request = request;

			processName = "D-link DIR625 set SSID broadcasting";
			postString = "config.wireless%5B0%5D.ssid_profiles%5B0%5D.invisibility=" + (ssidBroadcasting?"1":"0") + 
				"&wireless_invisibility_radio_0=" + (ssidBroadcasting?"1":"0");

			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
			
			//Wait until the process has finished
			allDone.WaitOne();
			allDone.Reset();
			request.Abort();

			System.Threading.Thread.Sleep(1000);// give some time to let web page update
		}

		public bool Is8021XEnabled
		{
			get
			{
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to 8021x status: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("8021x status not updated: Device not accessible.");
				}
				
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetSecuritySettings(str);
				return use8021x;
			}
		}


		/// <summary>
		/// Unlike the other accessors, the getter reports Unknown instead of throwing when the
		/// device is not open or not reachable.
		/// </summary>
		public PowerStatus WirelessPower
		{
			get
			{
				if (status == NetworkDeviceStatus.NotOpened ||
					status == NetworkDeviceStatus.OffLine ||
					status == NetworkDeviceStatus.OnLine)
				{
					return PowerStatus.Unknown;
				}
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetRadioPwrStatus(str);
				return wirelessPowerStatus;
			}
			set
			{
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Wireless Power Status: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Wireless Power Status can not be set: Device not accessible.");
				}
				// Unknown is refused because the post can only toggle the radio between on and
				// off.
				if (value.Equals(PowerStatus.Unknown))
				{
					throw new CDeviceCfgException ("bad parameter, setting wireless power to unknown is unacceptable");
				}
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetRadioPwrStatus(str);
				if (!wirelessPowerStatus.Equals(value))
				{
					// FlipPowerStatus posts the opposite of wirelessPowerStatus, so it relies on
					// the read just above being current.
					FlipPowerStatus();
				}
				else
				{
					return;
				}
				
				str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
				GetRadioPwrStatus(str);
				if (!wirelessPowerStatus.Equals(value))
				{
					throw new CDeviceCfgException("Could not set Power status to " + value.ToString() + ", the current power status is " + wirelessPowerStatus.ToString());
				}
			}
		}
		/// <summary>
		/// Toggles the radio relative to the last parsed state: Off posts radio_control 1 and
		/// anything else posts 0, which matches GetRadioPwrStatus treating 0 as off. The schedule
		/// field is sent as Always in the same body.
		/// </summary>
		private void FlipPowerStatus()
		{

			HttpWebRequest request;

			request = (HttpWebRequest) WebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
			PreparePost();
			request.ContentType = "application/x-www-form-urlencoded";


			RequestState rs = new RequestState();
			rs.request = request;
			processName = "D-link DIR625 Flip Wireless power settings.";
			postString = "config.wireless%5B0%5D.radio_control=" + 
				(wirelessPowerStatus == PowerStatus.Off ? "1":"0") +
				"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wlan_schedule_name=Always";

			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
			
			//Wait until the send has finished
			allDone.WaitOne();
			allDone.Reset();
			request.Abort();

			System.Threading.Thread.Sleep(1000);// give some time to let web page update
		}

		public ArrayList RadiosUsed
		{
			get
			{
				return myRadios;		
			}
		}
		/// <summary>
		/// The radio type is fixed; assignments are accepted and ignored.
		/// </summary>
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
			get
			{
				return mySSIDs;		
			}
		}
		public ArrayList AllRadios
		{
			get
			{
				return myRadios;		
			}
		}

		public WirelessBand BandInUse
		{
			get
			{
				return band;		
			}
		}

		
		/// <summary>
		/// Both filter flags are refreshed by GetMACFilteringInfo, which also rebuilds macList as a
		/// side effect.
		/// </summary>
		public bool IsUsingMACFiltering
		{
			get
			{
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
				GetMACFilteringInfo();
				return useMACFiltering;
			}
		}

		public bool IsUsingMACFilterForwarding
		{
			get
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
				
				GetMACFilteringInfo();
				return useMACFilterForwarding;
			}
		}
		/// <summary>
		/// Turns MAC filtering off altogether. Unlike the wireless-page setters, it throws when the
		/// post gets no response, and it does not read the page back.
		/// </summary>
		public void DisableMacFForwarding()
		{
			HttpWebRequest request;

			request = (HttpWebRequest) WebRequest.Create("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");
			request.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
			request.Method = "POST";
			PreparePost();
			request.ContentType = "application/x-www-form-urlencoded";


			RequestState rs = new RequestState();
			rs.request = request;
			processName = "D-link DIR625 disable MAC filtering";
			postString = "config.mac_filter_enabled=false&config.mac_allow_deny=0&mode=0";

			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
			
			//Wait until the send has finished
			allDone.WaitOne();
			allDone.Reset();
			request.Abort();
			if (rs.response == null)
			{
				throw new CDeviceCfgException("Could not disable MAC filtering: the device did not accept the change.");
			}

			System.Threading.Thread.Sleep(1000);// give some time to let web page update
		}
		/// <summary>
		/// Uses the flags and list left by the last MAC filter read without refreshing them, and
		/// returns null when that read found forwarding mode.
		/// </summary>
		public MACList BlockList
		{
			get
			{
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
				if (useMACFilterForwarding)
				{
					return null;
				}
				return macList;	
			}
		}
		/// <summary>
		/// Refreshes first, then returns null only when filtering is on in blocking mode; with
		/// filtering off, the empty macList is returned.
		/// </summary>
		public MACList ForwardList
		{
			get
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
				
				GetMACFilteringInfo();
				if (!useMACFilterForwarding && useMACFiltering)
				{
					return null;
				}
				return macList;	
			}
		}


		/// <summary>
		/// Reads the DHCP setting from the network page rather than the wireless page.
		/// </summary>
		public bool IsDhcpServerOn
		{
			get
			{
				
				if (this.status == NetworkDeviceStatus.NotOpened)
				{
					throw new CDeviceInvalidAccessException("Invalid access to DHCP server settings: Device not opened.");
				}
				if (this.status == NetworkDeviceStatus.OffLine ||
					this.status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("DHCP server settings not updated: Device not accessible.");
				}
				
				string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Network.shtml","http://"+ipAddress);
				GetDHCPSettings(str);
				return bUseDhcp;
			}
			set
			{
			}		
			}


		
		/// <summary>
		/// Fetches a page, logging in again first when the session may have expired. If login
		/// fails, it shows a message box and returns null instead of throwing. Each call waits one
		/// second before the request and then restarts the 60-second timer.
		/// </summary>
		private string GetDlinkWebContent(string url)
		{
			// Example: a fetch 30 seconds after the previous one skips login; a fetch 61 seconds
			// after it logs in.
			if ( (DateTime.Now - lastLoginTime).TotalSeconds >= LOGINEXPIRETIMEPERIODINSECONDS)
			{
				try
				{
					this.CheckDeviceHttpAccess();
				}
				catch (System.Exception)
				{
					System.Windows.Forms.MessageBox.Show("There is exception when trying to check if the device is http accessible. Possibly the IP address of the device is not correct, or the device is in fault" , "Alert",MessageBoxButtons.OK);
					return null;
				}
			}
			System.Threading.Thread.Sleep(1000);// give some time to let web page update

			// Restarting the timer on every fetch means login is repeated only after 60 seconds
			// without any fetch.
			lastLoginTime = DateTime.Now;
			return  this.GetContent(url);
		}

		/// <summary>
		/// Same as the one-argument form but passes a Referer to GetContent; every page read in
		/// this class uses this overload.
		/// </summary>
		private string GetDlinkWebContent(string url , string refer)
		{
			if ( (DateTime.Now - lastLoginTime).TotalSeconds >= LOGINEXPIRETIMEPERIODINSECONDS)
			{
				try
				{
					this.CheckDeviceHttpAccess();
				}
				catch (System.Exception)
				{
					System.Windows.Forms.MessageBox.Show("There is exception when trying to check if the device is http accessible. Possibly the IP address of the device is not correct, or the device is in fault" , "Alert",MessageBoxButtons.OK);
					return null;
				}
			}
			System.Threading.Thread.Sleep(1000);// give some time to let web page update

			lastLoginTime = DateTime.Now;
			return  this.GetContent(url, refer);
		}


		/// <summary>
		/// Logs in before every post regardless of the timer. A failed login shows a message box
		/// and returns normally, so the caller still sends its post.
		/// </summary>
		void PreparePost()
		{
			try
			{
				this.CheckDeviceHttpAccess();
			}
			catch (System.Exception)
			{
				System.Windows.Forms.MessageBox.Show("There is exception when trying to check if the device is http accessible. Possibly the IP address of the device is not correct, or the device is in fault" , "Alert",MessageBoxButtons.OK);
				return;
			}
			// Restarts the timer, so reads right after the post reuse this login.
			lastLoginTime = DateTime.Now;
			System.Threading.Thread.Sleep(1000);// give some time to let web page update
			return;
		}


		/// <summary>
		/// Refreshes all wireless fields and the MAC filter state with one read of each page.
		/// </summary>
		public void GetWirelessParameters()
		{
			if (this.status == NetworkDeviceStatus.NotOpened)
			{
				throw new CDeviceInvalidAccessException("Invalid access to get wireless parameters: Device not opened.");
			}
			if (this.status == NetworkDeviceStatus.OffLine ||
				this.status == NetworkDeviceStatus.OnLine)
			{
				throw new CDeviceWebAccessException("wireless parameters not updated: Device not accessible.");
			}
			
			GetWireless11gPage();
			GetMACFilteringInfo();
		}

		/// <summary>
		/// One fetch of the wireless page feeds every parser, so the radio, SSID, channel,
		/// auto-channel and security fields all come from the same snapshot.
		/// </summary>
		private void GetWireless11gPage()
		{
			string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml" ,"http://"+ipAddress);
			GetRadioPwrStatus(str);
			GetSSID(str);
			GetChannelNumber(str);
			GetAutoChannelSelectStatus(str);
			GetSecuritySettings(str);
				
			if (authenticationState.Equals(AuthenticationType.WPAPSK))
			{
				GetPskInfo(str);
			}

		}


		/// <summary>
		/// Finds the radio control input and treats value 0 within the next 100 characters as off
		/// and anything else as on. If the input is missing, the previous wirelessPowerStatus is
		/// kept, initially Unknown.
		/// </summary>
		private void GetRadioPwrStatus(string str)
		{

			int start = 0;
			int len = str.Length;
			int index = len - start;
			
			int pos = str.IndexOf("id=\"wireless_radio_control_0\"", start, index);
			if (  pos > 0 )
			{
				int end_pos = str.IndexOf("value=\"0\"", pos, 100);
				if (end_pos > pos )
				{
					this.wirelessPowerStatus = PowerStatus.Off;
					return ;
				}
				else
				{
					this.wirelessPowerStatus = PowerStatus.On;
				}
			}
			
			return;
		}

		/// <summary>
		/// Copies the value attribute of the SSID input into ssid. A missing input or value
		/// attribute throws; a missing closing quote returns with ssid unchanged.
		/// </summary>
		void  GetSSID(string str)
		{
			int start = 0;
			int len = str.Length;
			int index = len - start;
			string pattern = "id=\"wireless_SSID_0\"";
			int pattern_len = pattern.Length;
			
			int pos = str.IndexOf(pattern, start, len-start);
			// The test is greater than start, that is greater than 0, so an id at the very first
			// character counts as missing.
			if (  pos > start )
			{

				int value_pos = str.IndexOf("value=\"", pos+pattern_len, (len - pos - pattern_len));
				if ( value_pos > pos)
				{
					string value  = "value=\"" ;
					int value_len = value.Length;

					//find the quote at the tail of <input ... value="00601d654d0f"
					int end_pos = str.IndexOf("\"", value_pos + value_len);
					if (end_pos > value_pos)
					{
						ssid =   str.Substring(value_pos + value_len, end_pos -value_pos - value_len );
						return;
					}
				}
				else
				{
					throw new CDeviceCfgException("wrong searching pattern in finding ssid");
				}
			}
			else
			{
				throw new CDeviceCfgException("problem in searching for wireless ESSID");
			}
		}
		
		/// <summary>
		/// Sets ssidBroadcasting true when value 0 appears within 100 characters of the
		/// invisibility input, and false otherwise; a missing input leaves the field unchanged.
		/// </summary>
		private void GetSSIDBroadcasting(string str)
		{
			int start = 0;
			int len = str.Length;
			int index = len - start;

			int pos;
			pos = str.IndexOf("id=\"wireless_invisibility_0\"", start, index);
			if (pos > 0)
			{
				int end_pos = str.IndexOf("value=\"0\"", pos, 100);
				if (end_pos > pos)
				{
					this.ssidBroadcasting = true ;
					return ;
				}
				else
				{
					this.ssidBroadcasting = false;
				}
			}
		}

		/// <summary>
		/// Stores 0 when automatic channel selection is on; otherwise it parses the channel value
		/// and derives the frequency from it. Example: automatic selection off and channel value 6
		/// give channelNumber 6 and the converter's frequency for channel 6.
		/// </summary>
		private void GetChannelNumber(string str)
		{
			int start = 0;
			int len = str.Length;
			int index = len - start;

			int pos;
			pos = str.IndexOf(@"name=""config.wireless[0].auto_channel""", start, index);
			if (pos > 0)
			{
				//autochannel
				int end_pos = str.IndexOf(@"value=""true""", pos, 100);
				if (end_pos > pos)
				{
					// Returns before the frequency update, so frequency keeps its previous value
					// while the channel is automatic.
					this.channelNumber = 0 ;
					return ;
				}
			}
			else
			{
				// A missing auto-channel field only warns; parsing continues with the fixed
				// channel.
				MessageBox.Show ("Did not find auto channel setting information on Dlink DIR 655!" , "Alert",MessageBoxButtons.OK);
			}

			// The pattern has no closing quote, so it matches the first name attribute that starts
			// with config.wireless[0].channel.
			string pattern = @"name=""config.wireless[0].channel";
			int pattern_len = pattern.Length;
			
			int pos1 = str.IndexOf(pattern, start, index);
			if (pos1 > start  )
			{
				int value_pos = str.IndexOf(@"value=""", pos1+pattern_len,(len - pos1-pattern_len) );
				if (value_pos > pos1)
				{
					string value  = @"value=""" ;
					int value_len = value.Length;

					int end_pos = str.IndexOf(@"""", value_pos + value_len);
					if (end_pos > value_pos)
					{
						// int.Parse throws FormatException if the value is not a plain integer.
						this.channelNumber  =int.Parse(str.Substring(value_pos + value_len, end_pos - value_pos - value_len));
					}
				}
				else
				{
					throw new CDeviceCfgException("wrong searching pattern in finding channel number");
				}

			}
			else
			{
				throw new CDeviceCfgException("problem in searching for wireless Channel number");
			}
			this.frequency  = ChannelFrequencyConverter.ChannelToFreqMHz(this.channelNumber);
		}

		/// <summary>
		/// Sets useChannelAutoSelect from the auto-channel input: only the exact text false gives
		/// false, and any other value, empty included, gives true. A missing input or value
		/// attribute throws.
		/// </summary>
		private void GetAutoChannelSelectStatus(string str)
		{
			int start = 0;
			int len = str.Length;
			int index = len - start;
			string pattern = "id=\"wireless_auto_channel_0\"";
			int pattern_len = pattern.Length;
			
			int pos = str.IndexOf(pattern, start, len - start);
			if (  pos > start )
			{

				int value_pos = str.IndexOf("value=\"", pos+pattern_len, (len - pos - pattern_len));
				if ( value_pos > pos)
				{
					string value  = "value=\"" ;
					int value_len = value.Length;

					int end_pos = str.IndexOf("\"", value_pos + value_len);
					if (end_pos > value_pos)
					{
						this.useChannelAutoSelect = (str.Substring(value_pos + value_len, end_pos -value_pos - value_len ).CompareTo("false") == 0 ? false : true);
						return;
					}
				}
				else
				{
					throw new CDeviceCfgException("wrong searching pattern in finding auto channel");
				}

			}
			else
			{
				throw new CDeviceCfgException("problem in searching for wireless auto Channel");
			}
		}

		/// <summary>
		/// Derives authenticationState and encryptionState from the WEP, 802.1X and WPA inputs plus
		/// the WPA mode and cipher codes. Mode 1 is WPA, 2 is WPA or WPA2 and 3 is WPA2, each taken
		/// as PSK when 802.1X is off; cipher 1 is TKIP, 2 is AES and 3 is both. Example: WEP off,
		/// 802.1X off, WPA on, mode 3 and cipher 2 give WPA2PSK with AESCCMP, and then the PSK is
		/// read. Combinations outside these branches leave the previous values in place.
		/// </summary>
		private void GetSecuritySettings(string str)
		{
			int start = 0;
			int len = str.Length;
			int index = len - start;

			bool wep_enabled, wpa_enabled;
			wep_enabled = wpa_enabled = false ;
			
			int pos;
			           
			pos = str.IndexOf("id=\"wireless_wepon_0\"", start, index);
			if (pos > 0)
			{
				// An input counts as disabled only if value false appears within 120 characters of
				// its id; any other value in that window means enabled.
				int end_pos = str.IndexOf("value=\"false\"", pos, 120);
				if (end_pos > pos)
				{
					wep_enabled = false;
				}
				else
				{
					wep_enabled = true;
				}
			}

			// Unlike the two locals, use8021x is a field, so a missing input keeps the value from
			// the previous parse.
			pos = str.IndexOf("id=\"wireless_ieee8021x_enabled_0\"", start, index);
			if (pos > 0)
			{
				int end_pos = str.IndexOf("value=\"false\"", pos, 130);
				if (end_pos > pos)
				{
					use8021x = false;
				}
				else
				{
					use8021x = true;
				}
			}

			pos = str.IndexOf("id=\"wireless_wpa_enabled_0\"", start, index);
			if (pos > 0)
			{
				int end_pos = str.IndexOf("value=\"false\"", pos, 120);
				if (end_pos > pos)
				{
					wpa_enabled = false;
				}
				else
				{
					wpa_enabled = true;
				}
			}

			// When neither branch is taken, for example WEP together with 802.1X, the earlier
			// authentication and encryption states stay.
			if (!wep_enabled && !use8021x && !wpa_enabled)
			{
				// NO ENCRYPTION, AUTH TYPE IS OPEN
				this.authenticationState = AuthenticationType.OpenSystem;
				this.encryptionState = EncryptionType.NoEncryption;
			}
			else if (wep_enabled && !use8021x && !wpa_enabled)
			{
				this.authenticationState = AuthenticationType.OpenSystem;
				this.encryptionState = EncryptionType.WEP40or128;
			}

			pos = str.IndexOf("id=\"wireless_wpa_mode_0\"", start, index);
			int wpa_mode = -1;
			if (pos > 0)
			{
				int end_pos = str.IndexOf("value=\"", pos, 100);
				if (end_pos > pos)
				{
					// Only one character after value=" is read, so the mode code must be a single
					// digit; a non-digit makes int.Parse throw.
					wpa_mode = int.Parse(str.Substring(end_pos +  "value=\"".Length, 1 ));
				}
			}
			// Without the mode input, wpa_mode stays -1 and none of the branches match.
			if (wpa_mode == 1 && !use8021x && wpa_enabled != false )
			{
				this.authenticationState = AuthenticationType.WPAPSK;	
			}
			else if (wpa_mode == 2 && !use8021x && wpa_enabled != false  )
			{
				this.authenticationState = AuthenticationType.WPAPSKorWPA2PSK;
			}
			else if (wpa_mode == 3 && !use8021x && wpa_enabled != false  )
			{
				this.authenticationState = AuthenticationType.WPA2PSK;
			}
			else if (wpa_mode == 1 && use8021x && wpa_enabled != false  )
			{
				this.authenticationState = AuthenticationType.WPA;
			}
			else if (wpa_mode == 2 && use8021x && wpa_enabled != false  )
			{
				this.authenticationState = AuthenticationType.WPAorWPA2;
			}
			else if(wpa_mode == 3 && use8021x)
			{
				if (wpa_enabled)
				{
					this.authenticationState = AuthenticationType.WPA2;
				}
			}

			pos = str.IndexOf("id=\"wireless_wpa_cipher_0\"", start, index);
			int cipher = -1;
			if (pos > 0)
			{
				int end_pos = str.IndexOf("value=\"", pos, 100);
				if (end_pos > pos)
				{
					// Same single-digit rule as for the mode code.
					cipher  = int.Parse(str.Substring(end_pos+"value=\"".Length, 1));
				}
			}

			if (cipher == 1 && wpa_enabled != false  )
			{
				encryptionState = EncryptionType.TKIPOnly;
			}
			else if (cipher == 2 && wpa_enabled != false  )
			{
				encryptionState = EncryptionType.AESCCMP;
			}
			else if (cipher == 3)
			{
				if (wpa_enabled)
				{
					encryptionState = EncryptionType.TKIPOrAESCCMP;
				}
			}
			// The key is read only for the three PSK types; 802.1X modes keep whatever wpaPskKey
			// held.
			if (authenticationState == AuthenticationType.WPA2PSK ||
				authenticationState == AuthenticationType.WPAPSK ||
				authenticationState == AuthenticationType.WPAPSKorWPA2PSK)
			{
				GetPskInfo(str);
			}
			return;
		}

		/// <summary>
		/// Extracts the passphrase from the value attribute of the PSK input, which must start
		/// within 200 characters of the id and close within 100 characters after that. Each missing
		/// piece throws, with a level number telling which search failed.
		/// </summary>
		private void GetPskInfo(string str)
		{
			int start = 0;
			int len = str.Length;
			int index = len - start;

			int pos = str.IndexOf("id=\"wireless_wpa_psk_0\"", start, index);
			if (pos > -1)
			{
				int value_pos = str.IndexOf("value=\"", pos, 200 );
				if (value_pos > pos)
				{
					int end_pos = str.IndexOf("\"",value_pos +@"value=""".Length, 100);
					if (end_pos > value_pos)
					{
						int value_len =  @"value=""".Length ;
						string pskKey = str.Substring(value_pos+value_len, end_pos - value_pos - value_len);
						// The key object is created once and then updated in place, so a reference
						// returned earlier by WpaPskKeyValue sees later reads.
						if (this.wpaPskKey == null)
						{
							this.wpaPskKey = new WPAPSKKey();
						}
						this.wpaPskKey.PSKKey = pskKey;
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
			else
			{
				throw new CDeviceCfgException("Incorrect searching for PSK key  level 1");
			}
		}

		/// <summary>
		/// Empties macList before reading, so local additions not yet posted are lost. The list is
		/// filled only when filtering is on; with filtering off it stays empty.
		/// </summary>
		private void GetMACFilteringInfo()
		{
			if (this.macList == null)
			{
				macList = new MACList(MAXNUMBEROFADDRESSES);
			}
			else
			{
				macList.Clear();
			}
			string str = GetDlinkWebContent("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml" , "http://"+ipAddress);

			GetMACFilterStatus(str);
			if (useMACFiltering)
			{
                GetMACList(str);
			}	
		}

		
		/// <summary>
		/// Reads whether filtering is on and which mode it uses. Allow/deny value 0 is taken as
		/// forwarding (allow list) and 1 as blocking. Any other combination throws. Each setting is a
		/// pair of radios of one id on the page (disable before enable, allow before deny), so the
		/// checked radio of each pair is read.
		/// </summary>
		private void GetMACFilterStatus(string str)
		{
			int start = 0;
			int len = str.Length;
			int index = len - start;

			int pos;           
			pos = str.IndexOf("id=\"mac_filter_enabled\"", start, index);
			if (pos > -1)
			{
				// Finds the first checked attribute after the id, then steps back to the last
				// occurrence of the id before it, which locates the checked radio of the pair.
				pos = str.LastIndexOf("id=\"mac_filter_enabled\"", str.IndexOf("checked=\"checked\"", pos));
				// Value false next to the checked radio means filtering is off, so both flags are
				// cleared and no list is read.
				int end_pos = str.IndexOf("value=\"false\"", pos, 100);
				if (end_pos > pos)
				{
					useMACFiltering = false ;
					useMACFilterForwarding = false ;
					return ;
				}
				else
				{
					end_pos = str.IndexOf("value=\"true\"", pos, 100);
					if (end_pos > pos)
					{
						useMACFiltering = true ;
					}
					else
					{
						throw new CDeviceCfgException ("Incorrect searching MAC filtering not enable nor disabled!");
					}
					// The allow/deny pair is searched only after the enable radio. If it is
					// missing, filtering counts as on and useMACFilterForwarding keeps its
					// previous value.
					pos = str.IndexOf("id=\"mac_allow_deny\"", end_pos, len - end_pos);
					if (pos > end_pos)
					{
						pos = str.LastIndexOf("id=\"mac_allow_deny\"", str.IndexOf("checked=\"checked\"", pos));
						//value = "0"
						int value_pos = str.IndexOf("value=\"0\"", pos, 100);
						if (value_pos > pos)
						{
							useMACFilterForwarding = true ;
							return ;
						}
						else 
						{
							//value = "1"
							value_pos = str.IndexOf("value=\"1\"", pos, 100);
							if (value_pos > pos)
							{
								useMACFilterForwarding = false ;
								return ;
							}
						}
						throw new CDeviceCfgException ("Incorrect searching for mac filtering status");
					}
				}
			}
			else
			{
				throw new CDeviceCfgException ("could not find related information for mac filtering status");
			}
		}

		
		/// <summary>
		/// Walks rule slots 0 to 23 and reads the MAC of each slot whose enabled input is true.
		/// Each search starts at the previously found slot, so slots must appear in index order;
		/// disabled and missing slots are skipped, so the list holds only enabled entries in slot
		/// order.
		/// </summary>
		private void GetMACList(string str)
		{
			int start = 0;
			int len = str.Length;
			int index = len - start;

			int pos = 0;


			string macEnablePattern = "id=\"enabled_";
			string macPattern = "name=\"config.mac_filter_rules[";
			string macPattern1 = "].mac_addr\" value=\"";

			macList.Clear();
			for (int i = 0; i < MAXNUMBEROFADDRESSES; i++)
			{
				int posi = str.IndexOf(macEnablePattern + i.ToString(), start, len - start);
				if (posi > 0)
				{
					start = posi;
					// Value true must appear within 80 characters of the slot id for the entry to
					// be read.
					int enabled_pos = str.IndexOf("value=\"true\"", posi, 80);
					if (enabled_pos > 0)
					{
						string pattern = macPattern + i.ToString() + macPattern1;
						int pattern_len = pattern.Length;
						int mac_pos = str.IndexOf(pattern, start, len - start);
						if (mac_pos > start)
						{
							// Takes 17 characters, the length of a MAC written with five
							// separators, for example aa:bb:cc:dd:ee:ff.
							string macVal = str.Substring(mac_pos + pattern_len, 17);
							macList.Add(new MACAddress(macVal));
						}
						else
						{
							throw new CDeviceCfgException("Could not find the expected MAC address!");
						}
					}
				}		
			}
		}	


		public void UseRadio(IRadio radio)
		{
			return;	
		}
		public void RemoveRadio(IRadio radio)
		{
			return;	
		}

		/// <summary>
		/// Returns true without posting when the device is already open with no encryption.
		/// Otherwise it posts and returns whether the read-back shows open with no encryption,
		/// returning false rather than throwing.
		/// </summary>
		public bool SetNoEncryption()
		{
			string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
			GetSecuritySettings(str);
			if (authenticationState.Equals(AuthenticationType.OpenSystem) &&
				encryptionState.Equals(EncryptionType.NoEncryption))
			{
				return true;
			}

			OpenNoEncryption();
			str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
			GetSecuritySettings(str);
			if (!authenticationState.Equals(AuthenticationType.OpenSystem) ||
				!encryptionState.Equals(EncryptionType.NoEncryption))
			{
				return false;
			}
			return true;
			
		}

		/// <summary>
		/// Clears WEP, 802.1X and WPA in one post and sets auth to 1.
		/// </summary>
		private void OpenNoEncryption()
		{

			HttpWebRequest request;

			request = (HttpWebRequest) WebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
			PreparePost();
			request.ContentType = "application/x-www-form-urlencoded";


			RequestState rs = new RequestState();
			rs.request = request;
			processName = "D-link DIR625 set Open No Encryption";
			postString = "config.wireless%5B0%5D.ssid_profiles%5B0%5D.wepon=false" +
	"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.ieee8021x_enabled=false&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_enabled=false" +
	"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.auth=1" ;

			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
			
			//Wait until the send has finished
			allDone.WaitOne();
			allDone.Reset();
			request.Abort();

			System.Threading.Thread.Sleep(1000);// give some time to let web page update
		}

		/// <summary>
		/// Sends the SSID, WPA mode, cipher, fixed rekey time and passphrase in one post, using the
		/// same mode and cipher codes as SetPSK.
		/// </summary>
		public bool SetWpaPskWithSSID(string ssid, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
		{
			this.newPskKey = psk;
			this.newCipherMode = cipher;
			this.newPskMode = psk_mode;
			this.newSSID = ssid;

			HttpWebRequest request;
			request = (HttpWebRequest) WebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
			PreparePost();

			request.ContentType = "application/x-www-form-urlencoded";


			RequestState rs = new RequestState();
			rs.request = request;
			
			// 1 WPA 2 WPA or WPA2 3 WPA2
			
			string wpamode = "2";
			// Any mode other than WPAPSK or WPA2PSK posts 2, and any cipher other than TKIP or AES
			// posts 3. Example: WPA2PSK with AES gives wpa_mode 3 and wpa_cipher 2.
			if (newPskMode == PSKMode.WPAPSK)
			{
				wpamode = "1";
			}
			else if (newPskMode == PSKMode.WPA2PSK)
			{
				wpamode = "3";
			}


			string cipherStr = "3";
			if (newCipherMode == CipherMode.TKIP)
			{
				cipherStr = "1";
			}
			else if (newCipherMode == CipherMode.AES)
			{
				cipherStr = "2";
			}

			//1,new_ssid 2, authentication type 3, encryption mode 4, PSK Key
			postString =   @"config.wireless%5B0%5D.ssid_profiles%5B0%5D.auth=1" +
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.ssid=" + 
				Uri.EscapeDataString(newSSID) + @"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wepon=false" +
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.ieee8021x_enabled=false" + 
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_enabled=true" + 
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_mode=" + wpamode +
	              @"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_cipher=" + cipherStr + 
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_rekey_time=3600"  +				 
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_psk=" + 
				Uri.EscapeDataString(this.newPskKey.PSKKey);
			processName = "Change setting for SSID and Authentication/Encryptions on Dlink-625";

			// The SSID and key change is posted through the disconnect-tolerant callback, so no
			// response is required. The method returns true without reading the settings back once
			// the post is written, and false when it could not be sent.
			request.BeginGetRequestStream(new AsyncCallback(CallbackWithDisconnect), rs);
			
			//Wait until the send has finished
			allDone.WaitOne();
			allDone.Reset();
			request.Abort();

			System.Threading.Thread.Sleep(1000);// give some time to let web page update
			return rs.streamResponse != null;
		}


		/// <summary>
		/// Used when the POST changes the SSID or security. Any error while sending the post or
		/// reading the response is swallowed, and allDone is always set in finally so the caller
		/// never blocks forever. The request stream is kept in the request state once the post is
		/// written, which tells the caller that it went out.
		/// </summary>
		private void CallbackWithDisconnect(IAsyncResult asynchronousResult)
		{
			RequestState currentState = (RequestState) asynchronousResult.AsyncState;
			HttpWebRequest currentRequest = currentState.request; 
			try
			{
				Stream streamResponse = currentRequest.EndGetRequestStream(asynchronousResult);

				//Convert the string into an array of bytes
				ASCIIEncoding encoding = new ASCIIEncoding();
				byte[] bytes = encoding.GetBytes(postString);
 
				//Write the bytes into the stream
				streamResponse.Write(bytes, 0, postString.Length);
				streamResponse.Close();
				// Stored only after the body is written, so a non-null value means the post
				// reached the stream. It is set before the response is requested, so a connection
				// dropped afterwards still counts as sent.
				currentState.streamResponse = streamResponse;

				//Get response
				HttpWebResponse re = (HttpWebResponse) currentRequest.GetResponse();
			}
			catch
			{
			}
			finally
			{
				allDone.Set();
			}
		}
		/// <summary>
		/// Shared request-stream callback. It writes postString as ASCII, reads the response, and
		/// then signals allDone so the blocked setter can continue. postString and allDone are
		/// shared instance state, so only one set operation may be in flight at a time. An error
		/// status, a timeout or a lost connection is caught here, so allDone is always set; the
		/// request state's response then stays null, which tells the setter that the post failed.
		/// </summary>
		private void generic_Callback(IAsyncResult asynchronousResult)
		{
			RequestState currentState = (RequestState) asynchronousResult.AsyncState;
			HttpWebRequest currentRequest = currentState.request; 
			try
			{
				Stream streamResponse = currentRequest.EndGetRequestStream(asynchronousResult);

				//Convert the string into an array of bytes
				ASCIIEncoding encoding = new ASCIIEncoding();
				byte[] bytes = encoding.GetBytes(postString);
 
				//Write the bytes into the stream
				streamResponse.Write(bytes, 0, postString.Length);
				streamResponse.Close();

				//Get response
				HttpWebResponse response = (HttpWebResponse)currentRequest.GetResponse();
				int trial=0;
				// When the status is neither 200 nor 302, GetResponse is called again up to 15
				// times, a second apart, so a callback can hold the caller for about 15 seconds
				// plus request time.
				while (response.StatusCode != HttpStatusCode.Found &&  //statusCode 302 is redirect, not requested!
					response.StatusCode != HttpStatusCode.OK  &&
					trial < 15 )
				{
					System.Threading.Thread.Sleep(1000);
					trial ++;
					response = (HttpWebResponse)currentRequest.GetResponse();
				}
				// Set only after the loop, so a null response tells callers that some step threw.
				currentState.response = response;
			}
			catch
			{
			}
			finally
			{
				allDone.Set();
			}
		}

		/// <summary>
		/// Returns true without posting when the mode, cipher and key already match. Otherwise it
		/// posts through SetPSK and returns whether the read-back shows the requested mode and
		/// passphrase. The mode is compared by the names the two converters give.
		/// </summary>
		public bool SetWpaPsk(WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
		{
			string str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml" ,"http://"+ipAddress);
			GetSecuritySettings(str);
			// The early exit applies only when the device already has the requested mode, cipher
			// and key. It compares key objects rather than key strings.
			if (AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authenticationState].CompareTo(PSKModeStringConverter.PSKModeString[(int)psk_mode]) == 0 &&
				encryptionState == (cipher == CipherMode.TKIP ? EncryptionType.TKIPOnly : cipher == CipherMode.AES ? EncryptionType.AESCCMP : EncryptionType.TKIPOrAESCCMP) &&
				wpaPskKey.Equals(psk))
			{
				return true;
			}

			// SetPSK builds its body from these fields, so they must be set before the call.
			newPskKey = psk;
			newCipherMode = cipher;
			newPskMode = psk_mode;
			
			SetPSK();
			
			str = GetDlinkWebContent("http://" + ipAddress + "/Basic/Wireless.shtml","http://"+ipAddress);
			GetSecuritySettings(str);
			if (AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authenticationState].CompareTo(PSKModeStringConverter.PSKModeString[(int)psk_mode]) != 0)
			{
				return false;
			}
			// The cipher is not part of the read-back check, only the mode and the key text.
			if (wpaPskKey.PSKKey.CompareTo(psk.PSKKey) != 0) 
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Turns off WEP and 802.1X, turns on WPA and posts the mode, cipher and passphrase,
		/// without touching the SSID.
		/// </summary>
		private void SetPSK()
		{
			HttpWebRequest request;
			request = (HttpWebRequest) WebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");

			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
			PreparePost();
			request.ContentType = "application/x-www-form-urlencoded";


			RequestState rs = new RequestState();
			rs.request = request;
			processName = "D-link DIR625 set WPA PSK";

			// Mode codes: 1 for WPA, 3 for WPA2 and 2 for any other mode; cipher codes: 1 for
			// TKIP, 2 for AES and 3 for any other.
			string wpamode = "2";
			if (newPskMode == PSKMode.WPAPSK)
			{
				wpamode = "1";
			}
			else if (newPskMode == PSKMode.WPA2PSK)
			{
				wpamode = "3";
			}

			string cipher = "3";
			if (newCipherMode == CipherMode.TKIP)
			{
				cipher = "1";
			}
			else if (newCipherMode == CipherMode.AES)
			{
				cipher = "2";
			}
			// The passphrase is appended URL-encoded. The rekey time is fixed at 3600 seconds.
			postString =  @"config.wireless%5B0%5D.ssid_profiles%5B0%5D.auth=1" + 
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wepon=false" + 
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.ieee8021x_enabled=false" + 
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_enabled=true" + 
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_mode=" + wpamode +
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_cipher=" + cipher + 
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_rekey_time=3600" +
				@"&config.wireless%5B0%5D.ssid_profiles%5B0%5D.wpa_psk=" + Uri.EscapeDataString(this.newPskKey.PSKKey);

			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
			
			//Wait until the send has finished
			allDone.WaitOne();
			allDone.Reset();
			request.Abort();

			System.Threading.Thread.Sleep(1000);// give some time to let web page update
		}

		/// <summary>
		/// Changes only the local list, read from the device only while it is empty, so an
		/// earlier addition not yet sent is kept. Nothing is sent until UpdateMacFilterForwarding.
		/// A duplicate counts as success, and a full list returns false.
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

		/// <summary>
		/// Posts the local macList as an allow list. The list must have been read or edited first,
		/// because this method does not read the device.
		/// </summary>
		public void UpdateMacFilterForwarding()
		{
			if (this.status == NetworkDeviceStatus.NotOpened)
			{
				throw new CDeviceInvalidAccessException("Invalid access to set MAC filters: Device not opened.");
			}
			if (this.status == NetworkDeviceStatus.OffLine ||
				this.status == NetworkDeviceStatus.OnLine)
			{
				throw new CDeviceWebAccessException("MAC filter settings can not be changed: Device not accessible.");
			}
			
			if (this.macList == null)
			{
				throw new CDeviceCfgException("MAC List not created, how can this happen?");
			}
			UpdateMACForwardListOnDevice();
		}

		/// <summary>
		/// Rewrites all 24 rule slots: list entries fill slots from 0 upward, and the rest are
		/// cleared with used 0, enabled false and an empty address. Example: two addresses fill
		/// slots 0 and 1 and clear slots 2 to 23. It throws if the post gets no response.
		/// </summary>
		private void UpdateMACForwardListOnDevice()
		{
			HttpWebRequest request;

			request = (HttpWebRequest) WebRequest.Create("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");
			request.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
			request.Method = "POST";
			PreparePost();
			request.ContentType = "application/x-www-form-urlencoded";


			RequestState rs = new RequestState();
			rs.request = request;
			
			// allow_deny 0 is the value that GetMACFilterStatus reads back as forwarding.
			string MAC_POST_1_1 = "config.mac_filter_enabled=true&config.mac_allow_deny=0&mode=1";
			string MAC_POST_2_1 = "&config.mac_filter_rules%5B";
			string MAC_POST_2_2 = "%5D.used=1&config.mac_filter_rules%5B";
			string MAC_POST_2_3 = "%5D.enabled=true&config.mac_filter_rules%5B";
			string MAC_POST_2_4 = "%5D.mac_addr=";
			string MAC_POST_3_2 = "%5D.used=0&config.mac_filter_rules%5B";
			string MAC_POST_3_3 = "%5D.enabled=false&config.mac_filter_rules%5B";

			postString = MAC_POST_1_1;
			int i  = 0;




			// Each entry is posted as used 1 and enabled true, with the colons of the address sent
			// encoded as %3A.
			for (i  = 0; i < this.macList.count; i ++)
			{
				MACAddress mac = (MACAddress) this.macList[i];
				// The address text is split at colons into six parts, so ToStringWithFiveColons
				// must yield exactly five colons.
				string[] macBytes = mac.ToStringWithFiveColons().Split(new Char [] {':'} );

				//&config.mac_filter_rules[n].used=1
				//&config.mac_filter_rules[n].enabled=true
				//&config.mac_filter_rules[n].mac_addr=00:00:00:00:02:df


				postString +=   MAC_POST_2_1 + i.ToString() + MAC_POST_2_2 + i.ToString() + MAC_POST_2_3 + i.ToString() + MAC_POST_2_4 +
					macBytes[0] + "%3A" + macBytes[1] + "%3A" + macBytes[2] + "%3A" +  
					macBytes[3] + "%3A" + macBytes[4] + "%3A" + macBytes[5];
			}
			//clear the rest
			for (int j = i; j < 24; j ++)
			{
				// Slots from the list size up to 23 are posted as unused with an empty address,
				// which clears them in the same body.
				postString +=   MAC_POST_2_1 + j.ToString() + MAC_POST_3_2 + j.ToString() + MAC_POST_3_3 + j.ToString() + MAC_POST_2_4;
			}

			processName = "Update MAC Filtering list on Dlink 655";

			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), rs);
			
			//Wait until the send has finished
			allDone.WaitOne();
			allDone.Reset();
			request.Abort();
			if (rs.response == null)
			{
				throw new CDeviceCfgException("Could not update the MAC filter list: the device did not accept the change.");
			}

			System.Threading.Thread.Sleep(1000);// give some time to let web page update
		}


		/// <summary>
		/// Removes the address from the local list only and returns true whether or not it was
		/// present; UpdateMacFilterForwarding must follow to change the device. Unlike
		/// AddMacFilterForwardToList, it does not read the device when the list is empty.
		/// </summary>
		public bool DropMacFilterForwardFromList(MACAddress macAddress)
		{
			if (this.macList.count == 0)
			{
				return true;
			}

			if (!macList.Contains(macAddress))
			{
				return true;
			}

			this.macList.Delete(macAddress);

			return true;
		}

		public IApBss GetTheOnlyBss()
		{
			return this;
		}

		/// <summary>
		/// Refreshes the wireless fields first, then returns this device when the SSID matches
		/// exactly, and null otherwise.
		/// </summary>
		public IApBss GetBssBySsid(string ssid)
		{
			GetWireless11gPage();
			if (ssid.CompareTo(this.ssid) == 0)
			{
				return this;
			}
			return null;

		}

		
		public void AddApBss(IApBss bss)
		{
			return;	
		}
		public void RemoveBssByName(string ssid)
		{
			return;
		}
		
		/// <summary>
		/// Lists associated stations from the station XML. The reused list is cleared first, so
		/// references from earlier calls see the new contents. An empty element, a missing element
		/// or an empty body give an empty list; an assoc entry without mac or ip_address tags
		/// throws.
		/// </summary>
		public ArrayList GetAssociationMacAddresses()
		{
			string str  = GetDlinkWebContent("http://" + ipAddress + "/wifi_assoc.xml" ,"http://"+ipAddress);
			int end = str.Length;
			if (myAssociatedStas == null)
			{
				myAssociatedStas = new ArrayList();
			}
			if (myAssociatedStas.Count > 0)
			{
				myAssociatedStas.Clear();
			}


			// Self-closing form, present when no station is associated.
			if (str.IndexOf("<wifi_assoc />", 0, end) > 0)
			{
				return myAssociatedStas;
			}

			//search for<wifi_assoc>
			int pos;
			pos = str.IndexOf("<wifi_assoc>" , 0, end);
			if (pos < 0 )
			{
				return myAssociatedStas;
			}



			//search for</wifi_assoc>
			end = str.IndexOf("</wifi_assoc>", pos, end - pos);
			// Restricts later searches to the inside of the outer element.
			if (end <= pos +@"<wifi_assoc>".Length)
			{
				return myAssociatedStas;
			}


			int assoc_pos = str.IndexOf("<assoc>",pos , end - pos);
			// Each pass handles one entry; the loop ends when no further opening tag lies before
			// the outer closing tag.
			while (assoc_pos >= pos)
			{
				int assoc_end = str.IndexOf(@"</assoc>", assoc_pos , end - assoc_pos);
				if (assoc_end < assoc_pos)
				{
					throw new Exception("no matching </assoc> in the xml file for association info");
				}

				int mac_pos = str.IndexOf(@"<mac>", assoc_pos, assoc_end-assoc_pos);
				if (mac_pos < assoc_pos)
				{
					throw new Exception(@"No <mac> address in the assoc enclosure");
				}
				int mac_end = str.IndexOf(@"</mac>", mac_pos, assoc_end-mac_pos);
				if (mac_end < mac_pos)
				{
					throw new Exception(@"No </mac> address end in the assoc enclosure");
				}
				// The MAC is taken as the 12 characters after the five-character mac tag, so it is
				// expected without separators, for example aabbccddeeff.
				string strMac = str.Substring(mac_pos+0+5, 12);

				int ip_pos = str.IndexOf(@"<ip_address>", assoc_pos, assoc_end-assoc_pos);
				if (ip_pos < assoc_pos)
				{
					throw new Exception(@"No <ip_address> address in the assoc enclosure");
				}

				int ip_end = str.IndexOf(@"</ip_address>", ip_pos, assoc_end-ip_pos);
				if (ip_end < ip_pos)
				{
					throw new Exception(@"No </ip_address> address end in the assoc enclosure");
				}

				int ip_back_len = @"<ip_address>".Length;
				string strIp = str.Substring(ip_pos+ip_back_len,ip_end-ip_pos-ip_back_len );

				AssociationInformation assoc_info =new AssociationInformation();
				assoc_info.IP = strIp;
				assoc_info.MAC = new MACAddress(strMac);
				// The SSID comes from the cached ssid field, not from this page.
				assoc_info.SSID = this.ssid;
				myAssociatedStas.Add(assoc_info);

				// Continues after this entry's closing tag.
				pos = assoc_end + @"</assoc>".Length;
				assoc_pos = str.IndexOf(@"<assoc>",pos , end - pos);

			}
			return myAssociatedStas;
		}

		/// <summary>
		/// Lists DHCP leases from the client XML as host name, IP and MAC, reusing and clearing the
		/// list the way GetAssociationMacAddresses does. Malformed entries throw.
		/// </summary>
		public ArrayList GetDhcpClients()
		{
			string str  = GetDlinkWebContent("http://" + ipAddress + "/dhcp_clients.xml" ,"http://"+ipAddress);
			int end = str.Length;
			if (myDhcpClients == null)
			{
				myDhcpClients = new ArrayList();
			}
			if (myDhcpClients.Count > 0)
			{
				myDhcpClients.Clear();
			}


			if (str.IndexOf(@"<dhcp_clients />", 0, end) > 0)
			{
				return myDhcpClients;
			}

			//search for<dhcp_clients>
			int pos;
			pos = str.IndexOf(@"<dhcp_clients>" , 0, end);
			if (pos < 0 )
			{
				return myDhcpClients;
			}

			//search for</dhcp_clients>
			end = str.IndexOf(@"</dhcp_clients>", pos, end - pos);
			if (end <= pos + @"<dhcp_clients>".Length)
			{
				return myDhcpClients;
			}

			int client_pos = str.IndexOf(@"<client>",pos , end - pos);
			while (client_pos >= pos)
			{
				int client_end = str.IndexOf(@"</client>", client_pos , end - client_pos);
				if (client_end < client_pos)
				{
					throw new Exception("no matching </client> in the xml file for dhcp client info");
				}

				int mac_pos = str.IndexOf(@"<mac>", client_pos, client_end-client_pos);
				if (mac_pos < client_pos)
				{
					throw new Exception(@"No <mac> address in the dhcp client enclosure");
				}
				int mac_end = str.IndexOf(@"</mac>", mac_pos, client_end-mac_pos);
				if (mac_end < mac_pos)
				{
					throw new Exception(@"No </mac> address end in the dhcp client enclosure");
				}
				// Here the MAC has separators: 17 characters such as aa:bb:cc:dd:ee:ff, which the
				// loop below joins into aabbccddeeff.
				string strMac = str.Substring(mac_pos+0+5, 17);
				char[] seps = {':'};
				string [] parts = strMac.Split(seps);
				string stringMac = string.Empty;
				foreach(string k in parts)
				{
					stringMac += k;
				}

				int ip_pos = str.IndexOf(@"<ip_address>", client_pos, client_end-client_pos);
				if (ip_pos < client_pos)
				{
					throw new Exception(@"No <ip_address> address in the dhcp client enclosure");
				}

				int ip_end = str.IndexOf(@"</ip_address>", ip_pos, client_end-ip_pos);
				if (ip_end < ip_pos)
				{
					throw new Exception(@"No </ip_address> address end in the dhcp client enclosure");
				}

				int ip_back_len = @"<ip_address>".Length;
				string strIp = str.Substring(ip_pos+ip_back_len,ip_end-ip_pos-ip_back_len );

				int host_pos = str.IndexOf(@"<host_name>", client_pos, client_end-client_pos);
				if (host_pos < client_pos)
				{
					throw new Exception(@"No <host_name> in the dhcp client enclosure");
				}

				// The closing host tag is searched from the IP tag onward, so host_name must come
				// after ip_address inside each client.
				int host_end = str.IndexOf(@"</host_name>", ip_pos, client_end-ip_pos);
				if (host_end < host_pos)
				{
					throw new Exception(@"No </host_name> end in the dhcp client enclosure");
				}

				int host_back_len = @"<host_name>".Length;
				string strHost = str.Substring(host_pos+host_back_len,host_end-host_pos-host_back_len );


				



				MacIPAddressPair associate_info =new MacIPAddressPair();
				associate_info.HostName  = strHost;
				associate_info.IpAddress = strIp;
				associate_info.MacAddress = stringMac;
				myDhcpClients.Add(associate_info);
	
				// Steps past this client before searching for the next.
				pos = client_end + @"</client>".Length;
				client_pos = str.IndexOf(@"<client>",pos , end - pos);

			}
		

			return myDhcpClients;

		}

	}
}
