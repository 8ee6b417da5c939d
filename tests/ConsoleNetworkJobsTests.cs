using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using MWCommon;
using MWControls;
using Routers;
using WirelessNetworks;
using WirelessWizard;
using Xunit;

namespace Tests
{
    // The console's network jobs (tree, basic settings, query, configure, profiles, settings files, radio schedule)
    // through its own handlers, against APs played by the router stand-in on 127.0.0.1:PORT. Each test begins behind
    // the licence check: the form is created, the check refuses, and the constructor's remaining steps run through
    // the form's own members (ConsoleForm). The drivers' ping.exe is the stand-in .ci/test puts on PATH.
    public class ConsoleNetworkJobsTests
    {
        /// <summary>
        /// Builds and tears down the tree through the menus alone: the limits on removing a network
        /// and on the AP count, renaming, and where a new network lands once the tree has scrolled.
        /// </summary>
        [Fact]
        public void NetworkTreeAddsRenamesAndRemovesNetworksAndAps()
        {
            using (var c = new Rig())
            {
                TreeNode root = c.Root;
                c.Select(root);
                Assert.True(c.Get<MenuItem>("menuItemNewNetwork").Enabled);
                // With only the root selected, New Network is on and New AP is off; an AP can only
                // be added under a selected network.
                Assert.False(c.Get<MenuItem>("menuItemNewWirelessNode").Enabled);
                c.Click("menuItemNewNetwork");
                TreeNode net = Assert.Single(root.Nodes.Cast<TreeNode>());
                Assert.Equal("New Network", net.Text);
                Assert.IsType<CSubNetworks>(net.Tag);

                c.Select(net);
                Assert.True(c.Get<MenuItem>("menuItemNewWirelessNode").Enabled);
                c.Click("menuItemNewWirelessNode");
                TreeNode ap = Assert.Single(net.Nodes.Cast<TreeNode>());
                Assert.Equal("New AP Node", ap.Text);
                // A new AP node holds no device yet; Basic settings puts one in its Tag, as the
                // next test shows.
                Assert.Null(ap.Tag);

                c.Rename(net, "Office");
                c.Rename(ap, "Hall");
                Assert.Equal("Office", net.Text);
                Assert.Equal("Hall", ap.Text);

                // a network that still holds an AP stays
                c.Select(net);
                c.Click("menuItemRemoveNetwork");
                // The refusal goes to the log, not to a message box, and the network keeps its
                // place under root.
                Assert.Contains("Can not perform removing subnet unless all its subnodes are removed", c.LogText);
                Assert.Same(net, root.Nodes[0]);

                // at most three APs
                c.Click("menuItemNewWirelessNode");
                c.Click("menuItemNewWirelessNode");
                c.Click("menuItemNewWirelessNode");
                // One AP was already there, so the three clicks ask for a fourth; the count stops
                // at 3 and the refused click leaves its message box text in Messages.
                Assert.Equal(3, net.Nodes.Count);
                Assert.Contains(c.Messages, m => m.Contains("Can not support more than 3 APs"));

                // Copied to a list first, since each removal changes net.Nodes.
                foreach (TreeNode n in net.Nodes.Cast<TreeNode>().ToList())
                {
                    c.Select(n);
                    c.Click("menuItemRemoveNode");
                }
                Assert.Empty(net.Nodes);
                Assert.Equal(0, c.Get<int>("numberOfAps"));

                c.Select(net);
                c.Click("menuItemRemoveNetwork");
                // The removal asks for confirmation; OnIdle answers every message box with Yes, so
                // the network goes.
                Assert.Contains(c.Messages, m => m.Contains("Are you sure you want to remove the subnetwork?"));
                Assert.Empty(root.Nodes);

                // with the tree scrolled down, a new network still goes under the root
                c.Select(root);
                for (int i = 0; i < 40; i++)
                    c.Click("menuItemNewNetwork");
                // The assertion below shows the tree did scroll off root; the 41st network must
                // still be a child of root, not of the top visible node.
                c.Tree.TopNode = root.LastNode;
                Assert.NotSame(root, c.Tree.TopNode);
                c.Click("menuItemNewNetwork");
                Assert.Equal(41, root.Nodes.Count);
                // and saving it saves every network
                string saved = Path.Combine(c.Dir, "scrolled.xml");
                c.Console.Call("WWSaveNetworkSettings", saved);
                var ns = new EncDec.NetSetting();
                ns.ReadXml(saved);
                // One SubNet row per network: 41.
                Assert.Equal(41, ns.SubNet.Rows.Count);
            }
        }

