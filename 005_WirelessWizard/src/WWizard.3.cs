/*
 * Drives wireless access point configuration from the form: each menu action shows a modal dialog
 * to collect input, then hands the selected tree nodes to an APWorker that runs on its own thread.
 * The usual order is an OverlappingAPUnderWork check, a new APWorker, InitializeWorkerThread,
 * LogNodesToBeWorked, setting the worker's input fields, and then starting the thread. Most
 * actions start the thread and return; copying a profile and collecting MAC lists join it, because
 * the UI needs the result. The code also edits the tree, saves tree and dataset contents to XML,
 * and creates, loads and applies serialized SSID profiles. It shares form-level state such as
 * selectedNode, NodesToBeWorkedOn, profileTemplate and numberOfAps.
 */
using System;
using System.Threading;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using System.Windows.Forms;

using WirelessNetworks;
using MWCommon;
using MWControls;
using EncDec;

namespace WirelessWizard
{
    public partial class WWizard : System.Windows.Forms.Form
    {

        #region WPASettings

        /*****************************************************************************
         *  For devices supporting WPA security, a WPA-PSK/WPA2-PSK security settings
         *  dialog is opened from here to configure WAP devices
         * ***************************************************************************/
        private void OpenTkipPsk(PSKMode pmode, CipherMode cmode)
        {
            // The modal dialog blocks until the user closes it, so PSK is read only after input
            // has ended.
            WpaPskKeyInfoForm wpaForm = new WpaPskKeyInfoForm();
            wpaForm.ShowDialog(this);

            WPAPSKKey key = wpaForm.PSK;

            // A null key means no PSK came back from the dialog; nothing is queued and no overlap
            // check is made.
            if (key == null)
            {
                Log("Nothing will be performed since the psk key is not supplied.");
                return;
            }

            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            // The worker gets the form and the log so it can report back while it runs off the UI
            // thread.
            APWorker worker = new APWorker(this, m_log);

            // prepare nodes to be worked on
            InitializeWorkerThread(ref worker);

            LogNodesToBeWorked();

            // The key, PSK mode and cipher are set before Start, so the new thread reads the
            // values chosen in the dialog.
            worker.wpaPskToSet = key;
            worker.pskModeToSet = pmode;
            worker.cipherToSet = cmode;

            // call the actual method
            Thread workerThread = new Thread(new ThreadStart(worker.COpenTkipPsk));
            // The thread is not joined, so the method returns at once and the UI stays responsive
            // while the APs are updated.
            workerThread.Start();


        }


        #endregion


        #region CSSIDBroadcast
        //
        //  Disable or enable broadcasting of the ssid
        //
        private void WWCssidBroadcast(object sender, EventArgs e)
        {
            CssidBroadcast();
        }

        private void CssidBroadcast()
        {
            SSIDBroadcastInfoForm ssForm  = new SSIDBroadcastInfoForm();
            ssForm.ShowDialog(this);

            // BroadcastOrNot is a tri-state: -1 means the dialog ended without a choice, 0 means
            // disable and 1 means enable.
            int  nodeChoice = ssForm.BroadcastOrNot;

            if (nodeChoice == -1)
            {
                Log("Nothing will be performed since no decision was made.");
                return;
            }

            if (nodeChoice == 0)
            {
                Log("going to disable broadcasting");

                DisableSSIDBroadcasting();
            }
            else if (nodeChoice == 1)
            {
                Log("going to enable broadcasting");

                EnableSSIDBroadcasting();
            }
            else
            {
                // This is reached only if the dialog returns a value other than -1, 0 or 1.
                Log("wrong decision, how can this happen?");
            }

        }

        private void DisableSSIDBroadcasting()
        {
            // The check runs before any worker is built, so a refused request leaves the work list
            // unchanged.
            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            APWorker worker = new APWorker(this, m_log);
            // The second argument of InitializeWorkerThread is 1 here, as in
            // EnableSSIDBroadcasting.
            InitializeWorkerThread(ref worker, 1);
            LogNodesToBeWorked();

            Thread workerThread = new Thread(new ThreadStart(worker.CDisableSSIDBroadcasting));
            workerThread.Start();
        }

        private void EnableSSIDBroadcasting()
        {
            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            APWorker worker = new APWorker(this, m_log);
            InitializeWorkerThread(ref worker, 1);
            LogNodesToBeWorked();

            Thread workerThread = new Thread(new ThreadStart(worker.CEnableSSIDBroadcasting));
            workerThread.Start();
        }

        #endregion


        #region CRADIOPOWER

        // on the selected node or the AP in focus
        private void WWCradioPower(object sender, EventArgs e)
        {
            CradioPower();
        }

        private void CradioPower()
        {
            RadioPowerInfoForm modeForm = new RadioPowerInfoForm();
            modeForm.ShowDialog(this);

            // PowerOnOff uses the same tri-state as the SSID dialog: -1 means no decision, 0 means
            // power off and 1 means power on.
            int choice = modeForm.PowerOnOff;

            if (choice == -1)
            {
                Log("Nothing will be performed since no decision was made.");
                return;
            }

            if (choice == 0)
            {
                Log("going to power off wireless radio");
                DisablePower();
            }
            else if (choice == 1)
            {
                Log("going to power on wireless radio");
                EnablePower();
            }
            else
            {
                Log("wrong choice, how can this happen?");
            }

        }

