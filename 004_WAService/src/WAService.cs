/*
 * Runs as a Windows service that, on a timer, applies scheduled Wi-Fi settings kept encrypted in
 * its service registry key, switching the chosen adapter to a new SSID and key when the scheduled
 * time arrives by the server's clock. OnStart waits for wireless auto-configuration, picks the
 * adapter by the stored MAC address, loads the SSID search list, and starts the timer and a
 * SettingListener thread; each tick runs CheckKeySwitching under checkLocker. CheckKeySwitching
 * keeps a local-minus-server clock offset current through DoTimeSync over TCP and decrypts the
 * next switch time. When that time is due, MakeKeySwitch applies it through SetConfigNow and
 * promotes the next entry from the future-settings list. The search list of recently applied SSIDs
 * is mirrored in the registry and is trimmed, together with the matching wireless profiles, once
 * the adapter associates with a newer one; all state is static and shared by the timer callback,
 * the start and stop handlers and the static methods.
 */
using System;
using System.Text;
using System.IO;
using System.ServiceProcess;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;
using System.Data;
using EncDec;
using VistaApi;
using System.Threading;
using System.ComponentModel;
using System.Management;
using System.Text.RegularExpressions;

namespace WAService
{
    public class WAService : System.ServiceProcess.ServiceBase
    {

		/// <summary>
		/// After a successful sync, CheckKeySwitching syncs again once this many hours have passed;
		/// after a failed one it retries once FREQUENT_TIMESYNC_IN_MINUTES has passed.
		/// </summary>
		private const int  TIMESYNCINHOURS = 2;
		private const int FREQUENT_TIMESYNC_IN_MINUTES = 1;
        /// <summary>
        /// TCP port on the time server that DoTimeSync connects to, for both the time request and
        /// the setting update request.
        /// </summary>
        private  const int TIMESYNCPORTNUMBER = 13763;
		/// <summary>
		/// How long, in seconds, CheckRightAfterNewSettings keeps waiting for the adapter to
		/// associate with a just-applied SSID before the follow-up period ends.
		/// </summary>
		private const int  TIMEOUT_NEWSETTING_IN_SECONDS = 90;
		
		/// <summary>
		/// Capacity of validSsidList; loading or adding past it throws.
		/// </summary>
		private const int MAXNUMBERSSIDTOSEARCH = 14;
		
		/// <summary>
		/// Next switch time as decrypted from key11, in the server's clock.
		/// </summary>
		private static DateTime next = DateTime.MaxValue;
		/// <summary>
		/// password and key11 hold the encrypted registry values seen on the previous check, so
		/// CheckKeySwitching can tell whether the schedule changed.
		/// </summary>
		private static string password = "";
		private static string key11 = "";
		
		private static string devName = "";
		
		/// <summary>
		/// Set when CheckKeySwitching first sees the interface connected, which triggers one extra
		/// time sync; cleared whenever it sees the interface disconnected.
		/// </summary>
		private static bool bInterfaceConnected = false;
		
		/// <summary>
		/// Hardware ID from the adapter's class registry entry, passed to devcon.exe when the
		/// device is restarted.
		/// </summary>
		private static string devHwId = "";
		
		/// <summary>
		/// SetConfigNow moves currentProfileName into oldProfileName on each new setting; once the
		/// new one is associated, CheckRightAfterNewSettings drops the old one.
		/// </summary>
		private static string oldProfileName = "";
		private static string currentProfileName = "";
		
		private static bool bTimeSyncSuccessful = false;
		
		/// <summary>
		/// Switch time of the last future-settings row MakeKeySwitch looked at.
		/// </summary>
		private static System.DateTime timeAfterNext = DateTime.MaxValue;
		
		/// <summary>
		/// CheckKeySwitching requests scans at most once every 20 seconds, measured from this
		/// stamp.
		/// </summary>
		private static DateTime lastScanRequested = DateTime.MinValue;

		/// <summary>
		/// While set, each tick runs CheckRightAfterNewSettings instead of the association and
		/// schedule checks; timeChangedToNewSetting marks the start of its timeout.
		/// </summary>
		private static bool bCheckConnectionAfterNewSetting = false;
		private static DateTime timeChangedToNewSetting = DateTime.MinValue;

		
		private static int currentProfilePositionInProfileList = -1;
		
		/// <summary>
		/// Stamp limiting CheckConnectionMatch to once per
		/// TIME_PERIOD_TO_CHECK_ASSOCIATION_IN_SECONDS.
		/// </summary>
		private static DateTime lastCheckAssociationMatch = DateTime.MinValue;
		
		private static int TIME_PERIOD_TO_CHECK_ASSOCIATION_IN_SECONDS = 120;
		
		
		/// <summary>
		/// Number of used slots at the front of validSsidList; entries past it are stale.
		/// </summary>
		private static int validSsidCount = 0;
		
		/// <summary>
		/// With lastSetSSID, makes SetConfigNow ignore the same SSID again within 40 seconds.
		/// </summary>
		private static DateTime lastSetConfigNow = DateTime.MinValue;
		private static string lastSetSSID = string.Empty;
		
		/// <summary>
		/// Count of settings the server reports as granted; DoTimeSync asks for an update when the
		/// registry holds fewer.
		/// </summary>
		private static int numberOfGrantedSettings = 0;
		
		/// <summary>
		/// Switch time of the setting last applied; CheckKeySwitching returns early while the
		/// registry still names this time.
		/// </summary>
		private static DateTime lastConfigSettingTime = DateTime.MinValue;
		
		/// <summary>
		/// Directory of the service executable, where devcon.exe is expected.
		/// </summary>
		private static string devconDir = AppDomain.CurrentDomain.BaseDirectory;
		
		/// <summary>
		/// Associated SSID seen by the last CheckConnectionMatch, so an unchanged association is
		/// handled only once.
		/// </summary>
		private static string lastCheckedAssociatedSSID = string.Empty;


        private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Single timer driving OnNextCheck; CheckKeySwitching changes its due time and period
		/// according to how near the next switch is.
		/// </summary>
		private static System.Threading.Timer myTimer;
		
		private static VistaApi.WlanCfgApi wlanCfg = null;
		
		/// <summary>
		/// Local time minus server time, set by DoTimeSync; local now minus this value gives server
		/// now, and adding it to an interval measured against local now rebases that interval on
		/// the server's clock.
		/// </summary>
		private static System.TimeSpan diffMineSubtractServers;
		private static System.DateTime lastTimeSync;
		
		private static bool bDebug = false;
		private static StreamWriter sw = null;
		
		/// <summary>
		/// SSIDs applied recently, in the order added, mirrored in registry value key31 as
		/// concatenated ssid tokens.
		/// </summary>
		private static string[] validSsidList;
		
		/// <summary>
		/// Guard state for MakeKeySwitch, read and written under locker.
		/// </summary>
		private static bool doingKeyUpdating = false;
		private static DateTime timeStartedUpdating = DateTime.MinValue;
		
		/// <summary>
		/// locker guards the MakeKeySwitch guard, locker2 serializes LoadAndSet, and checkLocker
		/// keeps timer ticks from overlapping.
		/// </summary>
		private static Object locker = new object();
		private static Object locker2 = new object();
		private static Object checkLocker = new object();
		
		private SettingListener listener;
		
		/// <summary>
		/// CheckWindowsService runs on ticks only while this is set; it is cleared once
		/// serviceRetryCount counts down to zero.
		/// </summary>
		private static bool bServiceStarted = true;
		private static int serviceRetryCount = 36;

		protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
		
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "WAService";
        }

		
		/// <summary>
		/// Creates the timer stopped, with due time and period of -1, meaning infinite; OnStart
		/// replaces it and starts it later. The debug log file is created only when bDebug is set.
		/// </summary>
		public WAService()
		{
			InitializeComponent();
			
			myTimer = new System.Threading.Timer(OnNextCheck, null, -1, -1);

			if (bDebug)
			{
				string strExeFilePath = Environment.GetEnvironmentVariable("HOMEDRIVE") + "\\walog.txt";  
				sw = File.CreateText(strExeFilePath);
				
				sw.AutoFlush = true;
			}
		}
		
		/* need to be synchronized, called by timer callback, plus others */
		public static void WaLogWrite(string msg)
		{
			// Logging does nothing unless the constructor opened the log file.
			if (sw == null)
				return;
			
			try
			{
				sw.WriteLine(msg);
				sw.Flush();
				
				
				
				// About one call in ten, when NextDouble exceeds 0.9, checks the file size; at
				// 50000 bytes or more the log is closed, renamed to walog-old.txt and reopened
				// empty.
				Random rand = new Random();
				double randnum = rand.NextDouble();
	
				if (randnum > 0.9)
				{
					FileInfo f = new FileInfo(Environment.GetEnvironmentVariable("HOMEDRIVE") + "\\walog.txt");
					if (f.Length >= 50000)
					{
						//close first
						sw.Close();
						
						File.Move(Environment.GetEnvironmentVariable("HOMEDRIVE") + "\\walog.txt", 
									Environment.GetEnvironmentVariable("HOMEDRIVE") + "\\walog-old.txt");
						sw = File.CreateText(Environment.GetEnvironmentVariable("HOMEDRIVE") + "\\walog.txt");
						sw.AutoFlush = true;
					}
				}
			}
			catch (IOException ioe)
			{
			}
			catch (ObjectDisposedException ode)
			{
			}
		}