        /// <summary>
        /// Basic settings on a new node lists the models and opens the chosen one; on an opened
        /// node it shows the stored settings and fills the grid.
        /// </summary>
        [Fact]
        public void BasicSettingsOpenTheChosenModelAndShowAnExistingAp()
        {
            using (var c = new Rig("LinksysWRT54GL"))
            {
                TreeNode net = c.NewNetwork();
                c.Select(net);
                c.Click("menuItemNewWirelessNode");
                TreeNode node = net.Nodes[0];
                c.Select(node);
                Assert.True(c.Get<Button>("buttonBasicSetting").Enabled);

                string[] offered = null;
                // The model list is read before the fields are filled, because Fill presses OK and
                // closes the dialog.
                c.Answer<BasicSettingInfoForm>(f =>
                {
                    offered = Rig.Ctl<ComboBox>(f, "comboBoxAPType").Items.Cast<object>().Select(o => o.ToString()).ToArray();
                    Rig.Fill(f, "textBoxIPAddress", c.Address(0), "textBoxUsername", "admin", "textBoxPassword", "admin", "comboBoxAPType", "LinksysWRT54GL");
                });
                c.Click("buttonBasicSetting");
                Assert.Contains("LinksysWRT54GL", offered);
                Assert.Contains("NetgearWGT624", offered);
                // The open runs on another thread, so the test polls until the Tag holds a device
                // that answered over HTTP.
                c.WaitFor(() => node.Tag is CNetworkDevice && ((CNetworkDevice)node.Tag).Status == NetworkDeviceStatus.HttpAccessible);
                var dev = Assert.IsType<WirelessNetworks.LinksysWRT54GL>(node.Tag);
                Assert.Equal(c.Address(0), dev.IPAddress);
                // Waiting for Idle as well keeps the next Select from meeting a job that still
                // holds the node.
                c.WaitFor(() => node.ImageIndex == 2 && c.Idle);

                // on an existing AP the dialog shows its settings and the grid its address and firmware
                c.Select(node);
                BasicSettingInfoForm shown = null;
                string ip = null;
                var gridThreads = new List<Thread>();
                // Records the thread of every visibility change of the grid; each must be this
                // thread, which created the form, not a job's thread.
                c.Get<DataGridView>("dataGridView1").VisibleChanged += (s, e) => { lock (gridThreads) gridThreads.Add(Thread.CurrentThread); };
                c.Answer<BasicSettingInfoForm>(f =>
                {
                    shown = f;
                    ip = f.APIPAddress;
                    // The address is read before Cancel; the form object stays readable after it
                    // closes, which the APType check below relies on.
                    Rig.Ctl<Button>(f, "m_cancelButton").PerformClick();
                });
                c.Click("buttonBasicSetting");
                Assert.Equal(c.Address(0), ip);
                Assert.Equal(AccessPointTypes.LinksysWRT54GL, shown.APType);
                c.WaitFor(() => c.Grid().ContainsKey("Access Point Firmware"));
                Assert.Equal(c.Address(0), c.Grid()["IP Address"]);
                // The firmware text comes from the router model the server plays on that port.
                Assert.Equal("v4.30.7", c.Grid()["Access Point Firmware"]);
                c.WaitFor(() => { lock (gridThreads) return gridThreads.Count >= 2; });   // hidden and shown again
                lock (gridThreads)
                    Assert.All(gridThreads, t => Assert.Same(Thread.CurrentThread, t));
            }
        }

        /// <summary>
        /// A query fills the grid from the AP's state, and each query item of the context menu
        /// writes one log line.
        /// </summary>
        [Fact]
        public void QueryFillsTheGridAndEachQueryItemLogsItsValue()
        {
            using (var c = new Rig("LinksysWRT54GL"))
            {
                // Set on the router before the AP is opened, so the query reads these values
                // rather than the initial ones.
                LinksysRouter r = c.Ap(0);
                r.Ssid = "HallNet";
                r.Channel = 6;
                r.SecurityMode = "wpa2_personal";
                r.Crypto = "aes";
                r.Psk = "hall-key-0042";
                TreeNode node = c.NewAp(c.NewNetwork(), "LinksysWRT54GL", 0, "Hall");
                string at = "Access Point Hall at IP address " + c.Address(0);

                c.Select(node);
                c.Click("buttonQuery");
                c.WaitFor(() => c.Idle && c.Grid().ContainsKey("Frequency in MHz"));
                Dictionary<string, string> grid = c.Grid();
                Assert.Equal(c.Address(0), grid["Device IP Address"]);
                Assert.Equal("WRT54GL", grid["Device Model"]);
                Assert.Equal("HallNet", grid["SSID String"]);
                // The expected texts come from the converters' own tables, so the test follows
                // their wording.
                Assert.Equal(EncryptionTypeStringConverter.EncryptionTypeInString[(int)EncryptionType.AESCCMP], grid["Encryption Type"]);
                Assert.Equal(AuthenticationTypeStringConverter.AuthenticationTypeString[(int)AuthenticationType.WPA2PSK], grid["Authentication Type"]);
                Assert.Equal("True", grid["SSID Broadcasting"]);
                Assert.Equal("6", grid["Channel Number"]);
                // Channel 6 at 2.4 GHz: 2407 + 5 × 6 = 2437 MHz.
                Assert.Equal("2437", grid["Frequency in MHz"]);

                // The Popup handler decides which query items are enabled; no menu is shown here,
                // so it is called directly.
                c.Call("WWcontextMenu_Popup", null, EventArgs.Empty);
                // Each text must match the log exactly: the authentication line has no space after
                // "type of:", and the password shows as eight asterisks.
                var items = new[]
                {
                    new[] { "menuQssid", "SSID of Hall is HallNet" },
                    new[] { "menuQchannel", at + " is using channel 6, frequency 2437MHz" },
                    new[] { "menuQencryption", "SSID at Hall is using encryption type of: " + grid["Encryption Type"] },
                    new[] { "menuQauthentication", "SSID at Hall is using authentication type of:" + grid["Authentication Type"] },
                    new[] { "menuQssidBroadcast", "SSID at Hall is broadcasting SSID" },
                    new[] { "menuQ8021x", "802.1x at Hall is disabled" },
                    new[] { "menuQradioPower", at + " does not support switching on/off radio power" },
                    new[] { "menuQmacfilter", at + " does not have MAC filtering enabled" },
                    new[] { "menuQdeviceAccess", at + " is using username: admin and password: ******** for HTTP access" },
                    new[] { "menuQdeviceSpecifc", at + " is a device with vendor name: Cisco-Linksys, model name: WRT54GL and firmware version: v4.30.7" },
                };
                foreach (string[] item in items)
                {
                    Assert.True(c.Get<MenuItem>(item[0]).Enabled, item[0]);
                    c.Click(item[0]);
                    // Each item runs as a job; its log line can only be checked once no job holds
                    // the node.
                    c.WaitFor(() => c.Idle);
                    Assert.Contains(item[1], c.LogText);
                }
            }
        }

