/*
 * Runs the main wizard form's work around a tree of networks and access-point nodes, a
 * colour-coded log list box, and AP query and configuration jobs that run on background threads.
 * SelectedNodesChanged turns the current tree selection into menuState flags and button states,
 * and SetContextMenu then copies those flags onto the context menu items. Each job handler first
 * calls OverlappingAPUnderWork, then fills an APWorker from the selected nodes and records them in
 * the shared NodesToBeWorkedOn list under its lock, greying their icons, before starting a thread
 * on one worker method. Startup reads three XML files from the application directory, and exit
 * saves to the same three file names.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using WirelessNetworks;
using System.ServiceProcess;
using MWCommon;
using MWControls;

namespace WirelessWizard
{
    public partial class WWizard : Form
    {
        /// <summary>
        /// Searches only the third level of the tree (root nodes, their children, then their
        /// children) and returns the SSID of the first node whose ImageIndex is 2, read through the
        /// IApBss cast of its Tag. It returns string.Empty when no such node exists, and null after
        /// showing an alert when the cast or the SSID read throws, so callers have to handle both
        /// values.
        /// </summary>
        private string CurrentSSID
        {
            get
            {
                foreach (TreeNode tn1 in treeViewWizard.Nodes)
                {
                    foreach (TreeNode tn2 in tn1.Nodes)
                    {
                        foreach (TreeNode tn3 in tn2.Nodes)
                        {
                            if (tn3.ImageIndex == 2)
                            {
                                string ssid = string.Empty;
                                try
                                {
                                    // A Tag that does not implement IApBss throws on the cast, and
                                    // a null Tag casts to null and then throws on bss.SSID; both
                                    // cases go to the catch below.
                                    IApBss bss = (IApBss)tn3.Tag;
                                    ssid = bss.SSID;
                                }
                                catch (Exception)
                                {
                                    MessageBox.Show("There is exception getting the AP's SSID", "Alert", MessageBoxButtons.OK);
                                    return null;
                                }
                                return ssid;
                            }
                        }
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates the Log bound to listBoxLogs and LOG_FILE_NAME, registers it with Spy.SetTarget,
        /// and builds the font and the five brushes that LogDrawItemHandler paints with. It has to
        /// run before the list box draws its first item, because the draw handler reads these
        /// fields directly.
        /// </summary>
        private void InitLog()
        {
            m_log = new Log( listBoxLogs, LOG_FILE_NAME );
            m_log.LockScroll = true;

            Spy.SetTarget(m_log);

            m_logFont		  = new Font(listBoxLogs.Font, FontStyle.Regular);
            m_logNormalBrush  = new SolidBrush(COLOR_LOG_NORMAL);
            m_logSelectedBrush= new SolidBrush(COLOR_LOG_SELECTED);
            m_logErrorBrush   = new SolidBrush(COLOR_LOG_ERROR);
            m_logWarnBrush    = new SolidBrush(COLOR_LOG_WARN);
            m_logSelBkBrush   = new SolidBrush(COLOR_LOG_SEL_BK);

            // Writes a header block at the start of each session: a dash line, a timestamped
            // title, another dash line and a blank line.
            m_log.DashLine();
            m_log.Timestamp("AccessManager:");
            m_log.DashLine();
            m_log.BlankLine();

            listBoxLogs.HorizontalScrollbar = true; 
        }


        /// <summary>
        /// Draw log
        /// </summary>
        private void LogDrawItemHandler(object sender, DrawItemEventArgs e)
        {					
            // DrawItem can arrive with index -1, for example when the list is empty, so any index
            // outside the item range draws nothing.
            if ( e.Index < 0 || e.Index >= listBoxLogs.Items.Count  )
                return;

            // draw the background color depending on if the item is selected
            e.DrawBackground();

            // draw the focus rectangle
            e.DrawFocusRectangle();

            // Selected rows get the m_logSelBkBrush fill painted over the default background drawn
            // above, so the custom selection colour is the one that shows.
            bool isSelected = (e.State & DrawItemState.Selected) != 0;
            if ( isSelected )
                e.Graphics.FillRectangle( m_logSelBkBrush, e.Bounds );

            string s = (string) listBoxLogs.Items[e.Index];
            // An empty string leaves only the background painted, and returning here also keeps
            // s[0] below from throwing.
            if ( s.Length == 0 ) // empty line
                return;

            char mark = s[0];

            Brush b;

            // The first character picks the colour. Lines starting with '!' use the error brush
            // and lines starting with '?' use the warning brush, whether or not they are selected.
            // All other lines switch between the normal and selected brushes. The marker character
            // is drawn as part of the text.
            if (mark == '!') 
                b = m_logErrorBrush; 
            else if (mark == '?') 
                b = m_logWarnBrush; 
            else
                b = (!isSelected) ? m_logNormalBrush : m_logSelectedBrush;


            e.Graphics.DrawString(s, m_logFont, b, e.Bounds);
        }


        /// <summary>
        /// Query behavior on right mouse click
        /// </summary>
        private void Log_MouseUp( object sender, MouseEventArgs e )
        {
            // Only right clicks do anything. The range runs from the current selection to the
            // clicked row: with row 3 selected, a right click on row 7 flashes and copies rows 3
            // through 7. With nothing selected, only the clicked row is copied. A click below the
            // last row makes IndexFromPoint return -1, and the click is ignored.
            if ( e.Button != MouseButtons.Right ) return; 

            int lastSel	 = listBoxLogs.SelectedIndex;
            int clickItem= listBoxLogs.IndexFromPoint( e.X, e.Y );		
            if ( clickItem < 0 ) return;
            if ( lastSel < 0 ) lastSel = clickItem;
            LogSelect( lastSel, clickItem, true );
        }

        /// <summary>
        /// Briefly highlights rows first through last by switching the list to MultiSimple mode,
        /// then returns it to single selection and copies the rows' text to the clipboard through
        /// richTextBox, one row per line. When setLastSel is true, the selection is restored to the
        /// original last argument.
        /// </summary>
        private void LogSelect( int first, int last, bool setLastSel )
        {
            // The value is saved before the swap below, so the restored selection is the clicked
            // row even when the range is passed high to low.
            int lastSel = last;

            // sort desc to asc
            if (first > last)
            {
                // Puts the bounds in ascending order, so first 7 and last 3 become the range 3
                // through 7.
                int t = first; first = last; last = t;
            }
        
            // highlight everything selected
            int top = listBoxLogs.TopIndex;
            // Index of the last row that fits in the box. A 200-pixel box with 13-pixel rows and
            // TopIndex 10 gives 10 + 200/13 - 1 = 10 + 15 - 1 = 24.
            int bottom = top + listBoxLogs.Height/listBoxLogs.ItemHeight - 1;

            // Clearing the selection and changing the mode can scroll the list, so TopIndex is set
            // back to the saved value before and after the highlight loop to keep the view from
            // moving.
            listBoxLogs.BeginUpdate();
            listBoxLogs.ClearSelected();
            listBoxLogs.SelectionMode = SelectionMode.MultiSimple;
            listBoxLogs.TopIndex = top;
            
            // Only the visible part of the range is highlighted, clamped to rows top through
            // bottom. The copy loop further down still uses the full first-through-last range, so
            // rows scrolled out of view are copied as well.
            int start = (first < top) ? top : first;
            int end = (last > bottom) ? bottom : last;
           
            // In MultiSimple mode, each SelectedIndex assignment adds a row to the selection
            // instead of replacing the previous one.
            for( int i=start; i<=end; i++)
                listBoxLogs.SelectedIndex = i;

            listBoxLogs.TopIndex = top;
            listBoxLogs.EndUpdate();

            // Update paints the highlight immediately, and the 500 ms sleep on the UI thread keeps
            // it on screen before the selection is cleared.
            listBoxLogs.Update();
            Thread.Sleep(500);

            // back 2 old selection
            listBoxLogs.ClearSelected();
            // Returning to SelectionMode.One before setting SelectedIndex makes the restore select
            // exactly one row.
            listBoxLogs.SelectionMode = SelectionMode.One;
            listBoxLogs.TopIndex = top;
            
            if ( setLastSel)
                listBoxLogs.SelectedIndex = lastSel;

            // copy selected text to clipboard
            richTextBox.Clear();

            // Each row is followed by "\n", so the copied text of rows 3 through 7 is five lines
            // and ends with a newline.
            for(int i=first; i<=last; i++)
                richTextBox.AppendText( listBoxLogs.Items[i] + "\n" );
            
            // SelectAll followed by Copy puts the box's whole content on the clipboard. The box
            // keeps that text until the next call clears it.
            richTextBox.SelectAll();
            richTextBox.Copy();
        }
        
        /// <summary>
        /// Resets the query, config, basic-setting, new-node, profile and remove flags, and
        /// disables the three action buttons and the four main-menu items. SelectedNodesChanged
        /// starts from this state and turns groups back on with the Enable helpers below. The
        /// context menu items themselves stay unchanged until SetContextMenu runs.
        /// </summary>
        private void DisableAllOptions()
        {
            //Query options
            menuState.q8021x = false;
            menuState.qauthentication = false;
            menuState.qchannel = false;
            menuState.qdeviceAccess = false;
            menuState.qdeviceSpecifc = false;
            menuState.qencryption = false;
            menuState.qmacfilter = false;
            menuState.qradioPower = false;
            menuState.qradius = false;
            menuState.qssid = false;
            menuState.qssidBroadcast = false;
            menuState.qvlan = false;
            //Config options
            menuState.c8021x = false;
            menuState.cauthentication = false;
            menuState.cchannel = false;
            menuState.cencryption = false;
            menuState.cMacSetting = false;
            menuState.cfilterType = false;
            menuState.caddToList = false;
            menuState.cdropFromList = false;
            menuState.cradioPower = false;
            menuState.cradius = false;
            menuState.cssid = false;
            menuState.cssidBroadcast = false;
            menuState.cvlan = false;
            //Basic Setting options
            menuState.basicSettings = false;
            //New node options
            menuState.newNet = false;
            menuState.newWirelessNode = false;
            menuState.newSsid = false;
            //Copy Paste options
            menuState.copyProfile = false;
            menuState.pasteProfile = false;
            menuState.loadProfile = false;
            //remove node
            menuState.removeNetwork = false;
            menuState.removeWirelessNode = false;
            menuState.removeSsid = false;
            //disable buttons
            buttonBasicSetting.Enabled = false;
            buttonConfigure.Enabled = false;
            buttonQuery.Enabled = false;
            //disable menu items
            menuItemNewNetwork.Enabled = false;
            menuItemNewWirelessNode.Enabled = false;
            menuItemRemoveNetwork.Enabled = false;
            menuItemRemoveNode.Enabled = false;
        }

        /// <summary>
        /// Turns on the AP query flags and the Query button. qvlan is set to false here, so the
        /// VLAN query stays off even when a single AP is selected.
        /// </summary>
        private void EnableAPQueryOptions()
        {
            menuState.q8021x = true;
            menuState.qauthentication = true;
            menuState.qchannel = true;
            menuState.qdeviceAccess = true;
            menuState.qdeviceSpecifc = true;
            menuState.qencryption = true;
            menuState.qmacfilter = true;
            menuState.qradioPower = true;
            menuState.qradius = true;
            menuState.qssid = true;
            menuState.qssidBroadcast = true;
            menuState.qvlan = false;
            buttonQuery.Enabled = true;
        }

        /// <summary>
        /// Turns on the config flags for 802.1x, authentication, channel, encryption, radio power,
        /// SSID and SSID broadcast, and enables the Configure button. cfilterType, caddToList,
        /// cdropFromList, cMacSetting, cradius and cvlan keep the values DisableAllOptions gave
        /// them.
        /// </summary>
        private void EnableAPConfigOptions()
        {
            menuState.c8021x = true;
            menuState.cauthentication = true;
            menuState.cchannel = true;
            menuState.cencryption = true;
            menuState.cradioPower = true;
            menuState.cssid = true;
            menuState.cssidBroadcast = true;
            buttonConfigure.Enabled = true;
        }

        private void EnableBasicSettings()
        {
            menuState.basicSettings = true;
            buttonBasicSetting.Enabled = true;
        }

        private void DisableBasicSettings()
        {
            menuState.basicSettings = false;
            buttonBasicSetting.Enabled = false;
        }
        
        /// <summary>
        /// Enables copy, paste and load together. Whether paste actually appears enabled also
        /// depends on profileCanBePasted, which SetContextMenu checks.
        /// </summary>
        private void EnableAPCopyProfile()
        {
            menuState.copyProfile = true;
            menuState.pasteProfile = true;
            menuState.loadProfile = true;
        }

        /// <summary>
        /// Clears only copyProfile, so on a multi-selection the paste and load flags keep whatever
        /// value they already had.
        /// </summary>
        private void DisableCopyProfile()
        {
            menuState.copyProfile = false;
        }

        /// <summary>
        /// Each of these small helpers sets a menuState flag and the matching main-menu item
        /// together, so the main menu follows the same selection rules as the context menu.
        /// </summary>
        private void EnableNewNet()
        {
            menuState.newNet = true;
            menuItemNewNetwork.Enabled = true;
        }
        
        private void EnableNewAP()
        {
            menuState.newWirelessNode = true;
            menuItemNewWirelessNode.Enabled = true;
        }
        
        private void EnableRemoveNet()
        {
            menuState.removeNetwork = true;
            menuItemRemoveNetwork.Enabled = true;
        }
        
        private void EnableRemoveAP()
        {
            menuState.removeWirelessNode = true;
            menuItemRemoveNode.Enabled = true;
        }

        /// <summary>
        /// Copies the menuState flags onto the context menu items. This is the step that makes flag
        /// changes visible, so it has to run after the flags are set. Flags without an item here,
        /// such as qradius, qvlan, c8021x and cauthentication, have no effect through this method.
        /// </summary>
        private void SetContextMenu()
        {
            //Query items
            menuQssid.Enabled = menuState.qssid;
            menuQchannel.Enabled = menuState.qchannel;
            menuQencryption.Enabled = menuState.qencryption;
            menuQauthentication.Enabled = menuState.qauthentication;
            menuQssidBroadcast.Enabled = menuState.qssidBroadcast;
            menuQ8021x.Enabled = menuState.q8021x;
            
            menuQradioPower.Enabled = menuState.qradioPower;
            menuQmacfilter.Enabled = menuState.qmacfilter;
            menuQdeviceAccess.Enabled = menuState.qdeviceAccess;
            menuQdeviceSpecifc.Enabled = menuState.qdeviceSpecifc;
            //Config items
            menuCssid.Enabled = menuState.cssid;
            menuCchannel.Enabled = menuState.cchannel;
            menuCencryption.Enabled = menuState.cencryption;
            menuCssidBroadcast.Enabled = menuState.cssidBroadcast;
            menuCradioPower.Enabled = menuState.cradioPower;
            menuCfilterType.Enabled = menuState.cfilterType;
            menuCaddMacAddressToList.Enabled = menuState.caddToList;
            menuCdropMacFromFilter.Enabled = menuState.cdropFromList;
            
            //Basic Settings
            menuBasicSettings.Enabled = menuState.basicSettings;

            //Copy/Paste Profile
            menuCopyProfile.Enabled = menuState.copyProfile;
            // Paste needs both profileCanBePasted and the flag. A selection that allows pasting
            // still shows the item disabled until profileCanBePasted is set.
            if (profileCanBePasted)
                menuPasteProfile.Enabled = menuState.pasteProfile;
            else
                menuPasteProfile.Enabled = false;
            menuLoadProfile.Enabled = menuState.loadProfile;

            //new node menu items
            menuNewNetwork.Enabled = menuState.newNet;
            menuNewWirelessNode.Enabled = menuState.newWirelessNode;
            //remove node menu items
            menuRemoveNetwork.Enabled = menuState.removeNetwork;
            menuRemoveAP.Enabled = menuState.removeWirelessNode;

        }

        /// <summary>
        /// SelectedNodesChanged - update the GUI to reflect the node selection
        /// </summary>
        public void SelectedNodesChanged( object treeView, Hashtable tb )
        {
            // Rebuilds the menu state from scratch on each selection change. Everything is
            // disabled first, the groups that fit the selection are enabled, and SetContextMenu
            // publishes the result. tb maps the selected nodes to MWTreeNodeWrapper values, and an
            // empty table leaves everything disabled.
            DisableAllOptions();
            
            // For a single node, the Tag decides. A null Tag with selected image 7 or 3 allows
            // only basic settings. A Tag derived from CNetworkDevice enables query, config, basic
            // settings, profile and remove-AP. Otherwise, image 1 allows adding an AP or removing
            // the network, and image 0 allows a new network.
            if( tb.Count == 1 )  // not multiple selection
            {  
                foreach( MWTreeNodeWrapper tnw in tb.Values )
                {
                    // IsSubclassOf returns false for an object whose type is exactly
                    // CNetworkDevice, so only Tags of derived types reach the device branch.
                    Type nwDeviceType = typeof(CNetworkDevice);
                    
                    // This branch reads the wrapper's SelectedImageIndex, while the non-device
                    // branch further down reads the wrapper's ImageIndex.
                    if (tnw.Node.Tag == null) { //the node is a wlan card generic node
                        if ((tnw.SelectedImageIndex == 7) || (tnw.SelectedImageIndex == 3)) 
                            EnableBasicSettings();
                    } else
                    if( tnw.Node.Tag.GetType().IsSubclassOf(nwDeviceType) )
                    {
                        EnableAPQueryOptions();
                        EnableBasicSettings();
                        EnableAPCopyProfile();
                        EnableAPConfigOptions();
                        EnableRemoveAP();
                    }
                    else
                    {
                        if( tnw.ImageIndex == 1 )
                        {
                            EnableNewAP();
                            EnableRemoveNet();
                        }
                        else if( tnw.ImageIndex == 0 )
                            EnableNewNet();
                    }                     
                }
            }
            
            // With several nodes selected, basic settings and copy are turned off. The loop then
            // looks for one selected image index that every selected node shares, trying 1, 2, 6
            // and 9 in that order. Only a selection whose nodes all have index 2 gets the profile
            // and config options. For example, three nodes at 2 fail the test for 1, pass for 2,
            // and the loop breaks with commonIndex 2. A mix of 2 and 6 fails all four values.
            if( tb.Count > 1 )
            {
                //Basic Configurations
                DisableBasicSettings();                
                //Profile
                DisableCopyProfile();
                
                bool commonImageIndexes = true;
                //1 =NetworkDevice,2 and 6=Access Point    
                int[] commonIndexes = new int[] {1,2,6,9};  
                
                // When nothing matches, commonIndex ends at 9, the last value tried, so the check
                // after the loop also has to test commonImageIndexes.
                int commonIndex = -1;
                for (int i=0; i <4; i++)
                {
                    commonIndex = commonIndexes[i];
                    commonImageIndexes = true;
                    foreach( MWTreeNodeWrapper tnw in tb.Values )
                    {
                        // This reads the TreeNode's own SelectedImageIndex, not the wrapper's
                        // image indexes that the single-node branch uses.
                        if (tnw.Node.SelectedImageIndex != commonIndex)
                        {
                            commonImageIndexes = false;
                            break;
                        }
                    }
                    if (commonImageIndexes == true) //if all nodes are the same
                        break;
                }

                if ((commonImageIndexes == true) && (commonIndex == 2)) //all icons with index 2
                {
                    EnableAPCopyProfile();
                    EnableAPConfigOptions();
                }
            }      
            SetContextMenu();
        }
        /// <summary>
        /// WWLoad
        /// </summary>
        private void WWizardLoad(object sender, System.EventArgs e)
        {
            // The timer is stopped while the three files load and the two dialogs run, and
            // restarted at the end, so no tick is handled between these two calls. An exception
            // from any of the five steps skips the remaining ones and asks whether to continue.
            // Answering No disposes and closes the form; Yes keeps whatever loaded before the
            // failure.
            wwtimer.Stop();
            Log("Start loading saved configuration...\n");
                
            try
            {
                // The calls run in order, so a throw while reading defaultCfg.xml also skips the
                // account and WLAN files and both dialogs.
                LoadFromFile(AppDomain.CurrentDomain.BaseDirectory + "defaultCfg.xml");
                LoadAcctFromFile(AppDomain.CurrentDomain.BaseDirectory + "defaultAcct.xml");
                LoadWlanFromFile(AppDomain.CurrentDomain.BaseDirectory + "defaultWlan.xml");
                CheckConnectionType();                    
                CheckWlanSettings();  
            }
            catch (Exception ex)
            {
                DialogResult  dr = MessageBox.Show("There is an exception when trying to load the Wizard. The exception message is: " + ex.Message + " Do you want to continue running the application or quit, select Yes to continue and No to quit.", "Alert!", MessageBoxButtons.YesNo);
                if (dr == DialogResult.No)
                {
                    Dispose(false);
                    Close();
                }
            }

            Log("Finish loading saved configuration.\n");
            wwtimer.Start();
        }
        
        /// <summary>
        /// Shows FormConnectionType modally and stores its answer in bUsingWirelessConnectionToAP.
        /// For a wireless answer, it also stores the interface description and MAC and stops
        /// WAService. A wired answer leaves the previous description and MAC unchanged.
        /// </summary>
        private void CheckConnectionType( )
        {
            FormConnectionType fcT = new FormConnectionType( );
            fcT.ShowDialog( );
            bUsingWirelessConnectionToAP = fcT.UseWireless;
            if (bUsingWirelessConnectionToAP)
            {
                wirelessInterfaceDesc = fcT.WirelessDescription;
                wirelessMACAddress = fcT.WirelessMAC;
                m_log.Write("Since we are using wireless connection to AP, WAService should not be running, check and stop WAService.");
                StopService( "WAService" );
            }
        }
        
        /// <summary>
        /// Stops a Windows service if it is running, waiting up to five seconds for the Stopped
        /// state. A failure in the constructor returns at once. A missing service, denied access,
        /// or the timeout thrown by WaitForStatus lands in the second catch, which also skips
        /// Close. No failure is reported to the caller.
        /// </summary>
        private void StopService( string svc )
        {
            // stop the given service
            ServiceController svcObj = null;
            try { svcObj = new ServiceController( svc ); }
            catch( Exception ) { return; }

            try
            {
                if( svcObj == null )
                    return;

                if( svcObj.Status == ServiceControllerStatus.Running ) // running
                {
                    svcObj.Stop();
                    svcObj.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0,0,5)); // 5 s
                }

                svcObj.Close();
            }
            catch( Exception ) 
            {
                // error on stopping the service, just leave it be, Not a critical error!
            }
        }  
        
        /// <summary>
        /// Stores the node from this event in selectedNode. WWRemoveNetworks and CchannelFrequency
        /// read this single node, not the multi-selection held in SelNodes.
        /// </summary>
        private void WWSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
           selectedNode = e.Node;
        }
        
        /// <summary>
        /// A failed save is reported in a dialog but does not stop the exit, because Dispose(true)
        /// runs either way.
        /// </summary>
        private void WWExit(object sender, System.EventArgs e)
        {
            try {
                WWAutoSaveSettings();
            } catch (Exception ex) {
                MessageBox.Show("There is exception when auto-saving settings: " + ex.Message, "Alert", MessageBoxButtons.OK);
            }           
            Dispose( true );
        }
        
        /// <summary>
        /// Saves network, account and WLAN settings, in that order, to the three default file names
        /// in the application directory. An exception from one save skips the later ones and
        /// reaches the catch in WWExit.
        /// </summary>
        private void WWAutoSaveSettings()
		{
			string fileName = AppDomain.CurrentDomain.BaseDirectory + "\\defaultCfg.xml";
            string acctFileName = AppDomain.CurrentDomain.BaseDirectory + "\\defaultAcct.xml";
            string wlanFileName = AppDomain.CurrentDomain.BaseDirectory + "\\defaultWlan.xml";

            WWSaveNetworkSettings(fileName);
            WWSaveAccountSettings(acctFileName);            
            WWSaveWlanSettings(wlanFileName);
		}
        
        /// <summary>
        /// Adds a subnetwork named "New Network" under the first root node, with image 1 in both
        /// states and a CSubNetworks Tag. SelectedNodesChanged reads image 1 to offer new-AP and
        /// remove-network. Repeated calls add more nodes with the same name.
        /// </summary>
        private void WWNewNetwork(object sender, System.EventArgs e)
        {
            string subNetworkName = "New Network";
            TreeNode subnetTreeNode = new TreeNode(subNetworkName, 1, 1);
            subnetTreeNode.Tag = new CSubNetworks(subNetworkName);
            // New networks always go under the tree's root node.
            treeViewWizard.Nodes[0].Nodes.Add(subnetTreeNode);
        }

        /// <summary>
        /// Removes selectedNode only when it holds a CSubNetworks Tag, has no child nodes, and the
        /// user answers Yes. Each refusal writes an error to the log and leaves the tree unchanged.
        /// </summary>
        private void WWRemoveNetworks(object sender, System.EventArgs e)
        {
            //Here we make sure that the tag must be a subnetnode
            if (selectedNode == null || !(selectedNode.Tag is CSubNetworks))
            {
                m_log.Error("Error! Selected node is null or selected node is not a subnetwork node.");
                return;
            }
            //then we remove the corresponding node
            TreeNode subNetNode = selectedNode;
            if (subNetNode.Nodes.Count > 0)
            {
                m_log.Error("Error! Can not perform removing subnet unless all its subnodes are removed!");
                return;
            }
            //1 Now pop up confirm to continue
            DialogResult dr = MessageBox.Show("Are you sure you want to remove the subnetwork?", "Alert", MessageBoxButtons.YesNo);
            if (dr == DialogResult.No)
                return;
            //2 Remove the subnetwork node
            TreeNode parentNode = subNetNode.Parent;            
            // Removes the node from its parent's collection, which for nodes made by WWNewNetwork
            // is the first root node.
            parentNode.Nodes.Remove(subNetNode);
        }

        /// <summary>
        /// Redraws the tree and runs UpdateSelectionInfo before SetContextMenu, so the menu matches
        /// the state at the moment it opens.
        /// </summary>
        private void WWcontextMenu_Popup(object sender, EventArgs e)
        {
            treeViewWizard.Refresh();
            UpdateSelectionInfo();
            SetContextMenu();
        }
        /// <summary>
        /// Check if currently an AP is under work
        /// </summary>
        private bool AnyAPUnderWork()
        {
            //Is there a pending update going on?
            if (bUpdatingAP || passPhraseSwitchPending)
                return true;

            //are we already moving an node to it location
            if (NodesToBeWorkedOn.Count > 0)
                return true;
            
            // Reached only when no AP update or pass-phrase switch is pending and
            // NodesToBeWorkedOn is empty. Unlike OverlappingAPUnderWork, this check takes no lock
            // and shows no message.
            return false;
        }
        /// <summary>
        /// Check if currently selected AP is under work
        /// </summary>
        private bool OverlappingAPUnderWork()
        {
            //Is there a pending update going on?
            if (bUpdatingAP || passPhraseSwitchPending) {
                // A pending AP update or pass-phrase switch blocks every new job, whatever nodes
                // are selected.
                MessageBox.Show("There are pending changes to be applied to APs now or in a short time, Can not perform operations now.", "Alert", MessageBoxButtons.OK);
                return true;
            }

            //do these APs overlap with the APs already chosen?
            lock( NodesToBeWorkedOn ) 
            {
                // Each selected node is checked in turn, and the first problem found returns true.
                // Icon 5 triggers a live ReCheckStatus and blocks if the device is still not
                // HttpAccessible. Icon 4, the busy state set by LogNodesToBeWorked, blocks. A node
                // Equal to one already in NodesToBeWorkedOn blocks without a message of its own.
                // ReCheckStatus makes its network calls while the list lock is held.
                foreach( MWTreeNodeWrapper snode in treeViewWizard.SelNodes.Values )
                {
                    //First make sure the node under work is accessible
                    if (snode.ImageIndex == 5) { // an inaccessible AP icon
                        bool bAccessible = ReCheckStatus(snode);
                        if (!bAccessible) {
                            MessageBox.Show("Can not perform operation, AP " + snode.Node.Text + " is not accessible", "Alert", MessageBoxButtons.OK);
                            return true;
                        }
                    } 
                    //The following is to check node underworking
                    //compare the images to see if the node is already being worked on
                    if (snode.ImageIndex == 4) {
                        MessageBox.Show("Can not perform operation, AP " + snode.Node.Text + " is being worked on", "Alert", MessageBoxButtons.OK);
                        return true;
                    }
                    foreach (MWTreeNodeWrapper snodeUnderWork in NodesToBeWorkedOn) {
                        if (snode.Equals(snodeUnderWork))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the device held in the node's Tag and refreshes its info. An HttpAccessible status
        /// sets the wrapper's ImageIndex to 2 and returns true; the TreeNode's own image is not
        /// changed. Any other status leaves the icon at 5. The cast throws when the Tag is not a
        /// CNetworkDevice.
        /// </summary>
        private bool ReCheckStatus(MWTreeNodeWrapper snode) 
        {
            CNetworkDevice networkDevice = (CNetworkDevice) snode.Node.Tag;
            networkDevice.Open();
            networkDevice.UpdateDeviceInfo( );
            if (networkDevice.Status == NetworkDeviceStatus.HttpAccessible) {
                snode.ImageIndex = 2; //Accessible
                return true;
            }
            return false;
        }

        private void MessageItemInProcessing()
        {
            // Callers show this after OverlappingAPUnderWork returns true, so a refusal can
            // produce two dialogs in a row.
            MessageBox.Show("This job can not be scheduled since at least one of the nodes involved is pending to be worked on.", "Job can not be scheduled", MessageBoxButtons.OK);
            return;
        }

        /// <summary>
        /// Both overloads add each wrapper currently in SelNodes to the worker, in Hashtable
        /// enumeration order rather than in the order the nodes were selected.
        /// </summary>
        private void InitializeWorkerThread(ref APWorker worker, int id)
        {
            //work on the nodes selected
            foreach(MWTreeNodeWrapper tnw in treeViewWizard.SelNodes.Values) 
            {
                worker.AddAPNodes( tnw );
            }
        }
        private void InitializeWorkerThread(ref APWorker worker)
        {
            //work on the nodes selected
            foreach(MWTreeNodeWrapper tnw in treeViewWizard.SelNodes.Values) 
            {
                worker.AddAPNodes( tnw );
            }
        }

        /// <summary>
        /// Under the NodesToBeWorkedOn lock, adds each selected wrapper that is not already
        /// present, compared with Equals, and greys its icon. Image 2 becomes 4 and image 6 becomes
        /// 8. With 4, later OverlappingAPUnderWork calls treat the node as busy. Nodes with other
        /// images are added to the list but keep their icon.
        /// </summary>
        private void LogNodesToBeWorked()
        {
            //select the node
            lock(NodesToBeWorkedOn) {
                foreach(MWTreeNodeWrapper tnw in treeViewWizard.SelNodes.Values) 
                {
                    //first double check if NodesToBeWorked contains node
                    if (NodesToBeWorkedOn.Count == 0)
                        NodesToBeWorkedOn.Add(tnw);
                    else
                    {
                        bool alreadyExist = false;
                        foreach (MWTreeNodeWrapper nodeWorked in NodesToBeWorkedOn)
                            if (nodeWorked.Equals(tnw))
                            {
                                alreadyExist = true;
                                break;
                            }
                        if (!alreadyExist)  
                            NodesToBeWorkedOn.Add(tnw);
                    }
                    // The TreeNode and the wrapper keep separate image indexes, and
                    // OverlappingAPUnderWork reads the wrapper's, so both are updated.
                    TreeNode tn = tnw.Node;
                    if( tn.ImageIndex == 2 )
                    { 
                        tn.ImageIndex = 4; // dggrey ap
                        tn.SelectedImageIndex = 4;

                        tnw.ImageIndex = 4;
                        tnw.SelectedImageIndex = 4;
                    }
                    else if( tn.ImageIndex == 6 )
                    {
                        tn.ImageIndex = 8; // dggrey ap
                        tn.SelectedImageIndex = 8;

                        tnw.ImageIndex = 8;
                        tnw.SelectedImageIndex = 8;
                    }
                }
            }					
        }

        /// <summary>
        /// Each job handler follows the same order: refuse if any selected AP is busy, fill the
        /// worker from the selection, mark the nodes busy, then run one APWorker method on a new
        /// thread. The overlap check has to come before LogNodesToBeWorked, or the nodes just added
        /// to the list would block their own job. The thread object is not kept after Start.
        /// </summary>
        private void WWQssid(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }

            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,1);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.Qssid));
            wt.Start();
        }

        /// <summary>
        /// Same steps as WWQssid, with worker.Qchannel run on the new thread.
        /// </summary>
        private void WWQchannel(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,2);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.Qchannel));
            wt.Start();

        }

        private void WWQencryption(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,1);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.Qencryption));
            wt.Start();
            
        }

        private void WWQauthentication(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,1);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.Qauthentication));
            wt.Start();
        }

        private void WWQssidBroadcast(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,1);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.QssidBroadcast));
            wt.Start();
        }

        private void WWQ8021x(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,1);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.Q8021x));
            wt.Start();
        }

        /// <summary>
        /// Same steps as WWQssid, with worker.QradioPower run on the new thread.
        /// </summary>
        private void WWQradioPower(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
			InitializeWorkerThread(ref worker,2);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.QradioPower));
	        wt.Start();
        }

        private void WWQmacFilter(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,1);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.QmacFilter));
			wt.Start();
        }

        private void WWQdeviceAccess(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,1);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.QdeviceAccess));
            wt.Start();
        }

        private void WWQdeviceSpecific(object sender, System.EventArgs e)
        {
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,1);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.QdeviceSpecific));
            wt.Start();
        }

        private void WWCssid(object sender, System.EventArgs e)
        {
            Cssid();
        }

		/// <summary>
		/// Set SSID
		/// </summary>
		private void Cssid()
		{                       
            //User enter SSID to set to
            SSIDInfoForm fSsid = new SSIDInfoForm();
            // The dialog runs before the overlap check, so the SSID is entered even when the job
            // is then refused. An empty SSID only writes a log line and starts nothing.
            fSsid.ShowDialog(this);
            string ssid = fSsid.SSID;
            if (ssid.Length > 0)
            {
                if (this.OverlappingAPUnderWork()) {
                    MessageItemInProcessing();
                    return;
                }
                APWorker worker = new APWorker(this, m_log);
                InitializeWorkerThread(ref worker,1);	
                LogNodesToBeWorked();			
                // ssidToSet is set before the thread starts, so worker.Cssid has the value when it
                // runs on its own thread.
                worker.ssidToSet = ssid; 
                Thread wt = new Thread(new ThreadStart(worker.Cssid));                
                wt.Start();
            }
            else 
                Log("Nothing will be performed since specified SSID is empty.");
		}

        private void WWCchannelFrequency(object sender, System.EventArgs e)
        {
            CchannelFrequency();
        }

		/// <summary>
		/// Set Channel and Frequency
		/// </summary>
		private void CchannelFrequency()
		{   
			// This job needs selectedNode to hold a CNetworkDeviceExclusive and does nothing
			// otherwise. The supported channels come from that one node, while the job itself runs
			// on the whole SelNodes selection through InitializeWorkerThread.
			if( selectedNode == null || selectedNode.Tag is CMyNetworks
				|| !(selectedNode.Tag is CNetworkDeviceExclusive) )
				return;
                        
            string[] supChnls;
            IRadio wirelessCard;
            try {
                // A Tag that does not implement IRadio throws on the cast. That failure, or any
                // error reading SupportedChannels, shows an alert and starts nothing.
                wirelessCard = (IRadio)selectedNode.Tag;
                supChnls = wirelessCard.SupportedChannels;
            } catch (Exception ) {
                MessageBox.Show("Exception when trying to get AP's supported channels, skip", "Alert", MessageBoxButtons.OK);
                return;
            }
            //Let the user to select the channel
            ChannelFreqInfoForm fChnl = new ChannelFreqInfoForm(supChnls);
            fChnl.ShowDialog(this);

            int channel = fChnl.Channel;
            // A value of 0 logs "auto channel" and 11 logs "channel 11", and both are passed to
            // the worker. Only a negative value stops here.
            if (channel >= 0) //channel is -1 if format is not right. 0 is selected means auto channel
            {
                Log("the selected channel is " + (channel == 0?"auto channel":"channel "+channel));
                if (this.OverlappingAPUnderWork()) {
                    MessageItemInProcessing();
                    return;
                }
                APWorker worker = new APWorker(this, m_log);
                InitializeWorkerThread(ref worker);	
                LogNodesToBeWorked();			
                worker.channelToSet = channel; 
                Thread wt = new Thread(new ThreadStart(worker.CchannelFrequency));
                wt.Start();
            } 
            else
                Log("Nothing will be performed since channel is not selected.");                     
	    }

        private void WWCauthenticationEncryption(object sender, System.EventArgs e)
        {
            CauthenticationEncryption();
        }

		/// <summary>
		/// Set Authentication and Encryption
		/// </summary>
        private void CauthenticationEncryption()
        {          
            //Let user select the encryption and the authentication type
            AuthenticationEncryptionTypeInfoForm f8021x = new AuthenticationEncryptionTypeInfoForm();
            f8021x.ShowDialog(this);
            // Only Open and the five Tkip* choices start a job; None and the other choices only
            // write a log line. TkipMixedTkip passes WPA and WPA2 PSK with AES and TKIP.
            // TkipPskTkip and TkipPskAes pass WPA-PSK with TKIP or AES. TkipEnterTkip and
            // TkipEnterAes pass WPA2-PSK with TKIP or AES. CompareTo returning 0 on enum values
            // means the two values are equal.
            AuthEncry authentication = f8021x.AuthEnc;
            
            if (authentication.CompareTo(AuthEncry.None) == 0)
                Log("Nothing will be performed since authentication encryption type is not selected.");
            else if (authentication == AuthEncry.Open)
                OpenNoEncryption();                                
            else if (authentication == AuthEncry.Wep)
                Log("Sorry, Wep not recommended!");
            else if (authentication == AuthEncry.SharedKey)
                Log("Sorry, shared key authentication is not recommended.");
            else if (authentication == AuthEncry.DynamicWep)
                Log("Sorry, Wep not recommended! Dynamic WEP is not supported.");
            else if (authentication == AuthEncry.OpenRadius)
                Log("Sorry, Radius related configurations are not supported.");
            else if (authentication == AuthEncry.TkipMixedTkip)
                OpenTkipPsk(PSKMode.WPAandWPA2PSK, CipherMode.AESandTKIP);
            else if (authentication == AuthEncry.TkipPskTkip)
                OpenTkipPsk(PSKMode.WPAPSK, CipherMode.TKIP);
            else if (authentication == AuthEncry.TkipPskAes)
                OpenTkipPsk(PSKMode.WPAPSK, CipherMode.AES);
            else if (authentication == AuthEncry.TkipEnterTkip)
                OpenTkipPsk(PSKMode.WPA2PSK, CipherMode.TKIP);
            else if (authentication == AuthEncry.TkipEnterAes)
                OpenTkipPsk(PSKMode.WPA2PSK, CipherMode.AES);
            else if (authentication == AuthEncry.AesRadius)
                Log("Sorry, Radius and AES not implemented yet.");
            else
                Log("Option not understood, report as a bug!");
        }

        /// <summary>
	    /// Set Auth to open with no encryption
	    /// </summary>
        private void OpenNoEncryption()
        {
            // Same overlap check, node marking and thread start as the query handlers, with
            // COpenNoEncryption run on the selected nodes.
            if (this.OverlappingAPUnderWork()) {
                MessageItemInProcessing();
                return;
            }
            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker,1);
            LogNodesToBeWorked();
            Thread wt = new Thread(new ThreadStart(worker.COpenNoEncryption));
            wt.Start();
        }
	}
}