        /// <summary>
        /// Specifies commands to execute when the service starts.
        /// </summary>
        protected override void OnStart(string[] args)
        {
			// The WLAN API and device are set up before the search list is loaded and the first
			// key check runs, and the timer starts only after that check.
			bool createdNew;
			
			// check if another server is already running.
			// This is not 100% sure, even on the same machine. For example,
			// 2 mutexes may check if a server is already there and at the same
			// being thinking there is no server yet, then create 2 mutexes, and run
			// 2 servers
			Mutex m = new Mutex(true, "DALVEREX.WASERVICE.6ea819e2-6fd5-4cac-8432-c398f55eb7ad", out createdNew);

			// If another holder has the named mutex, it gets half a second to release it; if it
			// does not, this start returns without setting up the timer or listener.
			if (!createdNew)
			{
				// It's already locked, meaning a server is there. Wait for the server
				// to finish. Wait let me inform you, I am not sure if the wait will be
				// forever or the amount of wait is passes in the parameter
				if (!m.WaitOne(500, true))
				{
					if (bDebug)
					{
						WaLogWrite("WAServiceServer already running\n");
					}
					System.Threading.Thread.Sleep(1000);
					return;
				}
			}
		
			// Fresh timer, zero clock offset and a minimum last-sync time, so the first
			// CheckKeySwitching performs a time sync at once.
			myTimer = new System.Threading.Timer(OnNextCheck, null, -1, -1);
			diffMineSubtractServers = new TimeSpan(0, 0, 0, 0);
			lastTimeSync = DateTime.MinValue;

			validSsidList = new string[WAService.MAXNUMBERSSIDTOSEARCH];
			
			// Waits for the WMI service that GetDeviceNameFromMac queries; count is shared by both
			// loops, so the status loop gives up after about five seconds in total.
			int count = 0;
			ServiceController s = new ServiceController("winmgmt"); 
			while (s == null && count < 10) 
			{
				count++;
				Thread.Sleep(1000);
				s = new ServiceController("winmgmt"); 			
			}
			
			while (s.Status != ServiceControllerStatus.Running && count < 5)
			{
				count++;
				Thread.Sleep(1000);
			}
			
			// the wait below for the wireless autoconfig service takes up to three minutes at boot, longer than the
			// service control manager waits for a service to start
			RequestAdditionalTime(4*60*1000);
			
			// Any exception from these steps lands in the catch below, so the timer and listener
			// set up after the failing step are skipped.
			try
			{
				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  Launching WA Service ....");
				}
				
		
				InitializeWlanConfig();
				
				LoadSSIDSearchListFromRegistry();
				
				// The first check runs synchronously, before the timer starts.
				CheckKeySwitching();
				
				myTimer.Change(30*1000, 30*1000); // 30 seconds delay before the first key check
			
				listener = new SettingListener(this);
				listener.IsDebug = bDebug;
			
				// Start a thread that listens for synchronous requests from the client
				Thread serverThread = new Thread(new ThreadStart(listener.DoWork));
				serverThread.Start();

				// Wait until server thread is running
				while (!serverThread.IsAlive);
			}
			catch (Exception e)
			{
				if (bDebug)
				{
					// Write to log        	
					WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  " + e.Message + " trace " + e.StackTrace);
				}
			}
		}
		
		/// <summary>
		/// Timer callback; exceptions from the checks are caught here, so a failed tick, such as
		/// one with a missing Password value, leaves the timer running.
		/// </summary>
		static private void OnNextCheck(Object state)
		{
			// a check that outlasts the timer period is not run over by the next tick
			if (!Monitor.TryEnter(checkLocker))
				return;
			try
			{
				if (bServiceStarted)
				{
					CheckWindowsService();
				}

				CheckKeySwitching();
			}
			catch (Exception e)
			{
				if (bDebug)
				{
					WaLogWrite("Exception recvd, message: " + e.Message + " stack info: " + e.StackTrace);
				}
			}
			finally
			{
				Monitor.Exit(checkLocker);
			}
		}
		
		/// <summary>
		/// Restarts wireless auto-configuration if it has stopped. With serviceRetryCount starting
		/// at 36, this runs on at most 35 ticks, after which bServiceStarted turns false and
		/// OnNextCheck stops calling it.
		/// </summary>
		static private void CheckWindowsService()
		{
            DateTime now = DateTime.Now;
			WaLogWrite(now.ToLongTimeString()+ ": check wzcsvc status. Service retry No." + serviceRetryCount);
			
			serviceRetryCount--;
			if (serviceRetryCount <= 0)
			{
				bServiceStarted = false;
				return;
			}

			if (!(wlanCfg.IsAutoConfigRunning()))
			{
				wlanCfg.EnableAutoConfig();

				if (!(wlanCfg.IsAutoConfigRunning()))
				{
					if (bDebug)
					{
						WaLogWrite(System.DateTime.Now.ToLongTimeString() + ": Windows Zero Config or Wlanconfig Service is not enabled, therefore WLAN Easy Client will not be able to control Wi-Fi settings!");
					}
				}
			}

		}
		

        /// <summary>
        /// Specifies commands to take when the service stops.
        /// </summary>
        protected override void OnStop()
        {
			// Request listener to stop
			if(null != listener)
			{
				listener.RequestStop();
				// wake up listener incase it is in the middle of an accept()
				WakeUpListener();
				listener = null;
			}

			// Release others
			wlanCfg.Dispose();
			myTimer.Dispose();
		}
		
		private void WakeUpListener()
		{
			// wake up listener incase it is in the middle of an accept()
			String server = "127.0.0.1";
			
			// Connects to loopback port 13764, holds the connection two seconds, then closes it;
			// any connection error is swallowed.
			TcpClient tcp = new TcpClient();
			
			System.Net.IPAddress ip = System.Net.IPAddress.Parse(server);
			try
			{
			tcp.Connect(ip, 13764);
					
			System.Threading.Thread.Sleep(2000);
					
			tcp.Close();
			}
			catch (Exception e)
			{
			}
		}
		

		static private void InitializeWlanConfig()
		{
			
			wlanCfg = new VistaApi.WlanCfgApi();
			
			// Polls every 5 seconds, up to 36 times, for the auto-configuration service, then
			// tries once to enable it.
			int count = 36;
			while (count > 0)
			{
				if (wlanCfg.IsAutoConfigRunning())
					break;
				
				count--;
				Thread.Sleep(5000);
				
				if (bDebug)
				{
					DateTime now = DateTime.Now;
					WaLogWrite(now.ToLongTimeString() + ": no autoconfig running.");
				}
			}
			
			if (!(wlanCfg.IsAutoConfigRunning()))
			{
				wlanCfg.EnableAutoConfig();
				
				if (!(wlanCfg.IsAutoConfigRunning()))
				{
					if (bDebug)
					{
						DateTime now = DateTime.Now;
						WaLogWrite(now.ToLongTimeString() + ": Windows Zero Config or Wlanconfig Service is not enabled, therefore WLAN Easy Client will not be able to control Wi-Fi settings!");
					}
					return;
				}
			}
			
			wlanCfg.EnumerateDevices();
						
			// The adapter to control is identified by the MacAddress value, which LoadAndSet and
			// LoadOneFutureSettingAhead also rewrite from each applied setting.
			RegistryKey WAService = Registry.LocalMachine.OpenSubKey( "SYSTEM\\CurrentControlSet\\Services\\WAService", true );
			string mac =(string) WAService.GetValue("MacAddress");

			WAService.Close();
			
			// Each early return leaves devName empty, which makes CheckKeySwitching skip its
			// interface checks until MakeKeySwitch resolves a device.
			if (mac == null || mac.Length == 0)
			{
				if (bDebug)
				{
					DateTime now = DateTime.Now;
					WaLogWrite(now.ToShortTimeString() + ": No MAC address saved in the registry.");
				}
				return;
			}
			
			string dname = GetDeviceNameFromMac(mac);
			if (bDebug)
			{
				DateTime now = DateTime.Now;
				WaLogWrite(now.ToShortTimeString() + ":  The device name is " + devName);
			}
			if (dname == null || dname == string.Empty || dname.Length == 0)
			{
				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString()+ ":  Device with MAC:" + mac + " not found!");
				}
				return;
			}
			
			// Only a changed device name switches the selected adapter and refreshes devHwId.
			if (devName == "" || devName.CompareTo(dname) != 0)
			{
				if (dname != "")
				{
					devName = dname;
					wlanCfg.UseDeviceByName(devName);
					devHwId = GetDeviceIDFromName(devName);
				}
			}
		}
		
		/// <summary>
		/// Parses key31 as repeated ssid tokens and appends each to validSsidList; for example, two
		/// tokens A and B give count 2. Text outside tokens is ignored. An opening tag without a
		/// closing one, or a fifteenth entry, throws, and OnStart's catch absorbs the exception.
		/// </summary>
		static private void LoadSSIDSearchListFromRegistry()
		{
			RegistryKey WAService = Registry.LocalMachine.OpenSubKey( "SYSTEM\\CurrentControlSet\\Services\\WAService", true );
			string searchList = (string)WAService.GetValue("key31");			
			
			
			// now take out the ssid tokens
			if (searchList == null || searchList.Length == 0)
			{
				validSsidCount = 0;
			}
			else
			{
				int startOfFind = 0;
				int lenToFind = searchList.Length;
				while (startOfFind < lenToFind)
				{
					int pos1 = searchList.IndexOf("<ssid>", startOfFind, lenToFind-startOfFind);
					if (pos1 < 0)
						break;
					// The closing tag is searched for only after the opening tag, within the
					// remaining length.
					int pos2 = searchList.IndexOf("</ssid>", pos1+"<ssid>".Length, lenToFind-pos1-"<ssid>".Length);
					
					if (pos2 > pos1)
					{
						string ssid = searchList.Substring(pos1+"<ssid>".Length, pos2-pos1-"<ssid>".Length);
						
						if (validSsidCount >= MAXNUMBERSSIDTOSEARCH)
						{
							throw new Exception("Exception, overflow of ssid search list!");
						}
							
						validSsidList[validSsidCount] = ssid;
						validSsidCount++; 
						
						startOfFind = pos2+"</ssid>".Length;
					}
					else
					{
						throw new Exception("Do not find the matching close of </ssid> from registry key!");
					}
				}
			}
			
			WAService.Close();
		}
		
		/// <summary>
		/// Rewrites key31 from the first validSsidCount entries; an empty list writes an empty
		/// string, which LoadSSIDSearchListFromRegistry reads back as count 0.
		/// </summary>
		static private void SaveSSIDSearchListToRegistry()
		{
			string searchList = "";
			if (validSsidCount > 0)
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < validSsidCount; i++)
				{
					sb.Append("<ssid>");
					sb.Append(validSsidList[i]);
					sb.Append("</ssid>");
				}
				
				searchList = sb.ToString();
			}			
			
			RegistryKey WAService = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\WAService", true);
			WAService.SetValue("key31", searchList, RegistryValueKind.String);
			WAService.Close();
		}
		
		/// <summary>
		/// Removes the first entry equal to ssid together with every entry before it and shifts the
		/// rest to the front; for [A,B,C,D] and B, the list becomes [C,D] with count 2. Whenever
		/// the list was non-empty, the registry is rewritten even if nothing matched.
		/// </summary>
		static private void DropFromSearchList(string ssid)
		{			
			int start = 0;
			int index = -1;
			
			if (validSsidCount == 0)
			{
				return;
			}
			
			for (; start < validSsidCount; start++)
			{
				if (validSsidList[start].CompareTo(ssid) == 0)
				{
					index = start;
					break;
				}
			}
			
			if (index >= 0)
			{
				if (index == validSsidCount-1)
				{
					validSsidCount = 0;
				}
				else 
				{
					int s=index, t=0;
					for (; s < validSsidCount-1; s++, t++)
					{
						validSsidList[t] = validSsidList[s+1];
					}
					validSsidCount = t;
				}
			}
					
			
			// update registry
			SaveSSIDSearchListToRegistry();	
		}
		
		/// <summary>
		/// Appends ssid unless it is already present, then persists the list; capacity is checked
		/// first, so a full list throws even for an SSID already in it.
		/// </summary>
		static private void AddToSearchList(string ssid)
		{			
			if (validSsidCount >= WAService.MAXNUMBERSSIDTOSEARCH)
			{
				throw new Exception("overflow of ssid search list!");
			}
			
			for (int i=0; i < validSsidCount; i++)
			{
				if (validSsidList[i].CompareTo(ssid) == 0)
				{
					return;
				}
			}
			
			validSsidList[validSsidCount] = ssid;
			validSsidCount++;
					
			
			// update registry
			SaveSSIDSearchListToRegistry();		
		}
		
		/// <summary>
		/// With breserve set, deletes the wireless profiles of the entries before oldssid and keeps
		/// oldssid at the front; without it, oldssid's own profile and entry go too. For [A,B,C]
		/// and B, breserve gives [B,C] after removing profile A, otherwise [C] after removing A and
		/// B. An oldssid not in the list changes nothing but still rewrites the registry.
		/// </summary>
		static private void DropFromSearchListAndProfileList(string oldssid, bool breserve)
		{			
			int start = 0;
			int index = -1;
			
			if (validSsidCount == 0)
			{
				return;
			}
			
			for (start = 0; start < validSsidCount; start++)
			{
				if (validSsidList[start].CompareTo(oldssid) == 0)
				{
					index = start;
					break;
				}
			}
			
			if (index >= 0)
			{
				if (breserve)
				{
					if (index > 0)
					{
						for (int i=0; i < index; i++)
						{
							wlanCfg.RemoveProfile(validSsidList[i]);
						}
						
						int s=index, t=0;
						for (; s <= validSsidCount-1; s++, t++)
						{
							validSsidList[t] = validSsidList[s];
						}
						validSsidCount = t;
					}
				}
				else
				{
					for (int i=0; i <= index; i++)
					{
						wlanCfg.RemoveProfile(validSsidList[i]);
					}
					
					if (index == validSsidCount-1)
					{
						validSsidCount = 0;
					}
					else 
					{
						int s=index, t=0;
						for (; s < validSsidCount-1; s++, t++)
						{
							validSsidList[t] = validSsidList[s+1];
						}
						validSsidCount = t;
					}
				}
			}
					
			
			// update registry
			SaveSSIDSearchListToRegistry();	
		}
		
		/// <summary>
		/// Finds the first entry equal to newssid or oldssid. A match on newssid keeps that entry,
		/// a match on oldssid drops it too, and everything before the kept point loses its profile
		/// and its list entry. For [A,B,C] with old A and new B, A matches first, index is 1,
		/// profile A is removed and the list becomes [B,C]. An empty oldssid matches no non-empty
		/// entry.
		/// </summary>
		static private void DropFromSearchListAndProfileList(string oldssid, string newssid)
		{			
			int start = 0;
			int index = -1;
			
			if (validSsidCount == 0)
			{
				return;
			}
			
			for (start = 0; start < validSsidCount; start++)
			{
				if (validSsidList[start].CompareTo(newssid) == 0)
				{
					index = start;
					break;
				}
				else if (validSsidList[start].CompareTo(oldssid) == 0)
				{
					index = start+1;
					break;
				}
			}
			
			// Index 0 means newssid is already first, so nothing is removed.
			if (index > 0)
			{
				for (int i=0; i < index; i++)
				{
					wlanCfg.RemoveProfile(validSsidList[i]);
				}
				
				int s=index, t=0;
				for (; s <= validSsidCount-1; s++, t++)
				{
					validSsidList[t] = validSsidList[s];
				}
				validSsidCount = t;
			}
	
			
			// update registry
			SaveSSIDSearchListToRegistry();	
		}
		
		/// <summary>
		/// Check to see if client has requested time sync
		/// </summary>
		static private void CheckARQ()
		{
			// The ARQ flag is read and cleared before syncing, so one request causes one sync; a
			// missing value reads as 0.
			RegistryKey WAService = Registry.LocalMachine.OpenSubKey( "SYSTEM\\CurrentControlSet\\Services\\WAService", true );
			int arq = (int)WAService.GetValue("ARQ", 0);
			
			if (arq > 0)
			{
				WAService.SetValue("ARQ", (int) 0, RegistryValueKind.DWord); 
				WAService.Close();
				
				DoTimeSync();
			}
			else
				WAService.Close();
		}
		
		
		/// <summary>
		/// Each tick keeps the clock offset current, scans when disconnected, follows up on a
		/// just-applied setting and trims the search list by association. It then reads the
		/// scheduled switch time and either applies it or retunes the timer. The wait is measured
		/// in the server's clock as ri = next - local now + offset; for example, local 10:00:00,
		/// server 09:59:50 (offset +10 s) and next 10:00:30 give ri = 40 s.
		/// </summary>
		static private void CheckKeySwitching()
		{		
			if (bDebug)
			{
				WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  Check Key Switching...");
			}

			//still need to do time sync 2 hours elapse or device/interface just connected
			TimeSpan ts = System.DateTime.Now - lastTimeSync;
			// A failed sync is retried once more than a minute has passed; CheckARQ is consulted
			// only when no sync is due.
			if (!bTimeSyncSuccessful)
			{
				if (ts.TotalMinutes > FREQUENT_TIMESYNC_IN_MINUTES)
				{
					DoTimeSync();
				}
			}
			else if (ts.TotalHours >= TIMESYNCINHOURS)
			{
				DoTimeSync();
			}
			else if (!bInterfaceConnected && devName.Length > 0 && wlanCfg.IsInterfaceConnected())
			{
				bInterfaceConnected = true;
				DoTimeSync();
			}
			else
			{
				//client requested a immediate time sync and switch
				CheckARQ();
			}
 			
			// While the adapter is disconnected, a scan is requested at most every 20 seconds.
			if (devName.Length > 0 && !wlanCfg.IsInterfaceConnected())
			{
				bInterfaceConnected = false;
				
				TimeSpan ind = System.DateTime.Now - lastScanRequested;
				if (ind.TotalSeconds > 20)
				{
					if (bDebug)
					{
						WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  Not connected, do scan");
					}
					wlanCfg.DoScan();
					lastScanRequested = System.DateTime.Now;
				}
			}

			// While a new setting is being confirmed, the schedule below is not read at all.
			if (bCheckConnectionAfterNewSetting)
			{
				CheckRightAfterNewSettings(); 
				return;	//we have longer period
			}
			
			TimeSpan ts2 = System.DateTime.Now - lastCheckAssociationMatch;
			if (ts2.TotalSeconds > TIME_PERIOD_TO_CHECK_ASSOCIATION_IN_SECONDS)
			{
				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  check for association match any search list item");
				}
				
				CheckConnectionMatch();
				
				lastCheckAssociationMatch = System.DateTime.Now;
			}
			
			//fetch encrypted password, time and key from registry
			RegistryKey WAService = Registry.LocalMachine.OpenSubKey( "SYSTEM\\CurrentControlSet\\Services\\WAService", true );
			
			// A missing Password throws, which OnNextCheck logs; a missing or empty key11 means
			// nothing is scheduled.
			string tpassword=(string) WAService.GetValue("Password");
			if (tpassword == null)
			{
				WAService.Close();
				throw new Exception("registry value does not exist!");
			}

			string tkey11=(string) WAService.GetValue("key11");
			
			if (tkey11 == null || tkey11.Length == 0)
			{
				WAService.Close();
				return;
			}
			
			// Password is decrypted with fixed parameters, and the result then serves as the
			// passphrase for key11 and the other scheduled values.
			string u=EncDec.EncDec.Decrypt(tpassword, "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_1", 256);
			string v=EncDec.EncDec.Decrypt(tkey11, u, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
			next=System.DateTime.Parse(v);
			
			// The schedule still names the setting SetConfigNow last applied, so there is nothing
			// to do.
			if (next.CompareTo(lastConfigSettingTime) == 0)
			{
				WAService.Close();
				return;
			}
			
			TimeSpan ri = next-System.DateTime.Now;
			ri+=diffMineSubtractServers;
	
			// With the registry values unchanged, an adapter still disconnected 10 to 59 seconds
			// after the switch gets an extra scan. When the switch is more than three minutes
			// ahead, the tick ends without touching the timer period.
			if (((tpassword.CompareTo(password)==0)&&(tkey11.CompareTo(key11)==0)))
			{
				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString()+ ":  no change to password and next switch time.");
				}

				if ((ri.TotalSeconds < -10) && (ri.TotalSeconds >= -59))
				{
					if (bDebug)
					{
						WaLogWrite(System.DateTime.Now.ToShortTimeString()+ ":  time pass last change in less than one minute");
					}

					//server time passed next change point less than one minute 
					// if still not connected in this period, force a scan
					if (devName.Length > 0 && !wlanCfg.IsInterfaceConnected())
					{
						TimeSpan inx = System.DateTime.Now - lastScanRequested;
						if (inx.TotalSeconds > 20)
						{
							wlanCfg.DoScan();
							lastScanRequested = System.DateTime.Now;
						}
					}
					
				}
				else if (ri.TotalSeconds > 3*60)
				{
					WAService.Close();
					return;
				}
			}
			else
			{
				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString()+ ":  password or next switch time changed");
				}

				password=tpassword;
				key11=tkey11;
			}
			
			
			// With under two seconds to go, or the time already past, the switch is made now; the
			// scheduled values are read before the key is closed.
			if (ri.TotalSeconds < 2)
			{
				string newKeyReg=(string) WAService.GetValue("key6");
				string newSsidReg=(string) WAService.GetValue("key9");
				string auth=(string) WAService.GetValue("Authentication");
				string cipher=(string) WAService.GetValue("Cipher");
				string futureSettingReg=(string) WAService.GetValue("key17");
				string devMac = (string) WAService.GetValue("MacAddress");
				
				WAService.Close();
				
				MakeKeySwitch(newKeyReg, newSsidReg, auth, cipher, futureSettingReg, devMac, u, next);
			}
			else
			{
				WAService.Close();
				
				// Otherwise the timer is retuned by the time remaining: over 5 minutes, every 120
				// s; over 1 minute, after 20 s and then every 30 s; otherwise every 10 s. For
				// example, ri of 3 minutes gives the 20 s/30 s schedule.
				double d = ri.TotalMinutes;

				if (d > 5)
				{
					myTimer.Change(1*120*1000, 1*120*1000);
				}
				else if (d > 1)
				{
					myTimer.Change(1*20*1000, 1*30*1000);
				}
				else
				{
					myTimer.Change(1*10*1000, 1*10*1000);
				}
			}
		
		}

		
		/// <summary>
		/// Once the timeout passes, the follow-up ends, but this tick still checks the association.
		/// When the adapter is associated with currentProfileName, older search list entries and
		/// their profiles are dropped, and the future settings are cut up to the old SSID's entry.
		/// </summary>
		static private void CheckRightAfterNewSettings()
		{
			if (bDebug)
			{
				WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  check after new setting");
			}
			
			TimeSpan ts = System.DateTime.Now - timeChangedToNewSetting;
			if (ts.TotalSeconds > WAService.TIMEOUT_NEWSETTING_IN_SECONDS)
			{
				bCheckConnectionAfterNewSetting = false;

				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  New setting check period timeout");
				}
			}
			
			string associatedssid = wlanCfg.AssociatedSsid;
			
			if (associatedssid == null || associatedssid.Length == 0 || associatedssid.CompareTo(currentProfileName) != 0)
			{
				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  not yet connected to new setting");
				}
			}
			else
			{
				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  connected to new setting, checking on old setting, name is: " + oldProfileName);
				}
				
				bCheckConnectionAfterNewSetting = false;
				{
					if (oldProfileName != null  && oldProfileName.Length > 0)
					{
						if (currentProfileName.CompareTo(oldProfileName) == 0)
						{
							if (bDebug)
							{
								WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  ALERT!!! current and old profile have the same name!!");
							}
							
							DropFromSearchListAndProfileList(oldProfileName, currentProfileName);
						}
						else
						{
							if (bDebug)
							{
								WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  drop old setting from search list, WZC and advance future setting");
							}
		
							DropFromSearchListAndProfileList(oldProfileName, currentProfileName);
						}
						
						DropFutureSettingsRegistry(oldProfileName);
					}
					else
					{
						// With no previous profile recorded, only the entries before
						// currentProfileName are dropped.
						DropFromSearchListAndProfileList("", currentProfileName);
					}
				}
			}
		}

		
		/// <summary>
		/// Acts only when the association has changed since the last call. If the associated SSID
		/// is in the search list, the entries before it and their profiles are removed and the
		/// future settings are cut up to its entry; the SSID is remembered either way.
		/// </summary>
		static private void CheckConnectionMatch()
		{
			string associatedssid = wlanCfg.AssociatedSsid;
			
			if (associatedssid == null || associatedssid.Length == 0 || associatedssid.CompareTo(lastCheckedAssociatedSSID) == 0)
			{
				return;
			}
			
			if (validSsidCount > 0)
			{
				for (int i = 0; i < validSsidCount; i++)
				{
					if (validSsidList[i].CompareTo(associatedssid) == 0)
					{
						{
							DropFromSearchListAndProfileList("", associatedssid);
							
							DropFutureSettingsRegistry(associatedssid);
							
							break;
						}
					}
				}
			}
			
			lastCheckedAssociatedSSID = associatedssid;
		}
		
		
		
		/// <summary>
		/// Cuts the decrypted key17 XML from the first row's opening tag through the closing tag,
		/// with CRLF, that follows the first occurrence of currentSSID, then re-encrypts it. With
		/// rows R1, R2 and R3 and the SSID inside R2, both R1 and R2 go. The SSID is found by a
		/// plain text search after the first row's start.
		/// </summary>
		static private void DropFutureSettingsRegistry(string currentSSID)
		{
			int posStart=0, posEnd=0;
			
			bool bFound = false;
			
			//fetch encrypted password, time and key from registry
			RegistryKey WAService = Registry.LocalMachine.OpenSubKey( "SYSTEM\\CurrentControlSet\\Services\\WAService", true );
			
			string tpassword=(string) WAService.GetValue("Password");
			if (tpassword == null)
			{
				WAService.Close();
				throw new Exception("registry value does not exist!");
			}
			
			string u = EncDec.EncDec.Decrypt(tpassword, "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_1", 256);

			string futureSettingsRegValue = (string) WAService.GetValue("key17");
			
			if (futureSettingsRegValue == null || futureSettingsRegValue.Length == 0)
			{
				WAService.Close();
				return;
			}
			
			string resultDecKey17 = EncDec.EncDec.Decrypt(futureSettingsRegValue, u, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
			int resultLen = resultDecKey17.Length;
			
			posStart = resultDecKey17.IndexOf("<DTWlanSetting>");
			// posStart > 0 needs some text, such as the dataset's root tag, before the first row.
			if (posStart > 0)
			{
				int s = resultDecKey17.IndexOf(currentSSID, posStart, resultLen-posStart);
				if (s > 0)
				{
					posEnd = resultDecKey17.IndexOf("</DTWlanSetting>\r\n", s, resultLen-s);
					if (posEnd > s)
					{
						posEnd += "</DTWlanSetting>\r\n".Length;
						bFound = true;
					}
				}
			}
			
			if (bFound)
			{
				string s = resultDecKey17.Substring(0, posStart) + resultDecKey17.Substring(posEnd, resultLen-posEnd);
				
				string newKey17 = EncDec.EncDec.Encrypt(s, u, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
			
				WAService.SetValue("key17", newKey17, RegistryValueKind.String);
			}
			
			WAService.Close();
		}
		
		
	    /// <summary>
	    /// Counts the rows of the decrypted future-settings XML; any failure, including a missing
	    /// Password, yields 0, which DoTimeSync treats as having no settings.
	    /// </summary>
	    static int GetCurrentNumberOfFutureSettings()
		{
			//fetch encrypted password, time and key from registry
			try
			{
				RegistryKey WAService = Registry.LocalMachine.OpenSubKey( "SYSTEM\\CurrentControlSet\\Services\\WAService", true );
				
				string tpassword=(string) WAService.GetValue("Password");
				if (tpassword == null)
				{
					WAService.Close();
					throw new Exception("registry value does not exist!");
				}
				
				string u = EncDec.EncDec.Decrypt(tpassword, "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_1", 256);
	
				string futureSettingsRegValue = (string) WAService.GetValue("key17");
				
				if (futureSettingsRegValue == null || futureSettingsRegValue.Length == 0)
				{
					WAService.Close();
					return 0;
				}
				
				WAService.Close();
				
				if (futureSettingsRegValue.Length == 0)
					return 0;
				
				string resultDecKey17 = EncDec.EncDec.Decrypt(futureSettingsRegValue, u, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
				
				if (resultDecKey17.Length == 0)
					return 0;
				
				DataSetWlanSettings ds = new DataSetWlanSettings();
				ds.ReadXml(new StringReader(resultDecKey17));
				
				return ds.DTWlanSetting.Count;
			}
			catch (Exception e)
			{
				return 0;
			}
		}
		
		/// <summary>
		/// Applies the scheduled setting, then walks the future settings. Rows for the same SSID
		/// are skipped, the walk stops at the first row not yet due by server time, and due rows
		/// later than next are applied in turn. LoadOneFutureSettingAhead then prunes the due rows
		/// and promotes the next one. Rows are expected in switch-time order, since the walk stops
		/// at the first future one.
		/// </summary>
		static private void MakeKeySwitch(string newKeyReg, string newSsidReg, string auth, string cipher, string futureSettingReg, string devMac, string encPass, DateTime next)
		{
			bool doingwork = false;
			// Only the first call within 30 seconds proceeds. doingKeyUpdating is set only here,
			// and each call, skipped or not, restarts the 30-second window.
			lock(locker)
			{
				TimeSpan ts = System.DateTime.Now - timeStartedUpdating;
				if (doingKeyUpdating && ts.TotalSeconds < 30)
				{
					doingwork = true;				
				}

				doingKeyUpdating = true;
				timeStartedUpdating = System.DateTime.Now;
			}

			if (doingwork)
			{
				return;
			}
			
			DataSetWlanSettings ds = null;
			
			if (bDebug)
			{
				WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  Make a key switch, at the beginning");
			}
			
			// get device
			string devname = GetDeviceNameFromMac(devMac);
			
			if (bDebug)
			{
				WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  The device name is " + devname);
			}
			if (devname == null || devname == string.Empty || devname.Length == 0)
			{
				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString()+ ":  Device with MAC:" + devMac + " not found!");
				}
				return;
			}
			
			if (devName == "" || devName.CompareTo(devname) != 0)
			{
				if (devname != "")
				{
					devName = devname;
					
					wlanCfg.EnumerateDevices();
					
					wlanCfg.UseDeviceByName(devName);
					
					devHwId = GetDeviceIDFromName(devName);
				}
			}
			
			// key6 and key9 are decrypted with the password-derived passphrase, matching how
			// LoadAndSet writes them.
			string k11 = EncDec.EncDec.Decrypt(newKeyReg, encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_1", 256);
			string s11 = EncDec.EncDec.Decrypt(newSsidReg, encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);

			SetConfigNow(auth, cipher, k11, s11, next);

			// Without future settings, only the scheduled one is applied.
			if (futureSettingReg == null || futureSettingReg.Length == 0)
				return;
			
			// there is a wZC item then Check effective time in all the other settings, take off the ones
			// that have already failed effective time, find the next one, and put it in;
			string resultDecKey17 = EncDec.EncDec.Decrypt(futureSettingReg, encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
			if (resultDecKey17.Length == 0)
				return;
				
			ds = new DataSetWlanSettings();

			try
			{
				ds.ReadXml(new StringReader(resultDecKey17));

				if (ds.DTWlanSetting.Count == 0)
				{
					return;
				}

				int i=0;
				for ( ; i < ds.DTWlanSetting.Count; i ++)
				{
					DataSetWlanSettings.DTWlanSettingRow row1 = ds.DTWlanSetting[i];

					 timeAfterNext = row1.SwitchTime;
					 
					if (row1.SSID.CompareTo(s11) == 0)
					{
						continue;
					}

					// Local now minus the offset is server now; a row not yet due ends the walk.
					if (timeAfterNext.CompareTo(System.DateTime.Now-diffMineSubtractServers) >= 0)
						break;
					
					if (timeAfterNext.CompareTo(next) > 0)
					{
						LoadAndSet(ref row1, encPass);
					}
				}

				LoadOneFutureSettingAhead(ref ds, encPass);
			}
			catch (Exception e)
			{
			}
		}
		
		
		/// <summary>
		/// Applies one row at once and records it as the current scheduled setting. The switch
		/// time, SSID and key are encrypted with the same parameters CheckKeySwitching and
		/// MakeKeySwitch use to decrypt them, so the next check sees this row's time in key11. The
		/// row's Key is taken as plain text from the decrypted XML.
		/// </summary>
		static private void LoadAndSet(ref DataSetWlanSettings.DTWlanSettingRow row1, string encPass)
		{
			string ssidToConfigNow = row1.SSID;
			DateTime switchTime = row1.SwitchTime;
			string key1 = row1.Key;
			string devMac = row1.MacAddress;
			string auth = row1.AuthType;
			string cipher = row1.Cipher;

			lock(locker2)
			{
				SetConfigNow(auth, cipher, key1, ssidToConfigNow, switchTime);
				
				// switchTime.ToString() is read back through DateTime.Parse, so both sides use the
				// current culture's format.
				string new_key1=EncDec.EncDec.Encrypt(switchTime.ToString(), encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
				string new_key2=EncDec.EncDec.Encrypt(ssidToConfigNow, encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
			
				string new_key3 = EncDec.EncDec.Encrypt(key1, encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_1", 256);
			
				RegistryKey WAService = Registry.LocalMachine.OpenSubKey( "SYSTEM\\CurrentControlSet\\Services\\WAService", true );
				WAService.SetValue("MacAddress", devMac, RegistryValueKind.String);
				WAService.SetValue("key6", new_key3, RegistryValueKind.String);
				WAService.SetValue("key9", new_key2, RegistryValueKind.String);
				WAService.SetValue("key11", new_key1, RegistryValueKind.String);
				WAService.SetValue("Authentication", auth, RegistryValueKind.String);
				WAService.SetValue("Cipher", cipher, RegistryValueKind.String);
				WAService.Close();
			}
		}
		
		/// <summary>
		/// Removes the leading rows already due by server time and writes the rest back to key17.
		/// If at least one row was removed and one remains, the first remaining row becomes the
		/// current schedule in key6, key9, key11 and the related values. Rows due, due, future: two
		/// are removed and the third is promoted; all three due: all are removed and none is
		/// promoted; none due: key17 is rewritten unchanged.
		/// </summary>
		static private void LoadOneFutureSettingAhead(ref DataSetWlanSettings ds, string encPass)
		{
			bool breset = false;
			
			int nTotal = ds.DTWlanSetting.Count;
			
			if (nTotal == 0)
				return;
			
			int timeRemoved = 0;
			
			for (; timeRemoved < nTotal; timeRemoved ++)
			{
				if (ds.DTWlanSetting[timeRemoved].SwitchTime.CompareTo(System.DateTime.Now-diffMineSubtractServers) > 0)
					break;
			}

			if (timeRemoved > 0)
			{
				if (nTotal > timeRemoved)
				{
					breset = true;
				}
				
				while (timeRemoved > 0)
				{
					DataSetWlanSettings.DTWlanSettingRow row1 = ds.DTWlanSetting[0];
					
					ds.DTWlanSetting.RemoveDTWlanSettingRow(row1);
					ds.DTWlanSetting.AcceptChanges();
					
					timeRemoved--;
				}
			}
					
			RegistryKey WAService = Registry.LocalMachine.OpenSubKey( "SYSTEM\\CurrentControlSet\\Services\\WAService", true );

			StringWriter sw = new StringWriter();
			ds.WriteXml(sw);
			string res = sw.ToString();
			sw.Close();
			
			string options = EncDec.EncDec.Encrypt(res, encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
			WAService.SetValue("key17", options, RegistryValueKind.String);
			
			if (breset)
			{
				DataSetWlanSettings.DTWlanSettingRow row1 = ds.DTWlanSetting[0];
				
				string ssidToConfigNow = row1.SSID;
				DateTime switchTime = row1.SwitchTime;
				string key1 = row1.Key;
				string devMac = row1.MacAddress;
				string auth = row1.AuthType;
				string cipher = row1.Cipher;

				string newswitchtime=EncDec.EncDec.Encrypt(switchTime.ToString(), encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
				string newssid=EncDec.EncDec.Encrypt(ssidToConfigNow, encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_2", 256);
				string newkey=EncDec.EncDec.Encrypt(key1, encPass, "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_1", 256);
				
				WAService.SetValue("MacAddress", devMac, RegistryValueKind.String);
				WAService.SetValue("key6", newkey, RegistryValueKind.String);
				WAService.SetValue("key9", newssid, RegistryValueKind.String);
				WAService.SetValue("key11", newswitchtime, RegistryValueKind.String);
				WAService.SetValue("Authentication", auth, RegistryValueKind.String);
				WAService.SetValue("Cipher", cipher, RegistryValueKind.String);
			}
			
			WAService.Close();
		}
		
		
		/// <summary>
		/// Writes a profile for ssid and connects to it, then records the setting in the search
		/// list and in the old and current profile names, and starts the follow-up period that
		/// CheckRightAfterNewSettings checks. The same SSID within 40 seconds is ignored.
		/// </summary>
		static private void SetConfigNow(string auth, string cipher, string psk, string ssid, DateTime switchTime)
		{	
			TimeSpan ts = System.DateTime.Now-lastSetConfigNow;
			
			if (lastSetSSID.CompareTo(ssid) == 0 && ts.TotalSeconds < 40)
			{
				return;
			}
			
			lastSetConfigNow = System.DateTime.Now;
			
			int position = 0;
			
			// The association is read before connecting, so it names the setting being replaced.
			string associatedssid = wlanCfg.AssociatedSsid;
			
			if (bDebug)
			{
				WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  SetConfigNow to use ssid "+ ssid);
			}

			RegistryKey WAService = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\WAService", true);
			
			// Only these authentication and cipher names, compared case-insensitively, are passed
			// through; if either is unknown, the profile is written as WPA2PSK with AES.
			bool authOK=false;
			if (auth.Equals("WPAPSK", StringComparison.CurrentCultureIgnoreCase) ||
				auth.Equals("WPA2PSK", StringComparison.CurrentCultureIgnoreCase) ||
				auth.Equals("WPAWPA2PSK", StringComparison.CurrentCultureIgnoreCase))
			{
				authOK = true;
			}

			bool cipherOK=false;
			if (cipher.Equals("AES", StringComparison.CurrentCultureIgnoreCase) ||
				cipher.Equals("TKIP", StringComparison.CurrentCultureIgnoreCase) ||
				cipher.Equals("AESTKIP", StringComparison.CurrentCultureIgnoreCase))
			{
				cipherOK = true;
			}

			wlanCfg.GetProfileList();
			
			// An existing profile keeps its slot. A new one goes right after currentProfileName's
			// profile, or at the end when there is no current profile or it is not found.
			int found = wlanCfg.GetProfileNumberInList(ssid);
			
			if (found >= 0)
			{
				position = found;
			}
			else if (currentProfileName != null && currentProfileName.Length > 0)
			{
				currentProfilePositionInProfileList = wlanCfg.GetProfileNumberInList(currentProfileName);
				
				if (currentProfilePositionInProfileList >= 0)
				{
					position = currentProfilePositionInProfileList + 1;
				}
				else
				{
					position = wlanCfg.GetNumberOfProfiles();
				}
			}
			else
			{
				position = wlanCfg.GetNumberOfProfiles();
			}
			
			if (bDebug)
			{
				WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":   Set the setting in position " + position);
			}
			
			if (authOK && cipherOK == true)
			{
				wlanCfg.SetWZC(ssid, ssid, "ESS", auth, cipher, psk, 0, false, false, position);
			}
			else
			{
				wlanCfg.SetWZC(ssid, ssid, "ESS", "WPA2PSK", "AES", psk, 0, false, false, position);
			}

			wlanCfg.ConnectUseProfile(ssid, ssid);
			
			WAService.Close();

			
			// add old setting to the search list, add new setting to search list
			if (associatedssid != null && associatedssid.Length > 0 && associatedssid.StartsWith(ssid.Substring(0, Math.Min(7, ssid.Length))))
			{
				AddToSearchList(associatedssid);
			}

			AddToSearchList(ssid);
			
			// Recording the switch time keeps CheckKeySwitching from applying this setting again.
			lastConfigSettingTime = switchTime;
			lastSetSSID = ssid;
			
			bCheckConnectionAfterNewSetting = true;
			timeChangedToNewSetting = System.DateTime.Now;
			
			wlanCfg.ConnectUseProfile(ssid, ssid);
			
			// On the first setting, the old name comes from the association under the same prefix
			// rule; on later settings, the previous current name becomes the old one.
			if (currentProfileName == null || currentProfileName.Length == 0)
			{
				if (associatedssid != null && associatedssid.Length > 0 && associatedssid.StartsWith(ssid.Substring(0, Math.Min(7, ssid.Length))))
				{
					oldProfileName = associatedssid;
				}
				
				currentProfileName = ssid;
			}
			else
			{
				oldProfileName = currentProfileName;
				currentProfileName = ssid;
			}
			
			// refresh the device by disabling and enabling it
			if (devHwId != null && devHwId.Length > 0 && System.Environment.OSVersion.Version.Major <= 5)
			{
				DisableEnableDevice();
			}
			else
			{
				wlanCfg.DoScan();
			}
		}

		public bool TimeSyncSuccessful
		{
			get { return bTimeSyncSuccessful; }
		}
		
		
		/// <summary>
		/// Asks the server for its time over TCP and stores local minus server time in
		/// diffMineSubtractServers. It then asks for more settings when the registry holds fewer
		/// than the server grants. lastTimeSync is stamped whether the exchange succeeds or fails,
		/// and bTimeSyncSuccessful turns true only after a full reply is parsed.
		/// </summary>
		static private void DoTimeSync()
		{
			string enc_ip;
			NetworkStream strm = null;
			System.Net.Sockets.TcpClient tcp = null;
			string encUsername, encPassword;
			string username, password;
			
			//Get the server IP address from the registry
			RegistryKey WAService = Registry.LocalMachine.OpenSubKey( "SYSTEM\\CurrentControlSet\\Services\\WAService", true );
			// A missing service key or key19 counts as a failed sync.
			if (WAService != null)
			{
				enc_ip = (string) WAService.GetValue("key19");
				encUsername = (string) WAService.GetValue("UserName");
				encPassword = (string) WAService.GetValue("Password");
				
				WAService.Close();
			}
			else
			{
				lastTimeSync = System.DateTime.Now;
				bTimeSyncSuccessful = false;
				return;
			}
			
			if (enc_ip == null)
			{
				lastTimeSync = System.DateTime.Now;
				bTimeSyncSuccessful = false;
				return;
			}
            
			string ip = EncDec.EncDec.Decrypt(enc_ip, "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_1", 256);
			username = EncDec.EncDec.Decrypt(encUsername, "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_1", 256);
			password = EncDec.EncDec.Decrypt(encPassword, "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_SALT", "SHA1", 1, "PLACEHOLDER_IV_1", 256);	
            
			// Addresses matching dotted IPv4 with a first octet of 1 to 255 are parsed; anything
			// else is handed to Connect as a host name.
			string sPattern = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
 
		    Regex re = new Regex(sPattern);
			bool isip = re.IsMatch(ip, 0);

			//Connect and exchange time
			int repeat = 2; //try 3 times at least for tcp port
			
			try
			{
				tcp = new System.Net.Sockets.TcpClient();
				
				IPAddress address = null;
				if (isip)
				{
					address = IPAddress.Parse(ip);
					
					if (address == null)
					{
						throw new Exception("Invalid IP Address!");
					}
				}

				while (true)
				{
					if (isip)
					{
						tcp.Connect(address, TIMESYNCPORTNUMBER);
					}
					else
						tcp.Connect(ip, TIMESYNCPORTNUMBER);
					
					System.Threading.Thread.Sleep(2000);
					
					if (tcp.Connected)
						break;
					
					if (repeat <= 0)
					{
						lastTimeSync = System.DateTime.Now;
						bTimeSyncSuccessful = false;

						return;
					}

					repeat--;
				}

				strm = tcp.GetStream();
				// a console that takes the request and never answers ends the check here, not in a wait without end
				strm.ReadTimeout = 10000;
				
				// The request carries the credentials in USER and PASSWORD tags; the reply is the
				// server's time text followed by a NUMBEROFGRANTS element holding the count.
				string msg = "What time is it?<USER>" + username + "</USER><PASSWORD>" + password + "</PASSWORD>";
				
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(msg);
				
				int count = bytes.Length;
				
				strm.Write(bytes, 0, count);
				
				byte[] data = new byte[500];
				// One Read of at most 500 bytes is taken as the whole reply, and each byte becomes
				// one char.
				int count1 = strm.Read(data, 0, 500);

				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  received reply, " + count1 + " bytes.");
				}

				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < count1; i++)
				{
					sb.Append(System.Convert.ToChar(data[i]));
				}

				string myreply = sb.ToString();
				
				// A reply without the tag makes IndexOf return -1 and Substring throw, which the
				// catch records as a failed sync.
				int pos = myreply.IndexOf("<NUMBEROFGRANTS>");
				string serverTime = myreply.Substring(0, pos);

				DateTime d2 = System.DateTime.Parse(serverTime);
				// Local minus server: local 10:00:05 against a reply of 10:00:00 gives +5 s, which
				// CheckKeySwitching adds to the wait until the server-clock switch time.
				diffMineSubtractServers = System.DateTime.Now-d2;
				
				
				int pos2 = myreply.IndexOf("</NUMBEROFGRANTS>");
				string numberofgrants = myreply.Substring(pos + "<NUMBEROFGRANTS>".Length, pos2 - pos - "<NUMBEROFGRANTS>".Length);
				
				numberOfGrantedSettings = Int32.Parse(numberofgrants);
				
				lastTimeSync = System.DateTime.Now;
				bTimeSyncSuccessful = true;
				
				
				int count_registry = GetCurrentNumberOfFutureSettings();
				
				// The update request is only sent; its reply is not read here.
				if (count_registry < numberOfGrantedSettings)
				{
					if (bDebug)
					{
						WaLogWrite("Start to request setting update from " + ip + " since there are not enough granted settings than anticipated.");
					}
					
					msg = "Setting update requesting" + "<USER>" + username + "</USER><PASSWORD>" + password + "</PASSWORD>";
					
					bytes = System.Text.Encoding.UTF8.GetBytes(msg);
					
					count = bytes.Length;
					
					// the console takes one command per connection, so the request goes on a connection of its own
					tcp.Close();
					tcp = new System.Net.Sockets.TcpClient(ip, TIMESYNCPORTNUMBER);
					strm = tcp.GetStream();
					strm.Write(bytes, 0, count);
				}
			}
			catch (Exception e)
			{
				if (bDebug)
				{
					WaLogWrite(System.DateTime.Now.ToShortTimeString() + ":  There is exception during this operation! Message: " + e.Message);
				}
				
				bTimeSyncSuccessful = false;
			}
			finally
			{
				lastTimeSync = System.DateTime.Now;
				
				if (strm != null)
					strm.Close();
				
				if (tcp != null)
					tcp.Close();       

			}
		}	
		
		/// <summary>
		/// Finds the adapter whose WMI MACAddress equals mac, ignoring case, and returns its
		/// Description cut before " - Packet Scheduler Miniport", keeping the space before the
		/// dash. For example, "X Adapter - Packet Scheduler Miniport" gives "X Adapter ". Returns
		/// an empty string when no adapter matches.
		/// </summary>
		static private string GetDeviceNameFromMac(string mac)
		{
			System.Management.ManagementObjectSearcher mo_s = new System.Management.ManagementObjectSearcher("Select * from Win32_NetworkAdapterConfiguration");
			System.Management.ManagementObjectCollection cl = mo_s.Get();
			
			foreach(ManagementObject m_o in cl)
			{
				string m = (string)m_o["MACAddress"];
				
				if (m != null && m.Length >= 12 && m.Equals(mac, StringComparison.CurrentCultureIgnoreCase))
				{
					string s = (string)m_o["Description"];
					
					
					int n;
					
					if ((n = s.IndexOf(" - Packet Scheduler Miniport")) > 0)
					{
						return s.Substring(0, n+1);
					}
					else
					{
						return s;
					}
				}
			}
			
			return string.Empty;
		}
		
		/// <summary>
		/// Scans the numbered subkeys of the network adapter device class and returns the
		/// ComponentId of the first subkey whose DriverDesc is contained in dname, which tolerates
		/// the trailing space GetDeviceNameFromMac can leave. Subkeys without DriverDesc, and
		/// matches without ComponentId, are passed over; no match gives an empty string.
		/// </summary>
		static private string GetDeviceIDFromName(string dname)
		{
			string ret = string.Empty;
			
			RegistryKey devRootKey = Registry.LocalMachine.OpenSubKey(
					@"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002bE10318}", true);
			string[] devNumbers = devRootKey.GetSubKeyNames();
			
			devRootKey.Close();
			
			foreach (string devNumber in devNumbers)
			{
				RegistryKey devKey = Registry.LocalMachine.OpenSubKey(
					@"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002bE10318}\" + devNumber, false);
				string desc = (string) devKey.GetValue("DriverDesc");
				if (desc == null)
				{
					devKey.Close();
					continue;
				}
				
				if (dname.Contains(desc))
				{
					string s = (string) devKey.GetValue("ComponentId");
					if (s != null)
					{
						if (bDebug)
						{
							WaLogWrite("Device HWID is:" + s);
						}
						ret = s;
						devKey.Close();
						break;
					}
				}
				
				devKey.Close();
			}
			
			return ret;
		}
		
		/// <summary>
		/// Disable runs to completion before enable starts, since each call waits for devcon.exe to
		/// exit.
		/// </summary>
		static private void DisableEnableDevice()
		{
			DisableDev();
			EnableDev();
		}
		
		static private void DisableDev()
		{
			if (bDebug)
			{
				WaLogWrite("Disabling device");
			}
		
			System.Diagnostics.Process pr = new Process();
			pr.StartInfo.FileName = devconDir + "\\devcon.exe"; 
			pr.StartInfo.CreateNoWindow = true;
			pr.StartInfo.UseShellExecute = false;
			// Quotes are stripped from the hardware ID before it is wrapped in quotes as one
			// devcon argument.
			pr.StartInfo.Arguments = "disable \"" + devHwId.Replace("\"", "") + "\"";
			pr.Start();

			pr.WaitForExit();
		}

		static private void EnableDev()
		{
			if (bDebug)
			{
				WaLogWrite("Enabling device");
			}		
			
			System.Diagnostics.Process pr = new Process();
			pr.StartInfo.FileName = devconDir + "\\devcon.exe"; 
			pr.StartInfo.CreateNoWindow = true;
			pr.StartInfo.UseShellExecute = false;
			pr.StartInfo.Arguments = "enable \"" + devHwId.Replace("\"", "") + "\"";
			pr.Start();
			pr.WaitForExit();
		}
	}
}