        /// <summary>
        /// Every configure item changes the router's state, and a query afterwards reads the
        /// changes back.
        /// </summary>
        [Fact]
        public void ConfigureChangesReachTheApAndAFollowingQuery()
        {
            using (var c = new Rig("LinksysWRT610N"))
            {
                LinksysRouter r = c.Ap(0);
                TreeNode node = c.NewAp(c.NewNetwork(), "LinksysWRT610N", 0, "Lobby");
                c.Select(node);

                // Answers are queued before the click: ConfigureForm picks the item first, then
                // that item's own dialog takes the value.
                c.Answer<ConfigureForm>(f => c.Pick(f, ConfigItemIds.ssid));
                c.Answer<SSIDInfoForm>(f => Rig.Fill(f, "textBoxSSID", "LobbyNet"));
                c.Click("buttonConfigure");
                c.WaitFor(() => c.Idle);
                Assert.Equal("LobbyNet", r.Ssid);

                // SelectedItem must equal an item's text exactly; channel 11 is 2407 + 5 × 11 =
                // 2462 MHz.
                c.Answer<ChannelFreqInfoForm>(f => Rig.Fill(f, "comboBoxChannels", "Channel 11 (2462 MHz)"));
                c.Click("menuCchannel");
                c.WaitFor(() => c.Idle);
                Assert.Equal(11, r.Channel);

                // The TKIP-enter-AES choice sets WPA2 personal with AES, and its key comes from
                // the second dialog.
                c.Answer<AuthenticationEncryptionTypeInfoForm>(f => Rig.Fill(f, "radioButtonTkipEnterAes", true));
                c.Answer<WpaPskKeyInfoForm>(f => Rig.Fill(f, "textBoxKey", "lobby-key-2024"));
                c.Click("menuCencryption");
                c.WaitFor(() => c.Idle);
                Assert.Equal("wpa2_personal", r.SecurityMode);
                Assert.Equal("aes", r.Crypto);
                Assert.Equal("lobby-key-2024", r.Psk);

                c.Answer<SSIDBroadcastInfoForm>(f => Rig.Fill(f, "radioButtonDisable", true));
                c.Click("menuCssidBroadcast");
                c.WaitFor(() => c.Idle);
                Assert.False(r.Broadcast);

                c.Answer<RadioPowerInfoForm>(f => Rig.Fill(f, "radioButtonPowerOff", true));
                c.Click("menuCradioPower");
                c.WaitFor(() => c.Idle);
                // Radio off shows on this router as network mode "disabled".
                Assert.Equal("disabled", r.NetMode);

                c.Click("buttonQuery");
                c.WaitFor(() => c.Idle && c.Grid().ContainsKey("Radio Powering"));
                Dictionary<string, string> grid = c.Grid();
                Assert.Equal("LobbyNet", grid["SSID String"]);
                Assert.Equal("11", grid["Channel Number"]);
                Assert.Equal(AuthenticationTypeStringConverter.AuthenticationTypeString[(int)AuthenticationType.WPA2PSK], grid["Authentication Type"]);
                Assert.Equal(EncryptionTypeStringConverter.EncryptionTypeInString[(int)EncryptionType.AESCCMP], grid["Encryption Type"]);
                Assert.Equal("False", grid["SSID Broadcasting"]);
                Assert.Equal("Off", grid["Radio Powering"]);

                // open system and radio on, through the Configure button
                c.Answer<ConfigureForm>(f => c.Pick(f, ConfigItemIds.authenc));
                c.Answer<AuthenticationEncryptionTypeInfoForm>(f => Rig.Fill(f, "radioButtonOpen", true));
                c.Click("buttonConfigure");
                c.WaitFor(() => c.Idle);
                Assert.Equal("disabled", r.SecurityMode);
                c.Answer<ConfigureForm>(f => c.Pick(f, ConfigItemIds.radiopower));
                c.Answer<RadioPowerInfoForm>(f => Rig.Fill(f, "radioButtonPowerOn", true));
                c.Click("buttonConfigure");
                c.WaitFor(() => c.Idle);
                Assert.NotEqual("disabled", r.NetMode);
            }
        }

        /// <summary>
        /// Copy and paste between two APs, profiles written to a file and loaded onto one or
        /// several APs, and a cancelled file dialog.
        /// </summary>
        [Fact]
        public void ProfilesAreCreatedCopiedPastedAndLoadedOntoSelectedAps()
        {
            using (var c = new Rig("LinksysWRT54GL", "LinksysWRT54GL"))
            {
                // A gets WPA with TKIP, a key and no broadcast, so each of these can only reach B
                // through the paste.
                LinksysRouter a = c.Ap(0), b = c.Ap(1);
                a.SecurityMode = "wpa_personal";
                a.Crypto = "tkip";
                a.Psk = "alpha-key-123";
                a.Broadcast = false;
                TreeNode net = c.NewNetwork();
                TreeNode nodeA = c.NewAp(net, "LinksysWRT54GL", 0, "A");
                TreeNode nodeB = c.NewAp(net, "LinksysWRT54GL", 1, "B");

                c.Select(nodeA);
                c.Click("menuCopyProfile");
                c.WaitFor(() => c.Idle);
                c.Select(nodeB);
                // The Popup handler is what enables Paste, once a profile has been copied.
                c.Call("WWcontextMenu_Popup", null, EventArgs.Empty);
                Assert.True(c.Get<MenuItem>("menuPasteProfile").Enabled);
                c.Click("menuPasteProfile");
                c.WaitFor(() => c.Idle);
                Assert.False(b.Broadcast);
                Assert.Equal("wpa_personal", b.SecurityMode);
                Assert.Equal("tkip", b.Crypto);
                Assert.Equal("alpha-key-123", b.Psk);
                // WPA-PSK and WPA2-PSK with AES are copied with their key too; B is left on WPA2-PSK with AES and
                // another key, which the guest profile's key below replaces
                foreach (string mode in new[] { "wpa_personal", "wpa2_personal" })
                {
                    a.SecurityMode = mode;
                    a.Crypto = "aes";
                    a.Psk = mode + "-key";
                    c.Select(nodeA);
                    c.Click("menuCopyProfile");
                    c.WaitFor(() => c.Idle);
                    c.Select(nodeB);
                    c.Click("menuPasteProfile");
                    c.WaitFor(() => c.Idle);
                    Assert.Equal((mode, "aes", mode + "-key"), (b.SecurityMode, b.Crypto, b.Psk));
                }

                string file = Path.Combine(c.Dir, "guest.pro");
                // Dialogs take answers by type, so CreateSSIDProfile and the file dialog may be
                // queued in either order; two answers of one type are used in the order given.
                c.Answer<CreateSSIDProfile>(f => Rig.Fill(f, "textBoxSSID", "Guest", "radioButtonBroadcastYes", true, "radioButtonWpa2Psk", true, "textBoxKey", "guest-key-77"));
                c.AnswerFile(file);
                c.Click("menuCreateProfile");
                Assert.True(File.Exists(file));

                // Both nodes are selected, so the load goes to each of them.
                c.SelectAll(nodeA, nodeB);
                c.AnswerFile(file);
                c.Click("menuLoadProfile");
                c.WaitFor(() => c.Idle);
                foreach (LinksysRouter ap in new[] { a, b })
                {
                    Assert.True(ap.Broadcast);
                    Assert.Equal("wpa2_personal", ap.SecurityMode);
                    Assert.Equal("aes", ap.Crypto);
                    Assert.Equal("guest-key-77", ap.Psk);
                }

                c.Answer<CreateSSIDProfile>(f => Rig.Fill(f, "textBoxSSID", "Guest", "radioButtonBroadcastYes", true, "radioButtonWpaPsk", true, "textBoxKey", "wpa-key-4567"));
                c.AnswerFile(file);
                c.Click("menuCreateProfile");
                c.Select(nodeA);
                c.AnswerFile(file);
                c.Click("menuLoadProfile");
                c.WaitFor(() => c.Idle);
                // A WPA-PSK profile is applied with TKIP, although the AP was on AES before.
                Assert.Equal("wpa_personal", a.SecurityMode);
                Assert.Equal("tkip", a.Crypto);
                Assert.Equal("wpa-key-4567", a.Psk);

                // cancelling the file dialog applies no profile, not the one loaded before
                a.Broadcast = false;
                c.AnswerFile(null);
                c.Click("menuLoadProfile");
                c.WaitFor(() => c.Idle);
                Assert.False(a.Broadcast);

                // the WEP key formats make WEP profiles
                foreach (string wep in new[] { "radioButtonWep64Ascii", "radioButtonWepHex" })
                {
                    c.Answer<CreateSSIDProfile>(f => Rig.Fill(f, "textBoxSSID", "Guest", wep, true));
                    c.AnswerFile(file);
                    c.Click("menuCreateProfile");
                    using (FileStream s = File.OpenRead(file))
                        Assert.Equal(EncryptionType.WEP40or128, ((SSIDProfile)new BinaryFormatter().Deserialize(s)).EncType);
                }

                // a file that holds another type is not read as a profile
                string other = Path.Combine(c.Dir, "other.pro");
                using (FileStream s = File.Create(other))
                    new BinaryFormatter().Serialize(s, new APProfile());
                c.AnswerFile(other);
                // The load runs on this thread, so the SerializationException for a file of
                // another type comes out of Click itself.
                Assert.Throws<SerializationException>(() => c.Click("menuLoadProfile"));
            }
        }