        private void DisablePower()
        {
            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            APWorker worker = new APWorker(this, m_log);
            // Unlike EnablePower, this calls InitializeWorkerThread without the second argument,
            // so that method's default applies.
            InitializeWorkerThread(ref worker);
            LogNodesToBeWorked();

            Thread workerThread = new Thread(new ThreadStart(worker.CDisablePower));
            workerThread.Start();

        }

        private void EnablePower()
        {
            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            APWorker worker = new APWorker(this, m_log);
            // Powering on passes 2 as the second argument of InitializeWorkerThread, where
            // powering off passes none.
            InitializeWorkerThread(ref worker, 2);
            LogNodesToBeWorked();

            Thread workerThread = new Thread(new ThreadStart(worker.CEnablePower));
            workerThread.Start();

        }


        #endregion


        #region CMACFILTERING

        /*****************************************************************************
         *  
         * Disable Mac Filtering
         * 
         * **************************************************************************/
        private void DisableMacF()
        {
            // Same sequence as the other actions: overlap guard, worker, node preparation,
            // logging, and then an unjoined thread.
            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            APWorker worker = new APWorker(this, m_log);

            // prepare nodes to be worked on
            InitializeWorkerThread(ref worker);

            LogNodesToBeWorked();

            // call the actual method
            Thread workerThread = new Thread(new ThreadStart(worker.CDisableMacF));
            workerThread.Start();

        }

        // on the AP in focus or selected nodes
        private void WWCaddMacToList(object sender, EventArgs e)
        {
            CaddMacToList();
        }

        private void CaddMacToList()
        {
            AddMacAddressInfoForm aForm = new AddMacAddressInfoForm();
            aForm.ShowDialog(this);

            // Both values are read after ShowDialog returns; AddToBlocking chooses which filtering
            // list the address goes into.
            string address = aForm.Address;
            bool bAddToBlocking = aForm.AddToBlocking;

            // An empty address ends the action before the overlap check, so cancelling the dialog
            // costs nothing.
            if (address.Length == 0)
            {
                Log("Nothing will be performed since no MAC address was entered.");
                return;
            }

            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            APWorker worker = new APWorker(this, m_log);

            InitializeWorkerThread(ref worker);

            LogNodesToBeWorked();

            // The address and list choice are copied into worker fields before Start so the worker
            // thread reads them.
            worker.macAddressToAdd = address;
            worker.bAddToBlockingList = bAddToBlocking;

            Thread workerThread = new Thread(new ThreadStart(worker.CaddMacToList));
            workerThread.Start();
        }

        // on the AP in focus or selected nodes
        private void WWCdropMacFromList(object sender, EventArgs e)
        {
            CdropMacFromList();
        }

        /// <summary>
        /// Works in two phases with two workers: the first reads the MAC addresses the APs already
        /// hold, and the second drops the ones the user picks in between.
        /// </summary>
        private void CdropMacFromList()
        {
            m_log.Write("Start the process to drop MAC address from MAC filtering list, this may take some time.");

            // It starts empty so that, if the overlap check refuses the first worker, the
            // empty-list path below reports that there is nothing to drop.
            System.Collections.ArrayList existingMacList = new System.Collections.ArrayList();

            // collect the MAC addresses already in the lists
            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
            }
            else
            {
                APWorker worker = new APWorker(this, m_log);

                // prepare nodes to be worked on
                InitializeWorkerThread(ref worker, 1);

                LogNodesToBeWorked();

                // call the actual method
                Thread workerThread = new Thread(new ThreadStart(worker.CCollectingMacAddressesFromLists));
                workerThread.Start();
                // Join blocks the UI thread until the collecting worker finishes, so
                // existingMacList is complete when it is read.
                workerThread.Join();

                existingMacList = worker.existingMacList;
            }
            // If no AP returned any address, the user sees a message and no selection dialog is
            // shown.
            if (existingMacList.Count == 0)
            {
                MessageBox.Show("There are no MAC addresses in the MAC filtering list, skipping ...", "No MAC address to drop!", MessageBoxButtons.OK);
                return;
            }

            DropMacAddressInfoForm dForm = new DropMacAddressInfoForm();

            foreach (MACAddress ma in existingMacList)
            {
                // Each address is listed in its ToString form, which is the text shown in the
                // dialog's list box.
                dForm.m_listBoxAddresses.Items.Add(ma.ToString());
            }

            dForm.ShowDialog(this);

            ArrayList addressesToDrop = dForm.AddressesToDrop;

            // A null or empty result means the dialog was closed without choosing anything to
            // drop; both cases end the action quietly.
            if (addressesToDrop == null)
            {
                return;
            }

            if (addressesToDrop.Count == 0)
            {
                return;
            }

            // The first worker has already been joined, but overlap is checked again before the
            // second worker is built.
            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }
      
            APWorker work = new APWorker(this, m_log);

            // prepare nodes to be worked on
            InitializeWorkerThread(ref work);

            LogNodesToBeWorked();

            // The chosen addresses are handed over as an ArrayList before the drop thread starts,
            // and that thread is not joined.
            work.macDropList = addressesToDrop;

