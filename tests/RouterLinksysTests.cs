using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CustomExceptions;
using LinksysRouter = Routers.LinksysRouter;
using RouterServer = Routers.RouterServer;
using WirelessNetworks;
using Xunit;

namespace Tests
{
    // The Linksys drivers of 006 against the router stand-in (stubs/routers) on loopback: each opens the device,
    // reads what it offers, changes SSID and WPA-PSK key together and reads them back.
    public class RouterLinksysTests
    {
        // One router model played on a free loopback port; ping.exe (stubs/windows) on PATH as .ci/test sets it.
        sealed class Device : IDisposable
        {
            public int Port;
            public RouterServer Server;
            public string Address { get { return "127.0.0.1:" + Port; } }

            public Device(string model)
            {
                Port = Run.FreePort();
                Server = RouterServer.Start(model + "=" + Port);
            }

            public void Dispose()
            {
                Server.Dispose();
            }
        }

        // The job 005 runs on each access point: open it, read its wireless settings and clients, switch SSID and
        // pass phrase together (SetWpaPskWithSSID) and read them back; then what more a model's test asks.
        static void OpenChangeReadBack(string model, Func<string, string, string, CNetworkDevice> create, bool onlyWirelessClients,
            Action<CNetworkDevice, Device> more = null)
        {
            using (Device d = new Device(model))
            {
                LinksysRouter router = (LinksysRouter)d.Server[d.Port];
                CNetworkDevice dev = create(d.Address, router.User, router.Password);
                dev.Open();
                Assert.Equal(NetworkDeviceStatus.HttpAccessible, dev.Status);
                Assert.Equal(router.Model, dev.ModelName);
                Assert.Equal(router.Firmware, dev.Firmware);

                IApBss bss = (IApBss)dev;
                IRadio radio = (IRadio)dev;
                Assert.Equal(router.Ssid, bss.SSID);
                Assert.Equal(router.Channel, radio.ChannelNumber);
                Assert.Equal(AuthenticationType.OpenSystem, bss.AuthType);
                Assert.Equal(EncryptionType.NoEncryption, bss.EncryptionState);
                Assert.True(bss.IsSSIDBroadcasting);
                Assert.Equal(PowerStatus.On, radio.WirelessPower);
                Assert.True(((IDhcpServer)dev).IsDhcpServerOn);
                Assert.Equal(router.MacFilter.Enabled, ((IMacFilter)dev).IsUsingMACFiltering);

                string[] leases = router.Leases.Where(c => c.Wireless || !onlyWirelessClients)
                    .Select(c => c.Mac.Replace(":", "")).ToArray();
                Assert.Equal(leases, ((IDhcpServer)dev).GetDhcpClients().Cast<MacIPAddressPair>()
                    .Select(p => p.MacAddress.Replace(":", "")).ToArray());
                ArrayList stations = ((IAssociation)dev).GetAssociationMacAddresses();
                Assert.Equal(leases, stations.Cast<AssociationInformation>().Select(a => a.MAC.ToString()).ToArray());

                Assert.True(((ISetByWireless)dev).SetWpaPskWithSSID("office-ap", new WPAPSKKey(true, "Pass-2Phrase"),
                    PSKMode.WPAandWPA2PSK, CipherMode.AESandTKIP));
                Assert.Equal("office-ap", bss.SSID);
                Assert.Equal(AuthenticationType.WPAPSKorWPA2PSK, bss.AuthType);
                Assert.Equal(EncryptionType.TKIPOrAESCCMP, bss.EncryptionState);
                Assert.Equal("Pass-2Phrase", bss.WpaPskKeyValue.PSKKey);
                if (more != null) more(dev, d);
            }
        }