        /// <summary>
        /// Loading a settings file into a console that already holds the same APs replaces its tree
        /// and reopens every AP, with no message box.
        /// </summary>
        [Fact]
        public void SettingsLoadedIntoAConsoleThatHoldsApsBringEveryApBack()
        {
            using (var c = new Rig("LinksysWRT54GL", "LinksysWRT54GL", "LinksysWRT54GL"))
            {
                TreeNode net = c.NewNetwork();
                for (int i = 0; i < 3; i++)
                    c.NewAp(net, "LinksysWRT54GL", i, "AP" + i);
                string file = Path.Combine(c.Dir, "settings.xml");
                c.Call("WWSaveNetworkSettings", file);

                c.AnswerFile(file);
                // The console looks for driver DLLs in the current folder, so the load runs from
                // the program's folder.
                c.InBaseDirectory(() => c.Click("menuItemLoadSettings"));

                Assert.Empty(c.Messages);
                // One network after the load, not two: the loaded tree takes the place of the one
                // built above.
                TreeNode[] aps = Assert.Single(c.Root.Nodes.Cast<TreeNode>()).Nodes.Cast<TreeNode>().ToArray();
                Assert.Equal(new[] { "AP0", "AP1", "AP2" }, aps.Select(n => n.Text));
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(c.Address(i), ((CNetworkDevice)aps[i].Tag).IPAddress);
                    Assert.Equal(NetworkDeviceStatus.HttpAccessible, ((CNetworkDevice)aps[i].Tag).Status);
                }
            }
        }

