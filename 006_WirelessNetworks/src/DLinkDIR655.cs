/*
 * Drives a home router's HTTP admin pages to read and change its wireless, MAC-filter and DHCP
 * settings behind the access-point, radio, association and DHCP interfaces this class implements.
 * Reads go through GetDlinkWebContent, which logs in again through CheckDeviceHttpAccess once 60
 * seconds have passed since the last fetch, then scrape values out of the HTML by searching for
 * element ids and value attributes into private fields that the properties return. Writes set
 * postString, log in through PreparePost, start an asynchronous POST whose callback writes
 * postString and sets allDone, block on allDone, and most setters then re-read the page to
 * confirm. postString, processName and allDone are shared by every writer, so write calls must not
 * overlap. Most reading and writing members first reject a device whose status is Null, OffLine or
 * OnLine.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using System.Collections;


namespace WirelessNetworks
{
	public class DLinkDIR655:CNetworkDeviceExclusive,IAccessPoint,IApBss
	                          ,IRadio, IMacFilter,IAssociation,ISetByWireless, IDhcpServer
	{
		/// <summary>
		/// Fixed at the 2.4 GHz band; BandInUse returns it unchanged and nothing in this class
		/// reassigns it.
		/// </summary>
		private WirelessBand band = WirelessBand.Band2GHz;
		/// <summary>
		/// Filled by GetSecuritySettings; keeps its previous value when the scraped flags match
		/// none of its branches.
		/// </summary>
		private EncryptionType encryptionState;
		
		
		/// <summary>
		/// Derived from channelNumber by GetChannelNumber through ChannelFrequencyConverter.
		/// </summary>
		private int frequency;
		/// <summary>
		/// Channel scraped by GetChannelNumber, with 0 meaning automatic channel selection, the
		/// same code SetChannel accepts.
		/// </summary>
		private int channelNumber;
		/// <summary>
		/// Channel passed to SetChannel, read back when its post body is built.
		/// </summary>
		private int newChannel;
		
		
		private WEPKey wepKey;
		
		/// <summary>
		/// Created by GetPskInfo the first time a PSK key is scraped, so it is null until the
		/// device has been read while in a PSK mode; later reads only replace its key text.
		/// </summary>
		private WPAPSKKey wpaPskKey;
		
		/// <summary>
		/// Capacity GetMACFilteringInfo uses when it has to create macList itself; it matches the
		/// 24 passed to the field initialiser and the 24 rule slots the MAC page code walks.
		/// </summary>
		private int MAXNUMBEROFADDRESSES = 24;
		
		private const int MAXMACADDRESSES = 32;
		
		private int[] macTable = new int[MAXMACADDRESSES];
		private string[] macAddressTable = new string[MAXMACADDRESSES];
		
		
		/// <summary>
		/// Capability flags returned as they stand by the Can... properties; nothing in this class
		/// changes them.
		/// </summary>
		private bool canDoMACFilterBlock = true;
		private bool canDoMACFilterForward = true;
		private bool canDoWirelessPowerSwitch = true;
		/// <summary>
		/// Unknown until GetRadioPwrStatus finds the radio control on the wireless page; it is
		/// never set back to Unknown afterwards.
		/// </summary>
		private PowerStatus wirelessPowerStatus = PowerStatus.Unknown;
		
		/// <summary>
		/// Set by GetMACFilterStatus: useMACFiltering is true when the enable radio is checked, and
		/// useMACFilterForwarding is true when the allow/deny radio with value 0 is checked.
		/// </summary>
		private bool useMACFiltering;
		private bool useMACFilterForwarding;
		
		
		private bool canDoSSIDHiding = true;
		/// <summary>
		/// Set by GetSSIDBroadcasting from the invisibility control.
		/// </summary>
		private bool ssidBroadcasting;
		
		/// <summary>
		/// use8021x is set by GetSecuritySettings and keeps its previous value when the 802.1X
		/// control is absent; useChannelAutoSelect is set by GetAutoChannelSelectStatus.
		/// </summary>
		private bool use8021x;
		private bool useChannelAutoSelect;
		private bool canDo8021xReauthentication = true;
		
		/// <summary>
		/// Set by GetSecuritySettings from the WEP, 802.1X and WPA flags plus the WPA mode digit.
		/// </summary>
		private AuthenticationType authenticationState;

		private bool canDoRadiusSettings = true;
		/// <summary>
		/// Each list holds just this object, added in the constructor, because the device is
		/// treated as one BSS with one radio.
		/// </summary>
		private ArrayList mySSIDs;
		private ArrayList myRadios;
		private ArrayList myRadiusServers;
		
		/// <summary>
		/// Requested key, kept for SetPSK, which builds its post body from this field and from
		/// newPskMode and newCipherMode.
		/// </summary>
		private WPAPSKKey newPskKey;
		private bool canDoWPA = true;
		
		/// <summary>
		/// Shared by BlockList and ForwardList and by the add and drop methods; GetMACFilteringInfo
		/// clears and refills it from the device, and UpdateMACForwardListOnDevice posts it.
		/// </summary>
		private MACList macList = new MACList(24);
		/// <summary>
		/// Reused on every call of GetAssociationMacAddresses, which clears it before parsing, so
		/// callers hold the same list object across calls.
		/// </summary>
		private ArrayList myAssociatedStas;
		
		/// <summary>
		/// Set by GetDHCPSettings from the DHCP server checkbox value.
		/// </summary>
		private bool bUseDhcp;
		
		/// <summary>
		/// Created on first use by GetDhcpClients and cleared on each later call.
		/// </summary>
		private ArrayList myDhcpClients;
		
		
		/// <summary>
		/// Last SSID GetSSID scraped; GetAssociationMacAddresses copies it into each entry without
		/// fetching again.
		/// </summary>
		private string ssid;
		/// <summary>
		/// SSID of the pending write, URL-encoded into the post body by SetSSID and
		/// SetWpaPskWithSSID.
		/// </summary>
		private string newSSID;
		
		/// <summary>
		/// MinValue makes the first fetch log in, since the elapsed time from it is far beyond the
		/// 60-second window.
		/// </summary>
		private DateTime lastLoginTime = DateTime.MinValue;
		/// <summary>
		/// A fetch logs in again only when at least this many seconds have passed since the
		/// previous fetch or post preparation stamped lastLoginTime.
		/// </summary>
		private double LOGINEXPIRETIMEPERIODINSECONDS = 60.0;
		
		/// <summary>
		/// Mode and cipher of the pending PSK write, mapped to the device's digit codes by SetPSK.
		/// </summary>
		private PSKMode newPskMode;
		private CipherMode newCipherMode;
		
		public string processName;
		/// <summary>
		/// Form body of the write in progress; set by a writer just before BeginGetRequestStream
		/// and read by the callback on another thread.
		/// </summary>
		private string postString;
		
		
		
		
		
		
		
		
		/// <summary>
		/// Only stores the address and credentials and builds the single-entry SSID and radio
		/// lists; no request goes to the device until a member fetches a page.
		/// </summary>
		public DLinkDIR655(string ip, string user, string pass):base(ip)
		{
			username = user;
			password = pass;

			vendorName = "D-Link";
			modelName = "DIR-655";
			
			mySSIDs = new ArrayList();
			myRadios = new ArrayList();
			mySSIDs.Add(this);
			myRadios.Add(this);
			
			myRadiusServers = new ArrayList();
			myAssociatedStas = new ArrayList();
		}
		

		/// <summary>
		/// Index n holds channel n, with "auto" at index 0, the same code that channelNumber uses
		/// for automatic selection.
		/// </summary>
		private string[] mySupportedChannels = {"auto","Channel 1 (2412 MHz)","Channel 2 (2417 MHz)"
			,"Channel 3 (2422 MHz)","Channel 4 (2427 MHz)","Channel 5 (2432 MHz)"
			,"Channel 6 (2437 MHz)","Channel 7 (2442 MHz)","Channel 8 (2447 MHz)"
			,"Channel 9 (2452 MHz)","Channel 10 (2457 MHz)","Channel 11 (2462 MHz)"};

		
		
		/// <summary>
		/// Logs in by fetching the root page, taking the 8-character salt after the salt variable,
		/// padding salt plus password to 64 characters with character code 1, hashing that with MD5
		/// and sending salt followed by the hex hash to the login URL. Example: a 4-character
		/// password gives 12 characters, padded with 52 more; the 16-byte digest becomes 32 hex
		/// digits, so the query value is 8 + 32 = 40 characters. It throws when the login page
		/// lacks the salt marker.
		/// </summary>
		public override void CheckDeviceHttpAccess()
		{
			string device_password = password;
			string url;
			string strGetAndPost;
			//get contents
																
			string reply = GetContent("http://" + ipAddress);
																
			
			int startIndex;
									
			string preHash, saltValue, hash;
			int i;
			
			//search for salt info
			startIndex= reply.IndexOf("var salt = \"",0,reply.Length);
			// Without the salt marker the reply is not the login page; the exception leaves status
			// unchanged.
			if(startIndex<0)
			{
				throw new Exception("Exception, did not get the initial login page!");
			}
			// Status becomes HttpAccessible as soon as the login page is seen, before the login
			// post is sent.
			status = NetworkDeviceStatus.HttpAccessible;
			
			// The salt is exactly the 8 characters after the opening quote.
			saltValue = reply.Substring(startIndex + "var salt = \"".Length, 8);
			preHash = saltValue + device_password;
			// Pads only up to 64 characters; salt plus a password of 56 or more characters is
			// hashed without padding.
			for (i = preHash.Length; i < 64; i++)
				preHash += Convert.ToChar(1);
			MD5CryptoServiceProvider MyMD5 = new MD5CryptoServiceProvider();
			byte[] hashstr;
			// Encoding.Default is the machine's default code page, so the bytes hashed for
			// non-ASCII password characters depend on that setting.
			hashstr = System.Text.Encoding.Default.GetBytes(preHash);
			byte[] hashContents;
			hashContents = MyMD5.ComputeHash(hashstr);
			StringBuilder sb = new StringBuilder();
			// Each digest byte becomes two lowercase hex digits, giving 32 characters.
			foreach(byte b in hashContents)
			{
				sb.Append(b.ToString("x2").ToLower());
			}
				
			hash = sb.ToString();
			
			url = @"http://" + ipAddress;
			strGetAndPost = "/post_login.xml?hash=" + saltValue + hash;

			// The login reply is not examined; success shows only in later fetches of the admin
			// pages.
			reply = GetContent(url, strGetAndPost, true);			
		}
		
		/// <summary>
		/// Fetches the device-info page and, once it mentions the model name, builds
		/// firmwareVersion from a major part and the minor text. When the model name is missing it
		/// fetches again, at most twice, so the page is requested up to three times. Example of the
		/// build: a major match of 2. and minor span text 50 give 2.50.
		/// </summary>
		private void GetFirmwareInfo()
		{
			bool bFound = false;
			int firm_Attempt = 2;//on dlink dir 655 it is common to see error page at first login
			string reply;
			int start, next;
			int len;
			string url;
			
			url = @"http://" + ipAddress + "/Status/Device_Info.shtml";
			// The root address is sent as the Referer.
			reply = GetDlinkWebContent(url, "http://" + ipAddress + "/");
			do
			{
				start = 0;
				len = reply.Length;
				// Runs at most once per fetched page: it leaves either when the model name is
				// missing or through the break after parsing.
				while(!bFound)
				{
					next = reply.IndexOf("DIR-655",start, len);
					if(next <= -1)
					{
						break;
					}
					status = NetworkDeviceStatus.HttpAccessible;
					
					//searching for fw version
					bFound = true;
					int idxFWVersion;
					idxFWVersion = reply.IndexOf("Firmware Version:",next, len-next);
					// The firmware label is searched only after the model name; when it is
					// missing, firmwareVersion is left as it was.
					if(idxFWVersion> 0)
					{
						// Each major-version test searches the whole rest of the page after the
						// label; 3. is used when neither of the first two patterns occurs.
						if(reply.IndexOf("1.<span", idxFWVersion)> 0)
						{
							firmwareVersion = "1.";
						}
						else if(reply.IndexOf("2.<span", idxFWVersion)> 0)
						{
							firmwareVersion = "2.";
						}
						else
							firmwareVersion = "3.";//as the time i am code it is 08/28/2009
						// The minor part is the text between the fw_minor_head marker and the next
						// closing span tag, appended to the major part.
						int idxMinorVersion;
						idxMinorVersion = reply.IndexOf("\"fw_minor_head\">", idxFWVersion);
						if(idxMinorVersion > 0)
						{
							int idxMinorVersionEnd;
							idxMinorVersionEnd = reply.IndexOf("</span>", idxMinorVersion);
							int beginOfMinor;
							beginOfMinor = idxMinorVersion + "\"fw_minor_head\">".Length;
							firmwareVersion += reply.Substring(beginOfMinor, idxMinorVersionEnd-beginOfMinor);
						}
						
						
					}
					break;
				}
				
				// firm_Attempt is tested before being decremented: 2 and 1 pass and fetch again, 0
				// stops.
				if(bFound)
					break;
				else if(firm_Attempt--<=0)
					break;
				else
					reply = GetDlinkWebContent(@"http://" + ipAddress + "/Status/Device_info.shtml", "http://" + ipAddress + "/");
			}while(true);
		}
		
		/// <summary>
		/// Reads the DHCP server state from the network page, looking only at the text between the
		/// config.dhcp_server_enabled name and the next checkbox input. Value 0 there sets bUseDhcp
		/// false and value 1 sets it true; anything else, a missing checkbox or a missing name
		/// throws.
		/// </summary>
		private void GetDHCPSettings(string str)
		{
			int startIdx = 0;
			int strLength = str.Length;
			int tempLen = strLength - startIdx;
			int temp_idx = str.IndexOf("name=\"config.dhcp_server_enabled\"",startIdx,tempLen);
			if(temp_idx > -1)
			{
				// The checkbox position bounds the value searches that follow.
				int aiao = str.IndexOf("<input type=\"checkbox\"",temp_idx,strLength-temp_idx);
				if(aiao > 0)
				{
					// The search count aiao - temp_idx keeps the match inside the span from the
					// field name to the checkbox.
					if(str.IndexOf("value=\"0\"/>",temp_idx,aiao - temp_idx)>temp_idx)
					{
						bUseDhcp = false;
						return;
					}
				
					if(str.IndexOf("value=\"1\"/>",temp_idx,aiao - temp_idx)>temp_idx)
					{
						bUseDhcp = true;
						return;
					}
					// bUseDhcp is cleared before the throw, so a page that fails to parse leaves
					// the server reported as off.
					bUseDhcp = false;
					throw new Exception("Error parsing for DHCP server setting information!");
				}
				throw new Exception("Error parsing for DHCP server setting information, no DHCP checkbox!");
			}
			else
			{
				throw new Exception("Error parsing for DHCP server setting information, no such variable found!");				
			}
		}
		
		/// <summary>
		/// Device information is only the firmware version scraped by GetFirmwareInfo.
		/// </summary>
		public override void GetDeviceInfo()
		{
			GetFirmwareInfo();
		}
		
		
		/// <summary>
		/// The capability properties return fixed flags or constants and never contact the device.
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
		/// False, matching the single-entry SSID and radio lists built in the constructor.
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
		/// True; ChannelNumber set to 0 switches the device to automatic channel selection.
		/// </summary>
		public bool CanAutoSwitchChannel
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// False; SetWpaPskWithSSID changes SSID and key in one post.
		/// </summary>
		public bool SetSSIDandPSKSeparately
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// Each read fetches the wireless page and scrapes the SSID, so the value is never served
		/// from a cache.
		/// </summary>
		public string SSID
		{
			get
			{
				// Null means the device was never opened; OffLine and OnLine mean its web pages
				// were not reached, and only HttpAccessible lets the fetch go ahead.
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("SSID not updated: Device not accessible.");
				}
				
				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSSID(reply);
				return ssid;
			}
			set
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("SSID can not be set: Device not accessible.");
				}

				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSSID(reply);
				
				// An equal value returns here without posting, so setting the current SSID costs
				// one page fetch.
				if(ssid.Equals(value) != true)
				{
					SetSSID(value);
				}
				else
				{
					return;
				}
				
				// The page is fetched again and the SSID compared, because the callback does not
				// report failure to SetSSID and the device may not have applied the change.
				reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSSID(reply);
				
				if(ssid.Equals(value) != true)
				{
					throw new CDeviceCfgException("Could not set SSID to " + value
					                              + ", the current SSID is " + ssid);
				}
				
			}
		}
		
		
		
		/// <summary>
		/// Posts the new SSID to the wireless page and returns once the callback has finished; it
		/// reports nothing itself, so the SSID setter re-reads the page to check.
		/// </summary>
		private void SetSSID(string id)
		{
			newSSID = id;
			
			HttpWebRequest request;
			
			// Creating the request sends nothing; the connection is made only after
			// BeginGetRequestStream, so logging in through PreparePost between the two still comes
			// first.
			request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
		
			PreparePost();
			
			request.ContentType = "application/x-www-form-urlencoded";

			
			RequestState myRequestState = new RequestState();
			myRequestState.request = request;
			
			
			processName = "D-link DIR655 set SSID";
			// EscapeDataString keeps characters such as &, = or spaces in the SSID from breaking
			// the form fields; its output is ASCII, which the callback's ASCII encoding keeps
			// intact.
			postString = "config.wireless.SSID=" + Uri.EscapeDataString(newSSID);
			
			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

			
			// The POST runs on a thread-pool callback, and this thread blocks until the callback
			// sets allDone, which it does in finally whatever the post meets.
			allDone.WaitOne();
			// Reset clears the signal so that the next writer's WaitOne blocks until its own
			// callback finishes.
			allDone.Reset();
			
			// Aborting after the callback is done releases the request; the pause that follows
			// comes before any read-back by the caller.
			request.Abort();
			Thread.Sleep(1000);
		}
		/// <summary>
		/// Returns the array itself, so changes made by a caller show in later reads.
		/// </summary>
		public string[] SupportedChannels
		{
			get
			{
				return mySupportedChannels;
			}
		}
		/// <summary>
		/// Reading fetches the wireless page and returns the frequency GetChannelNumber derives
		/// from the channel; setting converts the frequency to a channel and goes through the
		/// ChannelNumber setter, with its compare, post and read-back.
		/// </summary>
		public int Frequency
		{
			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Frequency not updated: Device not accessible.");
				}
				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);

				GetChannelNumber(reply);
				
				return frequency;
			}
			set
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Frequency: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Frequency can not be set: Device not accessible.");
				}
				
				// Example: a value that ChannelFrequencyConverter maps to channel 6 is set as
				// ChannelNumber = 6.
				int chan = ChannelFrequencyConverter.FreqToChannelNumber(value);
				ChannelNumber = chan;
			}
		}
		/// <summary>
		/// Channel 0 stands for automatic selection both when reading and when writing.
		/// </summary>
		public int ChannelNumber
		{
			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Channel not updated: Device not accessible.");
				}
				
				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetChannelNumber(reply);
				
				return channelNumber;
			}
			set
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Channel: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Channel can not be set: Device not accessible.");
				}
				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetChannelNumber(reply);
				
				// An equal channel returns without posting; setting 0 while the device already
				// selects automatically costs one fetch.
				if(channelNumber != value)
				{
					SetChannel(value);
				}
				else
				{
					return;
				}
				
				// Read back after the post; with a request of 0, success needs the page to show
				// automatic selection again.
				reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetChannelNumber(reply);
				
				if(channelNumber != value)
				{
					throw new CDeviceCfgException("Could not set channel to "
					                              +value + ", the current channel is " + channelNumber.ToString()
					                              );
				}
				
			}
		}
		
		/// <summary>
		/// Posts a fixed channel, or automatic selection when the channel is 0, to the wireless
		/// page and waits for the callback.
		/// </summary>
		private void SetChannel(int chan)
		{
			newChannel = chan;
			
			HttpWebRequest request;
			
			request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
		
			PreparePost();
			
			request.ContentType = "application/x-www-form-urlencoded";

			
			RequestState myRequestState = new RequestState();
			myRequestState.request = request;
			
			
			processName = "D-link DIR655 set Channel";
			// Example: channel 6 gives
			// config.wireless.auto_channel=false&config.wireless.channel=6, while 0 sends only
			// config.wireless.auto_channel=true.
			if(newChannel != 0)
			{
				postString = "config.wireless.auto_channel=false&config.wireless.channel=" + newChannel.ToString();
			}
			else
			{
				postString = "config.wireless.auto_channel=true";
			}
			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

			
			allDone.WaitOne();
			allDone.Reset();
			
			request.Abort();
			Thread.Sleep(1000);
		}
		
		/// <summary>
		/// Fetches the wireless page on each read and returns the encryption type
		/// GetSecuritySettings derives from it.
		/// </summary>
		public EncryptionType EncryptionState
		{
			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Encryption State: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Encryption State not updated: Device not accessible.");
				}
				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSecuritySettings(reply);
				
				return encryptionState;
			}
		}
		/// <summary>
		/// Fetches and parses like EncryptionState and returns the authentication type instead.
		/// </summary>
		public AuthenticationType AuthType
		{
			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Authentication State: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Authentication State not updated: Device not accessible.");
				}
				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSecuritySettings(reply);
				
				return authenticationState;
			}
		}
		

		
		
		/// <summary>
		/// Returns the stored field without fetching anything from the device.
		/// </summary>
		public WEPKey WepKeyValue
		{
			get
			{

				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to wep keys: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Wep keys not updated: Device not accessible.");
				}

				return wepKey;
			}
		}
		
		/// <summary>
		/// Fetches the wireless page; the key is refreshed only when the page is in a PSK mode, so
		/// in other modes the last key read, or null, is returned.
		/// </summary>
		public WPAPSKKey WpaPskKeyValue
		{

			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to WPA PSK keys: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("WPA PSK keys not updated: Device not accessible.");
				}

				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSecuritySettings(reply);
				
				return wpaPskKey;
			}

		}
		
		/// <summary>
		/// Reading fetches the wireless page each time; setting reads, posts only when the value
		/// differs, then reads again and throws when the page still shows the old state.
		/// </summary>
		public bool IsSSIDBroadcasting
		{
			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Wireless SSID broadcasting can not be get: Device not accessible.");
				}
				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSSIDBroadcasting(reply);
				
				return ssidBroadcasting;
			}

			set
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to SSID broadcasting Status: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Wireless SSID broadcasting status can not be set: Device not accessible.");
				}

				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSSIDBroadcasting(reply);
				
				// Equal state returns without posting.
				if(ssidBroadcasting.Equals(value) != true)
				{
					SetSSIDBroadcastingStatus(value);
				}
				else
				{
					return;
				}
				
				reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSSIDBroadcasting(reply);
				
				if(ssidBroadcasting.Equals(value) != true)
				{
					throw new CDeviceCfgException("Could not set SSID broadcasting status to " + value.ToString()
					                              + ", the current SSID broadcasting status is " + ssidBroadcasting.ToString());
				}
			}
		}
		
		/// <summary>
		/// Posts the invisibility control fields to the wireless page with the same log-in, wait
		/// and pause as the other writers, and reports nothing back.
		/// </summary>
		private void SetSSIDBroadcastingStatus(bool status)
		{
			HttpWebRequest request;
			
			request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
		
			PreparePost();
			
			request.ContentType = "application/x-www-form-urlencoded";

			
			RequestState myRequestState = new RequestState();
			myRequestState.request = request;
			
			
			processName = "D-link DIR655 set SSID broadcasting";
			postString = "config.wireless.invisibility=" + (ssidBroadcasting?"1":"0")
			+ "&wireless_invisibility_radio=" + (ssidBroadcasting?"1":"0");
			
			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

			
			allDone.WaitOne();
			allDone.Reset();
			
			request.Abort();
			Thread.Sleep(1000);
		}
		
		/// <summary>
		/// Fetches the wireless page and returns the 802.1X flag GetSecuritySettings scraped from
		/// it.
		/// </summary>
		public bool Is8021XEnabled
		{
			get
			{
				
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to 8021x status: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("8021x status not updated: Device not accessible.");
				}
				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetSecuritySettings(reply);
				
				return use8021x;
			}
		}
		
		/// <summary>
		/// Reading returns Unknown instead of throwing when the device is not reachable; setting
		/// rejects Unknown, then reads, toggles when needed and checks the result.
		/// </summary>
		public PowerStatus WirelessPower
		{
			get
			{
				// An unreachable device returns Unknown without any network access.
				if(status == NetworkDeviceStatus.Null|| status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					return PowerStatus.Unknown;
				}
				
				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetRadioPwrStatus(reply);
				
				return wirelessPowerStatus;

			}
			
			set
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to Wireless Power Status: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("Wireless Power Status can not be set: Device not accessible.");
				}
				
				// Unknown is rejected before any request, since FlipPowerStatus can only toggle
				// between the two known states.
				if(value.Equals(PowerStatus.Unknown))
				{
					throw new CDeviceCfgException("bad parameter, setting wireless power to unknown is unacceptable");
				}

				string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetRadioPwrStatus(reply);
				
				// FlipPowerStatus posts the opposite of the state just read, so it is called only
				// when the current state differs from the requested one.
				if(wirelessPowerStatus.Equals(value) != true)
				{
					FlipPowerStatus();
				}
				else
				{
					return;
				}
				
				reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetRadioPwrStatus(reply);
				
				if(wirelessPowerStatus.Equals(value) != true)
				{
					throw new CDeviceCfgException("Could not set Power status to " + value.ToString()
					                              + ", the current power status is " + wirelessPowerStatus.ToString());
				}
			}
		}
		
		/// <summary>
		/// Toggles the radio by posting the opposite of wirelessPowerStatus, so the field must hold
		/// the state freshly read from the device when this is called.
		/// </summary>
		private void FlipPowerStatus()
		{
			HttpWebRequest request;

			request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";

			PreparePost();

			request.ContentType = "application/x-www-form-urlencoded";

			RequestState myRequestState = new RequestState();
			myRequestState.request = request;

			processName = "D-link DIR655 Flip Wireless power settings.";

			// When the last read found the radio Off it posts 1, otherwise 0, the same code where
			// GetRadioPwrStatus reads value 0 as Off; the schedule name is sent as Always with it.
			postString = "config.wireless.radio_control=" + (wirelessPowerStatus==PowerStatus.Off?"1":"0")
							+ "&config.wlan_schedule_name=Always";

			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

			allDone.WaitOne();
			allDone.Reset();

			request.Abort();
			Thread.Sleep(1000);

			


		}
		
		/// <summary>
		/// RadiosUsed and AllRadios return the same single-entry list.
		/// </summary>
		public ArrayList RadiosUsed
		{
			get
			{
				return myRadios;
			}
		}
		
		/// <summary>
		/// Always reports a G radio; the setter does nothing with the value.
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
		
		/// <summary>
		/// Returns the fixed band field without contacting the device.
		/// </summary>
		public WirelessBand BandInUse
		{
			get
			{
				return band;
			}
		}
		
		/// <summary>
		/// Fetches the MAC filter page through GetMACFilteringInfo, which also clears and reloads
		/// macList, so reading this drops any additions not yet posted by
		/// UpdateMacFilterForwarding.
		/// </summary>
		public bool IsUsingMACFiltering
		{
			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
				
				GetMACFilteringInfo();
				
				return useMACFiltering;
			}
		}
	

		/// <summary>
		/// Same fetch and macList reload as IsUsingMACFiltering; true means the list is an allow
		/// list.
		/// </summary>
		public bool IsUsingMACFilterForwarding
		{
			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
				
				
				
				GetMACFilteringInfo();
				
				return useMACFilterForwarding;
			}
		}
		
		/// <summary>
		/// Posts MAC filtering off with the allow/deny choice set to 0 and throws when the callback
		/// stored no response. It does not touch macList.
		/// </summary>
		public void DisableMacFForwarding()
		{
			HttpWebRequest request;
			
			request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");
			request.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
			request.Method = "POST";
			PreparePost();
			
			request.ContentType = "application/x-www-form-urlencoded";

			
			RequestState myRequestState = new RequestState();
			myRequestState.request = request;
			
			processName = "D-link DIR655 disable MAC filtering";
			postString = "config.mac_filter_enabled=false&config.mac_allow_deny=0&mode=0";
			
			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

			
			allDone.WaitOne();
			allDone.Reset();
			
			request.Abort();
			// A null response means the callback caught an exception while posting or reading the
			// reply.
			if(myRequestState.response == null)
			{
				throw new CDeviceCfgException("Could not disable MAC filtering: the device did not accept the change.");
			}
			Thread.Sleep(1000);
		}
		
		/// <summary>
		/// Does not fetch; it answers from the flags and macList as the last MAC page read left
		/// them. It returns null while the list is an allow list and otherwise the shared macList.
		/// </summary>
		public MACList BlockList
		{
			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
				
				// The flag comes from the last GetMACFilterStatus call, so a read of the filter
				// state must come first for the result to be current.
				if(useMACFilterForwarding == true)
				{
					return null;
				}
				else
				{
					return macList;
				}
			}
		}
		
		/// <summary>
		/// Refreshes macList and the flags from the device first. It returns null only when
		/// filtering is on in block mode; with filtering off it returns macList, which the refresh
		/// left empty.
		/// </summary>
		public MACList ForwardList
		{
			get
			{
				
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to MAC filtering info: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("MAC filtering info not updated: Device not accessible.");
				}
				
				GetMACFilteringInfo();
				
				// With filtering off both flags are false, so this test fails and the empty list
				// is returned instead of null.
				if(useMACFilterForwarding == false && useMACFiltering == true)
				{
					return null;
				}
				else
				{
					return macList;
				}
			}
		}
		
		/// <summary>
		/// Fetches the network page and returns the DHCP server state GetDHCPSettings scraped from
		/// it.
		/// </summary>
		public bool IsDhcpServerOn
		{
			get
			{
				if(status == NetworkDeviceStatus.Null)
				{
					throw new CDeviceInvalidAccessException("Invalid access to DHCP server settings: Device not opened.");
				}
				if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
				{
					throw new CDeviceWebAccessException("DHCP server settings not updated: Device not accessible.");
				}

				
				// DHCP settings live on the network page, not the wireless page the other
				// properties read.
				string url = @"http://" + ipAddress + "/Basic/Network.shtml";
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
				GetDHCPSettings(reply);
				
				return bUseDhcp;
			}
			set
			{
			}
		}

		
		
		/// <summary>
		/// Fetches a page, logging in first when at least 60 seconds have passed since
		/// lastLoginTime. When the log-in throws, it shows a message box and returns null without
		/// fetching.
		/// </summary>
		private string GetDlinkWebContent(string url)
		{
			// Example: a fetch 59 seconds after the previous one skips the log-in, and one at 60
			// seconds logs in first.
			if((DateTime.Now-lastLoginTime).TotalSeconds >= LOGINEXPIRETIMEPERIODINSECONDS)
			{
				try
				{
					CheckDeviceHttpAccess();
				}
				catch(Exception)
				{
							MessageBox.Show("There is exception when trying to check if the " +
						                    "device is http accessible. Possibly the IP address " +
						                    "of the device is not correct, or the device is " +
						                    "in fault"
						                    , "Alert", MessageBoxButtons.OK);
							return null;
				}
			}
			
			// The one-second pause runs on every fetch, whether or not a log-in happened, so each
			// page read takes at least a second.
			Thread.Sleep(1000);//Dlink needs time to pass the authentication process
			// The stamp is renewed on every fetch, so the 60-second window counts from the last
			// fetch and steady activity never triggers a new log-in.
			lastLoginTime = DateTime.Now;

			return GetContent(url);
		}
		
		/// <summary>
		/// Same as the one-argument overload but passes refer on to GetContent with the URL.
		/// </summary>
		private string GetDlinkWebContent(string url, string refer)
		{
			if((DateTime.Now-lastLoginTime).TotalSeconds >= LOGINEXPIRETIMEPERIODINSECONDS)
			{
				try
				{
					CheckDeviceHttpAccess();
				}
				catch(Exception)
				{
							MessageBox.Show("There is exception when trying to check if the " +
						                    "device is http accessible. Possibly the IP address " +
						                    "of the device is not correct, or the device is " +
						                    "in fault"
						                    , "Alert", MessageBoxButtons.OK);
							return null;
				}
			}
			
			Thread.Sleep(1000);//Dlink needs time to pass the authentication process
			lastLoginTime = DateTime.Now;

			return GetContent(url, refer);
		}
		


		/// <summary>
		/// Logs in before every post, without the 60-second check that fetches use, then stamps
		/// lastLoginTime and pauses one second. When the log-in throws it shows a message box and
		/// returns without the stamp or the pause.
		/// </summary>
		private void PreparePost()
		{
			try
			{
				CheckDeviceHttpAccess();
			}
			catch(Exception)
			{
						MessageBox.Show("There is exception when trying to check if the " +
					                    "device is http accessible. Possibly the IP address " +
					                    "of the device is not correct, or the device is " +
					                    "in fault"
					                    , "Alert", MessageBoxButtons.OK);
						return;
			}
			// Stamping here lets a read-back within 60 seconds of the post skip its own log-in.
			lastLoginTime = DateTime.Now;
			Thread.Sleep(1000);//Dlink needs time to pass the authentication process
		}
		
		/// <summary>
		/// Refreshes the radio, SSID, channel, automatic channel and security fields from the
		/// wireless page, then the MAC filter state and list from its own page.
		/// </summary>
		public void GetWirelessParameters()
		{
			if(status == NetworkDeviceStatus.Null)
			{
				throw new CDeviceInvalidAccessException("Invalid access to get wireless parameters: Device not opened.");
			}
			if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
			{
				throw new CDeviceWebAccessException("wireless parameters not updated: Device not accessible.");
			}

			//get the wireless pages
			GetWireless11gPage();

			
			// This reload replaces macList with the device's list.
			GetMACFilteringInfo();
		}
		/// <summary>
		/// Fetches the wireless page once and runs every wireless parser over the same reply, so
		/// all the fields it sets describe one snapshot of the page.
		/// </summary>
		private void GetWireless11gPage()
		{
			   string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
				
				string reply = GetDlinkWebContent(url, "http://" + ipAddress);
				
				
				
				
				// Each parser searches the whole reply from the start, so the order of these calls
				// does not affect what they find.
				GetRadioPwrStatus(reply);
				
				
				
				GetSSID(reply);
				
				GetChannelNumber(reply);
				
				
				
				GetAutoChannelSelectStatus(reply);
				

				GetSecuritySettings(reply);
				
				
				 if(authenticationState.Equals(AuthenticationType.WPAPSK))
				 {
						GetPskInfo(reply);
				 }
		}
		
		
		/// <summary>
		/// Reads the radio state from the select with id wireless_radio_control: value 0 within the
		/// next 100 characters means Off, anything else On. A missing id leaves wirelessPowerStatus
		/// unchanged, and IndexOf with a count of 100 throws when fewer than 100 characters follow
		/// the id.
		/// </summary>
		private void GetRadioPwrStatus(string str)
		{
			    int startIdx = 0;
				int strLength = str.Length;
				int tempLen = strLength - startIdx;
				int temp_idx = str.IndexOf("id=\"wireless_radio_control\"",startIdx,tempLen);
				// Position 0 counts as not found; the control never starts an HTML page.
				if(temp_idx>0)
				{
					//<select id="wireless_radio_control" name="config.wireless.radio_control">
					int val_opt_idx = str.IndexOf("value=\"0\"",temp_idx,100);
					//radio configuration value="0" selected
					if(val_opt_idx > temp_idx)
					{
						wirelessPowerStatus = PowerStatus.Off;
					}
					else
					{
						wirelessPowerStatus = PowerStatus.On;
					}
				}
		}
		
		/// <summary>
		/// Takes the SSID as the text between value=" and the next quote after the wireless_SSID
		/// id, verbatim with no HTML entity decoding. Example: id="wireless_SSID" ... value="home"
		/// stores home. It throws when the id or its value attribute is missing; a value with no
		/// closing quote leaves ssid unchanged.
		/// </summary>
		private void GetSSID(string str)
		{
					int startIdx = 0;
					int strLength = str.Length;
					int tempLen = strLength - startIdx;
					
					string tempPattern = "id=\"wireless_SSID\"";
					int tempPatternLen = tempPattern.Length;
					int temp_idx = str.IndexOf(tempPattern,startIdx,tempLen);
					if(temp_idx > startIdx)
					{
						// The search starts past the id text, so the value matched is the first
						// one after the id.
						int val_idx = str.IndexOf("value=\"",temp_idx + tempPatternLen,strLength - temp_idx - tempPatternLen);
						if(val_idx > temp_idx)
						{
							int val_opt_len = "value=\"".Length;
							// Any match here lies past val_idx, so the check below only fails when
							// IndexOf returns -1.
							int val_end = str.IndexOf("\"",val_idx + val_opt_len);
							if(val_end > val_idx)
							{
								ssid = str.Substring(val_idx+val_opt_len, val_end - val_idx - val_opt_len);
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
		/// Sets ssidBroadcasting true when value 0 appears within 100 characters after the
		/// invisibility control's id, and false otherwise. A missing id leaves the field unchanged;
		/// fewer than 100 characters after the id make IndexOf throw.
		/// </summary>
		private void GetSSIDBroadcasting(string str)
		{
		
				int startIdx = 0;
				int strLength = str.Length;
				int tempLen = strLength - startIdx;
				// Position 0 is treated as not found.
				int temp_idx = str.IndexOf("id=\"wireless_invisibility\"",startIdx,tempLen);
				if(temp_idx > 0)
				{
					int val_opt_idx = str.IndexOf("value=\"0\"",temp_idx,100);
					//radio configuration value="0" not selected
					if(val_opt_idx > temp_idx)
					{
						ssidBroadcasting = true;
					}
					else
					{
						ssidBroadcasting= false;
					}
				}
		}
		
		/// <summary>
		/// Reads the channel. When the automatic channel select shows value true within 100
		/// characters it sets channelNumber to 0 and returns; otherwise it parses the first value
		/// after the wireless_channel id as an integer and derives frequency from it. Example:
		/// value="11" gives channel 11 and that channel's frequency from the converter.
		/// </summary>
		private void GetChannelNumber(string str)
		{
		
			int startIdx = 0;
			int strLength = str.Length;
			int tempPatternIdx;
			
			tempPatternIdx = str.IndexOf("name=\"config.wireless.auto_channel\"",startIdx,strLength);
			if(tempPatternIdx > 0)
			{
				int val_opt_idx;
				// The first option value after the select name is taken as the setting in use.
				val_opt_idx = str.IndexOf("value=\"true\"",tempPatternIdx,100);
				//select automatic selection
				if(val_opt_idx > tempPatternIdx)
				{
					//<option value="true" selected="selected" >
					channelNumber = 0;//this indicates auto
					return;//then no channel
				}
			}
			else
			{
				 // A missing automatic-channel control shows a message box but does not stop the
				 // method; the fixed channel is still parsed.
				 MessageBox.Show( "Did not find auto channel setting information on Dlink DIR 655!",
					                    "Alert", MessageBoxButtons.OK);
			}
			
			
			//<select id="wireless_channel" name="config.wireless.channel">
			string tempPattern = "id=\"wireless_channel\"";
			int tempPatternLen = tempPattern.Length;
			// The channel select is searched from the top of the page, not from the
			// automatic-channel control.
			int temp_idx = str.IndexOf(tempPattern,startIdx,strLength-startIdx);
			if(temp_idx > startIdx)
			{
				int val_idx = str.IndexOf("value=\"",temp_idx + tempPatternLen,strLength - temp_idx - tempPatternLen);
				if(val_idx > temp_idx)
				{
					int val_opt_len = "value=\"".Length;
					int val_end = str.IndexOf("\"",val_idx + val_opt_len);
					if(val_end > val_idx)
					{
						// int.Parse throws FormatException when the value is not a plain integer.
						channelNumber = int.Parse(str.Substring(val_idx+val_opt_len, val_end - val_idx - val_opt_len));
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
			// Reached only on the fixed-channel path; the automatic path returns before this line.
			frequency = ChannelFrequencyConverter.ChannelToFreqMHz(channelNumber);
		}
		
		/// <summary>
		/// Sets useChannelAutoSelect from the first value after the wireless_auto_channel id: only
		/// the exact text false gives false, any other text gives true. It throws when the id or a
		/// value attribute after it is missing.
		/// </summary>
		private void GetAutoChannelSelectStatus(string str)
		{
			
				int startIdx = 0;
				int strLength = str.Length;
				int tempLen = strLength - startIdx;
				//<select id="wireless_auto_channel" name="config.wireless.auto_channel">
				string tempPattern = "id=\"wireless_auto_channel\"";
				int tempPatternLen = tempPattern.Length;
				int temp_idx = str.IndexOf(tempPattern,startIdx,tempLen);
				if(temp_idx > 0)
				{
					int val_idx = str.IndexOf("value=\"",temp_idx + tempPatternLen,strLength - temp_idx - tempPatternLen);
					if(val_idx > temp_idx)
					{
						int val_opt_len = "value=\"".Length;
						int val_end = str.IndexOf("\"",val_idx + val_opt_len);
						if(val_end > val_idx)
						{
							// CompareTo is culture-sensitive, but with the fixed text false the
							// test behaves as an exact match for ordinary values.
							useChannelAutoSelect = str.Substring(val_idx+val_opt_len, val_end - val_idx - val_opt_len).CompareTo("false")==0?false:true;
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
		/// Derives authentication and encryption from three controls, WEP, 802.1X and WPA, each
		/// read as off when value false appears within 100 characters after its id. It then reads
		/// the single WPA mode digit, 1 to 3, and the single cipher digit, 1 TKIP, 2 AES, 3 either.
		/// Example: WPA on, 802.1X off, mode 3, cipher 2 gives WPA2PSK with AESCCMP, after which
		/// the key is scraped. Combinations matching no branch leave the earlier values in place.
		/// </summary>
		private void GetSecuritySettings(string str)
		{
		
				int startIdx = 0;
				int strLength = str.Length;
				int tempLen = strLength - startIdx;
				bool bWepOn, bWpaOn;
				bWepOn = bWpaOn = false;
				// bWepOn and bWpaOn start false on each call, so a missing control counts as off;
				// use8021x is a field and keeps its last value instead.
				int temp_idx = str.IndexOf("id=\"wireless_wepon\"",startIdx,tempLen);
				int val_opt_idx;
				if(temp_idx > 0)
				{
					val_opt_idx = str.IndexOf("value=\"false\"",temp_idx,100);
					//wepon configuration value="false" not selected
					if(val_opt_idx > temp_idx)
					{
						bWepOn = false;
					}
					else
					{
						bWepOn = true;
					}
				}
				
				
				
				// The 802.1X flag is stored in the field so that Is8021XEnabled can return it.
				temp_idx = str.IndexOf("id=\"wireless_ieee8021x_enabled\"",startIdx,tempLen);
				if(temp_idx > 0)
				{
					val_opt_idx = str.IndexOf("value=\"false\"",temp_idx,100);
					if(val_opt_idx > temp_idx)
					{
						use8021x = false;
					}
					else
					{
						use8021x = true;
					}
				}
				
				// The WPA flag picks between the WEP branches below and the WPA mode and cipher
				// branches.
				temp_idx = str.IndexOf("id=\"wireless_wpa_enabled\"",startIdx,tempLen);
				if(temp_idx > 0)
				{
					val_opt_idx = str.IndexOf("value=\"false\"",temp_idx,100);
					if(val_opt_idx > temp_idx)
					{
						bWpaOn = false;
					}
					else
					{
						bWpaOn = true;
					}
				}
				
				// Only these two combinations set both fields here; with WPA on, the mode and
				// cipher below decide them.
				if(bWepOn == false && use8021x == false && bWpaOn == false)
				{
					authenticationState = AuthenticationType.OpenSystem;
					encryptionState = EncryptionType.NoEncryption;
				}
				else if(bWepOn == true && use8021x == false && bWpaOn == false)
				{
					authenticationState = AuthenticationType.OpenSystem;
					encryptionState = EncryptionType.WEP40or128;
				}
				
				
				// -1 stands for a mode that was not found, which matches none of the branches
				// below.
				int RadioCfgType = -1;
				//Authentication type: 1. WPA-PSK; 2.WPA-PSK or WPAPSK2; 3. WPA2-PSK
				//Authentication type: 1. WPA; 2.WPA or WPA2; 3. WPA2
				temp_idx = str.IndexOf("id=\"wireless_wpa_mode\"",startIdx,tempLen);
				if(temp_idx > 0)
				{

					val_opt_idx = str.IndexOf("value=\"",temp_idx,100);
					if(val_opt_idx > temp_idx)
					{
						// Only one character is read after value=", so the mode must be one digit;
						// int.Parse throws on anything else.
						RadioCfgType = int.Parse(str.Substring(val_opt_idx + ("value=\"".Length), 1));
					}
				}
				
				
				// Without 802.1X, modes 1, 2 and 3 map to the PSK types; with 802.1X, to the
				// enterprise WPA types.
				if(RadioCfgType == 1 && use8021x == false && bWpaOn != false)
				{
					authenticationState = AuthenticationType.WPAPSK;
				}
				else if(RadioCfgType == 2 && use8021x == false && bWpaOn != false)
				{
					authenticationState = AuthenticationType.WPAPSKorWPA2PSK;
				}
				else if(RadioCfgType == 3 && use8021x == false && bWpaOn != false)
				{
					authenticationState = AuthenticationType.WPA2PSK;
				}
				
				else if(RadioCfgType == 1 && use8021x == true && bWpaOn != false)
				{
					authenticationState = AuthenticationType.WPA;
				}
				else if(RadioCfgType == 2 && use8021x == true  && bWpaOn != false)
				{
					authenticationState = AuthenticationType.WPAorWPA2;
				}
				
				else if(RadioCfgType == 3 && use8021x == true)
				{
					if(bWpaOn)
						authenticationState = AuthenticationType.WPA2;
				}	
				
				
				// The cipher digit is read the same way as the mode; -1 means the control was not
				// found.
				temp_idx = str.IndexOf("id=\"wireless_wpa_cipher\"",startIdx,tempLen);
				int cph = -1;
				if(temp_idx > 0)
				{

					val_opt_idx = str.IndexOf("value=\"",temp_idx,100);
					if(val_opt_idx > temp_idx)
					{
						cph = int.Parse(str.Substring(val_opt_idx + ("value=\"".Length), 1));
					}
				}
				
				// Cipher 1 and 2 need WPA on; with WPA off the encryption set by the WEP branches
				// stays.
				if(cph == 1 && bWpaOn != false)
				{
					encryptionState = EncryptionType.TKIPOnly;
				}
				else if(cph == 2 && bWpaOn != false)
				{
					encryptionState = EncryptionType.AESCCMP;
				}
				else if(cph == 3)
				{
					if(bWpaOn)
						encryptionState = EncryptionType.TKIPOrAESCCMP;
				}
				
				// The key is scraped only in the three PSK modes, so wpaPskKey stays as it was in
				// other modes.
				if(authenticationState == AuthenticationType.WPA2PSK
				   || authenticationState == AuthenticationType.WPAPSK
				   || authenticationState == AuthenticationType.WPAPSKorWPA2PSK)
				{
					GetPskInfo(str);
				}
 
		}
		
		/// <summary>
		/// Copies the text between value=" and the next quote after the wireless_wpa_psk id into
		/// wpaPskKey, creating it when null. The value attribute must start within 200 characters
		/// after the id and the closing quote within 100 characters after the attribute start, so a
		/// key of 93 or more characters is not found. Each missing piece throws with its own level.
		/// </summary>
		private void GetPskInfo(string str)
		{
			//<input id="wireless_wpa_psk" class="short" maxlength="64" size="32" value="00000000"
        	//      name="config.wireless.wpa_psk" type="text"/>
			
				int startIdx = 0;
				int strLength = str.Length;
				int tempLen = strLength - startIdx;
				int temp_idx = str.IndexOf("id=\"wireless_wpa_psk\"",startIdx,tempLen);
				if(temp_idx > -1)
				{
					// IndexOf with a count of 200 throws when fewer than 200 characters follow the
					// id.
					int val_opt_idx = str.IndexOf("value=\"",temp_idx,200);
					if(val_opt_idx > temp_idx)
					{
						// The 7 skips the value=" text itself, the same length idxValuePattern
						// holds.
						int closeIdx = str.IndexOf("\"", val_opt_idx + 7, 100);
						if(closeIdx > val_opt_idx)
						{
							int idxValuePattern = "value=\"".Length;
							string pskKeyValue = str.Substring(val_opt_idx + idxValuePattern, closeIdx - val_opt_idx-idxValuePattern);
							if(wpaPskKey == null)
							{
								wpaPskKey = new WPAPSKKey();
							}
							wpaPskKey.PSKKey = pskKeyValue;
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
		/// Empties macList, fetches the MAC filter page, sets the filter flags and, only when
		/// filtering is on, refills the list. With filtering off the list is left empty.
		/// </summary>
		private void GetMACFilteringInfo()
		{	
			// macList starts non-null from its field initialiser; this branch only matters if
			// something sets it to null.
			if(macList == null)
			{
				macList = new MACList(MAXNUMBEROFADDRESSES);
			}
			else
			{
				macList.Clear();
			}
			
			
			string url = @"http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";	
  
			string reply = GetDlinkWebContent(url, "http://" + ipAddress);
			
			
			
			
			GetMACFilterStatus(reply);
						
			
			// The rule list is read only while filtering is on.
			if(useMACFiltering == true)
				GetMACList(reply);
		}
		
		/// <summary>
		/// Reads whether MAC filtering is on and, when on, whether the list allows or denies, from
		/// the radios that carry checked="checked". When off, both flags are cleared; when on, a
		/// missing allow/deny control leaves useMACFilterForwarding unchanged. A missing filter
		/// control, or a checked radio with neither value, throws.
		/// </summary>
		private void GetMACFilterStatus(string str)
		{
			    //<input type="radio" id="mac_filter_enabled" value="false" name="config.mac_filter_enabled"
				// title="Disable MAC Address Filtering" class="radio" />Disable MAC Address Filtering
				
			    //<input type="radio" id="mac_filter_enabled" value="true" name="config.mac_filter_enabled"
				// title="Enable MAC Address Filtering" class="radio" checked="checked" />Enable MAC
				// Address Filtering
				
				//<input type="radio" id="mac_allow_deny" value="0" name="config.mac_allow_deny"
				// title="Allow" class="radio" />Allow
				//<input type="radio" id="mac_allow_deny" value="1" name="config.mac_allow_deny" 
				//title="Deny" class="radio" checked="checked" />Deny

				int startIdx = 0;
				int strLength = str.Length;
				int tempLen = strLength - startIdx;
				int temp_idx = str.IndexOf("id=\"mac_filter_enabled\"",startIdx,tempLen);
				if(temp_idx > -1)
				{
					// Both radios carry this id, disable first: read the one that is checked.
					temp_idx = str.LastIndexOf("id=\"mac_filter_enabled\"", str.IndexOf("checked=\"checked\"", temp_idx));
					// Example: when the enable radio is the checked one, value false is not within
					// 100 characters of its id, so the true branch is taken.
					int val_opt_idx = str.IndexOf("value=\"false\"",temp_idx,100);
					//radio configuration value="false" selected
					if(val_opt_idx > temp_idx)
					{
						useMACFiltering = false;
						useMACFilterForwarding = false;
					}
					else
					{
						// val_opt_idx now points at the checked enable radio, and the allow/deny
						// search below starts from there.
						val_opt_idx = str.IndexOf("value=\"true\"",temp_idx,100);
						if(val_opt_idx > temp_idx)
							useMACFiltering = true;
						else
							throw new CDeviceCfgException("Incorrect searching MAC filtering not enable nor disabled!");		
						
						
						// The allow/deny radios are looked for only after the enable radio, so
						// their order on the page matters.
						int temp_idx2 = str.IndexOf("id=\"mac_allow_deny\"",val_opt_idx,strLength-val_opt_idx);
						if(temp_idx2 > val_opt_idx)
						{
							// Allow comes before deny: read the radio that is checked.
							temp_idx2 = str.LastIndexOf("id=\"mac_allow_deny\"", str.IndexOf("checked=\"checked\"", temp_idx2));
							// Value 0 sets forwarding, the same code UpdateMACForwardListOnDevice
							// posts for an allow list.
							val_opt_idx = str.IndexOf("value=\"0\"",temp_idx2,100);
							//fwd selected
							if(val_opt_idx > temp_idx2)
							{
								useMACFilterForwarding = true;
							}
							else
							if(str.IndexOf("value=\"1\"",temp_idx2,100) > temp_idx2)
							{
								//block selected
								useMACFilterForwarding = false;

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
		
		/// <summary>
		/// Walks rule slots 0 to 23 in order and adds the 17-character MAC of each enabled rule to
		/// macList. A slot is enabled when value true appears within 80 characters after its
		/// enabled_ id. Example: with only rules 0 and 2 enabled, macList ends with those two
		/// addresses in rule order. An enabled rule with no matching address field throws.
		/// </summary>
		private void GetMACList(string str)
		{
				int startIdx = 0;
				int strLength = str.Length;

				string searchPatternLevel1 = "id=\"enabled_";
				string searchPatternLevel2 = "name=\"config.mac_filter_rules[";
				string searchPatternLevel3 = "].mac_addr\" value=\"";
				
				macList.Clear();
			
				// The 24 slots match the capacity macList is created with and the slots
				// UpdateMACForwardListOnDevice writes.
				for( int i =0; i< 24; i++)
				{
					int temp_idx = str.IndexOf(searchPatternLevel1 + i.ToString(),startIdx,strLength-startIdx);
					if(temp_idx > 0)
					{
						// startIdx only moves forward, so enabled_1 is found at its own slot
						// before enabled_10 and its neighbours further down the page.
						startIdx = temp_idx;
						// A slot not found on the page is skipped and the search for the next one
						// starts from the last slot found.
						int val_opt_idx = str.IndexOf("value=\"true\"",temp_idx,80);
						if(val_opt_idx > 0)
						{
							string searchText = searchPatternLevel2 + i.ToString() + searchPatternLevel3;
							int searchLen = searchText.Length;
							int lidx = str.IndexOf(searchText, startIdx, strLength-startIdx);
							if(lidx > startIdx)
							{
								string macStr;
								// 17 characters fit a MAC written as six two-digit groups with
								// five colons.
								macStr = str.Substring(lidx + searchLen,17);
								macList.Add(new MACAddress(macStr));
							}
							else
							{
							throw new CDeviceCfgException("Could not find the expected MAC address!");							
							
							}
						}
					}
				}
		}

		
		public void UseRadio(IRadio radio)//did nto see a way to do this on this module
		{
		}
		
		public void RemoveRadio(IRadio radio)//did nto see a way to do this on this module
		{
		}
		
		/// <summary>
		/// Reads the security state and returns true at once when it is already open with no
		/// encryption; otherwise posts open settings, reads again and returns whether the page now
		/// shows open with no encryption.
		/// </summary>
		public bool SetNoEncryption()
		{
			string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
			string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
			GetSecuritySettings(reply);
				
			// An already matching state returns before any post.
			if(authenticationState.Equals(AuthenticationType.OpenSystem) == true
			   && encryptionState.Equals(EncryptionType.NoEncryption) == true)
			{
				return true;
			}
				

			// The post's own outcome is not checked; the read-back below decides the result.
			OpenNoEncryption();
			
			
			reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
			GetSecuritySettings(reply);
			
			if(!authenticationState.Equals(AuthenticationType.OpenSystem) ||
			   encryptionState.Equals(EncryptionType.NoEncryption)!= true)			
			{
				return false;
			}
			return true;
		}
		
		
		/// <summary>
		/// Posts WEP, 802.1X and WPA all off with auth 1, the combination GetSecuritySettings reads
		/// as open with no encryption.
		/// </summary>
		private void OpenNoEncryption()
		{
			HttpWebRequest request;
			
			request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
			
			PreparePost();
			
			request.ContentType = "application/x-www-form-urlencoded";

			
			RequestState myRequestState = new RequestState();
			myRequestState.request = request;
			
			processName = "D-link DIR655 set Open No Encryption";
			// All three flags go in one post, so the device never sees a half-changed mix of
			// security settings from this method.
			postString = "config.wireless.wepon=false&config.wireless.ieee8021x_enabled=false&config.wireless.wpa_enabled=false&config.wireless.auth=1";
			
			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

			
			allDone.WaitOne();
			allDone.Reset();
			
			request.Abort();
			Thread.Sleep(1000);
		}
		
		
		
		/// <summary>
		/// Posts the SSID and the whole WPA-PSK configuration in one request through
		/// CallbackWithDisconnect, which does not wait for a success status, and does not read
		/// anything back. The rekey time is always 3600.
		/// </summary>
		public bool SetWpaPskWithSSID(string ssid, WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
		{
			newPskKey = psk;
			newCipherMode = cipher;
			newPskMode = psk_mode;
			newSSID = ssid;
			
			HttpWebRequest request;
			
			request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
			
			PreparePost();
			
			request.ContentType = "application/x-www-form-urlencoded";

			
			RequestState myRequestState = new RequestState();
			myRequestState.request = request;
			
			// Mode mapping: WPAPSK gives 1, WPA2PSK gives 3 and any other mode 2, the digits
			// GetSecuritySettings reads back.
			int wpa_mode = 2;
			if(psk_mode == PSKMode.WPAPSK)
			{
				wpa_mode = 1;
			}
			else if(psk_mode == PSKMode.WPA2PSK)
			{
				wpa_mode = 3;
			}
			
			// Cipher mapping: TKIP gives 1, AES 2 and any other cipher 3.
			int cipher_type;
			if(cipher == CipherMode.TKIP)
			{
				cipher_type = 1;
			}
			else if(cipher == CipherMode.AES)
			{
				cipher_type = 2;			
			}
			else
			{
				cipher_type = 3;
			}
			
			// The SSID and key go into the form body URL-encoded, so characters such as & or = keep
			// to their fields.
			postString = "config.wireless.auth=1&config.wireless.SSID=" + Uri.EscapeDataString(newSSID)
				+ "&config.wireless.wepon=false&config.wireless.ieee8021x_enabled=false&config.wireless.wpa_enabled=true" +
					"&config.wireless.wpa_mode=" + wpa_mode.ToString() +
						"&config.wireless.wpa_cipher=" + cipher_type.ToString() +
							"&config.wireless.wpa_rekey_time=3600" +
								"&config.wireless.wpa_psk=" + Uri.EscapeDataString(newPskKey.PSKKey);
				
			processName = "Change setting for SSID and Authentication/Encryptions on Dlink-655";
			
			// This callback keeps the request stream in the request state once the post is
			// written, which is what the return value below tests.
			request.BeginGetRequestStream(new AsyncCallback(CallbackWithDisconnect), myRequestState);
			
			allDone.WaitOne();
			allDone.Reset();
			
			request.Abort();
			Thread.Sleep(1000);
			// Returns true once the post is written, false when it could not be sent. The new
			// settings are not read back, because the connection is expected to drop.
			return myRequestState.streamResponse != null;//proly no way for dlink
		}
		
		/// <summary>
		/// Writes postString to the request and asks for a response, for posts after which the
		/// connection may not answer.
		/// </summary>
		private void CallbackWithDisconnect(IAsyncResult asynchronousResult)
		{
			// Obtain the 'Request' object that was passed in the call
			// to the 'BeginGetRequestStream' method.
			RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;

			HttpWebRequest myHttpWebRequest = myRequestState.request;

			// An error while sending the post or reading the response is swallowed, and allDone is
			// always set. The request stream is kept in the request state once the post is written,
			// which tells the caller that it went out.
			try
			{
				// End the operation
				Stream postStream = myHttpWebRequest.EndGetRequestStream(asynchronousResult);

				// postString is URL-encoded ASCII here, so its character count equals the byte
				// count written.
				ASCIIEncoding encoding = new ASCIIEncoding();
				byte[] byte1 = encoding.GetBytes(postString);

				// Write to the request stream.
				postStream.Write(byte1, 0, postString.Length);
				postStream.Close();
				// The stream is stored before GetResponse, so a failing or timed-out response
				// still leaves it set and the post counts as sent; the response itself is
				// discarded.
				myRequestState.streamResponse = postStream;

				//Get response. 
					myHttpWebRequest.GetResponse();
			}
			catch
			{}
			finally
			{
			  // Signal the main application thread that
			  // the operation is complete.
			  allDone.Set();
			}
		}
		
		/// <summary>
		/// Writes postString as the request body, then reads the response and keeps it in the
		/// request state for the caller, retrying while the status is neither 302 nor 200.
		/// </summary>
		private void generic_Callback(IAsyncResult asynchronousResult)
		{
			// Obtain the 'Request' object that was passed in the call
			// to the 'BeginGetRequestStream' method.
			RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;

			HttpWebRequest myHttpWebRequest = myRequestState.request;

			try
			{
				// End the operation
				Stream postStream = myHttpWebRequest.EndGetRequestStream(asynchronousResult);

				ASCIIEncoding encoding = new ASCIIEncoding();
				// ASCII encoding keeps one byte per character, which the Write count below relies
				// on.
				byte[] byte1 = encoding.GetBytes(postString);

				// Write to the request stream.
				postStream.Write(byte1, 0, postString.Length);
				postStream.Close();


				//Get response. 
				HttpWebResponse httpWebResponse
				  = (HttpWebResponse)myHttpWebRequest.GetResponse();

				int attempt_count = 0;
				// Retries up to 15 times, one second apart, until the status is 302 or 200. A non-2xx
				// status normally makes GetResponse throw instead; that, a timeout or a lost connection
				// is caught below and leaves the request state's response null, which tells the setter
				// that the post failed.
				while(httpWebResponse.StatusCode != System.Net.HttpStatusCode.Found
				      && httpWebResponse.StatusCode != System.Net.HttpStatusCode.OK
				      && attempt_count < 15)
				{
					Thread.Sleep(1000);
					++attempt_count;
					httpWebResponse
				  = (HttpWebResponse)myHttpWebRequest.GetResponse();
				}
				// The last response is stored even when all 15 retries end with another status, so
				// a non-null response does not guarantee 200 or 302; with 1 + 15 calls, at most 16
				// responses are requested.
				myRequestState.response = httpWebResponse;
			}
			catch
			{
			}
			finally
			{
				  // Signal the main application thread that
				  // the operation is complete.
				allDone.Set();
			}

			
		}
		/// <summary>
		/// Reads the security state, returns true at once when mode, cipher and key already match,
		/// otherwise stores the request in the new... fields, posts it through SetPSK, reads again
		/// and returns true only when the mode string and key text now equal the requested ones.
		/// </summary>
		public bool SetWpaPsk(WPAPSKKey psk, PSKMode psk_mode, CipherMode cipher)
		{
			string url = @"http://" + ipAddress + "/Basic/Wireless.shtml";
					
			string reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
			GetSecuritySettings(reply);
			
			// The early return is taken only when the device already has the requested mode, cipher
			// and key. The mode is checked first, so wpaPskKey, null until a PSK mode has been
			// parsed, is compared only once the device is in a PSK mode.
			if(AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authenticationState].CompareTo(
			                                                           PSKModeStringConverter.PSKModeString[(int)psk_mode]) == 0
			   && encryptionState == (cipher == CipherMode.TKIP ? EncryptionType.TKIPOnly : cipher == CipherMode.AES ? EncryptionType.AESCCMP : EncryptionType.TKIPOrAESCCMP)
			   && wpaPskKey.Equals(psk) == true)
			{
				return true;
			}
				
			
			// SetPSK builds its body from these fields, so they must be set before it is called.
			newPskKey = psk;
			newCipherMode = cipher;
			newPskMode = psk_mode;
			
			SetPSK();
			
			
			reply = GetDlinkWebContent(url, "http://" + ipAddress);
					
			GetSecuritySettings(reply);
			
			// Modes are compared through their string names, looked up with the enum values as
			// indexes into the converters' arrays.
			if(AuthenticationTypeStringConverter.AuthenticationTypeString[(int)authenticationState].CompareTo(
			                                                           PSKModeStringConverter.PSKModeString[(int)psk_mode]) != 0)			
			{
				return false;
			}
			// wpaPskKey was refreshed by the read above, since the mode test just passed for a PSK
			// mode.
			if(wpaPskKey.PSKKey.CompareTo(psk.PSKKey) != 0)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Posts WEP and 802.1X off, WPA on, the mode and cipher digits and the URL-encoded key
		/// from newPskMode, newCipherMode and newPskKey, using the same mapping as
		/// SetWpaPskWithSSID but leaving the SSID alone.
		/// </summary>
		private void SetPSK()
		{
			HttpWebRequest request;
			
			request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/Basic/Wireless.shtml");
			request.Referer = "http://" + ipAddress + "/Basic/Wireless.shtml";
			request.Method = "POST";
			
			PreparePost();
			
			request.ContentType = "application/x-www-form-urlencoded";

			
			RequestState myRequestState = new RequestState();
			myRequestState.request = request;
			
			// Example: WPA2PSK with AES posts wpa_mode=3 and wpa_cipher=2.
			int wpa_mode = 2;
			if(newPskMode == PSKMode.WPAPSK)
			{
				wpa_mode = 1;
			}
			else if(newPskMode == PSKMode.WPA2PSK)
			{
				wpa_mode = 3;
			}
			
			int cipher_type;
			if(newCipherMode == CipherMode.TKIP)
			{
				cipher_type = 1;
			}
			else if(newCipherMode == CipherMode.AES)
			{
				cipher_type = 2;			
			}
			else
			{
				cipher_type = 3;
			}
			
			
			processName = "D-link DIR655 set WPA PSK";
			// The key is URL-encoded, so characters such as & or = in it stay inside the wpa_psk
			// field.
			postString = "config.wireless.auth=1&config.wireless.wepon=false&config.wireless.ieee8021x_enabled=false&config.wireless.wpa_enabled=true" +
					"&config.wireless.wpa_mode=" + wpa_mode.ToString() +
						"&config.wireless.wpa_cipher=" + cipher_type.ToString() +
							"&config.wireless.wpa_rekey_time=3600" +
								"&config.wireless.wpa_psk=" + Uri.EscapeDataString(newPskKey.PSKKey);
			
			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

			
			allDone.WaitOne();
			allDone.Reset();
			
			request.Abort();
			Thread.Sleep(1000);
		}
		
		/// <summary>
		/// A duplicate returns true without adding anything.
		/// </summary>
		public bool AddMacFilterForwardToList(MACAddress macAddress)
		{
			if(macList.count == 0)
				GetMACFilteringInfo();
			// This only changes the local list, read from the device only while it is empty, so
			// an earlier addition not yet posted is kept; UpdateMacFilterForwarding must be called
			// to post it. Returns false when the list already holds maxCount entries.
			if(macList.Contains(macAddress))
			{
				return true;
			}
			//search for free room
			if(macList.count == macList.maxCount)
			{
				return false;
			}
			macList.Add(macAddress);
			return true;
		}
		/// <summary>
		/// Posts macList as an allow list after checking the device state; call it after the add
		/// and drop methods to apply their changes.
		/// </summary>
		public void UpdateMacFilterForwarding()
		{
			if(status == NetworkDeviceStatus.Null)
			{
				throw new CDeviceInvalidAccessException("Invalid access to set MAC filters: Device not opened.");
			}
			if(status == NetworkDeviceStatus.OffLine || status == NetworkDeviceStatus.OnLine)
			{
				throw new CDeviceWebAccessException("MAC filter settings can not be changed: Device not accessible.");
			}
			

			// The field initialiser creates macList, so this only fires if it was set to null.
			if(macList == null)
			{
				throw new CDeviceCfgException("MAC List not created, how can this happen?");
			}
				
			
			UpdateMACForwardListOnDevice();
				
		}
		
		/// <summary>
		/// Posts filtering on with allow/deny 0 and every one of the 24 rule slots: slots below
		/// macList.count get used=1, enabled=true and their address, the rest used=0 with an empty
		/// address. %5B and %5D are the encoded brackets and %3A the encoded colon. It throws when
		/// the callback stored no response.
		/// </summary>
		private void UpdateMACForwardListOnDevice()
		{
			HttpWebRequest request;
			
			request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml");
			request.Referer = "http://" + ipAddress + "/Advanced/MAC_Address_Filter.shtml";
			request.Method = "POST";
			
			PreparePost();
			
			request.ContentType = "application/x-www-form-urlencoded";

			
			RequestState myRequestState = new RequestState();
			myRequestState.request = request;
			
			
			// Allow/deny 0 is the value GetMACFilterStatus reads as forwarding, so the list goes
			// up as an allow list.
			string tempStr = "config.mac_filter_enabled=true&config.mac_allow_deny=0" +
				"&mode=1";
			
			
			int i = 0;
			
			// Example: one entry 00:11:22:33:44:55 adds config.mac_filter_rules%5B0%5D.used=1,
			// ...%5B0%5D.enabled=true and ...%5B0%5D.mac_addr=00%3A11%3A22%3A33%3A44%3A55.
			for(i = 0; i < macList.count; i++)
			{
				MACAddress macAddress = (MACAddress)macList[i];
				// The formatted address must split into six parts, or the indexing below throws.
				string [] macValues = macAddress.ToStringWithFiveColons().Split(':');
				tempStr = tempStr + "&config.mac_filter_rules%5B"
								+ i.ToString() + "%5D.used=1&config.mac_filter_rules%5B"
								+ i.ToString() + "%5D.enabled=true&config.mac_filter_rules%5B"
								+ i.ToString() + "%5D.mac_addr=" 
						+ macValues[0] + @"%3A" + macValues[1] + @"%3A"
						+ macValues[2] + @"%3A" + macValues[3] + @"%3A"
						+ macValues[4] + @"%3A" + macValues[5];
			}
			
			//set free entries to unused
			for(int j = i; j < 24; j++)
			{
				// Clearing every remaining slot removes device rules the local list no longer
				// holds; with 3 entries, slots 3 to 23 are cleared.
				tempStr = tempStr + "&config.mac_filter_rules%5B"
								+ j.ToString() + "%5D.used=0&config.mac_filter_rules%5B"
								+ j.ToString() + "%5D.enabled=false&config.mac_filter_rules%5B"
								+ j.ToString() + "%5D.mac_addr=";
				
			}
			 
			
			// The body goes out through generic_Callback, which reads this field.
			postString = tempStr;
			
			processName = "Update MAC Filtering list on Dlink 655";
			
			request.BeginGetRequestStream(new AsyncCallback(generic_Callback), myRequestState);

			
			allDone.WaitOne();
			allDone.Reset();
			
			request.Abort();
			// Throws on failure instead of returning, unlike the PSK setters.
			if(myRequestState.response == null)
			{
				throw new CDeviceCfgException("Could not update the MAC filter list: the device did not accept the change.");
			}
			Thread.Sleep(1000);
		}
		
		/// <summary>
		/// Only changes the local list and always returns true, also when the address is absent or
		/// the list is empty; UpdateMacFilterForwarding must be called to post the removal.
		/// </summary>
		public bool DropMacFilterForwardFromList(MACAddress macAddress)
		{
			if(macList.count == 0)
			{
				return true;
			}
			
			//search for existing entry
			if(macList.Contains(macAddress) != true)
			{
				return true;
			}
			// An empty list is not reloaded from the device first, unlike in
			// AddMacFilterForwardToList.
			macList.Delete(macAddress);
			return true;
		}
		
		/// <summary>
		/// The device is its own single BSS.
		/// </summary>
		public IApBss GetTheOnlyBss()
		{
			return this;
		}
		/// <summary>
		/// Refreshes every wireless field from the device, then returns this object when its SSID
		/// equals the requested one, or null otherwise.
		/// </summary>
		public IApBss GetBssBySsid(string ssid)
		{//this code assume ssid does not change on a lot of devices
			
			GetWireless11gPage();
			// CompareTo is a culture-sensitive comparison, not an ordinal one.
			if(ssid.CompareTo(this.ssid)==0)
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
		}
		public void RemoveBssByName(string ssid)
		{
		}
		
		/// <summary>
		/// Fetches the association XML and returns one AssociationInformation per assoc element,
		/// with the 12 characters after the mac tag as the address and the text between the
		/// ip_address tags as the IP. An empty element, a missing opening tag or a missing closing
		/// tag returns the empty list; a malformed assoc entry throws.
		/// </summary>
		public ArrayList GetAssociationMacAddresses()
		{

			string url = @"http://" + ipAddress + "/wifi_assoc.xml";	
  
			string reply = GetDlinkWebContent(url, "http://" + ipAddress);
			
			//now parse
			int length = reply.Length;
			
			
			// The same list object is cleared and refilled, so a list returned earlier changes on
			// the next call.
			if(myAssociatedStas == null)
			{
				myAssociatedStas = new ArrayList();
			}
			else
			if(myAssociatedStas.Count > 0)
			{
				myAssociatedStas.Clear();
			}
			
			
			//<wifi_assoc></wifi_assoc>
			if(reply.IndexOf("<wifi_assoc />",0,length)> 0)
			{
				return myAssociatedStas;
			}
			
			//<wifi_assoc><assoc><mac> 000f6620dc71 </mac><ip_address> 192.168.0.110 </ip_address></
			//assoc></wifi_assoc>
			
			
			int beginIdx = reply.IndexOf("<wifi_assoc>",0,length);
			// No wifi_assoc element at all also yields the empty list rather than an error.
			if(beginIdx < 0)
			{
				return myAssociatedStas;
			}
			
			//else
			length = reply.IndexOf("</wifi_assoc>",beginIdx, length-beginIdx);
			// A missing closing tag makes IndexOf return -1, which passes this test and returns
			// the empty list; length holds the closing tag position from here on.
			if(length <= beginIdx + "<wifi_assoc>".Length)			
			{
				return myAssociatedStas;
			}
			
			// length is now the closing tag position, so each search stays inside the wifi_assoc
			// element.
			int assocBeginIdx = reply.IndexOf("<assoc>", beginIdx, length - beginIdx);
			
			// IndexOf returns -1 once no further assoc opens, which ends the loop.
			while(assocBeginIdx >= beginIdx)
			{
				int assocEndIdx = reply.IndexOf("</assoc>", assocBeginIdx, length - assocBeginIdx);
				if(assocEndIdx < assocBeginIdx)
				{
					throw new Exception("no matching </assoc> in the xml file for association info");
				}
				
				
				//macBeginIdx
				int macBeginIdx = reply.IndexOf("<mac>",assocBeginIdx, assocEndIdx - assocBeginIdx);
				if(macBeginIdx < assocBeginIdx)
				{
					throw new Exception("No <mac> address in the assoc enclosure");
				}
				
				int macEndIdx = reply.IndexOf("</mac>", macBeginIdx, assocEndIdx - macBeginIdx);
				if(macEndIdx < macBeginIdx)
				{
					throw new Exception("No </mac> address end in the assoc enclosure");
				}
				
				// Takes exactly 12 characters after the tag, an address written without
				// separators.
				string macString = reply.Substring(macBeginIdx + "<mac>".Length, 12);
				//ipaddressbegin
				int ipBeginIdx = reply.IndexOf("<ip_address>",assocBeginIdx, assocEndIdx - assocBeginIdx);
				if(ipBeginIdx < assocBeginIdx)
				{
				throw new Exception("No <ip_address> address in the assoc enclosure");
				}
				
				int ipEndIdx = reply.IndexOf("</ip_address>", ipBeginIdx, assocEndIdx - ipBeginIdx);
				if(ipEndIdx < ipBeginIdx)
				{
					throw new Exception("No </ip_address> address end in the assoc enclosure");
				}
				
				int beginOfIPAddr = "<ip_address>".Length;
				string ipString = reply.Substring(ipBeginIdx + beginOfIPAddr
				                                  , ipEndIdx - ipBeginIdx - beginOfIPAddr);
				

				// The IP text is kept as found, with any surrounding whitespace.
				AssociationInformation newInfo = new AssociationInformation();
				newInfo.IP = ipString;
				newInfo.MAC = new MACAddress(macString);
				// The SSID is the last value GetSSID stored, not fetched again here, and stays
				// null if no SSID has been read.
				newInfo.SSID = ssid;
				 
				myAssociatedStas.Add(newInfo);
				
				// The next search starts after this entry's closing tag.
				beginIdx = assocEndIdx + "</assoc>".Length;
				assocBeginIdx = reply.IndexOf("<assoc>", beginIdx, length - beginIdx);
			}
			return myAssociatedStas;
		}
		
		
		
		/// <summary>
		/// Fetches the DHCP client XML and returns one MacIPAddressPair per client element, with
		/// the address stripped of colons, the IP and the host name as found. The empty element, a
		/// missing opening or closing tag returns the empty list; a client lacking its mac,
		/// ip_address or host_name tags throws.
		/// </summary>
		public ArrayList GetDhcpClients()
		{
			/*<dhcp_clients>
		<client>
		<mac>00:1f:66:53:41:e0</mac>
		<ip_address>192.168.100.100</ip_address>
		<host_name></host_name>
*/
			
			//http://192.168.0.1/dhcp_clients.xml
			string url = @"http://" + ipAddress + "/dhcp_clients.xml";	
  
			string reply = GetDlinkWebContent(url, "http://" + ipAddress);
			
			//below, first parse the response to the client command    
			int length = reply.Length;
			
			
			// Like myAssociatedStas, the same list object is cleared and refilled on each call.
			if(myDhcpClients == null)
			{
				myDhcpClients = new ArrayList();
			}
			else
			if(myDhcpClients.Count > 0)
			{
				myDhcpClients.Clear();
			}
			
			
			//<dhcp_clients></dhcp_clients>
			if(reply.IndexOf("<dhcp_clients />",0,length)> 0)
			{
				return myDhcpClients;
			}
			
					
			// Without the opening tag the reply holds no client data and the empty list is
			// returned.
			int beginIdx = reply.IndexOf("<dhcp_clients>",0,length);
			if(beginIdx < 0)
			{
				return myDhcpClients;
			}
			
			//else
			length = reply.IndexOf("</dhcp_clients>",beginIdx, length-beginIdx);
			// A missing closing tag gives -1 here and returns the empty list.
			if(length <= beginIdx + "<dhcp_clients>".Length)			
			{
				return myDhcpClients;
			}
						
			
			int clientBeginIdx = reply.IndexOf("<client>", beginIdx, length - beginIdx);
			
			while(clientBeginIdx >= beginIdx)
			{
				int clientEndIdx = reply.IndexOf("</client>", clientBeginIdx, length - clientBeginIdx);
				if(clientEndIdx < clientBeginIdx)
				{
					throw new Exception("no matching </client> in the xml file for dhcp client info");
				}
				
				//macBeginIdx
				int macBeginIdx = reply.IndexOf("<mac>",clientBeginIdx, clientEndIdx - clientBeginIdx);
				if(macBeginIdx < clientBeginIdx)
				{
					throw new Exception("No <mac> address in the dhcp client enclosure");
				}
				
				int macEndIdx = reply.IndexOf("</mac>", macBeginIdx, clientEndIdx - macBeginIdx);
				if(macEndIdx < macBeginIdx)
				{
					throw new Exception("No </mac> address end in the dhcp client enclosure");
				}
				
				// The address is read as 17 characters, six two-digit groups with five colons.
				string macString = reply.Substring(macBeginIdx + "<mac>".Length, 17);
				// Example: 00:11:22:33:44:55 splits into six parts and is joined as 001122334455.
				string[] macArray = macString.Split(':');
				
				string mymacString = string.Empty;
				foreach(string macByte in macArray)
				{
					mymacString +=macByte;
				}
				//ipaddressbegin
				int ipBeginIdx = reply.IndexOf("<ip_address>",clientBeginIdx, clientEndIdx - clientBeginIdx);
				if(ipBeginIdx < clientBeginIdx)
				{
				throw new Exception("No <ip_address> address in the dhcp client enclosure");
				}
				
				int ipEndIdx = reply.IndexOf("</ip_address>", ipBeginIdx, clientEndIdx - ipBeginIdx);
				if(ipEndIdx < ipBeginIdx)
				{
					throw new Exception("No </ip_address> address end in the dhcp client enclosure");
				}
				
				int beginOfIPAddr = "<ip_address>".Length;
				string ipString = reply.Substring(ipBeginIdx + beginOfIPAddr
				                                  , ipEndIdx - ipBeginIdx - beginOfIPAddr);
				
				
				//hostNameBeginIdx
				int hostNameBeginIdx = reply.IndexOf("<host_name>",clientBeginIdx, clientEndIdx - clientBeginIdx);
				if(hostNameBeginIdx < clientBeginIdx)
				{
				throw new Exception("No <host_name> in the dhcp client enclosure");
				}
				
				// The end tag is searched from the IP tag onward; an empty host_name element
				// yields an empty string.
				int hostNameEndIdx = reply.IndexOf("</host_name>", ipBeginIdx, clientEndIdx - ipBeginIdx);
				if(hostNameEndIdx < hostNameBeginIdx)
				{
					throw new Exception("No </host_name> end in the dhcp client enclosure");
				}
				
				int beginOfHostName = "<host_name>".Length;
				string hostString = reply.Substring(hostNameBeginIdx + beginOfHostName
				                                  , hostNameEndIdx - hostNameBeginIdx - beginOfHostName);
				// The pair holds the colon-free address, the IP text and the host name as found.
				MacIPAddressPair newInfo = new MacIPAddressPair();
				newInfo.HostName = hostString;
				newInfo.IpAddress = ipString;
				newInfo.MacAddress = mymacString;
				
				myDhcpClients.Add(newInfo);
				
				// Continuing after the closing tag keeps each client from being read twice.
				beginIdx = clientEndIdx + "</client>".Length;
				clientBeginIdx = reply.IndexOf("<client>", beginIdx, length - beginIdx);
			}
			
			
			return myDhcpClients;
		}
		
	}
}
