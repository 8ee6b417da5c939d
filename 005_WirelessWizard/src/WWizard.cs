/*
 * Main Windows Forms window of a wireless network manager, holding constants, shared state and
 * control fields, plus its construction and shutdown. The constructor builds the controls,
 * validates the licence, prepares logging and scheduling defaults, hooks tree-view selection
 * changes, and then starts an AccessListener on its own worker thread before creating the
 * pass-phrase generator. Many fields here are shared between the UI and background threads.
 * Shutdown reverses the start-up: Dispose asks the listener to stop, makes a local TCP connection
 * through WakeUpListener, and waits for the worker thread to end before releasing the components.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security;
using System.ServiceProcess;

using VistaApi;
using WirelessNetworks;
using MWControls;

namespace WirelessWizard
{
    [GuidAttribute("26b3f5e1-3617-9234-a4c2-39179e3d8ed9")]
    [LicenseProvider(typeof(WirelessWizard.MyLicenseProvider))]
    public partial class WWizard : System.Windows.Forms.Form
    {
        #region Constant Declarations

        //pre-assigned number for treeview imagelist.
        public const int MYNETWORKIMAGE = 0;
        /// <summary>
        /// Each value is a position in treeViewImageList, so images must be added to that list in
        /// exactly this order; for example, a node given ACCESSPOINTIMAGE shows the third image, at
        /// index 2.
        /// </summary>
        public const int SUBNETWORKIMAGE = 1;
        public const int ACCESSPOINTIMAGE = 2;
        public const int NEWACCESSPOINTIMAGE = 3;
        public const int APUNDERWORKIMAGE = 4;
        public const int APNOTACCESSIBLEIMAGE = 5;
        public const int SSIDIMAGE = 6;
        public const int NEWSSIDIMAGE = 7;
        public const int SSIDUNDERWORKIMAGE = 8;
        public const int RADIOIMAGE = 9;
        public const int RADIOUNDERWORKIMAGE = 10;


        /// <summary>
        /// These indices address imageListLarge, not treeViewImageList, which is why they start
        /// again at 0.
        /// </summary>
        public const int LARGESUBNETWORKIMAGE = 0;
        public const int LARGEACCESSPOINTIMAGE = 1;

        const int MAXFUTURESETTINGS = 6;
        
        //For PSK key generator
        const int PSKKEYLENGTH = 59; // in bytes NO MORE THAN 61 for PreShare Key String
        /// <summary>
        /// SSIDLENGTH and PSKKEYLENGTH are passed together to the PassPhraseGenerator constructor,
        /// giving it sizes of 59 and 31.
        /// </summary>
        const int SSIDLENGTH = 31;   //SIZE OF SSID

        //Configuration Box Declarations
        const int NUMBER_OF_INITIAL_UPDATES = 7;


        //constant related to Query
        //Configuration Box Declarations
        const int NUMBEROFUSEDSSIDS = 12;

        string[]
            StringOfPskModes = new string[] { "WPAPSK", "WPA2PSK", "WPAWPA2PSK" };
        string[]
            StringOfCipher = new string[] { "TKIP", "AES", "AESTKIP", "WEP40", "WEP128" };

        /// <summary>
        /// Holds a fixed 12 slots; slots not yet filled stay null, and indexUsedSSID is the index
        /// field kept beside it.
        /// </summary>
        string[] UsedSSIDs = new string[NUMBEROFUSEDSSIDS];
        
        const int MaxAPSupported = 3;
        const int MaxClientSupported = 8;
        
        const string APP_NAME = "WiFiAccessManager";
        /// <summary>
        /// The concatenation is folded at compile time, so APP_FILE_NAME is "WiFiAccessManager.exe"
        /// and LOG_FILE_NAME is "WiFiAccessManager.log".
        /// </summary>
        const string APP_FILE_NAME = APP_NAME + ".exe";
        const string LOG_FILE_NAME = APP_NAME + ".log";

        /// <summary>
        /// Normal and selected log text are both black, so among these colours a selected entry
        /// differs from a normal one only by the COLOR_LOG_SEL_BK background.
        /// </summary>
        Color COLOR_LOG_NORMAL = Color.Black;
        Color COLOR_LOG_SELECTED = Color.Black;
        Color COLOR_LOG_ERROR = Color.Red;
        Color COLOR_LOG_WARN = Color.DarkOrange;
        Color COLOR_LOG_SEL_BK = Color.PaleTurquoise;

        /// <summary>
        /// The port of the stations' setting listener (WAService), which the console sends settings to.
        /// </summary>
        public const int SETTINGLISTENERPORTNUMBER = 13764;
        
        //Working Interval in seconds
        private const int SENDSETTINGTIMEOUT_INSECONDS = 5;                // 5 seconds
        /// <summary>
        /// Paired with myAPUpdatingStartedTime; 60.0 seconds is the one-minute limit named in the
        /// trailing comment.
        /// </summary>
        private const double MaxApUpdatingAllowedTimeInSeconds = 60.0;     // 1 minutes

        #endregion Constant Declarations

        #region Global Variables
        
        MenuState
            menuState = new MenuState();

        //for updating multiple selected nodes
        ArrayList
            NodesToBeWorkedOn = new ArrayList();

        //this is for displaying current selected ap info.
        AttributeValue
            AVforDisplay = new AttributeValue();

        /// <summary>
        /// Both stay null until a node is edited or selected, so code reading them must allow for
        /// null.
        /// </summary>
        TreeNode
            nodeEdited = null,
            selectedNode = null;

        int
            numberOfSelectedNodes;
        uint
            levelOfSelectedNodes;

        string
            futurePresetString = string.Empty;

        TimeSpan
            CHECKPRESETINTERVAL = new TimeSpan(0, 5, 0); // 5 minute preseting checking interval
        
        string
            wirelessInterfaceDesc = string.Empty,
            wirelessMACAddress = string.Empty,
            currentConnectedSSID = string.Empty,
            ssidToSwitchTo = string.Empty;

        /// <summary>
        /// Starting at DateTime.MinValue means the time elapsed since the last check is huge, so
        /// the first comparison against any interval finds a check due at once.
        /// </summary>
        DateTime 
            lastCheckWirelessConnection = DateTime.MinValue;

        //This is for storing DataSet Data for Client Information
        public DataSetClientInfo
            dsClients;
        SSIDProfile
            currentProfile;

        System.ComponentModel.License
            _lic;
        bool
            bValidLicense,
            DEBUG;

        int
            newPresettingCounts;
        bool
            newPresettingAvailable;
        int
            indexUsedSSID;

        //the following are for the server functionality
        int 
            MINFORWARDSETTINGSTOKEEP = 3;
        
        //for UI related.
        public ArrayList 
            associatedStaIpMacPairs = new ArrayList();

        /// <summary>
        /// Same MinValue start as lastCheckWirelessConnection: DateTime.Now minus MinValue exceeds
        /// CHECKPRESETINTERVAL (5 minutes), so the first preset check is due immediately.
        /// </summary>
        DateTime
            lastCheckStaPreset = DateTime.MinValue;

        ConfigItems
            conf_ssid = new ConfigItems(ConfigItemIds.ssid, "Configure SSID"),
            conf_channel = new ConfigItems(ConfigItemIds.channel, "Configure Channel and Frequency"),
            conf_authenc = new ConfigItems(ConfigItemIds.authenc, "Configure Authentication and Encryption"),
            conf_broadcasting = new ConfigItems(ConfigItemIds.broadcasting, "Configure SSID Broadcasting"),
            conf_8021x = new ConfigItems(ConfigItemIds.enable8021x, "Configure 802.1X"),
            conf_radiopower = new ConfigItems(ConfigItemIds.radiopower, "Configure Radio Power on/off"),
            conf_radius = new ConfigItems(ConfigItemIds.radiusserver, "Configure Radius Server"),
            conf_macfilter = new ConfigItems(ConfigItemIds.disableMAC, "Disable MAC Filter Forwarding"),
            conf_addmac = new ConfigItems(ConfigItemIds.addmac, "Add MAC to Filter List"),
            conf_dropmac = new ConfigItems(ConfigItemIds.dropmac, "Drop MAC from Filter List"),
            conf_vlan = new ConfigItems(ConfigItemIds.vlan, "Configure VLAN Setting");
        
        /// <summary>
        /// Starting at DateTime.MaxValue makes DateTime.Now minus this value negative, so a test of
        /// elapsed time above MaxApUpdatingAllowedTimeInSeconds stays false until a real start time
        /// is stored.
        /// </summary>
        DateTime myAPUpdatingStartedTime = DateTime.MaxValue;

        //The following four parameters are used to pass presetting that has been decided to be 
        //performed because of the schedule
        int
            OffHour, 
            OnHour, 
            OffMinute, 
            OnMinute;
        bool
            RadiosOff,
            RadioBeingWorkedOn;
        int 
            autoUpdateNumberOfFutureKeys;
        bool
            bAutoUpdateInFuture;
        
        DateTime
            passPhraseSwitchTime,
            passPhraseSwitchTimeFuture;

        ArrayList macNotInList = new ArrayList();
        string      passPhraseSwitchKey;
        PSKMode     pskModeToUse;
        CipherMode  cipherModeToUse;
        string      pskModeToUseString,
                    cipherModeToUseString;
        bool        bAutoGenerateKey,
                    bAutoGenerateSSID;
        int 
            autoUpdateIntervalInMinutes;
        string      
            passPhraseSwitchSSID,
            ssidHeader;                             //Used with ssid broadcasting option to create a unique ssid prefix

        bool        passPhraseSwitchPending;        //indicator for passphrase and ssid switch if there's one
        bool        needToDoPresetting;             //Used with buidlAPInTable();
        PassPhraseGenerator
                    ppGenerator;                    //Pass Phrase Generator for self-updates, used by default.

        SSIDProfile
            profileTemplate;
        bool
            profileCanBePasted;


        

        bool 
            bUsingWirelessConnectionToAP,                   // if the current connecton is through wireless
            needVerifyConnectedSSIDAfterSwitch;             // if need to verify after a ssid switch

        public Log
            m_log;  // log to write to.
        private Font            
            m_logFont;
        private Brush           
            m_logNormalBrush, 
            m_logSelectedBrush,
            m_logErrorBrush, 
            m_logWarnBrush, 
            m_logSelBkBrush;

        //AccessListener
        //	represents a thread that runs in the background servicing requests
        AccessListener          
            listener;
        /// <summary>
        /// Runs listener.DoWork; Dispose joins it, so the thread must be able to end once the
        /// listener is told to stop.
        /// </summary>
        Thread                  
            accessReqWorkThread;

        //the following are for the server functionality
        bool bHavePerformedUpdating;
        bool bConfirmedWirelessUpdateSuccessful;
        
       
        int existingForwardPreSettings;
       
        EncDec.DataSetWlanSettings 
            dsWlanSettings;
               
        Thread
            presetThread;
        
        //an AP is currently working
        volatile bool bUpdatingAP;
        
        private bool bHasDhcpServer;
        IDhcpServer
            myDhcpServer;
        
        Int32 numberOfAps;
        Int32 numberOfClients;
        bool bSentMessageOfMaxClients;
        
        Thread
            myApUpdatingThread;

        DataSetAssociationInformation
            dsAssoc;

        #endregion Global Variables

        #region Controls

        /// <summary>
        /// Holds the designer-created components and is disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList treeViewImageList;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuItemNew;
        private System.Windows.Forms.MenuItem menuItemNewNetwork;
        private System.Windows.Forms.MenuItem menuItemNewWirelessNode;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemTools;
        private System.Windows.Forms.MenuItem menuItemHelp;
        private System.Windows.Forms.Panel panelWizard;
        private System.Windows.Forms.MenuItem menuItemFile;
        private System.Windows.Forms.ContextMenu contextMenuWizard;
        private System.Windows.Forms.ImageList imageListLarge;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuQssid;
        private System.Windows.Forms.MenuItem menuQchannel;
        private System.Windows.Forms.MenuItem menuQencryption;
        private System.Windows.Forms.MenuItem menuQauthentication;
        private System.Windows.Forms.MenuItem menuQssidBroadcast;
        private System.Windows.Forms.MenuItem menuQ8021x;
        private System.Windows.Forms.MenuItem menuQradioPower;
        private System.Windows.Forms.MenuItem menuQmacfilter;
        private System.Windows.Forms.MenuItem menuQdeviceAccess;
        private System.Windows.Forms.MenuItem menuQdeviceSpecifc;
        private System.Windows.Forms.MenuItem menuCssid;
        private System.Windows.Forms.MenuItem menuCchannel;
        private System.Windows.Forms.MenuItem menuCencryption;
        private System.Windows.Forms.MenuItem menuCssidBroadcast;
        private System.Windows.Forms.MenuItem menuCradioPower;
        private System.Windows.Forms.MenuItem menuCfilterType;
        private System.Windows.Forms.MenuItem menuCMACSetting;
        private System.Windows.Forms.MenuItem menuCaddMacAddressToList;
        private System.Windows.Forms.MenuItem menuCdropMacFromFilter;
        private System.Windows.Forms.RichTextBox richTextBox;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItemSaveSettings;
        private System.Windows.Forms.MenuItem menuItemLoadSettings;
        private System.Windows.Forms.MenuItem menuSchedulePower;
        private System.Windows.Forms.MenuItem menuAssociatedClients;
        private System.Windows.Forms.MenuItem menuCreateProfile;
        private System.Windows.Forms.MenuItem menuAboutHelp;
        private System.Windows.Forms.MenuItem menuBasicSettings;
        private System.Windows.Forms.MenuItem menuNewNetwork;
        private System.Windows.Forms.MenuItem menuNewWirelessNode;
        private System.Windows.Forms.MenuItem menuCopyProfile;
        private System.Windows.Forms.MenuItem menuPasteProfile;
        private System.Windows.Forms.MenuItem menuLoadProfile;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox listBoxLogs;
        private System.Windows.Forms.Label labelDataGrid;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuRemoveNetwork;
        private System.Windows.Forms.MenuItem menuRemoveAP;
        private System.Windows.Forms.Timer wwtimer;
        private MWControls.MWTreeView treeViewWizard;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonBasicSetting;
        private System.Windows.Forms.Button buttonQuery;
        private System.Windows.Forms.Button buttonConfigure;
        private System.Windows.Forms.MenuItem menuItemRemove;
        private System.Windows.Forms.MenuItem menuItemRemoveNetwork;
        private System.Windows.Forms.MenuItem menuItemRemoveNode;
        private System.Windows.Forms.Label labelConsoleDisplay;
        private System.Windows.Forms.MenuItem menuPassPreset;
        private System.Windows.Forms.SaveFileDialog saveFileDialogSettings;
        private System.Windows.Forms.Button buttonUserManage;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem openWiFiAccessManagerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitWiFiAccessManagerToolStripMenuItem;
        private System.Windows.Forms.MenuItem menuItemExportSettings;

        #endregion Controls



        #region Constructor

        /// <summary>
        /// The steps run in a fixed order. Controls come first, then the licence, and only then the
        /// log, defaults, event hook and listener thread.
        /// </summary>
        public WWizard()
        {
            // Must run first, because treeViewWizard and the other controls used below are created
            // here.
            InitializeComponent();
            try
            {
                // LicenseManager.Validate throws LicenseException when no valid licence is
                // granted, so reaching the next statement means a licence object was returned.
                _lic = System.ComponentModel.LicenseManager.Validate(typeof(WWizard), this);
            }
            catch (System.Exception)
            {
                // Leaving here skips the rest of the constructor, so listener and
                // accessReqWorkThread stay null, and Dispose's null checks let it close in that
                // state.
                return;
            }

            if (_lic != null)
            {
                bValidLicense = true;
            }

            // With this off, controls can be touched from the listener thread without Windows
            // Forms throwing InvalidOperationException for cross-thread access.
            CheckForIllegalCrossThreadCalls = false;
            InitLog();
            
            // -1 lies outside every valid hour and minute, marking that no scheduled radio on/off
            // time is held yet.
            OffHour = -1;
            OffMinute = -1;
            OnHour = -1;
            OnMinute = -1;

            passPhraseSwitchPending = false;
            passPhraseSwitchTime = DateTime.MinValue;
            passPhraseSwitchTimeFuture = DateTime.MinValue;

            // Must follow InitializeComponent, since treeViewWizard has to exist before its event
            // can be subscribed.
            treeViewWizard.OnSelectedNodesChange += new MWControls.MWTreeView.SelectionChangedHandler(this.SelectedNodesChanged);
            DisableAllOptions();

            // The listener gets this form so it can reach the form's state. Its DoWork loop runs
            // on a separate thread, and the loop below spins until that thread reports IsAlive
            // before construction continues.
            listener = new AccessListener(this);
            accessReqWorkThread = new Thread(new ThreadStart(listener.DoWork));
            accessReqWorkThread.Start();

            while (!accessReqWorkThread.IsAlive) ;


            // Creates the generator with the key and SSID lengths of 59 and 31 defined above.
            ppGenerator = new PassPhraseGenerator(PSKKEYLENGTH, SSIDLENGTH);
            dsAssoc = new DataSetAssociationInformation();            
        }
        #endregion Constructor

        /// <summary>
        /// Shutdown order matters here. The listener is told to stop and woken first, then the
        /// worker is joined, and only after that are the components released, so the thread has
        /// ended before the form's resources go.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (listener != null)
            {
                // RequestStop alone only sets the request, so WakeUpListener follows it to give
                // the listener loop something to respond to.
                listener.RequestStop();
                WakeUpListener();
            }
            if (accessReqWorkThread != null)
            {
                // Blocks until DoWork returns; if the listener never observes the stop request,
                // Dispose waits here.
                accessReqWorkThread.Join();
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Connects to the local machine, holds the connection for two seconds and then closes it.
        /// It runs during Dispose, right after the listener is asked to stop.
        /// </summary>
        private void WakeUpListener()
        {
            string serverHost = "127.0.0.1";
            TcpClient client = new TcpClient();
            IPAddress peer = IPAddress.Parse(serverHost);            
            // Any failure, such as nothing accepting on the port, is swallowed so disposal
            // continues to the Join.
            try
            {
                // The port here is the literal 13763, one below SETTINGLISTENERPORTNUMBER (13764).
                client.Connect(peer, 13763); 
                // Keeps the connection open for 2000 ms before closing, so disposal takes at least
                // two seconds whenever the connect succeeds.
                Thread.Sleep(2000);
                client.Close();
            }
            catch (System.Exception)
            {
            }
        }

    }
}
