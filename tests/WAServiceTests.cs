using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EncDec;
using Microsoft.Win32;
using System.ServiceProcess;
using Xunit;

namespace Tests
{
    // The station service (004): the setting listener on 13764, the time sync with the console on 13763,
    // the key switch onto the WLAN stand-in, and the paths the code checks.
    public class WAServiceTests : IClassFixture<WAServiceTests.Listener>
    {
        const string RegPath = @"SYSTEM\CurrentControlSet\Services\WAService";
        const string Key = "station-key-1";

        // the registry literals the service (and now its installer and listener) use
        internal static string Enc(string s, string pass, string iv) => EncDec.EncDec.Encrypt(s, pass, "PLACEHOLDER_SALT", "SHA1", 1, iv, 256);
        internal static string Dec(string s, string pass, string iv) => EncDec.EncDec.Decrypt(s, pass, "PLACEHOLDER_SALT", "SHA1", 1, iv, 256);

        static readonly Type Svc = typeof(WAService.WAService);
        static object Field(string name) => Svc.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        static void SetField(string name, object v) => Svc.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, v);
        static void Call(string name) => Svc.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        static void Tick() => Svc.GetMethod("OnNextCheck", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null });

        // a station as the installer leaves it: Password, UserName, ARQ and the empty setting values
        internal static void FreshStation()
        {
            Registry.LocalMachine.DeleteSubKeyTree(RegPath, false);
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(RegPath))
            {
                k.SetValue("Password", Enc(Key, "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_IV_1"));
                k.SetValue("UserName", Enc("station1", "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_IV_1"));
                k.SetValue("ARQ", 0, RegistryValueKind.DWord);
                foreach (string v in new[] { "key3", "key6", "key11", "MacAddress", "key17" })
                    k.SetValue(v, "");
            }
        }

        // the settings as the console writes them (WWizard.5.cs), the station's MAC put in
        internal static string ConsoleSettings(int rows, DateTime first)
        {
            var ds = new DataSetWlanSettings();
            var cur = ds.DTCurrentSettings.NewDTCurrentSettingsRow();
            ds.DTCurrentSettings.AddDTCurrentSettingsRow(cur);
            for (int i = 0; i < rows; i++)
            {
                var r = ds.DTWlanSetting.NewDTWlanSettingRow();
                r.SSID = "TemporaryNet" + i; r.Key = "psk-of-net-" + i; r.SwitchTime = first.AddMinutes(10 * i);
                r.AuthType = "WPA2PSK"; r.Cipher = "AES"; r.MacAddress = "GG:HH:II:JJ:KK:LL";
                ds.DTWlanSetting.AddDTWlanSettingRow(r);
            }
            ds.AcceptChanges();
            var w = new StringWriter();
            ds.WriteXml(w);
            return w.ToString().Replace("<MacAddress>GG:HH:II:JJ:KK:LL</MacAddress>", "<MacAddress>02:00:00:00:00:01</MacAddress>");
        }

        // sends as the console's SendFutureSettingToSta does and returns all the station answered before it closed
        static string Send(string text)
        {
            using (var c = new TcpClient())
            {
                c.Connect(IPAddress.Loopback, 13764);
                var st = c.GetStream();
                byte[] b = Encoding.UTF8.GetBytes(text);
                st.Write(b, 0, b.Length);
                st.ReadTimeout = 15000;
                var sb = new StringBuilder();
                var buf = new byte[512];
                int n;
                while ((n = st.Read(buf, 0, buf.Length)) > 0) sb.Append(Encoding.UTF8.GetString(buf, 0, n));
                return sb.ToString();
            }
        }

        [Fact]
        public void ListenerStoresAReceivedSettingEncryptedAndTheConsoleAddress()
        {
            SetField("bTimeSyncSuccessful", false);
            FreshStation();
            string xml = ConsoleSettings(2, new DateTime(2031, 1, 2, 3, 4, 5));

            // a client ahead of the console that connects and sends nothing holds the listener only until its receive timeout
            using (var silent = new TcpClient())
            {
                silent.Connect(IPAddress.Loopback, 13764);
                Assert.Equal("SUCCESS", Send("<BeginWlanSettingStrings>" + xml + "<EndWlanSettingStrings>"));
            }

            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath))
            {
                Assert.Equal("psk-of-net-0", Dec((string)k.GetValue("key6"), Key, "PLACEHOLDER_IV_1"));
                Assert.Equal("TemporaryNet0", Dec((string)k.GetValue("key9"), Key, "PLACEHOLDER_IV_2"));
                Assert.Equal(new DateTime(2031, 1, 2, 3, 4, 5), DateTime.Parse(Dec((string)k.GetValue("key11"), Key, "PLACEHOLDER_IV_2")));
                Assert.Equal(xml, Dec((string)k.GetValue("key17"), Key, "PLACEHOLDER_IV_2"));
                Assert.Equal(("02:00:00:00:00:01", "WPA2PSK", "AES"), ((string)k.GetValue("MacAddress"), (string)k.GetValue("Authentication"), (string)k.GetValue("Cipher")));
                // the console's address, read back by the time sync
                Assert.Equal("127.0.0.1", Dec((string)k.GetValue("key19"), "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_IV_1"));
            }
        }

        [Theory]
        [InlineData("<BeginWlanSettingStrings><DataSetWlanSettings><DTWlanSetting><SSID>x</DTWlanSetting><EndWlanSettingStrings>", "FAILED")]
        [InlineData("<BeginWlanSettingStrings><DataSetWlanSettings /><EndWlanSettingStrings>", "")]
        [InlineData("<EndWlanSettingStrings>", "FAILED")]
        public void ListenerRefusesWhatItCannotStore(string message, string reply)
        {
            FreshStation();

            Assert.Equal(reply, Send(message));

            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath))
                Assert.True(k.GetValue("key9") == null && k.GetValue("key19") == null);
        }

        static void ConsoleAt(string ip)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath, true))
                k.SetValue("key19", Enc(ip, "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_IV_1"));
        }

        // the console's own access listener (TCP 13763) with an account for this station
        static ConsoleForm ConsoleWithAccount(string user, string pass, int grants)
        {
            ConsoleForm c = ConsoleForm.Create(startListener: true);
            var clients = new WirelessNetworks.DataSetClientInfo();
            clients.DTUserPassword.Rows.Add(user, pass);
            c.Set("dsClients", clients);
            c.Set("autoUpdateNumberOfFutureKeys", grants);
            for (int i = 0; i < 50; i++)
            {
                try { using (var t = new TcpClient()) t.Connect(IPAddress.Loopback, 13763); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            return c;
        }

        // the console ends its request (the peer check and the log line after the reply) before it is closed
        static void ConsoleDone()
        {
            FieldInfo open = typeof(WirelessWizard.ProcessAccessRequest).GetField("connections", BindingFlags.NonPublic | BindingFlags.Static);
            for (int i = 0; i < 100 && (int)open.GetValue(null) > 0; i++) Thread.Sleep(100);
        }

        [Fact]
        public void TimeSyncFailsWhenTheConsoleRefusesTheUser()
        {
            FreshStation();
            ConsoleAt("127.0.0.1");
            SetField("bTimeSyncSuccessful", true);
            using (ConsoleWithAccount("other-station", Key, 4))
            {
                Call("DoTimeSync");
                ConsoleDone();
            }
            Assert.False((bool)Field("bTimeSyncSuccessful"));
        }

        [Fact]
        public void TimeSyncTakesTheConsolesTimeAndAsksForAnUpdateWhenItHoldsFewerSettingsThanGranted()
        {
            FreshStation();
            ConsoleAt("127.0.0.1");
            SetField("diffMineSubtractServers", TimeSpan.FromHours(5));
            // arp -a on the console's host knows the station, which connects from loopback
            string arp = Path.Combine(Environment.GetEnvironmentVariable("WINHOST_STATE"), "arp.txt");
            File.WriteAllText(arp, "127.0.0.1 02-00-00-00-00-07\n");
            try
            {
                using (ConsoleForm c = ConsoleWithAccount("station1", Key, 3))
                {
                    var clients = c.Get<WirelessNetworks.DataSetClientInfo>("dsClients");
                    var row = clients.DTAllowedClients.NewDTAllowedClientsRow();
                    row.MacAddress = "02:00:00:00:00:07";
                    row.IPAddress = "127.0.0.1";
                    row.Username = "station1";
                    row.KeyUpdated = true;
                    clients.DTAllowedClients.AddDTAllowedClientsRow(row);

                    Call("DoTimeSync");
                    for (int i = 0; i < 100 && row.KeyUpdated; i++) Thread.Sleep(100);
                    ConsoleDone();
                    Assert.True((bool)Field("bTimeSyncSuccessful"));
                    Assert.Equal(3, (int)Field("numberOfGrantedSettings"));
                    Assert.InRange(((TimeSpan)Field("diffMineSubtractServers")).TotalSeconds, -5, 5);
                    Assert.False(row.KeyUpdated);
                }
            }
            finally
            {
                File.Delete(arp);
            }
        }

        // a check that fails (a station without its Password) ends in the timer callback: thrown on the timer's
        // thread it would end the service's process
        [Fact]
        public void TimerCallbackEndsAFailedCheck()
        {
            FreshStation();
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath, true))
                k.DeleteValue("Password");
            SetField("bServiceStarted", false);
            SetField("bTimeSyncSuccessful", true);
            SetField("lastTimeSync", DateTime.Now);
            SetField("lastCheckAssociationMatch", DateTime.Now);
            Tick();
        }

        // a tick while the last check still waits for the console's time (a console that takes the request and does not
        // answer) does not start a second check beside it
        [Fact]
        public void TimerTickSkipsWhileTheLastCheckRuns()
        {
            FreshStation();
            ConsoleAt("127.0.0.1");
            SetField("bServiceStarted", false);
            SetField("bTimeSyncSuccessful", false);
            SetField("lastTimeSync", DateTime.MinValue);
            var console = new TcpListener(IPAddress.Loopback, 13763);
            console.Start();
            Task first = Task.Run(() => Tick());
            try
            {
                using (console.AcceptTcpClient())
                {
                    Assert.True(Task.Run(() => Tick()).Wait(1000));
                    Assert.False(console.Pending());
                    // the console does not answer: the check gives up at its read timeout
                    Assert.True(first.Wait(15000));
                }
            }
            finally
            {
                console.Stop();
                first.Wait(10000);
            }
        }

        // a station without the time sync request value (ARQ) has no request pending
        [Fact]
        public void TimeSyncRequestCheckTakesAMissingARQAsNone()
        {
            FreshStation();
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath, true))
                k.DeleteValue("ARQ");
            Call("CheckARQ");
        }

        // the service's setting listener, started as OnStart starts it, on its own thread for the whole class
        public sealed class Listener : IDisposable
        {
            readonly WAService.SettingListener listener = new WAService.SettingListener(new WAService.WAService());
            readonly Thread thread;

            public Listener()
            {
                thread = new Thread(listener.DoWork);
                thread.Start();
                for (int i = 0; i < 50; i++)
                {
                    try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, 13764); } break; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
            }

            public void Dispose()
            {
                listener.RequestStop();
                using (var c = new TcpClient()) c.Connect(IPAddress.Loopback, 13764);
                thread.Join(15000);
            }
        }
    }

    // The service on the Windows host stand-ins (stubs/windows, loaded through MONO_PATH as .ci/test does): installed
    // by its ProjectInstaller, started as a service host (waservice.exe), stopped through the service control manager.
    // Each test keeps the host's state (service records, the WLAN interface) in a folder of its own.
    public class WAServiceHostTests : IDisposable
    {
        const string RegPath = @"SYSTEM\CurrentControlSet\Services\WAService";
        const string Key = "station-key-2";
        const string WlanMac = "02:00:00:00:00:01", WlanDesc = "Wireless Network Adapter";
        static readonly string Exe = Path.Combine(Run.Root, "004_WAService/bin/Debug/net48/waservice.exe");

        readonly string oldState = Environment.GetEnvironmentVariable("WINHOST_STATE");
        readonly string state = Path.Combine(Path.GetTempPath(), "winhost-" + Guid.NewGuid().ToString("N"));
        Process service;
        readonly StringBuilder errors = new StringBuilder();

        public WAServiceHostTests()
        {
            Directory.CreateDirectory(state);
            File.WriteAllText(Path.Combine(state, "wlan.txt"), "interface\t{0A1B2C3D-4E5F-4061-8293-A4B5C6D7E8F9}\t" + WlanMac + "\t" + WlanDesc + "\n");
            Environment.SetEnvironmentVariable("WINHOST_STATE", state);
            // Mono saves registry changes 3 s late unless flushed: settle this process's earlier ones first
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath, true))
                if (k != null) k.Flush();
            Registry.LocalMachine.DeleteSubKeyTree(RegPath, false);
        }

        public void Dispose()
        {
            if (service != null && !service.WaitForExit(0))
                service.Kill();
            Environment.SetEnvironmentVariable("WINHOST_STATE", oldState);
            Directory.Delete(state, true);
        }

        // waservice.exe as the README starts it, with this test's host state
        void StartService()
        {
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\"") { UseShellExecute = false, RedirectStandardError = true };
            psi.EnvironmentVariables["WINHOST_STATE"] = state;
            service = Process.Start(psi);
            service.ErrorDataReceived += (s, e) => { lock (errors) errors.AppendLine(e.Data); };
            service.BeginErrorReadLine();
        }

        static bool ListenerAnswers()
        {
            try { using (var c = new TcpClient()) c.Connect(IPAddress.Loopback, 13764); return true; }
            catch (SocketException) { return false; }
        }

        static bool Within(int seconds, Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
                if (done()) return true;
            return done();
        }

        void StopService()
        {
            new ServiceController("WAService").Stop();
            Assert.True(service.WaitForExit(20000));
            Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController("WAService").Status);
            // the host reports a start or stop that threw (OnStart/OnStop)
            lock (errors) Assert.DoesNotContain("Service WAService", errors.ToString());
        }

        // presses a button of the installer's key dialog; EnterKey types a key and presses OK
        static void Press(System.Windows.Forms.Form f, string button) =>
            typeof(WAService.Password).GetMethod(button + "_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { null, EventArgs.Empty });

        static void EnterKey(System.Windows.Forms.Form f, string key)
        {
            ((System.Windows.Forms.TextBox)typeof(WAService.Password).GetField("m_passwordBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f)).Text = key;
            Press(f, "m_okButton");
        }

        [Fact]
        public void InstallerRegistersTheServiceAndWritesTheKeyEnteredInItsDialog()
        {
            var installer = new WAService.ProjectInstaller();
            installer.Context = new InstallContext(null, new[] { "/assemblypath=" + Exe });
            var shown = ConsoleForm.CloseDialogsWhile(() => installer.Install(new Hashtable()), f =>
            {
                if (f is WAService.Password) EnterKey(f, Key);
            });

            Assert.Single(shown);
            Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController("WAService").Status);
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath))
            {
                Assert.Equal(Key, WAServiceTests.Dec((string)k.GetValue("Password"), "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_IV_1"));
                Assert.Equal(Environment.MachineName, WAServiceTests.Dec((string)k.GetValue("UserName"), "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_IV_1"));
                Assert.Equal(0, k.GetValue("ARQ"));
                Assert.Equal("", k.GetValue("key11"));
            }
        }

        // a key too short (refused on OK), then Cancel in the key dialog: the install stops, the dialog does not come
        // back and no key is written
        [Fact]
        public void InstallerCancelledInItsKeyDialogStopsWithoutAKey()
        {
            var installer = new WAService.ProjectInstaller();
            installer.Context = new InstallContext(null, new[] { "/assemblypath=" + Exe });
            int dialogs = 0;
            Assert.ThrowsAny<Exception>(() => ConsoleForm.CloseDialogsWhile(() => installer.Install(new Hashtable()), f =>
            {
                if (!(f is WAService.Password)) return;
                if (dialogs++ > 0)
                    EnterKey(f, Key);   // shown again: answered, so that the install ends
                else
                {
                    EnterKey(f, "abc");
                    Press(f, "m_cancelButton");
                }
            }));
            Assert.Equal(1, dialogs);
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath))
                Assert.Null(k.GetValue("Password"));
        }

        // as the listener stores a received setting due at 'due' (key17 holds the whole settings document, if any)
        static void StoreSetting(string ssid, DateTime due, string xml)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(RegPath))
            {
                k.SetValue("Password", WAServiceTests.Enc(Key, "PLACEHOLDER_PASSPHRASE", "PLACEHOLDER_IV_1"));
                k.SetValue("MacAddress", WlanMac);
                k.SetValue("key6", WAServiceTests.Enc("psk-of-net-0", Key, "PLACEHOLDER_IV_1"));
                k.SetValue("key9", WAServiceTests.Enc(ssid, Key, "PLACEHOLDER_IV_2"));
                k.SetValue("key11", WAServiceTests.Enc(due.ToString(), Key, "PLACEHOLDER_IV_2"));
                if (xml != null)
                    k.SetValue("key17", WAServiceTests.Enc(xml, Key, "PLACEHOLDER_IV_2"));
                k.SetValue("Authentication", "WPA2PSK");
                k.SetValue("Cipher", "AES");
                k.Flush();
            }
        }

        [Fact]
        public void KeySwitchPutsTheDueSettingOnTheWlanAndMovesTheNextOneForward()
        {
            DateTime due = DateTime.Now.AddMinutes(-1);
            StoreSetting("TemporaryNet0", due, WAServiceTests.ConsoleSettings(2, due).Replace("02:00:00:00:00:01", WlanMac));
            StartService();
            Assert.True(Within(30, () => ListenerAnswers() && new ServiceController("WAService").Status == ServiceControllerStatus.Running));
            string wlan = Path.Combine(state, "wlan.txt");
            Assert.True(Within(30, () => File.ReadAllText(wlan).Contains("connection\tTemporaryNet0\tTemporaryNet0\t")), File.ReadAllText(wlan));
            Assert.Contains("profile\tTemporaryNet0\tTemporaryNet0\tESS\tWPA2PSK\tAES\tpsk-of-net-0\n", File.ReadAllText(wlan));
            StopService();
            Assert.False(ListenerAnswers());

            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath))
            {
                Assert.Equal("TemporaryNet1", WAServiceTests.Dec((string)k.GetValue("key9"), Key, "PLACEHOLDER_IV_2"));
                Assert.Equal("psk-of-net-1", WAServiceTests.Dec((string)k.GetValue("key6"), Key, "PLACEHOLDER_IV_1"));
                Assert.DoesNotContain("TemporaryNet0", WAServiceTests.Dec((string)k.GetValue("key17"), Key, "PLACEHOLDER_IV_2"));
                Assert.Equal("<ssid>TemporaryNet0</ssid>", k.GetValue("key31"));
            }
        }

        // a due setting stored without future settings (key17), also one whose network name is shorter than seven
        // characters while the WLAN is associated: the switch completes and the service goes on to listen
        [Theory]
        [InlineData("TemporaryNet0", null)]
        [InlineData("Net1", "Home")]
        public void KeySwitchOnASettingWithoutFutureSettingsCompletes(string ssid, string associated)
        {
            string wlan = Path.Combine(state, "wlan.txt");
            if (associated != null)
                File.AppendAllText(wlan, "profile\t" + associated + "\t" + associated + "\tESS\tWPA2PSK\tAES\told-psk-1\nconnection\t" + associated + "\t" + associated + "\tWPA2PSK\tAES\n");
            StoreSetting(ssid, DateTime.Now.AddMinutes(-1), null);
            StartService();
            Assert.True(Within(30, ListenerAnswers));
            Assert.Contains("connection\t" + ssid + "\t" + ssid + "\t", File.ReadAllText(wlan));
            StopService();
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(RegPath))
                Assert.Equal("<ssid>" + ssid + "</ssid>", k.GetValue("key31"));
        }
    }
}
