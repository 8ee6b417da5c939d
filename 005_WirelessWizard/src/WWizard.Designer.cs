using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using WirelessNetworks;
using System.Diagnostics;
using System.Management;

namespace WirelessWizard
{
    public partial class WWizard : Form
    {
        #region DESIGNER_FILE_INIT_FOR_UI

        private void InitializeComponent()
        {

            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WWizard));
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.menuItemFile = new System.Windows.Forms.MenuItem();
            this.menuItemNew = new System.Windows.Forms.MenuItem();
            this.menuItemNewNetwork = new System.Windows.Forms.MenuItem();
            this.menuItemNewWirelessNode = new System.Windows.Forms.MenuItem();
            this.menuItemSaveSettings = new System.Windows.Forms.MenuItem();
            this.menuItemLoadSettings = new System.Windows.Forms.MenuItem();
            this.menuItemRemove = new System.Windows.Forms.MenuItem();
            this.menuItemRemoveNetwork = new System.Windows.Forms.MenuItem();
            this.menuItemRemoveNode = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuItemTools = new System.Windows.Forms.MenuItem();
            this.menuSchedulePower = new System.Windows.Forms.MenuItem();
            this.menuAssociatedClients = new System.Windows.Forms.MenuItem();
            this.menuCreateProfile = new System.Windows.Forms.MenuItem();
            this.menuPassPreset = new System.Windows.Forms.MenuItem();
            this.menuItemExportSettings = new System.Windows.Forms.MenuItem();
            this.menuItemHelp = new System.Windows.Forms.MenuItem();
            this.menuAboutHelp = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.contextMenuWizard = new System.Windows.Forms.ContextMenu();
            this.menuBasicSettings = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuQssid = new System.Windows.Forms.MenuItem();
            this.menuQchannel = new System.Windows.Forms.MenuItem();
            this.menuQencryption = new System.Windows.Forms.MenuItem();
            this.menuQauthentication = new System.Windows.Forms.MenuItem();
            this.menuQssidBroadcast = new System.Windows.Forms.MenuItem();
            this.menuQ8021x = new System.Windows.Forms.MenuItem();
            this.menuQradioPower = new System.Windows.Forms.MenuItem();
            this.menuQmacfilter = new System.Windows.Forms.MenuItem();
            this.menuQdeviceAccess = new System.Windows.Forms.MenuItem();
            this.menuQdeviceSpecifc = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuCssid = new System.Windows.Forms.MenuItem();
            this.menuCchannel = new System.Windows.Forms.MenuItem();
            this.menuCencryption = new System.Windows.Forms.MenuItem();
            this.menuCssidBroadcast = new System.Windows.Forms.MenuItem();
            this.menuCradioPower = new System.Windows.Forms.MenuItem();
            this.menuCMACSetting = new System.Windows.Forms.MenuItem();
            this.menuCfilterType = new System.Windows.Forms.MenuItem();
            this.menuCaddMacAddressToList = new System.Windows.Forms.MenuItem();
            this.menuCdropMacFromFilter = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuNewNetwork = new System.Windows.Forms.MenuItem();
            this.menuNewWirelessNode = new System.Windows.Forms.MenuItem();
            this.menuCopyProfile = new System.Windows.Forms.MenuItem();
            this.menuPasteProfile = new System.Windows.Forms.MenuItem();
            this.menuLoadProfile = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuRemoveNetwork = new System.Windows.Forms.MenuItem();
            this.menuRemoveAP = new System.Windows.Forms.MenuItem();
            this.treeViewImageList = new System.Windows.Forms.ImageList(this.components);
            this.panelWizard = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.treeViewWizard = new MWControls.MWTreeView();
            this.labelConsoleDisplay = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.buttonUserManage = new System.Windows.Forms.Button();
            this.buttonConfigure = new System.Windows.Forms.Button();
            this.buttonQuery = new System.Windows.Forms.Button();
            this.buttonBasicSetting = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.labelDataGrid = new System.Windows.Forms.Label();
            this.listBoxLogs = new System.Windows.Forms.ListBox();
            this.imageListLarge = new System.Windows.Forms.ImageList(this.components);
            this.richTextBox = new System.Windows.Forms.RichTextBox();
            this.wwtimer = new System.Windows.Forms.Timer(this.components);
            this.saveFileDialogSettings = new System.Windows.Forms.SaveFileDialog();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openWiFiAccessManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitWiFiAccessManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panelWizard.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemFile,
            this.menuItemTools,
            this.menuItemHelp});
            resources.ApplyResources(this.menuItemFile, "menuItemFile");
            this.menuItemFile.Index = 0;
            this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemNew,
            this.menuItemSaveSettings,
            this.menuItemLoadSettings,
            this.menuItemRemove,
            this.menuItemExit});
            resources.ApplyResources(this.menuItemNew, "menuItemNew");
            this.menuItemNew.Index = 0;
            this.menuItemNew.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemNewNetwork,
            this.menuItemNewWirelessNode});
            resources.ApplyResources(this.menuItemNewNetwork, "menuItemNewNetwork");
            this.menuItemNewNetwork.Index = 0;
            this.menuItemNewNetwork.Click += new System.EventHandler(this.WWNewNetwork);
            resources.ApplyResources(this.menuItemNewWirelessNode, "menuItemNewWirelessNode");
            this.menuItemNewWirelessNode.Index = 1;
            this.menuItemNewWirelessNode.Click += new System.EventHandler(this.WWNewNetworkNode);
            resources.ApplyResources(this.menuItemSaveSettings, "menuItemSaveSettings");
            this.menuItemSaveSettings.Index = 1;
            this.menuItemSaveSettings.Click += new System.EventHandler(this.WWSaveSettings);
            resources.ApplyResources(this.menuItemLoadSettings, "menuItemLoadSettings");
            this.menuItemLoadSettings.Index = 2;
            this.menuItemLoadSettings.Click += new System.EventHandler(this.WWLoadSettings);
            resources.ApplyResources(this.menuItemRemove, "menuItemRemove");
            this.menuItemRemove.Index = 3;
            this.menuItemRemove.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemRemoveNetwork,
            this.menuItemRemoveNode});
            resources.ApplyResources(this.menuItemRemoveNetwork, "menuItemRemoveNetwork");
            this.menuItemRemoveNetwork.Index = 0;
            this.menuItemRemoveNetwork.Click += new System.EventHandler(this.WWRemoveNetworks);
            resources.ApplyResources(this.menuItemRemoveNode, "menuItemRemoveNode");
            this.menuItemRemoveNode.Index = 1;
            this.menuItemRemoveNode.Click += new System.EventHandler(this.WWRemoveAP);
            resources.ApplyResources(this.menuItemExit, "menuItemExit");
            this.menuItemExit.Index = 4;
            this.menuItemExit.Click += new System.EventHandler(this.WWExit);
            resources.ApplyResources(this.menuItemTools, "menuItemTools");
            this.menuItemTools.Index = 1;
            this.menuItemTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuSchedulePower,
            this.menuAssociatedClients,
            this.menuCreateProfile,
            this.menuPassPreset,
            this.menuItemExportSettings});
            resources.ApplyResources(this.menuSchedulePower, "menuSchedulePower");
            this.menuSchedulePower.Index = 0;
            this.menuSchedulePower.Click += new System.EventHandler(this.WWPowerOnOff);
            resources.ApplyResources(this.menuAssociatedClients, "menuAssociatedClients");
            this.menuAssociatedClients.Index = 1;
            this.menuAssociatedClients.Click += new System.EventHandler(this.WWAssociationReport);
            resources.ApplyResources(this.menuCreateProfile, "menuCreateProfile");
            this.menuCreateProfile.Index = 2;
            this.menuCreateProfile.Click += new System.EventHandler(this.WWCreateProfile);
            resources.ApplyResources(this.menuPassPreset, "menuPassPreset");
            this.menuPassPreset.Index = 3;
            this.menuPassPreset.Click += new System.EventHandler(this.WWPassPreset);
            resources.ApplyResources(this.menuItemExportSettings, "menuItemExportSettings");
            this.menuItemExportSettings.Index = 4;
            this.menuItemExportSettings.Click += new System.EventHandler(this.WWExportSettings);
            resources.ApplyResources(this.menuItemHelp, "menuItemHelp");
            this.menuItemHelp.Index = 2;
            this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuAboutHelp,
            this.menuItem5});
            resources.ApplyResources(this.menuAboutHelp, "menuAboutHelp");
            this.menuAboutHelp.Index = 0;
            this.menuAboutHelp.Click += new System.EventHandler(this.WWAbout);
            resources.ApplyResources(this.menuItem5, "menuItem5");
            this.menuItem5.Index = 1;
            this.menuItem5.Click += new System.EventHandler(this.WWGetLicense);
            // 
            // contextMenuWizard
            // 
            this.contextMenuWizard.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuBasicSettings,
            this.menuItem1,
            this.menuItem2,
            this.menuItem4,
            this.menuCopyProfile,
            this.menuPasteProfile,
            this.menuLoadProfile,
            this.menuItem3});
            this.contextMenuWizard.Popup += new System.EventHandler(this.WWcontextMenu_Popup);
            resources.ApplyResources(this.menuBasicSettings, "menuBasicSettings");
            this.menuBasicSettings.Index = 0;
            this.menuBasicSettings.Click += new System.EventHandler(this.WWBasicSettings);
            resources.ApplyResources(this.menuItem1, "menuItem1");
            this.menuItem1.Index = 1;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuQssid,
            this.menuQchannel,
            this.menuQencryption,
            this.menuQauthentication,
            this.menuQssidBroadcast,
            this.menuQ8021x,
            this.menuQradioPower,
            this.menuQmacfilter,
            this.menuQdeviceAccess,
            this.menuQdeviceSpecifc});
            resources.ApplyResources(this.menuQssid, "menuQssid");
            this.menuQssid.Index = 0;
            this.menuQssid.Click += new System.EventHandler(this.WWQssid);
            resources.ApplyResources(this.menuQchannel, "menuQchannel");
            this.menuQchannel.Index = 1;
            this.menuQchannel.Click += new System.EventHandler(this.WWQchannel);
            resources.ApplyResources(this.menuQencryption, "menuQencryption");
            this.menuQencryption.Index = 2;
            this.menuQencryption.Click += new System.EventHandler(this.WWQencryption);
            resources.ApplyResources(this.menuQauthentication, "menuQauthentication");
            this.menuQauthentication.Index = 3;
            this.menuQauthentication.Click += new System.EventHandler(this.WWQauthentication);
            resources.ApplyResources(this.menuQssidBroadcast, "menuQssidBroadcast");
            this.menuQssidBroadcast.Index = 4;
            this.menuQssidBroadcast.Click += new System.EventHandler(this.WWQssidBroadcast);
            resources.ApplyResources(this.menuQ8021x, "menuQ8021x");
            this.menuQ8021x.Index = 5;
            this.menuQ8021x.Click += new System.EventHandler(this.WWQ8021x);
            resources.ApplyResources(this.menuQradioPower, "menuQradioPower");
            this.menuQradioPower.Index = 6;
            this.menuQradioPower.Click += new System.EventHandler(this.WWQradioPower);
            resources.ApplyResources(this.menuQmacfilter, "menuQmacfilter");
            this.menuQmacfilter.Index = 7;
            this.menuQmacfilter.Click += new System.EventHandler(this.WWQmacFilter);
            resources.ApplyResources(this.menuQdeviceAccess, "menuQdeviceAccess");
            this.menuQdeviceAccess.Index = 8;
            this.menuQdeviceAccess.Click += new System.EventHandler(this.WWQdeviceAccess);
            resources.ApplyResources(this.menuQdeviceSpecifc, "menuQdeviceSpecifc");
            this.menuQdeviceSpecifc.Index = 9;
            this.menuQdeviceSpecifc.Click += new System.EventHandler(this.WWQdeviceSpecific);
            resources.ApplyResources(this.menuItem2, "menuItem2");
            this.menuItem2.Index = 2;
            this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuCssid,
            this.menuCchannel,
            this.menuCencryption,
            this.menuCssidBroadcast,
            this.menuCradioPower,
            this.menuCMACSetting});
            resources.ApplyResources(this.menuCssid, "menuCssid");
            this.menuCssid.Index = 0;
            this.menuCssid.Click += new System.EventHandler(this.WWCssid);
            resources.ApplyResources(this.menuCchannel, "menuCchannel");
            this.menuCchannel.Index = 1;
            this.menuCchannel.Click += new System.EventHandler(this.WWCchannelFrequency);
            resources.ApplyResources(this.menuCencryption, "menuCencryption");
            this.menuCencryption.Index = 2;
            this.menuCencryption.Click += new System.EventHandler(this.WWCauthenticationEncryption);
            resources.ApplyResources(this.menuCssidBroadcast, "menuCssidBroadcast");
            this.menuCssidBroadcast.Index = 3;
            this.menuCssidBroadcast.Click += new System.EventHandler(this.WWCssidBroadcast);
            resources.ApplyResources(this.menuCradioPower, "menuCradioPower");
            this.menuCradioPower.Index = 4;
            this.menuCradioPower.Click += new System.EventHandler(this.WWCradioPower);
            resources.ApplyResources(this.menuCMACSetting, "menuCMACSetting");
            this.menuCMACSetting.Index = 5;
            this.menuCMACSetting.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuCfilterType,
            this.menuCaddMacAddressToList,
            this.menuCdropMacFromFilter});
            resources.ApplyResources(this.menuCfilterType, "menuCfilterType");
            this.menuCfilterType.Index = 0;
            this.menuCfilterType.Click += new System.EventHandler(this.WWCmacDisableFF);
            resources.ApplyResources(this.menuCaddMacAddressToList, "menuCaddMacAddressToList");
            this.menuCaddMacAddressToList.Index = 1;
            this.menuCaddMacAddressToList.Click += new System.EventHandler(this.WWCaddMacToList);
            resources.ApplyResources(this.menuCdropMacFromFilter, "menuCdropMacFromFilter");
            this.menuCdropMacFromFilter.Index = 2;
            this.menuCdropMacFromFilter.Click += new System.EventHandler(this.WWCdropMacFromList);
            resources.ApplyResources(this.menuItem4, "menuItem4");
            this.menuItem4.Index = 3;
            this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuNewNetwork,
            this.menuNewWirelessNode});
            resources.ApplyResources(this.menuNewNetwork, "menuNewNetwork");
            this.menuNewNetwork.Index = 0;
            this.menuNewNetwork.Click += new System.EventHandler(this.WWNewNetwork);
            resources.ApplyResources(this.menuNewWirelessNode, "menuNewWirelessNode");
            this.menuNewWirelessNode.Index = 1;
            this.menuNewWirelessNode.Click += new System.EventHandler(this.WWNewNetworkNode);
            resources.ApplyResources(this.menuCopyProfile, "menuCopyProfile");
            this.menuCopyProfile.Index = 4;
            this.menuCopyProfile.Click += new System.EventHandler(this.WWCopyProfile);
            resources.ApplyResources(this.menuPasteProfile, "menuPasteProfile");
            this.menuPasteProfile.Index = 5;
            this.menuPasteProfile.Click += new System.EventHandler(this.WWPasteProfile);
            resources.ApplyResources(this.menuLoadProfile, "menuLoadProfile");
            this.menuLoadProfile.Index = 6;
            this.menuLoadProfile.Click += new System.EventHandler(this.WWLoadProfile);
            resources.ApplyResources(this.menuItem3, "menuItem3");
            this.menuItem3.Index = 7;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuRemoveNetwork,
            this.menuRemoveAP});
            resources.ApplyResources(this.menuRemoveNetwork, "menuRemoveNetwork");
            this.menuRemoveNetwork.Index = 0;
            this.menuRemoveNetwork.Click += new System.EventHandler(this.WWRemoveNetworks);
            resources.ApplyResources(this.menuRemoveAP, "menuRemoveAP");
            this.menuRemoveAP.Index = 1;
            this.menuRemoveAP.Click += new System.EventHandler(this.WWRemoveAP);
            // 
            // treeViewImageList
            // 
            this.treeViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeViewImageList.ImageStream")));
            this.treeViewImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeViewImageList.Images.SetKeyName(0, "Net-2.bmp");
            this.treeViewImageList.Images.SetKeyName(1, "wifi2.bmp");
            this.treeViewImageList.Images.SetKeyName(2, "AP.BMP");
            this.treeViewImageList.Images.SetKeyName(3, "");
            this.treeViewImageList.Images.SetKeyName(4, "");
            this.treeViewImageList.Images.SetKeyName(5, "");
            this.treeViewImageList.Images.SetKeyName(6, "");
            this.treeViewImageList.Images.SetKeyName(7, "");
            this.treeViewImageList.Images.SetKeyName(8, "");
            this.treeViewImageList.Images.SetKeyName(9, "");
            this.treeViewImageList.Images.SetKeyName(10, "");
            // 
            // panelWizard
            // 
            this.panelWizard.Controls.Add(this.groupBox2);
            this.panelWizard.Controls.Add(this.labelConsoleDisplay);
            this.panelWizard.Controls.Add(this.panel1);
            this.panelWizard.Controls.Add(this.groupBox1);
            this.panelWizard.Controls.Add(this.listBoxLogs);
            resources.ApplyResources(this.panelWizard, "panelWizard");
            this.panelWizard.Name = "panelWizard";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.treeViewWizard);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // treeViewWizard
            // 
            this.treeViewWizard.BackColor = System.Drawing.Color.LightGray;
            this.treeViewWizard.ContextMenu = this.contextMenuWizard;
            resources.ApplyResources(this.treeViewWizard, "treeViewWizard");
            this.treeViewWizard.ImageList = this.treeViewImageList;
            this.treeViewWizard.ItemHeight = 24;
            this.treeViewWizard.Name = "treeViewWizard";
            this.treeViewWizard.SelNodes = ((System.Collections.Hashtable)(resources.GetObject("treeViewWizard.SelNodes")));
            this.treeViewWizard.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.WWLabelEdit);
            this.treeViewWizard.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.WWSelect);
            this.treeViewWizard.DoubleClick += new System.EventHandler(this.WWMouseDoubleClick);
            // 
            // labelConsoleDisplay
            // 
            resources.ApplyResources(this.labelConsoleDisplay, "labelConsoleDisplay");
            this.labelConsoleDisplay.Name = "labelConsoleDisplay";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Gainsboro;
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.buttonUserManage);
            this.panel1.Controls.Add(this.buttonConfigure);
            this.panel1.Controls.Add(this.buttonQuery);
            this.panel1.Controls.Add(this.buttonBasicSetting);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.Click += new System.EventHandler(this.WWClientStatus);
            // 
            // buttonUserManage
            // 
            resources.ApplyResources(this.buttonUserManage, "buttonUserManage");
            this.buttonUserManage.Name = "buttonUserManage";
            this.buttonUserManage.Click += new System.EventHandler(this.AccountsManage);
            // 
            // buttonConfigure
            // 
            resources.ApplyResources(this.buttonConfigure, "buttonConfigure");
            this.buttonConfigure.Name = "buttonConfigure";
            this.buttonConfigure.Click += new System.EventHandler(this.WWConfigure);
            // 
            // buttonQuery
            // 
            resources.ApplyResources(this.buttonQuery, "buttonQuery");
            this.buttonQuery.Name = "buttonQuery";
            this.buttonQuery.Click += new System.EventHandler(this.WWQuery);
            // 
            // buttonBasicSetting
            // 
            this.buttonBasicSetting.BackColor = System.Drawing.Color.Gainsboro;
            resources.ApplyResources(this.buttonBasicSetting, "buttonBasicSetting");
            this.buttonBasicSetting.Name = "buttonBasicSetting";
            this.buttonBasicSetting.UseVisualStyleBackColor = false;
            this.buttonBasicSetting.Click += new System.EventHandler(this.WWBasicSettings);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dataGridView1);
            this.groupBox1.Controls.Add(this.labelDataGrid);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dataGridView1.RowTemplate.Height = 26;
            this.dataGridView1.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.Tag = "AP Settings";
            this.dataGridView1.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.WWDataGridIgnore);
            this.dataGridView1.LocationChanged += new System.EventHandler(this.WWDataGridIgnore);
            this.dataGridView1.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.WWDataGridIgnore);
            this.dataGridView1.SelectionChanged += new System.EventHandler(this.WWDataGridIgnore);
            // 
            // labelDataGrid
            // 
            resources.ApplyResources(this.labelDataGrid, "labelDataGrid");
            this.labelDataGrid.Name = "labelDataGrid";
            // 
            // listBoxLogs
            // 
            this.listBoxLogs.BackColor = System.Drawing.Color.AliceBlue;
            this.listBoxLogs.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            resources.ApplyResources(this.listBoxLogs, "listBoxLogs");
            this.listBoxLogs.Name = "listBoxLogs";
            this.listBoxLogs.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Log_MouseUp);
            this.listBoxLogs.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.LogDrawItemHandler);
            // 
            // imageListLarge
            // 
            this.imageListLarge.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListLarge.ImageStream")));
            this.imageListLarge.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListLarge.Images.SetKeyName(0, "");
            this.imageListLarge.Images.SetKeyName(1, "");
            // 
            // richTextBox
            // 
            resources.ApplyResources(this.richTextBox, "richTextBox");
            this.richTextBox.Name = "richTextBox";
            // 
            // wwtimer
            // 
            this.wwtimer.Interval = 5000;
            this.wwtimer.Tick += new System.EventHandler(this.wwTimeTick);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.WW_DoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openWiFiAccessManagerToolStripMenuItem,
            this.exitWiFiAccessManagerToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // openWiFiAccessManagerToolStripMenuItem
            // 
            this.openWiFiAccessManagerToolStripMenuItem.Name = "openWiFiAccessManagerToolStripMenuItem";
            resources.ApplyResources(this.openWiFiAccessManagerToolStripMenuItem, "openWiFiAccessManagerToolStripMenuItem");
            this.openWiFiAccessManagerToolStripMenuItem.DoubleClick += new System.EventHandler(this.WW_DoubleClick);
            this.openWiFiAccessManagerToolStripMenuItem.Click += new System.EventHandler(this.WW_DoubleClick);
            // 
            // exitWiFiAccessManagerToolStripMenuItem
            // 
            this.exitWiFiAccessManagerToolStripMenuItem.Name = "exitWiFiAccessManagerToolStripMenuItem";
            resources.ApplyResources(this.exitWiFiAccessManagerToolStripMenuItem, "exitWiFiAccessManagerToolStripMenuItem");
            this.exitWiFiAccessManagerToolStripMenuItem.Click += new System.EventHandler(this.WWExit);
            // 
            // WWizard
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.Controls.Add(this.panelWizard);
            this.Controls.Add(this.richTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Menu = this.mainMenu;
            this.Name = "WWizard";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Load += new System.EventHandler(this.WWizardLoad);
            this.Resize += new System.EventHandler(this.WW_resize);
            this.panelWizard.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        [STAThread]
        private static void Main()
        {
            try
            {
                 WWizard wwizard = new WWizard();

                 if(wwizard.bValidLicense)
                 Application.Run(wwizard);

            }
            catch(Exception e)
            {
                MessageBox.Show("We are sorry! There is an exception and the application will close. The exception message is: " + e.Message + " stack information is: " + e.StackTrace,
                                "Error",
                                MessageBoxButtons.OK);                
            }
        }
        public DataSetClientInfo ClientInfo
        {
            get
            {
                return dsClients;
            }
        }
        public Log WizardLog
        {
            get
            {
                return m_log;
            }
        }

        
    } // end class WWizard
} // end namespace