        /// <summary>
        /// Save writes the tree, the client accounts and the WLAN settings to three files; a second
        /// console on the same routers loads them back.
        /// </summary>
        [Fact]
        public void SettingsAreSavedToThreeFilesAndLoadedBack()
        {
            using (var saved = new SavedFiles())
            using (var c = new Rig("LinksysWRT54GL"))
            {
                TreeNode net = c.NewNetwork();
                c.Rename(net, "Office");
                c.NewAp(net, "LinksysWRT54GL", 0, "Hall");
                DataSetClientInfo clients = c.Get<DataSetClientInfo>("dsClients");
                DataSetClientInfo.DTAllowedClientsRow client = clients.DTAllowedClients.NewDTAllowedClientsRow();
                client.MacAddress = "00:1B:63:A1:02:03";
                client.IPAddress = "192.168.1.100";
                client.Username = "ann";
                clients.DTAllowedClients.AddDTAllowedClientsRow(client);
                System.Data.DataRow account = clients.DTUserPassword.NewRow();
                account["Username"] = "ann";
                account["Password"] = "ann-pw";
                clients.DTUserPassword.Rows.Add(account);
                EncDec.DataSetWlanSettings wlan = c.Get<EncDec.DataSetWlanSettings>("dsWlanSettings");
                EncDec.DataSetWlanSettings.DTWlanSettingRow next = wlan.DTWlanSetting.NewDTWlanSettingRow();
                next.SSID = "Next";
                next.Key = "next-key-123";
                next.AuthType = "WPA2PSK";
                next.Cipher = "AES";
                // A time with seconds, so the whole switch time is checked after the round trip.
                next.SwitchTime = new DateTime(2030, 1, 2, 3, 4, 5);
                next.MacAddress = "GG:HH:II:JJ:KK:LL";
                wlan.DTWlanSetting.AddDTWlanSettingRow(next);

                c.Click("menuItemSaveSettings");
                // The save runs on its own thread; each file is waited for until it parses as XML.
                saved.WaitWritten(c);

                // The second console shares the router server; disposing it leaves the server
                // running for the first.
                using (var d = new Rig(c))
                {
                    d.AnswerFile(saved.Cfg);
                    d.InBaseDirectory(() => d.Click("menuItemLoadSettings"));
                    // Only the configuration file goes through the menu; the account and WLAN
                    // files are loaded by the form's own methods.
                    d.Call("LoadAcctFromFile", saved.Acct);
                    d.Call("LoadWlanFromFile", saved.Wlan);

                    TreeNode dnet = Assert.Single(d.Root.Nodes.Cast<TreeNode>());
                    Assert.Equal("Office", dnet.Text);
                    TreeNode dap = Assert.Single(dnet.Nodes.Cast<TreeNode>());
                    Assert.Equal("Hall", dap.Text);
                    var dev = Assert.IsType<WirelessNetworks.LinksysWRT54GL>(dap.Tag);
                    Assert.Equal(c.Address(0), dev.IPAddress);
                    Assert.Equal("admin", dev.UserName);
                    Assert.Equal("admin", dev.PassWord);
                    Assert.Equal(NetworkDeviceStatus.HttpAccessible, dev.Status);
                    Assert.Equal(2, dap.ImageIndex);

                    DataSetClientInfo dclients = d.Get<DataSetClientInfo>("dsClients");
                    var dclient = (DataSetClientInfo.DTAllowedClientsRow)Assert.Single(dclients.DTAllowedClients.Rows.Cast<System.Data.DataRow>());
                    Assert.Equal("00:1B:63:A1:02:03", dclient.MacAddress);
                    Assert.Equal("192.168.1.100", dclient.IPAddress);
                    Assert.Equal("ann", dclient.Username);
                    System.Data.DataRow daccount = Assert.Single(dclients.DTUserPassword.Rows.Cast<System.Data.DataRow>());
                    Assert.Equal("ann-pw", daccount["Password"]);
                    EncDec.DataSetWlanSettings dwlan = d.Get<EncDec.DataSetWlanSettings>("dsWlanSettings");
                    var dnext = (EncDec.DataSetWlanSettings.DTWlanSettingRow)Assert.Single(dwlan.DTWlanSetting.Rows.Cast<System.Data.DataRow>());
                    Assert.Equal("Next", dnext.SSID);
                    Assert.Equal("next-key-123", dnext.Key);
                    Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5), dnext.SwitchTime);
                }
            }
        }

        /// <summary>
        /// A scheduled radio off, and then on, reaches every AP of two different models.
        /// </summary>
        [Fact]
        public void ScheduledRadioOffAndOnSwitchEveryAp()
        {
            using (var c = new Rig("LinksysWRT610N", "LinksysWRT54G2"))
            {
                TreeNode net = c.NewNetwork();
                c.NewAp(net, "LinksysWRT610N", 0, "East");
                c.NewAp(net, "LinksysWRT54G2", 1, "West");

                // The schedule is set to this hour and minute, so the tick, called here directly,
                // finds it due at once.
                DateTime now = Rig.SafeMinute();
                c.Answer<PowerOnOffInfoForm>(f => Rig.Fill(f, "checkBoxScheduleOff", true, "numericUpDownOffHour", now.Hour, "numericUpDownOffMinute", now.Minute));
                c.Click("menuSchedulePower");
                c.Call("wwTimeTick", null, EventArgs.Empty);
                Assert.Equal("disabled", c.Ap(0).NetMode);
                Assert.Equal("disabled", c.Ap(1).NetMode);

                now = Rig.SafeMinute();
                c.Answer<PowerOnOffInfoForm>(f => Rig.Fill(f, "checkBoxScheduleOn", true, "numericUpDownOnHour", now.Hour, "numericUpDownOnMinute", now.Minute));
                c.Click("menuSchedulePower");
                c.Call("wwTimeTick", null, EventArgs.Empty);
                Assert.NotEqual("disabled", c.Ap(0).NetMode);
                Assert.NotEqual("disabled", c.Ap(1).NetMode);
            }
        }

        // Error paths the console checks: an AP that does not answer, an empty SSID, a malformed MAC address, an empty tree.
        [Fact]
        public void ApThatDoesNotAnswerIsReportedAndLeftAlone()
        {
            using (var saved = new SavedFiles())
            using (var c = new Rig())
            {
                c.Ports.Add(Run.FreePort());   // nothing listens there
                TreeNode net = c.NewNetwork();
                // With answers false, NewAp waits for OffLine instead of an HTTP answer.
                TreeNode node = c.NewAp(net, "LinksysWRT54GL", 0, "Dead", false);
                Assert.Equal(NetworkDeviceStatus.OffLine, ((CNetworkDevice)node.Tag).Status);

                c.Select(node);
                c.Click("buttonQuery");
                c.WaitFor(() => c.Idle && c.LogText.Contains("Exception in retrieving information"));
                Assert.False(c.Grid().ContainsKey("SSID String"));
                c.Click("menuQencryption");
                c.WaitFor(() => c.Idle);
                // Each job on the dead AP ends with a log line and frees the node; the grid gets
                // no SSID.
                Assert.Contains("Exception in retrieving information. Encryption State not updated: Device not accessible.", c.LogText);

                // Any channel will do; the job must stop before it reaches the device.
                c.Answer<ChannelFreqInfoForm>(f => { Rig.Ctl<ComboBox>(f, "comboBoxChannels").SelectedIndex = 2; Rig.Ok(f); });
                c.Click("menuCchannel");
                c.WaitFor(() => c.Idle);
                Assert.Contains("Nothing will be performed since the device is not accessible.", c.LogText);

                // saved and loaded again, it shows as not accessible and no job starts on it
                c.Click("menuItemSaveSettings");
                saved.WaitWritten(c);
                c.AnswerFile(saved.Cfg);
                c.InBaseDirectory(() => c.Click("menuItemLoadSettings"));
                TreeNode loaded = c.Root.Nodes[0].Nodes[0];
                Assert.Equal(5, loaded.ImageIndex);
                c.Select(loaded);
                c.Click("menuQssid");
                // The loaded AP is refused before any job starts, so Idle holds at once, without
                // waiting.
                Assert.Contains(c.Messages, m => m.Contains("Can not perform operation, AP Dead is not accessible"));
                Assert.True(c.Idle);
            }
        }

        /// <summary>
        /// Input the console refuses starts no job: an empty SSID, a cancelled key dialog, a MAC
        /// address of three octets.
        /// </summary>
        [Fact]
        public void EmptySsidOrMissingKeyStartsNoJob()
        {
            using (var c = new Rig("LinksysWRT54GL"))
            {
                TreeNode node = c.NewAp(c.NewNetwork(), "LinksysWRT54GL", 0, "Hall");
                c.Select(node);
                c.Answer<ConfigureForm>(f => c.Pick(f, ConfigItemIds.ssid));
                // OK with the SSID box left empty.
                c.Answer<SSIDInfoForm>(f => Rig.Ok(f));
                c.Click("buttonConfigure");
                // Checked at once, without WaitFor: a refused input must not have put the node in
                // the job list at all.
                Assert.True(c.Idle);
                Assert.Contains("Nothing will be performed since specified SSID is empty.", c.LogText);

                c.Answer<AuthenticationEncryptionTypeInfoForm>(f => Rig.Fill(f, "radioButtonTkipPskTkip", true));
                c.Answer<WpaPskKeyInfoForm>(f => Rig.Ctl<Button>(f, "m_cancelButton").PerformClick());
                c.Click("menuCencryption");
                Assert.True(c.Idle);
                Assert.Contains("Nothing will be performed since the psk key is not supplied.", c.LogText);
                // The router keeps its initial SSID and open security.
                Assert.Equal("linksys", c.Ap(0).Ssid);
                Assert.Equal("disabled", c.Ap(0).SecurityMode);

                // a malformed MAC address to add ends its job with a message and frees the AP
                c.Answer<AddMacAddressInfoForm>(f => Rig.Fill(f, "textBoxAddress", "00:1B:63"));
                c.Click("menuCaddMacAddressToList");
                c.WaitFor(() => c.Idle);
                // This check is made inside the job, unlike the two above, so the test waits for
                // the job to end.
                Assert.Contains(c.Messages, m => m.Contains("Not a MAC address: 00:1B:63"));
            }
        }

        /// <summary>
        /// With no networks, save writes no configuration file but still the WLAN file, and
        /// switching radios off now still sets RadiosOff.
        /// </summary>
        [Fact]
        public void EmptyTreeSavesNoNetworkAndSwitchesNoRadio()
        {
            using (var saved = new SavedFiles())
            using (var c = new Rig())
            {
                c.Click("menuItemSaveSettings");
                c.WaitFor(() => File.Exists(saved.Wlan) && c.LogText.Contains("Nothing to be saved!"));
                Assert.False(File.Exists(saved.Cfg));

                c.Answer<PowerOnOffInfoForm>(f => Rig.Fill(f, "radioButtonOffNow", true));
                c.Click("menuSchedulePower");
                Assert.True(c.Get<bool>("RadiosOff"));
            }
        }

        // The three files the console saves beside its program (the test's base directory): kept aside and put
        // back around a test.
        sealed class SavedFiles : IDisposable
        {
            /// <summary>
            /// All three paths lie in the program's base directory, where the console saves, not in
            /// the rig's work folder.
            /// </summary>
            public readonly string Cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaultCfg.xml");
            public readonly string Acct = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaultAcct.xml");
            public readonly string Wlan = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaultWlan.xml");

            public SavedFiles()
            {
                // Files already there are moved aside to .kept, and Dispose puts them back.
                foreach (string f in new[] { Cfg, Acct, Wlan })
                    if (File.Exists(f))
                        File.Move(f, f + ".kept");
            }

            /// <summary>Waits until the save thread has written all three files.</summary>
            public void WaitWritten(Rig c)
            {
                c.WaitFor(() => new[] { Cfg, Acct, Wlan }.All(Readable));
            }

            static bool Readable(string f)
            {
                // A file still being written does not parse, so it counts as written only once it
                // loads as XML.
                try
                {
                    new System.Xml.XmlDocument().Load(f);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public void Dispose()
            {
                foreach (string f in new[] { Cfg, Acct, Wlan })
                {
                    // File.Delete does nothing for an absent file, so a test that saved nothing
                    // still disposes cleanly.
                    File.Delete(f);
                    if (File.Exists(f + ".kept"))
                        File.Move(f + ".kept", f);
                }
            }
        }

        sealed class Rig : IDisposable
        {
            public readonly WWizard Wz;
            public readonly RouterServer Routers;
            public readonly List<int> Ports;
            public readonly List<string> Messages = new List<string>();
            public readonly ConsoleForm Console;
            public readonly string Dir;
            /// <summary>
            /// Shared by every rig: OnIdle acts only for the one on top.
            /// </summary>
            static readonly Stack<Rig> active = new Stack<Rig>();
            readonly List<KeyValuePair<Type, Action<Form>>> answers = new List<KeyValuePair<Type, Action<Form>>>();
            /// <summary>
            /// Each form is handled once, though OnIdle runs many times while it is open.
            /// </summary>
            readonly HashSet<Form> seen = new HashSet<Form>();

            /// <summary>
            /// False for a second console, which must not stop the server the first one still uses.
            /// </summary>
            readonly bool ownsRouters = true;

            /// <summary>A second console on the same router stand-in.</summary>
            public Rig(Rig other) : this(new string[0], other.Routers, other.Ports)
            {
                ownsRouters = false;
            }

            public Rig(params string[] models) : this(models, new RouterServer(), new List<int>())
            {
            }

            Rig(string[] models, RouterServer routers, List<int> ports)
            {
                Routers = routers;
                Ports = ports;
                foreach (string m in models)
                {
                    int port = Run.FreePort();
                    Routers.Add(m, port, null, null);
                    Ports.Add(port);
                }
                // A second console adds no models, so the server the first one started is not
                // started again.
                if (models.Length > 0)
                    Routers.Start();

                active.Push(this);                // an earlier console leaves this one's dialogs alone
                try
                {
                    Console = ConsoleForm.Create();   // begun behind the licence check
                }
                catch (Exception)
                {
                    // Popped so the stack stays in step with the rigs alive.
                    active.Pop();
                    throw;
                }
                Application.Idle += OnIdle;
                Wz = Console.Form;
                Dir = Console.WorkDir;
                try
                {
                    // The licence refusal must have been shown; the steps below run the part of
                    // the start it skipped.
                    Assert.Contains(Console.Dialogs, m => m.Contains("Please reinstall"));
                    IntPtr handle = Tree.Handle;      // the tree raises its selection events once it has a window
                    // the start's loading (WWizardLoad), from a folder without saved files
                    Call("LoadFromFile", Path.Combine(Dir, "defaultCfg.xml"));
                    Call("LoadAcctFromFile", Path.Combine(Dir, "defaultAcct.xml"));
                    Call("LoadWlanFromFile", Path.Combine(Dir, "defaultWlan.xml"));
                }
                catch (Exception)
                {
                    // Dispose also pops this rig and disposes the console.
                    Dispose();
                    throw;
                }
            }

            public void Dispose()
            {
                try
                {
                    // A job left running would act on a disposed form; up to 20 s is given, and
                    // the cleanup below runs even if the wait times out.
                    WaitFor(() => Idle, 20000);
                }
                finally
                {
                    // Unsubscribed before the pop; otherwise a later Idle would call Peek on an
                    // empty stack, which throws.
                    Application.Idle -= OnIdle;
                    active.Pop();
                    Console.Dispose();
                    if (ownsRouters)
                        Routers.Dispose();
                }
            }

            /// <summary>Runs an action with the program's folder as the current one, where the console looks for driver DLLs.</summary>
            public void InBaseDirectory(Action a)
            {
                string dir = Environment.CurrentDirectory;
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // The previous folder comes back even if the action throws.
                try { a(); }
                finally { Environment.CurrentDirectory = dir; }
            }

            /// <summary>Now, past the last seconds of an hour and of midnight's minute, where a schedule's window ends.</summary>
            public static DateTime SafeMinute()
            {
                DateTime now = DateTime.Now;
                // At 10:59:57 it sleeps until 11:00:03, so the hour and minute returned are those
                // the tick will see.
                if (now.Second >= 55 && (now.Minute == 59 || now.Hour == 0 && now.Minute == 0))
                    Thread.Sleep(6000);
                return DateTime.Now;
            }

            /// <summary>Chooses an item in ConfigureForm and presses OK.</summary>
            public void Pick(ConfigureForm f, ConfigItemIds id)
            {
                ListBox list = Ctl<ListBox>(f, "listBoxItems");
                // First throws if the list holds no item with that id.
                list.SelectedItem = list.Items.Cast<ConfigItems>().First(i => i.Id == id);
                Ok(f);
            }

            public string Address(int i)
            {
                return "127.0.0.1:" + Ports[i];
            }

            public LinksysRouter Ap(int i)
            {
                // The cast throws for a port whose model is not a LinksysRouter.
                return (LinksysRouter)Routers[Ports[i]];
            }

            // ---- the form's members

            public T Get<T>(string field)
            {
                return Console.Get<T>(field);
            }

            public object Call(string method, params object[] args)
            {
                return Console.Call(method, args);
            }

            public MWTreeView Tree
            {
                get { return Get<MWTreeView>("treeViewWizard"); }
            }

            public TreeNode Root
            {
                get { return Tree.Nodes[0]; }
            }

            /// <summary>Raises the Click event of a menu item or button of the form, as a user's click does.</summary>
            public void Click(string control)
            {
                object c = Get<object>(control);
                // Menu items have PerformClick; for other controls the protected OnClick is
                // invoked by reflection, which raises Click as a real click does.
                if (c is MenuItem)
                    ((MenuItem)c).PerformClick();
                else
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
            }

            /// <summary>Selects one node as a click on it does.</summary>
            public void Select(TreeNode n)
            {
                // Cleared first, so selecting the node already selected still raises the selection
                // events.
                Tree.SelectedNode = null;
                Tree.SelectedNode = n;
                // The tree keeps its own selection in SelNode; this checks that it followed.
                Assert.Same(n, Tree.SelNode);
            }

            /// <summary>Selects several nodes as Ctrl+clicks do.</summary>
            public void SelectAll(params TreeNode[] nodes)
            {
                var sel = new Hashtable();
                foreach (TreeNode n in nodes)
                    sel[n] = new MWTreeNodeWrapper(n);
                // Set directly and reported to the wizard by hand, since no Ctrl+click happens.
                Tree.SelNodes = sel;
                Wz.SelectedNodesChanged(Tree, sel);
            }

            /// <summary>Renames a node by label edit: double click, type, end the edit.</summary>
            public void Rename(TreeNode n, string text)
            {
                Select(n);
                // The double click starts the label edit; its TextBox is then found among the
                // tree's child controls.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Tree, new object[] { EventArgs.Empty });
                TextBox edit = All(Tree).OfType<TextBox>().First();
                edit.Text = text;
                // false commits the edit rather than cancelling it.
                n.EndEdit(false);
            }

            public TreeNode NewNetwork()
            {
                Select(Root);
                Click("menuItemNewNetwork");
                return Root.LastNode;
            }

            /// <summary>A new AP node under a network, opened through Basic settings with the AP on port i.</summary>
            public TreeNode NewAp(TreeNode net, string model, int i, string name, bool answers = true)
            {
                Select(net);
                Click("menuItemNewWirelessNode");
                TreeNode node = net.LastNode;
                // The name is set directly, not by label edit.
                node.Text = name;
                Select(node);
                Answer<BasicSettingInfoForm>(f => Fill(f, "textBoxIPAddress", Address(i), "textBoxUsername", "admin", "textBoxPassword", "admin", "comboBoxAPType", model));
                Click("buttonBasicSetting");
                // the open runs on its own thread: done once the device info is read (or the ping failed)
                WaitFor(() => node.Tag is CNetworkDevice && node.ImageIndex == 2 && Idle && (answers
                    ? ((CNetworkDevice)node.Tag).Status == NetworkDeviceStatus.HttpAccessible && !((CNetworkDevice)node.Tag).Firmware.StartsWith("Unknown")
                    : ((CNetworkDevice)node.Tag).Status == NetworkDeviceStatus.OffLine));
                return node;
            }

            /// <summary>No job holds a node.</summary>
            public bool Idle
            {
                // Read under a lock on the list itself.
                get { lock (Get<ArrayList>("NodesToBeWorkedOn")) return Get<ArrayList>("NodesToBeWorkedOn").Count == 0; }
            }

            public string LogText
            {
                get
                {
                    // Entries are joined with nothing between them once their trailing newlines
                    // are cut, so a search text may span two entries.
                    Log log = Get<Log>("m_log");
                    lock (log)
                        return string.Concat(Get<ListBox>("listBoxLogs").Items.Cast<object>().Select(o => o.ToString().TrimEnd('\n')));
                }
            }

            /// <summary>The attribute/value rows the grid shows.</summary>
            public Dictionary<string, string> Grid()
            {
                var d = new Dictionary<string, string>();
                var av = Get<AttributeValue>("AVforDisplay");
                lock (av)
                {
                    // Rows are copied under the lock, so a row added meanwhile cannot break the
                    // loop.
                    foreach (AttributeValue.DSAttrValueRow r in av.DSAttrValue.Rows.Cast<System.Data.DataRow>().ToList())
                        d[r.Attribute] = r.Value;
                }
                return d;
            }

            // ---- dialogs

            /// <summary>The next dialog of type T that opens is handed to the action (which closes it).</summary>
            public void Answer<T>(Action<T> a) where T : Form
            {
                // Answers are kept in order: a dialog takes the first whose type it matches and
                // uses it once; a dialog that matches none is closed and noted in Messages.
                answers.Add(new KeyValuePair<Type, Action<Form>>(typeof(T), f => a((T)f)));
            }

            /// <summary>The next file dialog that opens gets this path and its Open/Save button (Cancel if null).</summary>
            public void AnswerFile(string file)
            {
                // Every file dialog's form is keyed as FileDialog, which OnIdle maps it to.
                answers.Add(new KeyValuePair<Type, Action<Form>>(typeof(FileDialog), f => ChooseFile(f, file)));
            }

            public static T Ctl<T>(Control f, string name) where T : Control
            {
                // Single throws unless exactly one control in the whole tree has that name.
                return (T)f.Controls.Find(name, true).Single();
            }

            public static void Ok(Form f)
            {
                Ctl<Button>(f, "m_okButton").PerformClick();
            }

            /// <summary>Sets controls by name (text, check, item, number) and presses OK.</summary>
            public static void Fill(Form f, params object[] nameValue)
            {
                // Arguments come in name/value pairs; the value is a bool for a check or radio
                // button, the item itself for a combo box, any number for a NumericUpDown, and a
                // string otherwise.
                for (int i = 0; i < nameValue.Length; i += 2)
                {
                    Control x = Ctl<Control>(f, (string)nameValue[i]);
                    object v = nameValue[i + 1];
                    if (x is CheckBox) ((CheckBox)x).Checked = (bool)v;
                    else if (x is RadioButton) ((RadioButton)x).Checked = (bool)v;
                    else if (x is ComboBox) ((ComboBox)x).SelectedItem = v;
                    else if (x is NumericUpDown) ((NumericUpDown)x).Value = Convert.ToDecimal(v);
                    else x.Text = (string)v;
                }
                Ok(f);
            }

            /// <summary>Types a path into a file dialog and presses its Open/Save button.</summary>
            public static void ChooseFile(Form f, string file)
            {
                List<Control> all = All(f).ToList();
                // null presses Cancel, which closes the dialog with no file chosen.
                if (file == null)
                {
                    ((Button)all.First(x => x is Button && x.Text == "Cancel")).PerformClick();
                    return;
                }
                // The path goes into the first plain ComboBox whose text holds no "*"; the exact
                // type test skips derived types, and buttons are found by their English captions.
                all.First(x => x.GetType() == typeof(ComboBox) && !x.Text.Contains("*")).Text = file;
                ((Button)all.First(x => x is Button && (x.Text == "Save" || x.Text == "Open"))).PerformClick();
            }

            static IEnumerable<Control> All(Control c)
            {
                foreach (Control x in c.Controls)
                {
                    // Depth first, with each control before its children.
                    yield return x;
                    foreach (Control y in All(x))
                        yield return y;
                }
            }

            public void WaitFor(Func<bool> done, int ms = 30000)
            {
                DateTime end = DateTime.Now.AddMilliseconds(ms);
                while (!done())
                {
                    if (DateTime.Now > end)
                        throw new TimeoutException("Console job did not finish; log: " + LogText + " messages: " + string.Join(" | ", Messages));
                    // Pumps messages and calls OnIdle itself, so dialogs are answered and
                    // cross-thread invokes run while the test polls.
                    Application.DoEvents();
                    OnIdle(null, EventArgs.Empty);
                    Thread.Sleep(20);
                }
            }

            // Runs on this thread from the modal loop of every dialog it opens (and from WaitFor): answers
            // message boxes with Yes (OK), dialogs from the answers given, and closes any other.
            void OnIdle(object sender, EventArgs e)
            {
                // A copy, since answering closes forms and changes OpenForms during the loop.
                foreach (Form f in new ArrayList(Application.OpenForms))
                {
                    // Only the rig on top acts; the wizard, hidden forms and forms already handled
                    // are left alone.
                    if (active.Peek() != this || f == Wz || !f.Visible || seen.Contains(f))
                        continue;
                    seen.Add(f);
                    // The message box form type is not public, so it is matched by name and its
                    // text read from a private field, or from its caption where that field is
                    // absent.
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        lock (Messages)
                            Messages.Add(text != null ? (string)text.GetValue(f) : f.Text);
                        // A box opened on another thread is closed on that thread through
                        // BeginInvoke.
                        if (f.InvokeRequired)
                            f.BeginInvoke((Action)(() => f.DialogResult = DialogResult.Yes));
                        else
                            f.DialogResult = DialogResult.Yes;
                        continue;
                    }
                    // File dialogs show forms whose type names begin with CommonDialog's, so they
                    // all take the answer queued by AnswerFile.
                    Type key = f.GetType().FullName.StartsWith("System.Windows.Forms.CommonDialog") ? typeof(FileDialog) : f.GetType();
                    int i = answers.FindIndex(a => a.Key.IsAssignableFrom(key));
                    if (i < 0)
                    {
                        Messages.Add("unexpected dialog " + f.GetType().Name);
                        f.Close();
                        continue;
                    }
                    Action<Form> act = answers[i].Value;
                    // Removed before it runs: the action may open another dialog, whose modal loop
                    // runs OnIdle again and must not reuse this answer.
                    answers.RemoveAt(i);
                    act(f);
                }
            }
        }
    }
}