        // An SSID and a pass phrase with characters a form gives a meaning to; two addresses added to the MAC filter's
        // forward list and posted together, filtering switched off again; then the router goes away once a setter has
        // read it, before the setter posts (PreparePost notes the time of its read a second before the post): the
        // setter throws the failure instead of waiting for ever.
        static void NamesFilterAndLostRouter(CNetworkDevice dev, Device d)
        {
            IApBss bss = (IApBss)dev;
            bss.SSID = "office ap+2";
            Assert.Equal("office ap+2", bss.SSID);
            Assert.True(bss.SetWpaPsk(new WPAPSKKey(true, "Pass+2 Phrase%"), PSKMode.WPAandWPA2PSK, CipherMode.AESandTKIP));
            Assert.Equal("Pass+2 Phrase%", bss.WpaPskKeyValue.PSKKey);

            IMacFilter filter = (IMacFilter)dev;
            MACAddress laptop = new MACAddress("00:1B:63:A1:02:03"), desktop = new MACAddress("00:16:CB:0A:0B:0C");
            Assert.True(filter.AddMacFilterForwardToList(laptop));
            Assert.True(filter.AddMacFilterForwardToList(desktop));
            filter.UpdateMacFilterForwarding();
            Assert.True(filter.IsUsingMACFilterForwarding);
            Assert.Equal(new[] { laptop, desktop }, filter.ForwardList.macs.Cast<MACAddress>());
            filter.DisableMacFForwarding();
            Assert.False(filter.IsUsingMACFiltering);

            FieldInfo read = dev.GetType().GetField("lastLoginTime", BindingFlags.NonPublic | BindingFlags.Instance);
            object before = read.GetValue(dev);
            Task set = Task.Run(() => bss.SSID = "lobby");
            Assert.True(SpinWait.SpinUntil(() => !read.GetValue(dev).Equals(before), 30000));
            d.Server.Dispose();
            Assert.IsType<WebException>(Assert.Throws<AggregateException>(() => set.Wait(30000)).InnerException);
        }

        [Fact]
        public void WRT54GLOpensChangesAndReadsBack()
        {
            OpenChangeReadBack("LinksysWRT54GL", (ip, user, pass) => new LinksysWRT54GL(ip, user, pass), false,
                (dev, d) => { ReadsTheBlockList(dev, d); NamesFilterAndLostRouter(dev, d); });
        }

        [Fact]
        public void WRT300NOpensChangesAndReadsBack()
        {
            OpenChangeReadBack("LinksysWRT300N", (ip, user, pass) => new LinksysWRT300N(ip, user, pass), true, NamesFilterAndLostRouter);
        }

        [Fact]
        public void WRT310NOpensChangesAndReadsBack()
        {
            OpenChangeReadBack("LinksysWRT310N", (ip, user, pass) => new LinksysWRT310N(ip, user, pass), false, NamesFilterAndLostRouter);
        }

        [Fact]
        public void WRT610NOpensChangesAndReadsBack()
        {
            OpenChangeReadBack("LinksysWRT610N", (ip, user, pass) => new LinksysWRT610N(ip, user, pass), false,
                (dev, d) => { ReadsTheBlockList(dev, d); NamesFilterAndLostRouter(dev, d); });
        }

        [Fact]
        public void WRT54G2OpensChangesAndReadsBack()
        {
            OpenChangeReadBack("LinksysWRT54G2", (ip, user, pass) => new LinksysWRT54G2(ip, user, pass), false, (dev, d) =>
            {
                // WEP and RADIUS, the mode's name written right after the selected option's opening
                LinksysRouter router = (LinksysRouter)d.Server[d.Port];
                router.SecurityMode = "wep";
                Assert.Equal(EncryptionType.WEP40or128, ((IApBss)dev).EncryptionState);
                router.SecurityMode = "radius";
                Assert.True(((IApBss)dev).Is8021XEnabled);
                NamesFilterAndLostRouter(dev, d);
            });
        }

