using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EncDec;
using Microsoft.Win32;
using WirelessNetworks;
using WirelessWizard;
using Xunit;
using LinksysRouter = Routers.LinksysRouter;
using DhcpClient = Routers.DhcpClient;
using RouterServer = Routers.RouterServer;

namespace Tests
{
    // The console's jobs with the stations (005, 003 PresetPassPhrase): pass-phrase preset, the scheduled switch,
    // settings pushed to the station service, the access listener on 13763, accounts and clients, the association
    // report, the setting export, and tray/About/licence. Each begins behind the licence check: the console is
    // created under Xvfb, the check refuses, and the constructor's remaining steps run through the form's members.
    // The APs are the router stand-in, the station is waservice.exe, the host is stubs/windows and stubs/wlanapi.
    public class ConsoleStationJobsTests
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        const string StationMac = "02:00:00:00:00:01";
        static string HostState => Environment.GetEnvironmentVariable("WINHOST_STATE") ?? Directory.GetCurrentDirectory();

        static object Get(object o, string field) => o.GetType().GetField(field, All).GetValue(o);
        static void Set(object o, string field, object v) => o.GetType().GetField(field, All).SetValue(o, v);
        static object Call(object o, string method, params object[] args)
        {
            try { return o.GetType().GetMethod(method, All, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(o, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
        static void Click(object o, string handler) => Call(o, handler, o, EventArgs.Empty);

        // ---- the console behind its licence check ----

        // One console with the APs of the router stand-in in its tree, as WWizardLoad leaves it.
        sealed class Console : IDisposable
        {
            public readonly ConsoleForm Form;
            public readonly WWizard W;
            public readonly RouterServer Routers = new RouterServer();
            public readonly LinksysRouter[] Aps;
            readonly string cfg = Path.GetTempFileName();
            readonly bool listening;
            // "caption: text" of each dialog the check of the APs' settings showed at the load
            public readonly System.Collections.Generic.List<string> Said;

            // first: changes the first AP's state before the console loads
            public Console(int aps = 1, bool listen = false, Action<LinksysRouter> first = null)
            {
                Form = ConsoleForm.Create(listening = listen);
                W = Form.Form;
                if (listen)
                {
                    WaitForPort(AccessListener.PORTNUMBER);
                    // arp -a on the host knows the station, which connects from loopback
                    File.WriteAllText(Path.Combine(HostState, "arp.txt"), "127.0.0.1 " + StationMac.Replace(':', '-') + "\n");
                }

                // the saved files WWizardLoad reads: the network with the APs, no accounts, no settings
                var ns = new NetSetting();
                var net = ns.NetSettings.NewNetSettingsRow();
                ns.NetSettings.AddNetSettingsRow(net);
                var sub = ns.SubNet.NewSubNetRow();
                sub.Name = "Office";
                sub.NetSettingsRow = net;
                ns.SubNet.AddSubNetRow(sub);
                Aps = new LinksysRouter[aps];
                for (int i = 0; i < aps; i++)
                {
                    int port = Run.FreePort();
                    Aps[i] = (LinksysRouter)Routers.Add("LinksysWRT54GL", port, null, null);
                    Aps[i].Ssid = "OfficeNet";
                    Aps[i].SecurityMode = "wpa2_personal";
                    Aps[i].Crypto = "aes";
                    Aps[i].Psk = "current-office-key";
                    var ap = ns.AP.NewAPRow();
                    ap.Name = "AP" + (i + 1);
                    ap.Class = "WirelessNetworks.LinksysWRT54GL";
                    ap.IPAdress = "127.0.0.1:" + port;
                    ap.UserName = Aps[i].User;
                    ap.Password = Aps[i].Password;
                    ap.SubNetRow = sub;
                    ns.AP.AddAPRow(ap);
                }
                first?.Invoke(Aps[0]);
                Routers.Start();
                ns.WriteXml(cfg);
                // a first start: no settings saved in the program's folder (where WWAutoSaveSettings writes)
                foreach (string f in new[] { "defaultCfg.xml", "defaultAcct.xml", "defaultWlan.xml" })
                    File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f));
                string cwd = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);  // the drivers' DLL is looked up here
                try { Call(W, "LoadFromFile", cfg); }
                finally { Directory.SetCurrentDirectory(cwd); }
                Call(W, "LoadAcctFromFile", cfg + ".none");
                Call(W, "LoadWlanFromFile", cfg + ".none");
                // and the check of the APs' settings it ends with (its message boxes closed)
                Said = ConsoleForm.CloseDialogsWhile(() => Call(W, "CheckWlanSettings"));
            }

            public DataSetClientInfo Clients => W.dsClients;
            public DataSetWlanSettings Wlan => (DataSetWlanSettings)Get(W, "dsWlanSettings");
            public string Log => string.Join("\n", ((ListBox)Get(W, "listBoxLogs")).Items.Cast<object>());

            public void Dispose()
            {
                Form.Dispose();    // stops the access listener as the form does
                Routers.Dispose();
                File.Delete(cfg);
                if (listening) File.Delete(Path.Combine(HostState, "arp.txt"));
            }
        }