            // call the actual method
            Thread dropThread = new Thread(new ThreadStart(work.CdropMacFromList));
            dropThread.Start();

        }

        #endregion


        #region CChangeNodeNames

        /*************************************************************************** 
         * 
         *  To handle the double click event on tree view
         *  to enable label edit for pc node
         *  
         * ************************************************************************/
        private void WWMouseDoubleClick(object sender, EventArgs e)
        {
            // With no selected node there is nothing to rename, so label editing stays off.
            if (selectedNode == null)
                return;

            // LabelEdit is switched on only for this double-click; WWLabelEdit switches it off
            // again, so single clicks don't start an edit.
            treeViewWizard.LabelEdit = true;
            selectedNode.BeginEdit();

        }

        /***************************************************************************/
        private void WWLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Turning LabelEdit off first means every later edit has to begin with another
            // double-click.
            treeViewWizard.LabelEdit = false;
            nodeEdited = selectedNode;

            // Only the top-level nodes of the tree are compared; CompareTo is case-sensitive, so
            // "AP1" and "ap1" count as different names.
            foreach(TreeNode t in treeViewWizard.Nodes)
            {
                if(!nodeEdited.Equals(t) && t.Text.CompareTo(nodeEdited.Text) == 0)
                {
                    // On a clash the edited node gets a placeholder name, so two top-level nodes
                    // never keep the same text.
                    nodeEdited.Text = "Use a different name";
                    MessageBox.Show("A node with the same name exists, please use a different name for this node.", "Naming Conflict", MessageBoxButtons.OK);
                }
            }
            
        }

        #endregion


        // add a new AP node under a subnet node int the tree
        #region CNewNetworkNode


        private void WWNewNetworkNode(object sender, EventArgs e)
        {
            if (selectedNode == null)
                return;

            // The node tagged CMyNetworks can't take an AP directly, so the request is ignored.
            if (selectedNode.Tag is CMyNetworks)
                return;

            // numberOfAps counts nodes added here and removed by WWRemoveAP; with three already
            // present, a fourth is refused.
            if (numberOfAps >= 3)
            {
                MessageBox.Show("Can not support more than " + 3.ToString() + " APs in this version of software. Will not add a new AP node.", "Alert", MessageBoxButtons.OK);
                return;
            }

            TreeNode subNetNode = null; // to which new inserted node is attached
            // A subnet node takes the new AP as a child; for any other node, such as an AP, the
            // new AP goes under that node's parent subnet.
            if (selectedNode.Tag is CSubNetworks)
                subNetNode = selectedNode;
            else
                subNetNode = selectedNode.Parent;

            String newNodeText = "New AP Node";

            // The new node has no Tag, so later code treats it as not yet set up: ApBasicSettings
            // shows an empty form for it, and saving skips it.
            TreeNode nodeIdel = new TreeNode(newNodeText);
            // Image 2 marks an AP in focus, which GetCurrentProfile looks for; image 3 is shown
            // while the node is selected.
            nodeIdel.ImageIndex = 2;
            nodeIdel.SelectedImageIndex = 3;

            subNetNode.Nodes.Add(nodeIdel);
            numberOfAps++;
        }

        private void WWRemoveAP(object sender, EventArgs e)
        {

            if (selectedNode == null)
                return;

            // The node tagged CMyNetworks is never removed; only nodes below it are taken out of
            // their parent's collection.
            if (selectedNode.Tag is CMyNetworks)
                return;

            TreeNode node = selectedNode;
            TreeNode parent = selectedNode.Parent;

            parent.Nodes.Remove(node);
            // The AP count is lowered so that WWNewNetworkNode allows another node in its place.
            numberOfAps--;

        }

        #endregion


        // report this node to dataGridView1 contro, only access points will be run 
        #region DisplayAPBasicInformation
        private void DisplayAPBasicInformation()
        {
            TreeNode node = selectedNode;

            APBasicInfo info = new APBasicInfo();

            // All five casts use the same Tag, so the AP object must implement each of these
            // types, or an InvalidCastException is thrown.
            CNetworkDevice networkDevice    = (CNetworkDevice)node.Tag;
            IAccessPoint ap                 = (IAccessPoint)node.Tag;
            IApBss apConfig                 = (IApBss)node.Tag;
            IRadio apRadio                  = (IRadio)node.Tag;
            IAssociation apArray            = (IAssociation)node.Tag;

            // Eight fields are collected here, but UpdateDSwithInfo shows only the name, IP
            // address and firmware.
            info.apName         = node.Text;
            info.authType       = apConfig.AuthType.ToString();
            info.broadcastSsid  = apConfig.IsSSIDBroadcasting.ToString();
            info.channel        = apRadio.ChannelNumber.ToString();
            info.encrType       = apConfig.EncryptionState.ToString();
            info.firmware       = networkDevice.Firmware;
            info.ipAddress      = networkDevice.IPAddress;
            info.ssid           = apConfig.SSID;

            // this runs on its own thread: the grid is updated on the form's thread
            Invoke(new MethodInvoker(delegate { UpdateDSwithInfo(info); }));


        }

        // a public function to make external code to update tree grid
        public void UpdateGrid()
        {
            // Same refresh sequence as the end of UpdateDSwithInfo: hide, rebind the table,
            // recompute row heights, show, and repaint.
            dataGridView1.Visible = false;
            dataGridView1.DataSource = AVforDisplay.DSAttrValue;
            dataGridView1.UpdateRowHeightInfo(0, true);
            dataGridView1.Visible = true;
            dataGridView1.PerformLayout();
            dataGridView1.Update();
            dataGridView1.Refresh();
        }

        // to display information about AP currently being worked on
        private void UpdateDSwithInfo(APBasicInfo info)
        {
            // Clearing first means the grid shows only the AP being worked on, not rows left from
            // an earlier one.
            AVforDisplay.Clear();

            AttributeValue.DSAttrValueRow rowStyle = AVforDisplay.DSAttrValue.NewDSAttrValueRow();
            rowStyle.Attribute = "Access Point Name";
            rowStyle.Value  = info.apName;
            AVforDisplay.DSAttrValue.AddDSAttrValueRow(rowStyle);

            AttributeValue.DSAttrValueRow rowStyle1 = AVforDisplay.DSAttrValue.NewDSAttrValueRow();
            rowStyle1.Attribute = "IP Address";
            rowStyle1.Value = info.ipAddress;
            AVforDisplay.DSAttrValue.AddDSAttrValueRow(rowStyle1);

            AttributeValue.DSAttrValueRow rowStyle2 = AVforDisplay.DSAttrValue.NewDSAttrValueRow();
            rowStyle2.Attribute = "Access Point Firmware";
            rowStyle2.Value = info.firmware;
            AVforDisplay.DSAttrValue.AddDSAttrValueRow(rowStyle2);

            // AcceptChanges marks the three new rows as unchanged before the grid is rebound to
            // the table.
            AVforDisplay.DSAttrValue.AcceptChanges();

            dataGridView1.Visible = false;
            dataGridView1.DataSource = AVforDisplay.DSAttrValue;
            dataGridView1.UpdateRowHeightInfo(0, true);
            dataGridView1.Visible = true;
            dataGridView1.PerformLayout();
            dataGridView1.Update();
            dataGridView1.Refresh();


        }
        #endregion


        // Basic settings for the selected entities

        #region CBasicSettings

        // check if the node clicked is an access point
        private void WWBasicSettings(object sender, EventArgs e)
        {
            // Nothing is done unless a node is selected and no other AP work is running.
            if (selectedNode == null)
                return;

            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            // Only AP nodes qualify: image 2 is the AP image and image 3 its selected image, as
            // set in WWNewNetworkNode.
            if (selectedNode.ImageIndex == 2 || selectedNode.ImageIndex == 3)
            {
                MWTreeNodeWrapper macSourceNode = null;
                // The loop only takes the first wrapper in SelNodes and stops, or leaves null if
                // the selection is empty.
                foreach (MWTreeNodeWrapper wrapper in treeViewWizard.SelNodes.Values)
                {
                    macSourceNode = wrapper;
                    break;
                }

                // prepare nodes to be worked on
                // need at least the node to input data on
                LogNodesToBeWorked();

                // ApBasicSettings may start a worker thread and returns without waiting for it, so
                // the line after it runs at once.
                ApBasicSettings();

                // Takes the node back off the work list and restores its image; a null wrapper is
                // ignored by RemoveAPNodeFromWorkList.
                RemoveAPNodeFromWorkList(macSourceNode);

            }
        }



        // create a window for user to input IP-Addr, uname & pw
        // type of the access point is DEFINED by user 
        private void ApBasicSettings()
        {
            BasicSettingInfoForm modeForm = new BasicSettingInfoForm();
            TreeNode nodeIdel = selectedNode;

            // A null Tag means the AP has not been created yet: the dialog collects address,
            // credentials and type, and a new AP object is built from them.
            if (nodeIdel.Tag == null)
            {
                modeForm.ShowDialog(this);

                // Work goes ahead only if the dialog was neither cancelled nor left unchanged.
                if ( !modeForm.Cancelled  && modeForm.Modified)
                {

                    string ipAddr   = modeForm.APIPAddress;
                    string uname    = modeForm.Username;
                    string pw       = modeForm.Password;

                    AccessPointTypes types = modeForm.APType;

                    // Without a chosen type there is no class to create, so the action stops with
                    // a log entry.
                    if (types == AccessPointTypes.NONE)
                    {
                        Log("Access point type needs to be specified");
                        return;
                    }

                    treeViewWizard.Update();

                    // get the corresponding type from the array
                    Type instance = AccessPointTypesArray.APTypesArray[(int)types];
                    object o = null;

                    if (instance == null)
                    {
                        m_log.Warn("Did not find the type for the AP! Something is not working!");
                    }
                    else 
                    {
                        // create and open connection with AP
                        String cName = instance.ToString();
                        cName = cName.Remove(0, cName.LastIndexOf(".") + 1);
                        object[] parameters = new object[] { ipAddr, uname, pw };
                        
                        try
                        {
                            // CreateInstance looks for a constructor taking three strings (IP
                            // address, user name, password) in that order; if that fails, the
                            // message box is shown and o stays null.
                            o = Activator.CreateInstance(instance, parameters);

                        }
                        catch (Exception)
                        {
                            MessageBox.Show("There is exception in activating AP of type " + instance.ToString(), "Alert", MessageBoxButtons.OK);
                        }

                    }
                    
                    if (o != null)
                    {

                        APWorker worker = new APWorker(this, m_log);
                        // The worker gets the tree node and the new AP object; COpenNewAP runs on
                        // its own thread and is not joined.
                        worker.nodeToWorkOn = nodeIdel;
                        worker.objectToWorkOn = o;



                        Thread workerThread = new Thread(new ThreadStart(worker.COpenNewAP));
                        workerThread.Start();
                    }
                    else
                    {
                        Log("Not able to activate the specified type of access point " + instance.ToString());
                        return;

                    }

                    Cursor.Current = Cursors.Default;
                }
            }
            else
            {
                // For an existing AP the grid is filled on a separate thread, which uses Invoke to
                // reach the form's thread, while the dialog is prepared here.
                Thread workerThread = new Thread(new ThreadStart(DisplayAPBasicInformation));
                workerThread.Start();

                CNetworkDevice networkDevice = (CNetworkDevice)nodeIdel.Tag;

                // The dialog is preloaded with the stored address and credentials so the user sees
                // the current values.
                modeForm.APIPAddress = networkDevice.IPAddress;
                modeForm.Username = networkDevice.UserName;
                modeForm.Password = networkDevice.PassWord;

                // set Dropdown setting of AP type
                Type type = nodeIdel.Tag.GetType();
                bool findSignal = false;

                // This is the reverse of the lookup above: the index of the AP's runtime type in
                // APTypesArray is the enum value to show, and NONE is used if no entry matches.
                for (int count = 0; count < AccessPointTypesArray.APTypesArray.Length; count++)
                {
                    if (AccessPointTypesArray.APTypesArray[count].Equals(type))
                    {
                        modeForm.APType = (AccessPointTypes)count;
                        findSignal = true;
                        break;
                    }
                }
                if (!findSignal)
                {
                    modeForm.APType = AccessPointTypes.NONE;
                }
                
                modeForm.ShowDialog(this);
                
            }

        }
        #endregion
        


        #region CSave

        private void WWSaveSettings(object sender, EventArgs e)
        {
            Log("Start saving the network configuration...\n");

            // WWAutoSaveSettings runs on a background thread, so the UI stays free during the save
            // and the thread does not keep the process alive when the form exits.
            Thread thread = new Thread(new ThreadStart(WWAutoSaveSettings));
            thread.Priority = ThreadPriority.AboveNormal;
            thread.IsBackground = true;
            thread.Start();

        }

        // actual method to write networksettings to file
        private void WWSaveNetworkSettings(string fileSave)
        {
            NetSetting networkSettingsDoc = new NetSetting();


            // Nodes[0] is the root; its children are subnets, and their children are AP nodes.
            TreeNode nodeWork = treeViewWizard.Nodes[0];

            // With no subnets under the root, nothing is written, so the existing file stays as it
            // was.
            if (nodeWork.GetNodeCount(false) == 0)
            {
                Log("Nothing to be saved! ");
                return;
            }
            // A single NetSettings row is the parent of every SubNet row, and each AP row links to
            // its SubNet row, so the XML keeps the tree shape.
            NetSetting.NetSettingsRow networkSettingRow = networkSettingsDoc.NetSettings.NewNetSettingsRow();
            networkSettingsDoc.NetSettings.AddNetSettingsRow(networkSettingRow);

            TreeNode subNetNode     = null;
            TreeNode accessPointNode = null;

            subNetNode = nodeWork.FirstNode;
            while (subNetNode != null) // to save each node
            {
                NetSetting.SubNetRow subNetRow = networkSettingsDoc.SubNet.NewSubNetRow();

                subNetRow.Name = subNetNode.Text;
                subNetRow.NetSettingsRow = networkSettingRow;

                networkSettingsDoc.SubNet.AddSubNetRow(subNetRow);

                if (subNetNode.GetNodeCount(false) > 0) // don't forget
                {
                    accessPointNode = subNetNode.FirstNode;

                    while (accessPointNode != null)
                    {
                        // AP nodes with no Tag have not been set up and are skipped; for example,
                        // a subnet with two APs where one has no Tag yields one SubNet row and one
                        // AP row.
                        if (accessPointNode.Tag == null)
                        {
                            accessPointNode = accessPointNode.NextNode;
                            continue;
                        }

                        NetSetting.APRow apRow = networkSettingsDoc.AP.NewAPRow();
                        apRow.Name = accessPointNode.Text;
                        // The full type name of the AP object is stored, so loading can find the
                        // class to create again.
                        apRow.Class = accessPointNode.Tag.GetType().ToString();
                        apRow.IPAdress = ((CNetworkDevice)accessPointNode.Tag).IPAddress;
                        apRow.UserName = ((CNetworkDevice)accessPointNode.Tag).UserName;
                        apRow.Password = ((CNetworkDevice)accessPointNode.Tag).PassWord;
                        apRow.SubNetRow = subNetRow;
                        networkSettingsDoc.AP.AddAPRow(apRow);

                        accessPointNode = accessPointNode.NextNode;
                    }

                }

                subNetNode = subNetNode.NextNode;
            }

        
            // write DataSet to XML file
            networkSettingsDoc.AcceptChanges();
            DsUtil.WriteDataSetToXmlFile(networkSettingsDoc, fileSave);
        }

        // write the Account settings to XML file
        private void WWSaveAccountSettings(string fileSave)
        {
            // AcceptChanges marks all pending edits as committed before the dataset is written to
            // the file.
            dsClients.AcceptChanges();
            DsUtil.WriteDataSetToXmlFile(dsClients, fileSave);
        }

        // write the Wlan settings to XML file
        private void WWSaveWlanSettings(string fileSave)
        {
            dsWlanSettings.AcceptChanges();
            DsUtil.WriteDataSetToXmlFile(dsWlanSettings, fileSave);
        }

        #endregion

        

        #region CSSIDPROFILES
        // SSID profile and wireless link tester to use

        #region CopyingProfilesOverWirelessLink

        // ask the worker to copy the profile (setting) of the selected node
        // this profile will be in profileTemplate (WW level for persistence)
        // and profiletBePasted (for pasting to other AP)
        private void WWCopyProfile(object sender, EventArgs e)
        {
            // Refreshes numberOfSelectedNodes and levelOfSelectedNodes from the current tree
            // selection before they are tested.
            UpdateSelectionInfo();

            // Copying works only with exactly one selected node whose level is 3; otherwise the
            // method returns and the stored template stays as it was.
            if (numberOfSelectedNodes == 1 && levelOfSelectedNodes == 3)
            {
                TreeNode nodeIdel = selectedNode;

                // A node with no Tag has no AP object to read from, so profileCanBePasted is
                // cleared and nothing is copied.
                if (nodeIdel.Tag == null)
                {
                    MessageBox.Show("Profile for the sSID " + nodeIdel.Text + " is not available for copying. The AP may not have been initialized.", "Profile Not Available", MessageBoxButtons.OK);
                    profileCanBePasted = false;
                    return;
                }

                if (OverlappingAPUnderWork())
                {
                    MessageItemInProcessing();
                    return;
                }

                APWorker worker = new APWorker(this, m_log);

                InitializeWorkerThread(ref worker, 1);

                // need at least the node to input data on
                LogNodesToBeWorked();

                worker.nodeToWorkOn = selectedNode;

                Thread workerThread = new Thread(new ThreadStart(worker.CCopyProfile));
                workerThread.Start();
                // Join blocks the UI until CCopyProfile finishes, so profileCopied is set when it
                // is read on the next line.
                workerThread.Join();

                // The copied profile is kept at form level, so later pastes can apply it to other
                // APs.
                profileTemplate = worker.profileCopied;
                profileCanBePasted = true;

            }

            return;

        }


        // paste profile stored in WW level variable to the selected nodes
        private void WWPasteProfile(object sender, EventArgs e)
        {
            UpdateSelectionInfo();

            // Pasting depends only on profileTemplate being set, whether by a copy or by a loaded
            // file.
            if (profileTemplate == null)
            {
                MessageBox.Show(" No profile available for paste! ", "Error No Profile Available", MessageBoxButtons.OK);
                return;
            }

            ApplyProfile(profileTemplate);
            return;

       }

        #endregion

        #region CreateProfile

        // create new profile
        private void WWCreateProfile(object sender, EventArgs e)
        {
            CreateSSIDProfile form = new CreateSSIDProfile();
            form.ShowDialog(this);

            // create an empty profile 
            SSIDProfile p = new SSIDProfile();

            p.SSID = form.SSID;
            // Only the value 1 turns broadcasting on; any other value from the form leaves it off.
            p.IsBroadcastingSSID = form.IsBroadcastingSSID == 1 ? true : false;
           
            // 0 is no MAC filtering and 1 is MAC filtering
            if (form.MacFilteringChoice == 0)
                p.IsMacFilteringEnabled = false;
            else
                p.IsMacFilteringEnabled = true;

            // All four WEP choices map to open-system authentication with WEP40or128 encryption;
            // NONE changes neither value here.
            switch (form.AuthEnc)
            {
                case AuthEncry.OPENWeb:
                    p.AuthType = AuthenticationType.OpenSystem;
                    p.EncType = EncryptionType.NoEncryption;
                    break;

                case AuthEncry.WEP64:
                    p.AuthType = AuthenticationType.OpenSystem;
                    p.EncType = EncryptionType.WEP40or128;
                    break;

                case AuthEncry.WEP128:
                    p.AuthType = AuthenticationType.OpenSystem;
                    p.EncType = EncryptionType.WEP40or128;
                    break;

                case AuthEncry.WEP64ASCII:
                    p.AuthType = AuthenticationType.OpenSystem;
                    p.EncType = EncryptionType.WEP40or128;
                    break;

                case AuthEncry.WEPHEX:
                    p.AuthType = AuthenticationType.OpenSystem;
                    p.EncType = EncryptionType.WEP40or128;
                    break;

                case AuthEncry.WPAPSK:
                    p.AuthType = AuthenticationType.WPAPSK;
                    p.EncType = EncryptionType.TKIPOnly;
                    break;

                case AuthEncry.WPA2PSK:
                    p.AuthType = AuthenticationType.WPA2PSK;
                    p.EncType = EncryptionType.AESCCMP;
                    break;

                case AuthEncry.NONE:
                    break;
            }

            // A key from the form also sets UseWPA_PSK_TKIP; without a key both are cleared.
            WPAPSKKey key = form.PSK;
            if (key == null)
            {
                p.WPA_PSK_Key = null;
                p.UseWPA_PSK_TKIP = false;
            }
            else
            {
                p.WPA_PSK_Key = key;
                p.UseWPA_PSK_TKIP = true;
            }

            // save profile
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();

            saveFileDialog1.Filter = "profile files (*.pro)|*.pro|All files (*.*)|*.*";
            // FilterIndex counts from 1, so 2 preselects "All files (*.*)", not the .pro filter.
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.RestoreDirectory = true;


            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Saves the profile via a FileStream created for the chosen file
                FileStream fileStream = new FileStream(saveFileDialog1.FileName, System.IO.FileMode.OpenOrCreate);

                BinaryFormatter binaryF = new BinaryFormatter();

                // The profile object is written with BinaryFormatter; WWLoadProfile reads it back
                // through ProfileBinder.
                binaryF.Serialize(fileStream, p);
                fileStream.Close();
            }

       }

        // to be called by profile manager also
        public SSIDProfile GetCurrentProfile()
        {
            // The same currentProfile instance is reused and overwritten on every call, so every
            // caller receives one shared object.
            if (currentProfile == null)
                currentProfile = new SSIDProfile();


            //search for the AP in focus
            foreach (TreeNode itemLevel0 in treeViewWizard.Nodes)
            {
                foreach (TreeNode itemLevel1 in itemLevel0.Nodes)
                {
                    // 2 is the index of the image indicating AP in focus
                    foreach (TreeNode itemLevel2 in itemLevel1.Nodes)
                    {
                        // The first level-2 node with image 2 wins; its Tag must implement both
                        // IApBss and IMacFilter.
                        if (itemLevel2.ImageIndex == 2)  // AP in focus
                        {
                            IApBss apConfig   = (IApBss)itemLevel2.Tag;
                            IMacFilter mfData = (IMacFilter)itemLevel2.Tag;

                            currentProfile.SSID = apConfig.SSID;
                            currentProfile.IsBroadcastingSSID = apConfig.IsSSIDBroadcasting;
                            currentProfile.IsMacFilteringEnabled = mfData.IsUsingMACFiltering;
                            currentProfile.AuthType = apConfig.AuthType;
                            currentProfile.EncType = apConfig.EncryptionState;
                            currentProfile.WPA_PSK_Key = apConfig.WpaPskKeyValue;

                            return currentProfile;
                        }
                    }
                }
            }

            // If no AP is in focus, null is returned, but currentProfile has still been created.
            return null;
        }

        /**************************************************************************
         * External interface to notify if some hosts has granted a new key to be
         * used as passphrase, inform WWazrd of the accumulated settings of the ssid
         * to set, with a timer, can be garanteed to run only once in a time period
         * *************************************************************************/

        public DateTime GetNextSwitchTime()
        {
            // Gives callers the stored switch time; nothing here changes it.
            return passPhraseSwitchTime;
        }

        public SSIDProfile GetNextProfile()
        {
            // check if right after being reset
            if  ( passPhraseSwitchKey == null              ||
                  passPhraseSwitchKey.Length == 0          ||
                  passPhraseSwitchSSID == null             ||
                  passPhraseSwitchSSID.Length == 0)
            {
                // An empty or null key or SSID means nothing is pending, so callers get null, not
                // a profile.
                return null ;
            }

            SSIDProfile p = new SSIDProfile();
            p.SSID = passPhraseSwitchSSID;
            // PSK mode maps directly: WPAPSK gives WPAPSK, WPA2PSK gives WPA2PSK, and any other
            // mode gives WPAPSKorWPA2PSK.
            p.AuthType = (pskModeToUse == PSKMode.WPAPSK)?AuthenticationType.WPAPSK:((pskModeToUse == PSKMode.WPA2PSK)?AuthenticationType.WPA2PSK:AuthenticationType.WPAPSKorWPA2PSK);
            // Cipher mode maps the same way: TKIP gives TKIPOnly, AES gives AESCCMP, and any other
            // mode gives TKIPOrAESCCMP.
            p.EncType = (cipherModeToUse == CipherMode.TKIP) ? EncryptionType.TKIPOnly : (cipherModeToUse == CipherMode.AES) ? EncryptionType.AESCCMP : EncryptionType.TKIPOrAESCCMP;
            p.WPA_PSK_Key = new WPAPSKKey(true, passPhraseSwitchKey);

            return p;
        }

        #endregion
        #region LoadProfile

        // load profile from pre-saved file and save it as a WW level
        // variable so it can be pasted to other AP
        private void WWLoadProfile(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            openFileDialog1.Filter = "profile files (*.pro)|*.pro|All files (*.*)|*.*";
            // As in WWCreateProfile, index 2 preselects the "All files" filter.
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //Read the contents of the file into a stream
                FileStream fileStream = new FileStream(openFileDialog1.FileName, System.IO.FileMode.Open);
                BinaryFormatter binaryF = new BinaryFormatter();
                // With the binder set, every type name in the stream is resolved by ProfileBinder,
                // not by the default lookup.
                binaryF.Binder = new ProfileBinder();
                // The loaded profile replaces profileTemplate and is applied to the selection at
                // once, so it can also be pasted later.
                profileTemplate = (SSIDProfile)binaryF.Deserialize(fileStream);
                fileStream.Close();

                ApplyProfile(profileTemplate);
            }

        }

        // a profile file holds an SSIDProfile, its WPAPSKKey and enum values: no other type is read from it
        private sealed class ProfileBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the type's full name is compared; the assembly name is not checked.
                foreach (Type t in new Type[] { typeof(SSIDProfile), typeof(WPAPSKKey), typeof(AuthenticationType), typeof(EncryptionType) })
                {
                    if (t.FullName == typeName)
                        return t;
                }
                // Any other type name throws, which stops Deserialize, so WWLoadProfile does not
                // set profileTemplate.
                throw new System.Runtime.Serialization.SerializationException("Not a profile: " + typeName);
            }
        }

        // call apworker to apply a SSIDprofile to selected AP nodes
        private void ApplyProfile(SSIDProfile  pf)
        {
            if (OverlappingAPUnderWork())
            {
                MessageItemInProcessing();
                return;
            }

            APWorker worker = new APWorker(this, m_log);
            // The profile is put into a worker field before Start; the thread is not joined, so
            // the caller does not wait for the APs to be updated.
            InitializeWorkerThread(ref worker, 1);
            LogNodesToBeWorked();

            worker.profileToBePasted = pf;

            Thread workerThread = new Thread(new ThreadStart(worker.CApplyProfile));
            workerThread.Start();
        }

        #endregion
        #endregion



        // show a form to get user inputs for power on off
        #region CPowerOnOff
        private void WWPowerOnOff(object sender, EventArgs e)
        {
            PowerOnOffInfoForm modeForm = new PowerOnOffInfoForm();

            modeForm.ShowDialog(this);

            // The off and on times are copied to form fields every time the dialog closes,
            // whatever the user chose.
            OffHour = modeForm.OffHour;
            OffMinute = modeForm.OffMinute;
            OnHour = modeForm.OnHour;
            OnMinute = modeForm.OnMinute;

            // If both boxes are ticked, radios are turned off first and then on again in the same
            // call.
            if (modeForm.TurnOffRightNow)
            {
                RadioAllOff();
            }
            if (modeForm.TurnOnRightNow)
            {
                RadioAllOn();
            }
        }

        // turn off all radios unless they are already off or being worked on
        private void RadioAllOff()
        {
            // RadioBeingWorkedOn is set around DisableAllRadios and EnableAllRadios; while it is
            // set, a new off request is ignored.
            if (RadioBeingWorkedOn)
                return;

            // RadiosOff holds the last state set here, so a second off request in a row does
            // nothing.
            if (!RadiosOff)
            {
                RadioBeingWorkedOn = true;
                DisableAllRadios();
                RadiosOff = true;
                RadioBeingWorkedOn = false;
            }
        }

        // turn on all radios if they are off
        private void RadioAllOn()
        {
            // Turning on only happens after a recorded off; unlike RadioAllOff, this does not
            // check RadioBeingWorkedOn.
            if (RadiosOff)
            {
                RadioBeingWorkedOn = true;
                EnableAllRadios();
                RadiosOff = false;
                RadioBeingWorkedOn = false;
            }
        }
        #endregion



        #region Selection

        // take the given AP node off the work list and restore its image
        public void RemoveAPNodeFromWorkList(MWTreeNodeWrapper node)
        {
            if (node == null)
                return;

            // The lock keeps this removal from overlapping with other code that locks the same
            // list.
            lock (NodesToBeWorkedOn)
            {
                foreach (MWTreeNodeWrapper wrapper in NodesToBeWorkedOn)
                {
                    if (wrapper.Equals(node))
                    {
                        // Returning right after Remove ends the foreach before its enumerator
                        // moves on over the changed list.
                        NodesToBeWorkedOn.Remove(wrapper);

                        TreeNode treeNode = wrapper.Node;
                        // Each "under work" image is put back to its resting image: 4 becomes 2, 8
                        // becomes 6, and RADIOUNDERWORKIMAGE becomes 9. Both the tree node and its
                        // wrapper are updated so they agree.
                        if (treeNode.ImageIndex == 4)
                        {
                            treeNode.ImageIndex = 2;
                            treeNode.SelectedImageIndex = 2;
                            wrapper.ImageIndex = 2;
                            wrapper.SelectedImageIndex = 2;
                        }
                        else if (treeNode.ImageIndex == 8)
                        {
                            treeNode.ImageIndex = 6;
                            treeNode.SelectedImageIndex = 6;
                            wrapper.ImageIndex = 6;
                            wrapper.SelectedImageIndex = 6;
                        }
                        else if (treeNode.ImageIndex == RADIOUNDERWORKIMAGE)
                        {
                            treeNode.ImageIndex = 9;
                            treeNode.SelectedImageIndex = 9;
                            wrapper.ImageIndex = 9;
                            wrapper.SelectedImageIndex = 9;
                        }
                        return;
                    }
                }
            }
        }

        // count the selected nodes and find the deepest level among them
        private void UpdateSelectionInfo()
        {
            // A null selection counts as zero nodes at level 0, which fails the checks in
            // WWCopyProfile.
            if (treeViewWizard.SelNodes == null)
            {
                numberOfSelectedNodes = 0;
                levelOfSelectedNodes = 0;
                return;
            }

            numberOfSelectedNodes = treeViewWizard.SelNodes.Count;

            uint deepestLevel = 0;
            foreach (MWTreeNodeWrapper wrapper in treeViewWizard.SelNodes.Values)
            {
                // The deepest level among the selected nodes is kept; for nodes at levels 2 and 3,
                // levelOfSelectedNodes becomes 3.
                uint level = (uint)MWTreeView.GetTreeNodeLevel(wrapper.Node);
                if (level > deepestLevel)
                    deepestLevel = level;
            }

            levelOfSelectedNodes = deepestLevel;
        }

        #endregion



        // number of future keys granted for automatic updates
        public int GetNumberOfGrantedSettings(string user)
        {
            // The user argument is not used, so every user gets the same count.
            return autoUpdateNumberOfFutureKeys;
        }



        // log writing
        #region Log
        private void Log(String message)
        {
            m_log.Write(message);
        }

        #endregion



        #region Error
        // let user know this AP is not found in DB collection
        // do not say it to the SSIDWizard
        private void DisplayErrors(APInfo aif)
        {
            // Any exception from showing the message box is swallowed, so reporting a missing AP
            // type never stops the caller.
            try
            {
                String userMsg = "Could not find the right implementation for Access Point of type: " + aif.apClassName + " with IP address " + aif.apIpAddress + " and name " + aif.apName + ". The application will ignore this and proceed.";
                String errorTitle = "AP Type Not Found";
                MessageBoxButtons b = MessageBoxButtons.OK;

                MessageBox.Show(userMsg, errorTitle, b);
            }
            catch (System.Exception)
            {
            }
        }

        private void ThrowWWException(string strException)
        {
            // Wraps the text in a WWizardException and throws it, so this method never returns
            // normally.
            WWizardException exception = new WWizardException(strException);
            throw exception;
        }

        #endregion
    }
}