        // The block list the device holds, read after it changed there (a MAC filter switched on to block); then the
        // filter switched off there and read again, which leaves the driver's list empty.
        static void ReadsTheBlockList(CNetworkDevice dev, Device d)
        {
            Routers.MacFilter filter = ((LinksysRouter)d.Server[d.Port]).MacFilter;
            filter.Enabled = true;
            filter.AllowDeny = 1;
            filter.RuleEnabled[0] = true;
            filter.RuleMac[0] = "00:1B:63:A1:02:03";
            MACList blocked = (MACList)dev.GetType().GetProperty("BlockList").GetValue(dev);
            Assert.Equal(new[] { new MACAddress("00:1B:63:A1:02:03") }, blocked.macs.Cast<MACAddress>());
            filter.Enabled = false;
            Assert.False(((IMacFilter)dev).IsUsingMACFiltering);
        }

        // A WRT51AB busy with a change: while Busy it answers every post with an error status.
        class BusyLinksysWRT51AB : Routers.LinksysWRT51AB
        {
            public bool Busy;
            public override Routers.RouterResponse Handle(Routers.RouterRequest r)
            {
                return Busy && r.Method == "POST" ? new Routers.RouterResponse { Status = 503 } : base.Handle(r);
            }
        }

        // The MAC filter / RADIUS driver: firmware and RADIUS server read from the device, filtering switched on and
        // to forwarding, and an address added to and dropped from the forward list (pages of 10, written back by POST);
        // a switch the busy device answers with an error status is reported.
        [Fact]
        public void WRT51ABReadsRadiusAndKeepsTheForwardList()
        {
            RouterServer.Models["BusyLinksysWRT51AB"] = () => new BusyLinksysWRT51AB();
            using (Device d = new Device("BusyLinksysWRT51AB"))
            {
                BusyLinksysWRT51AB router = (BusyLinksysWRT51AB)d.Server[d.Port];
                WirelessNetworks.LinksysWRT51AB ap = new WirelessNetworks.LinksysWRT51AB(d.Address, router.User, router.Password);
                ap.Open();
                Assert.Equal(NetworkDeviceStatus.HttpAccessible, ap.Status);
                Assert.Equal(router.Firmware, ap.Firmware);

                ap.Get8021xInfo();
                Assert.Equal(router.RadiusIp, ap.radius.IPAddress);
                Assert.Equal(router.RadiusPort, ap.radius.Port);
                Assert.Equal(router.RadiusSecret, ap.radius.SecretKey);

                Assert.False(ap.IsUsingMACFiltering);
                ap.IsUsingMACFilterForwarding = true;
                ap.IsUsingMACFiltering = true;
                Assert.True(ap.IsUsingMACFilterForwarding);
                Assert.True(ap.IsUsingMACFiltering);

                MACAddress mac = new MACAddress("00:1B:63:A1:02:03");
                Assert.True(ap.AddMacFilterForward(mac));
                Assert.True(ap.AddMacFilterForward(new MACAddress("00:16:CB:0A:0B:0C")));
                Assert.Equal(2, ap.ForwardList.Count);
                Assert.True(ap.DropMacFilterForward(mac));
                ap.GetMACFilteringInfo();
                Assert.False(ap.ForwardList.Contains(mac));
                Assert.Equal(1, ap.ForwardList.Count);
                Assert.True(ap.DropMacFilterForward(new MACAddress("00:16:CB:0A:0B:0C")));
                Assert.Equal(0, ap.ForwardList.Count);
                router.MacNota = 1;
                Assert.Equal(0, ap.BlockList.Count);

                ap.IsUsingMACFiltering = false;
                router.Busy = true;
                Assert.Throws<CDeviceCfgException>(() => ap.IsUsingMACFiltering = true);
            }
        }

        // A device that does not answer: ping.exe reports time-outs, Open leaves it OffLine, and every read
        // refuses with CDeviceWebAccessException instead of trying HTTP.
        [Fact]
        public void DeviceThatDoesNotAnswerStaysOffLine()
        {
            LinksysWRT54GL ap = new LinksysWRT54GL("127.0.0.1:" + Run.FreePort(), "admin", "admin");
            ap.Open();
            Assert.Equal(NetworkDeviceStatus.OffLine, ap.Status);
            Assert.Throws<CDeviceWebAccessException>(() => ap.SSID);
            Assert.Throws<CDeviceWebAccessException>(() => ap.ChannelNumber);
        }
    }
}