        static void WaitForPort(int port)
        {
            for (int i = 0; i < 150; i++)
            {
                try { using (var c = new TcpClient()) c.Connect(IPAddress.Loopback, port); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("nothing listens on " + port);
        }

        // Runs open, which shows a dialog of type T, and fills the dialog from its own message loop (fill ends with a
        // click on its button); any other dialog is closed. Returns "caption: text" of every dialog shown.
        static System.Collections.Generic.List<string> WhenDialog<T>(Action open, Action<T> fill) where T : Form
        {
            int filled = 0;
            var said = ConsoleForm.CloseDialogsWhile(open, f => { if (f is T) { filled++; fill((T)f); } });
            Assert.True(filled == 1, typeof(T).Name + " not shown; dialogs: " + string.Join("; ", said));
            return said;
        }

        static TC Ctl<TC>(object form, string name) => (TC)Get(form, name);

        // The Tools > Pass-phrase preset dialog filled as a user does: a switch time ten minutes ahead, WPA2-PSK
        // (WPA/WPA2 mixed unless `wpa2`) with AES, periodic update every day (unless not `periodic`) with `keys`
        // settings ahead, a typed key and SSID or generated ones.
        static DateTime Preset(Console c, int keys, string ssid, string key, string header = null, bool wpa2 = true, bool periodic = true)
        {
            DateTime at = DateTime.Now.AddMinutes(10);
            at = at.AddTicks(-(at.Ticks % TimeSpan.TicksPerSecond));
            WhenDialog<PresetPassPhrase>(() => Click(c.W, "WWPassPreset"), d =>
            {
                Ctl<DateTimePicker>(d, "dateTimePicker1").Value = at;
                Ctl<DateTimePicker>(d, "dateTimePicker2").Value = at;
                Ctl<CheckBox>(d, "checkBoxAutoGenerateSSID").Checked = header != null;
                if (header != null) Ctl<TextBox>(d, "textBoxSsidHeader").Text = header;
                Ctl<CheckBox>(d, "checkBoxChangeSSID").Checked = ssid != null;
                if (ssid != null) Ctl<TextBox>(d, "m_ssidTextBox").Text = ssid;
                Ctl<CheckBox>(d, "checkBoxAutoPassPhrase").Checked = key == null;
                if (key != null) Ctl<TextBox>(d, "m_keyTextbox").Text = key;
                Ctl<RadioButton>(d, wpa2 ? "radioButtonWpa2Psk" : "radioButtonWpaWpa2").Checked = true;
                Ctl<RadioButton>(d, "radioButtonAes").Checked = true;
                Ctl<CheckBox>(d, "checkBoxAutoDate").Checked = periodic;
                Ctl<NumericUpDown>(d, "numericUpDownAutoDays").Value = 1;
                Ctl<NumericUpDown>(d, "numericUpDownHours").Value = 0;
                Ctl<NumericUpDown>(d, "numericUpDownMinutes").Value = 0;
                Ctl<NumericUpDown>(d, "numericUpDownFutureKeys").Value = keys;
                Ctl<Button>(d, "m_okButton").PerformClick();
            });
            return at;
        }

        static DataSetClientInfo.DTAllowedClientsRow Allow(Console c, string mac, string ip, bool keyUpdated = false)
        {
            var row = c.Clients.DTAllowedClients.NewDTAllowedClientsRow();
            row.MacAddress = mac;
            row.IPAddress = ip;
            row.Username = "station1";
            row.KeyUpdated = keyUpdated;
            c.Clients.DTAllowedClients.AddDTAllowedClientsRow(row);
            c.Clients.AcceptChanges();
            return row;
        }

        static void Account(Console c, string user, string password)
        {
            var row = (DataSetClientInfo.DTUserPasswordRow)c.Clients.DTUserPassword.NewRow();
            row.Username = user;
            row.Password = password;
            c.Clients.DTUserPassword.Rows.Add(row);
            c.Clients.AcceptChanges();
        }

        // ---- 1. pass-phrase preset ----

        [Fact]
        public void PassPhrasePresetMakesTheCurrentAndFutureSettings()
        {
            using (var c = new Console())
            {
                var client = Allow(c, StationMac, "127.0.0.1", keyUpdated: true);
                DateTime at = Preset(c, 3, "GuestNet", "typed-pass-phrase");

                var cur = (DataSetWlanSettings.DTCurrentSettingsRow)c.Wlan.DTCurrentSettings.Rows[0];
                Assert.Equal((true, false, 24 * 60, 3), (cur.AutoGenKey, cur.AutoGenSSID, cur.UpdateIntervalInMinutes, cur.NumberOfSettings));
                var rows = c.Wlan.DTWlanSetting.Rows.Cast<DataSetWlanSettings.DTWlanSettingRow>().ToArray();
                Assert.Equal(4, rows.Length);
                Assert.Equal(("GuestNet", "typed-pass-phrase", "WPA2PSK", "AES", at), (rows[0].SSID, rows[0].Key, rows[0].AuthType, rows[0].Cipher, rows[0].SwitchTime));
                for (int i = 1; i < 4; i++)
                {
                    Assert.Equal(("GuestNet", "WPA2PSK", "AES", at.AddDays(i), "GG:HH:II:JJ:KK:LL"),
                        (rows[i].SSID, rows[i].AuthType, rows[i].Cipher, rows[i].SwitchTime, rows[i].MacAddress));
                    Assert.Equal(59, rows[i].Key.Length);
                }
                Assert.Equal(4, rows.Select(r => r.Key).Distinct().Count());
                // the settings to push to stations, and every station due for them
                Assert.Contains("<Key>" + rows[3].Key + "</Key>", (string)Get(c.W, "futurePresetString"));
                Assert.False(client.KeyUpdated);
                Assert.True((bool)Get(c.W, "needToDoPresetting"));

                // a later preset without periodic update has no settings ahead: none of the earlier ones stay to push
                Preset(c, 3, "GuestNet", "other-pass-phrase", periodic: false);
                Assert.Equal("", (string)Get(c.W, "futurePresetString"));
            }
        }

        [Fact]
        public void PassPhrasePresetGeneratesUniqueSsidsUnderTheHeaderAndIsRefusedDuringASwitch()
        {
            using (var c = new Console())
            {
                Preset(c, 2, null, null, "Visitors");
                var rows = c.Wlan.DTWlanSetting.Rows.Cast<DataSetWlanSettings.DTWlanSettingRow>().ToArray();
                Assert.Equal(3, rows.Length);
                Assert.All(rows, r => Assert.True(r.SSID.StartsWith("Visitors") && r.SSID.Length == 31 && r.Key.Length == 59));
                Assert.Equal(3, rows.Select(r => r.SSID).Distinct().Count());

                // while an update of the APs runs, the dialog is not even shown and nothing changes
                Set(c.W, "bUpdatingAP", true);
                Click(c.W, "WWPassPreset");
                Assert.Equal(rows.Select(r => r.SSID), c.Wlan.DTWlanSetting.Rows.Cast<DataSetWlanSettings.DTWlanSettingRow>().Select(r => r.SSID));
                Set(c.W, "bUpdatingAP", false);

                // OK refused (no switch time chosen), then the dialog closed with its close box: nothing changes
                var said = WhenDialog<PresetPassPhrase>(() => Click(c.W, "WWPassPreset"), d => Ctl<Button>(d, "m_okButton").PerformClick());
                Assert.Contains(said, s => s.StartsWith("Invalid Time"));
                Assert.Equal(rows.Select(r => r.SSID), c.Wlan.DTWlanSetting.Rows.Cast<DataSetWlanSettings.DTWlanSettingRow>().Select(r => r.SSID));
            }
        }

        // ---- 2. the scheduled switch ----

        // this PC reaches the APs over the wireless interface of the WLAN stand-in, joined to the old network
        static void JoinedToOfficeNet()
        {
            File.WriteAllText(Path.Combine(HostState, "wlan.txt"), "interface\t{5C1E7B3A-2F4D-4E8B-9A61-0D3C8F2B7E14}\t00:1B:2C:3D:4E:5F\tWireless Network Adapter\n"
                + "profile\tOfficeNet\tOfficeNet\tESS\tWPA2PSK\tAES\tcurrent-office-key\n"
                + "connection\tOfficeNet\tOfficeNet\tWPA2PSK\tAES\n");
        }

        [Fact]
        public void AtTheSwitchTimeTheTimerSetsEveryApAndMovesThisPcsWlanProfile()
        {
            JoinedToOfficeNet();
            using (var c = new Console(aps: 2))
            {
                DateTime at = Preset(c, 2, "NextNet", "next-pass-phrase");
                var cur = (DataSetWlanSettings.DTCurrentSettingsRow)c.Wlan.DTCurrentSettings.Rows[0];
                string second = ((DataSetWlanSettings.DTWlanSettingRow)c.Wlan.DTWlanSetting.Rows[1]).Key;
                Set(c.W, "bUsingWirelessConnectionToAP", true);
                Set(c.W, "wirelessInterfaceDesc", "Wireless Network Adapter");
                Set(c.W, "wirelessMACAddress", "00:1B:2C:3D:4E:5F");

                // the switch time has come: one tick starts the update of the APs
                Set(c.W, "passPhraseSwitchTime", DateTime.Now.AddSeconds(5));
                Click(c.W, "wwTimeTick");
                var update = (Thread)Get(c.W, "myApUpdatingThread");
                Assert.True(update.Join(60000));

                foreach (LinksysRouter ap in c.Aps)
                    Assert.Equal(("NextNet", "next-pass-phrase", "wpa2_personal", "aes"), (ap.Ssid, ap.Psk, ap.SecurityMode, ap.Crypto));
                Assert.Equal(("NextNet", "next-pass-phrase", "WPA2PSK", "AES"), (cur.SSID, cur.Key, cur.AuthType, cur.Cipher));
                // the next setting is now the one to switch to, one day on, and the list is filled up again
                Assert.Equal(second, (string)Get(c.W, "passPhraseSwitchKey"));
                Assert.Equal(at.AddDays(1), (DateTime)Get(c.W, "passPhraseSwitchTime"));
                Assert.Equal(2, c.Wlan.DTWlanSetting.Count);
                // this PC's profile moved to the new setting and connected through VistaApi
                string wlan = File.ReadAllText(Path.Combine(HostState, "wlan.txt"));
                Assert.Contains("profile\tNextNet\tNextNet\tESS\tWPA2PSK\tAES\tnext-pass-phrase", wlan);
                Assert.Contains("connection\tNextNet\tNextNet", wlan);

                // the next tick checks the connection: the new SSID with an address
                Click(c.W, "wwTimeTick");
                Assert.True((bool)Get(c.W, "bConfirmedWirelessUpdateSuccessful"));
                Assert.False((bool)Get(c.W, "needVerifyConnectedSSIDAfterSwitch"));
            }
        }

        [Fact]
        public void ASwitchThatAnApReportsAsFailedAdvancesNeitherTheScheduleNorTheClientCounters()
        {
            using (var c = new Console())
            {
                var client = Allow(c, StationMac, "0.0.0.0");
                Preset(c, 2, "NextNet", "next-pass-phrase", wpa2: false);   // WPA/WPA2 mixed: the AP reads back WPA2 alone
                client.ValidFutureKeys = 2;
                DateTime due = DateTime.Now.AddSeconds(5);
                Set(c.W, "passPhraseSwitchTime", due);
                Click(c.W, "wwTimeTick");
                Assert.True(((Thread)Get(c.W, "myApUpdatingThread")).Join(60000));

                Assert.Contains("There is error in updating AP settings", c.Log);
                Assert.Equal((due, 2), ((DateTime)Get(c.W, "passPhraseSwitchTime"), client.ValidFutureKeys));
            }
        }

        [Fact]
        public void TheApThisPcIsJoinedToComesLastAndIsNotSwitchedWhenItsModelSetsSsidAndKeyApart()
        {
            JoinedToOfficeNet();
            using (var c = new Console())
            {
                Preset(c, 2, "NextNet", "next-pass-phrase");
                Set(c.W, "bHavePerformedUpdating", true);   // as an earlier switch leaves it
                // the AP lists this PC's wireless adapter among its clients
                c.Aps[0].Leases.Add(new DhcpClient("console", "127.0.0.1", "00:1B:2C:3D:4E:5F", "1 day 00:00:00", true));
                Set(c.W, "bUsingWirelessConnectionToAP", true);
                Set(c.W, "wirelessInterfaceDesc", "Wireless Network Adapter");
                Set(c.W, "wirelessMACAddress", "00:1B:2C:3D:4E:5F");
                Set(c.W, "passPhraseSwitchTime", DateTime.Now.AddSeconds(5));
                Click(c.W, "wwTimeTick");
                Assert.True(((Thread)Get(c.W, "myApUpdatingThread")).Join(60000));

                Assert.Equal(("OfficeNet", "current-office-key"), (c.Aps[0].Ssid, c.Aps[0].Psk));
                Assert.Contains("The AP requires setting SSID and encryption settings separately", c.Log);
                // so the stored setting and this PC's profile stay on the AP's, and the switch counts as failed
                var cur = (DataSetWlanSettings.DTCurrentSettingsRow)c.Wlan.DTCurrentSettings.Rows[0];
                Assert.Equal(("OfficeNet", "current-office-key"), (cur.SSID, cur.Key));
                Assert.DoesNotContain("NextNet", File.ReadAllText(Path.Combine(HostState, "wlan.txt")));
                Assert.Contains("Not able to update APs with new settings", c.Log);
            }
        }

        // The check of the saved setting against the APs that ends the start's loading (CheckWlanSettings).
        [Fact]
        public void AfterARestartTheSwitchIsDueAtTheTimeOfTheSavedNextSetting()
        {
            using (var c = new Console())
            {
                DateTime at = Preset(c, 2, "NextNet", "next-pass-phrase");
                Set(c.W, "passPhraseSwitchTime", DateTime.MinValue);   // as a new start leaves it
                ConsoleForm.CloseDialogsWhile(() => Call(c.W, "CheckWlanSettings"));
                Assert.Equal((at, at.AddDays(1)), ((DateTime)Get(c.W, "passPhraseSwitchTime"), (DateTime)Get(c.W, "passPhraseSwitchTimeFuture")));
            }
        }

        [Fact]
        public void AnApWithoutAKeyToReadIsReportedAndTheNextApIsStillChecked()
        {
            // the first AP has no WPA key to read, the second has
            using (var c = new Console(aps: 2, first: ap => ap.SecurityMode = "disabled"))
            {
                // the APs' settings differ, so the check brings them to one setting
                Assert.True(((Thread)Get(c.W, "myApUpdatingThread")).Join(60000));
                Assert.Contains(c.Said, m => m.Contains("not able to read the WPA PSK encryption key on AP1"));
                Assert.DoesNotContain(c.Said, m => m.Contains("Encountered problem") || m.Contains("Did not find any AP"));
            }
        }

        // ---- 3. future settings sent to the stations ----

        // waservice.exe as the station, with the registry values its installer leaves
        sealed class Station : IDisposable
        {
            const string RegPath = @"SYSTEM\CurrentControlSet\Services\WAService";
            public const string Key = "station-key-1";
            readonly Process p;
            // the service record the service host makes for a service started without being installed
            readonly string record = Path.Combine(HostState, "services", "waservice.txt");
            readonly bool installed;

            public Station()
            {
                WAServiceTests.FreshStation();   // the station as its installer leaves it, with this key
                var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Run.Root, "004_WAService", "bin", "Debug", "net48", "waservice.exe") + "\"")
                { UseShellExecute = false };
                installed = File.Exists(record);
                p = Process.Start(psi);
                WaitForPort(WWizard.SETTINGLISTENERPORTNUMBER);
            }

            public string Stored(string value, string iv)
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath))
                {
                    string v = (string)k.GetValue(value);
                    return string.IsNullOrEmpty(v) ? v : WAServiceTests.Dec(v, Key, iv);
                }
            }

            public void Dispose()
            {
                // the service host stops the service on SIGTERM
                try { using (var kill = Process.Start("kill", "-TERM " + p.Id)) kill.WaitForExit(); }
                catch (System.ComponentModel.Win32Exception) { }
                if (!p.WaitForExit(15000)) p.Kill();
                p.Dispose();
                if (!installed) File.Delete(record);
            }
        }

        // the station on the AP, which reports its MAC in upper case; the client row holds it in lower case
        const string StationOnApMac = "02:00:00:00:00:0A";
        static DataSetClientInfo.DTAllowedClientsRow StationOnAp(Console c)
        {
            c.Aps[0].Leases.Add(new DhcpClient("station1", "127.0.0.1", StationOnApMac, "1 day 00:00:00", true));
            var row = Allow(c, StationOnApMac.ToLowerInvariant(), "0.0.0.0");
            Preset(c, 2, "GuestNet", "typed-pass-phrase");
            return row;
        }

        [Fact]
        public void TheTimerSendsTheFutureSettingsToAnAllowedAssociatedStation()
        {
            using (var c = new Console())
            using (var station = new Station())
            {
                var row = StationOnAp(c);
                Click(c.W, "wwTimeTick");
                Assert.True(((Thread)Get(c.W, "presetThread")).Join(60000));

                Assert.True(row.KeyUpdated, c.Log);
                Assert.Equal((2, "AP1", "127.0.0.1"), (row.ValidFutureKeys, row.AssociatedAP, row.IPAddress));
                // the station stored them: the first setting to switch to, and the whole list
                Assert.Equal("GuestNet", station.Stored("key9", "PLACEHOLDER_IV_2"));
                Assert.Equal("typed-pass-phrase", station.Stored("key6", "PLACEHOLDER_IV_1"));
                Assert.Contains("<MacAddress>" + StationOnApMac + "</MacAddress>", station.Stored("key17", "PLACEHOLDER_IV_2"));
            }
        }

        [Fact]
        public void AStationThatDoesNotAnswerStaysDue()
        {
            using (var c = new Console())
            {
                var row = StationOnAp(c);
                Click(c.W, "wwTimeTick");
                Assert.True(((Thread)Get(c.W, "presetThread")).Join(60000));

                Assert.False(row.KeyUpdated);
                Assert.Contains("There is problem in key pre-setting, the setting can not reach client", c.Log);
            }
        }

        // ---- 4. the access listener on 13763 ----

        static string Ask(string request)
        {
            using (var t = new TcpClient())
            {
                t.Connect(IPAddress.Loopback, AccessListener.PORTNUMBER);
                var s = t.GetStream();
                byte[] b = Encoding.UTF8.GetBytes(request);
                s.Write(b, 0, b.Length);
                s.ReadTimeout = 20000;
                var sb = new StringBuilder();
                var buf = new byte[1024];
                int n;
                while ((n = s.Read(buf, 0, buf.Length)) > 0) sb.Append(Encoding.UTF8.GetString(buf, 0, n));
                return sb.ToString();
            }
        }

        [Fact]
        public void TheAccessListenerAnswersTimeAndSettingRequestsOfValidAccounts()
        {
            using (var c = new Console(listen: true))
            {
                Account(c, "station1", "secret-1");
                var known = Allow(c, StationMac, "0.0.0.0");
                Set(c.W, "autoUpdateNumberOfFutureKeys", 4);

                // the time, and the number of settings granted ahead; arp gives the station's address to its row
                string time = Ask("What time is it?<USER>station1</USER><PASSWORD>secret-1</PASSWORD>");
                Assert.EndsWith("<NUMBEROFGRANTS>4</NUMBEROFGRANTS>", time);
                Assert.True(Math.Abs((DateTime.Parse(time.Substring(0, time.IndexOf('<'))) - DateTime.Now).TotalSeconds) < 30);
                Assert.Equal("127.0.0.1", known.IPAddress);

                // the station asks for the setting in force: SUCCESS, then the current profile read from the AP
                Assert.Equal("SUCCESS<SSID>OfficeNet</SSID><AUTHTYPE>WPA2PSK</AUTHTYPE><CIPHER>AES</CIPHER><KEY>current-office-key</KEY>",
                    Ask("<USER>station1</USER><PASSWORD>secret-1</PASSWORD><MACADDRESS>02:00:00:00:00:02</MACADDRESS>"));
                var added = c.Clients.DTAllowedClients.Cast<DataSetClientInfo.DTAllowedClientsRow>().Single(r => r.MacAddress == "02:00:00:00:00:02");
                Assert.Equal(("127.0.0.1", "station1", false), (added.IPAddress, added.Username, added.KeyUpdated));
            }
        }

        [Fact]
        public void TheAccessListenerRefusesWrongPasswordsAndSkipsMalformedRequests()
        {
            using (var c = new Console(aps: 0, listen: true))
            {
                Account(c, "station1", "secret-1");
                var known = Allow(c, StationMac, "0.0.0.0", keyUpdated: true);

                Assert.Equal("FAILED", Ask("<USER>station1</USER><PASSWORD>wrong</PASSWORD><MACADDRESS>02:00:00:00:00:02</MACADDRESS>"));
                Assert.Equal("", Ask("What time is it?<USER>station1</USER><PASSWORD>wrong</PASSWORD>"));
                Assert.Equal("", Ask("Setting update requesting<USER>nobody</USER><PASSWORD>secret-1</PASSWORD>"));
                Assert.Equal("", Ask("<USER>station1</USER><MACADDRESS>02:00:00:00:00:02</MACADDRESS>"));
                Assert.Equal("", Ask("What time is it?<USER>station1"));
                Assert.Equal("", Ask("GET / HTTP/1.0\r\n\r\n"));
                Assert.Equal(1, c.Clients.DTAllowedClients.Count);
                Assert.Equal(("0.0.0.0", true), (known.IPAddress, known.KeyUpdated));
                Assert.Contains("rejected since there is no match", c.Log);
                Assert.Contains("Received incorrect request of user/password string", c.Log);
                // the listener still serves; with no AP there is no profile to send: the connection is closed, the error logged
                Assert.Equal("SUCCESS", Ask("<USER>station1</USER><PASSWORD>secret-1</PASSWORD><MACADDRESS>02:00:00:00:00:02</MACADDRESS>"));
                Assert.Contains("Error in processing the request", c.Log);
            }
        }

        // ---- 5. accounts and client status ----

        [Fact]
        public void TheAccountsDialogAddsAndRemovesUsersAndClientStatusEditsTheAllowedClients()
        {
            using (var c = new Console())
            {
                Account(c, "old-user", "old-pass");
                WhenDialog<AccountManage>(() => Click(c.W, "AccountsManage"), d =>
                {
                    // the grid shows the account; the old one deleted, a new one added to the grid's list
                    var grid = Ctl<DataGridView>(d, "dataGridViewAccounts");
                    Assert.Equal("old-user", grid.Rows[0].Cells["Username"].Value);
                    grid.CurrentCell = grid.Rows[0].Cells["Username"];
                    var cm = (CurrencyManager)d.BindingContext[Get(d, "m_table")];
                    cm.AddNew();
                    var added = (System.Data.DataRowView)cm.Current;
                    added["Username"] = "station1";
                    added["Password"] = "secret-1";
                    cm.EndCurrentEdit();
                    ((System.Data.DataView)cm.List)[0].Delete();
                    Ctl<Button>(d, "m_okButton").PerformClick();
                });
                Assert.Equal(new[] { ("station1", "secret-1") },
                    c.Clients.DTUserPassword.Cast<DataSetClientInfo.DTUserPasswordRow>().Select(r => (r.Username, r.Password)));

                var row = Allow(c, StationMac, "0.0.0.0", keyUpdated: true);
                WhenDialog<ClientManage>(() => Click(c.W, "WWClientStatus"), d =>
                {
                    var grid = Ctl<DataGridView>(d, "dataGridViewClients");
                    Assert.Equal(StationMac, grid.Rows[0].Cells["MacAddress"].Value);
                    var cm = (CurrencyManager)d.BindingContext[Get(d, "m_table")];
                    ((System.Data.DataRowView)cm.Current)["FutureSettingLimit"] = 2;
                    Ctl<Button>(d, "m_okButton").PerformClick();
                });
                Assert.Equal(2, row.FutureSettingLimit);
            }
        }

        // ---- 6. the association report ----

        [Fact]
        public void TheAssociationReportListsTheClientsOfTheApsInTheGrid()
        {
            using (var c = new Console())
            {
                c.Aps[0].Leases.Add(new DhcpClient("station1", "127.0.0.1", StationMac, "1 day 00:00:00", true));
                // run from the window (its handle made) as its menu item runs it, on a thread of its own: the grid is hidden
                // and shown on the form's thread
                Assert.NotEqual(IntPtr.Zero, c.W.Handle);
                var gridThreads = new System.Collections.Generic.List<Thread>();
                Ctl<DataGridView>(c.W, "dataGridView1").VisibleChanged += (s, e) => { lock (gridThreads) gridThreads.Add(Thread.CurrentThread); };
                Click(c.W, "WWAssociationReport");
                for (DateTime end = DateTime.Now.AddSeconds(30); gridThreads.Count < 2 && DateTime.Now < end; Thread.Sleep(20))
                    Application.DoEvents();
                Assert.Equal(new[] { Thread.CurrentThread, Thread.CurrentThread }, gridThreads);

                var table = ((DataSetAssociationInformation)Get(c.W, "dsAssoc")).DataTableAssocation;
                var rows = table.Rows.Cast<DataSetAssociationInformation.DataTableAssocationRow>().Select(r => (r.SSID, r.IPAddress, r.MacAddress)).ToArray();
                Assert.Contains(("OfficeNet", "127.0.0.1", StationMac), rows);
                Assert.Equal(c.Aps[0].Leases.Count, rows.Length);
                Assert.Same(table, Ctl<DataGridView>(c.W, "dataGridView1").DataSource);
                Assert.Equal("Associated clients information", Ctl<Label>(c.W, "labelDataGrid").Text);
            }
        }

        // ---- 7. export of the WLAN setting ----

        [Fact]
        public void TheSettingIsExportedInClearForAllUsersAndEncryptedForOne()
        {
            using (var c = new Console())
            {
                Account(c, "station1", "secret-1");
                string file = Path.GetTempFileName();
                try
                {
                    string profile = "<SSID>OfficeNet</SSID><AUTHTYPE>WPA2PSK</AUTHTYPE><CIPHER>AES</CIPHER><KEY>current-office-key</KEY>";
                    WhenDialog<ExportWlanSetting>(() => Click(c.W, "WWExportSettings"), d =>
                    {
                        Ctl<TextBox>(d, "textBoxFileName").Text = file;
                        Ctl<RadioButton>(d, "radioButtonAllUsers").Checked = true;
                        Ctl<Button>(d, "m_okButton").PerformClick();
                    });
                    Assert.Equal(profile, File.ReadAllText(file));

                    WhenDialog<ExportWlanSetting>(() => Click(c.W, "WWExportSettings"), d =>
                    {
                        Ctl<TextBox>(d, "textBoxFileName").Text = file;
                        Ctl<RadioButton>(d, "radioButtonOneUser").Checked = true;
                        Ctl<ComboBox>(d, "comboBoxUsers").SelectedIndex = 0;
                        Ctl<Button>(d, "m_okButton").PerformClick();
                    });
                    string encrypted = File.ReadAllText(file);
                    Assert.NotEqual(profile, encrypted);
                    Assert.Equal(profile, EncDec.EncDec.Decrypt(encrypted, "secret-1", "SALT_PLACEHOLDER", "SHA1", 1, "1234567890abcdef", 256));
                }
                finally { File.Delete(file); }
            }
        }

        // ---- 8. tray icon, minimise, About, licence ----

        // Xvfb runs no window manager: what one does is done here through Xlib. Asked to minimise a window, it marks
        // the window hidden in its _NET_WM_STATE (read back by Mono as FormWindowState.Minimized); once the window
        // is withdrawn (Hide), it removes that property.
        [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr d, string name, bool onlyIfExists);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern int XChangeProperty(IntPtr d, IntPtr w, IntPtr property, IntPtr type, int format, int mode, IntPtr[] data, int n);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern int XDeleteProperty(IntPtr d, IntPtr w, IntPtr property);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr d);

        static void WindowManager(Form f, bool minimised)
        {
            Type hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
            object h = hwnd.GetMethod("ObjectFromHandle", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, new object[] { f.Handle });
            IntPtr window = (IntPtr)hwnd.GetField("whole_window", All).GetValue(h);
            IntPtr d = XOpenDisplay(IntPtr.Zero);
            IntPtr state = XInternAtom(d, "_NET_WM_STATE", false);
            if (minimised)
                XChangeProperty(d, window, state, (IntPtr)4 /* ATOM */, 32, 0, new[] { XInternAtom(d, "_NET_WM_STATE_HIDDEN", false) }, 1);
            else
                XDeleteProperty(d, window, state);
            XCloseDisplay(d);
        }

        [Fact]
        public void HelpShowsAboutAndOpensTheVendorPageAndMinimisingHidesToTheTray()
        {
            using (var c = new Console())
            {
                var about = ConsoleForm.CloseDialogsWhile(() => Ctl<MenuItem>(c.W, "menuAboutHelp").PerformClick());
                Assert.StartsWith("About Wi-Fi Access Manager: Wi-Fi Access Manager is an application", Assert.Single(about));

                // the host's browser (stubs/windows) notes the page it was asked to open
                string opened = Path.Combine(HostState, "browser.txt");
                File.Delete(opened);
                Ctl<MenuItem>(c.W, "menuItem5").PerformClick();
                for (int i = 0; i < 100 && !File.Exists(opened); i++) Thread.Sleep(100);
                Assert.Equal("http://www.vendor.example", File.ReadAllText(opened).Trim());

                // shown (it loads as at start-up; the dialogs of the load closed), then minimised: WW_resize hides the
                // window, the tray icon stays, and its menu's Open brings the window back
                var icon = Ctl<NotifyIcon>(c.W, "notifyIcon1");
                Assert.True(icon.Visible);
                Assert.Equal(new[] { "Open Wi-Fi Access Manager", "Exit Wi-Fi Access Manager" }, icon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
                Action<Action> closingOthers = a =>
                {
                    EventHandler idle = (o, e) =>
                    {
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                            if (f != c.W && f.Visible) f.Close();
                    };
                    Application.Idle += idle;
                    try { a(); }
                    finally { Application.Idle -= idle; }
                };
                closingOthers(() => c.W.Show());
                Assert.True(c.W.Visible);
                c.W.WindowState = FormWindowState.Minimized;
                WindowManager(c.W, true);
                for (int i = 0; i < 100 && c.W.Visible; i++) { Application.DoEvents(); Thread.Sleep(20); }
                Assert.False(c.W.Visible);
                WindowManager(c.W, false);
                Application.DoEvents();
                closingOthers(() => Ctl<ToolStripMenuItem>(c.W, "openWiFiAccessManagerToolStripMenuItem").PerformClick());
                Assert.True(c.W.Visible);
                Assert.Equal(FormWindowState.Normal, c.W.WindowState);
            }
        }
    }
}
