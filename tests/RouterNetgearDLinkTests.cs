using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CustomExceptions;
using WirelessNetworks;
using Xunit;

namespace Tests
{
    // The Netgear and D-Link drivers of 006 against the router stand-in (stubs/routers), each model on its own
    // loopback port, through the calls the console makes: open, read, change, read back.
    public class RouterNetgearDLinkTests
    {
        static Routers.RouterServer Serve(string model, out int port)
        {
            port = Run.FreePort();
            return Routers.RouterServer.Start("--user", "admin", "--password", "pw", model + "=" + port);
        }

        // Two addresses added to the MAC filter's forward list, then posted together: the router forwards both.
        static void TwoAddressesForwardedTogether(IMacFilter filter)
        {
            Assert.True(filter.AddMacFilterForwardToList(new MACAddress("00:1f:66:53:41:e0")));
            Assert.True(filter.AddMacFilterForwardToList(new MACAddress("00:16:cb:0a:0b:0c")));
            filter.UpdateMacFilterForwarding();
            Assert.True(filter.IsUsingMACFilterForwarding);
            Assert.Equal(2, filter.ForwardList.count);
        }

        // The driver's setters sleep 10 to 15 s after each post, so the forms of the router (wireless, and advanced
        // with the MAC filter) are changed at once through two instances of the driver.
        [Fact]
        public void NetgearWGT624OpensChangesAndReadsBack()
        {
            int port;
            using (Routers.RouterServer server = Serve("NetgearWGT624", out port))
            {
                var ap = new WirelessNetworks.NetgearWGT624("127.0.0.1:" + port, "admin", "pw");
                ap.Open();
                Assert.Equal(NetworkDeviceStatus.HttpAccessible, ap.Status);
                Assert.Equal("V2.0.26_2.0.26NA", ap.Firmware);
                Assert.Equal("NETGEAR", ap.SSID);
                Assert.Equal(11, ap.ChannelNumber);
                Assert.Equal(AuthenticationType.OpenSystem, ap.AuthType);
                Assert.Equal(EncryptionType.NoEncryption, ap.EncryptionState);
                Assert.True(ap.IsSSIDBroadcasting);
                Assert.Equal(PowerStatus.On, ap.WirelessPower);
                Assert.True(ap.IsDhcpServerOn);
                ArrayList stations = ap.GetAssociationMacAddresses();
                Assert.Equal(2, stations.Count);
                Assert.Equal("192.168.1.2", ((AssociationInformation)stations[0]).IP);
                Assert.Equal("001F665341E0", ((AssociationInformation)stations[0]).MAC.ToString());

                var adv = new WirelessNetworks.NetgearWGT624("127.0.0.1:" + port, "admin", "pw");
                adv.Open();
                var fresh = new WirelessNetworks.NetgearWGT624("127.0.0.1:" + port, "admin", "pw");
                fresh.Open();
                var keyOnly = new WirelessNetworks.NetgearWGT624("127.0.0.1:" + port, "admin", "pw");
                keyOnly.Open();
                // A driver that has read nothing yet posts back the settings the router has.
                adv.ChannelNumber = 6;
                Task advanced = Task.Run(() =>
                {
                    adv.IsSSIDBroadcasting = false;
                    adv.WirelessPower = PowerStatus.Off;
                    Assert.False(adv.IsSSIDBroadcasting);
                    adv.IsSSIDBroadcasting = true;
                    TwoAddressesForwardedTogether(adv);
                    adv.DisableMacFForwarding();
                    Assert.False(adv.IsUsingMACFiltering);
                });
                ap.SSID = "office+1";
                Assert.Equal(AuthenticationType.OpenSystem, ap.AuthType);
                Assert.True(ap.SetWpaPskWithSSID("office 2+", new WPAPSKKey(true, "correct horse&battery+staple"), PSKMode.WPA2PSK, CipherMode.AES));
                Assert.Equal(AuthenticationType.WPA2PSK, ap.AuthType);
                Assert.Equal(EncryptionType.AESCCMP, ap.EncryptionState);
                // The driver reads no key back (WpaPskKeyValue is null): the router holds the one it was sent.
                Assert.Equal("correct horse&battery+staple", ((Routers.NetgearWGT624)server[port]).Passphrase);
                Assert.True(keyOnly.SetWpaPsk(new WPAPSKKey(true, "battery staple"), PSKMode.WPA2PSK, CipherMode.AES));
                Assert.True(fresh.SetNoEncryption());
                advanced.Wait();

                Assert.Equal("office 2+", ap.SSID);
                Assert.Equal(6, ap.ChannelNumber);
                Assert.True(ap.IsSSIDBroadcasting);
                Assert.Equal(PowerStatus.Off, ap.WirelessPower);
                // Picking the channel itself with the radio off, the router shows no channel in use.
                ((Routers.NetgearWGT624)server[port]).Channel = ((Routers.NetgearWGT624)server[port]).ChannelInUse = 0;
                Assert.Equal(0, ap.ChannelNumber);
            }
        }

        // As for the WGT624. Switching the radio keeps the broadcast setting the driver had not read before, and
        // switching the broadcast keeps the radio off.
        [Fact]
        public void NetgearWPN824OpensChangesAndReadsBack()
        {
            int port;
            using (Routers.RouterServer server = Serve("NetgearWPN824", out port))
            {
                var ap = new WirelessNetworks.NetgearWPN824("127.0.0.1:" + port, "admin", "pw");
                ap.Open();
                Assert.Equal(NetworkDeviceStatus.HttpAccessible, ap.Status);
                Assert.Equal("V1.0.5_1.1.10", ap.Firmware);
                Assert.Equal("NETGEAR", ap.SSID);
                Assert.Equal(0, ap.ChannelNumber);
                Assert.Equal(AuthenticationType.OpenSystem, ap.AuthType);
                Assert.True(ap.IsSSIDBroadcasting);
                Assert.Equal(PowerStatus.On, ap.WirelessPower);
                Assert.True(ap.IsDhcpServerOn);

                var adv = new WirelessNetworks.NetgearWPN824("127.0.0.1:" + port, "admin", "pw");
                adv.Open();
                // A driver that has read no SSID yet sends the router's back with the key.
                Assert.True(adv.SetWpaPsk(new WPAPSKKey(true, "battery staple"), PSKMode.WPA2PSK, CipherMode.AES));
                Task advanced = Task.Run(() =>
                {
                    adv.WirelessPower = PowerStatus.Off;
                    Assert.True(adv.IsSSIDBroadcasting);
                    adv.IsSSIDBroadcasting = false;
                    TwoAddressesForwardedTogether(adv);
                    adv.DisableMacFForwarding();
                    Assert.False(adv.IsUsingMACFiltering);
                });
                ap.SSID = "office+1";
                ap.ChannelNumber = 6;
                Assert.True(ap.SetWpaPskWithSSID("office 2+", new WPAPSKKey(true, "correct horse&battery+staple"), PSKMode.WPAandWPA2PSK, CipherMode.AESandTKIP));
                advanced.Wait();

                Assert.Equal("office 2+", ap.SSID);
                Assert.Equal(6, ap.ChannelNumber);
                Assert.Equal(AuthenticationType.WPAPSKorWPA2PSK, ap.AuthType);
                Assert.Equal(EncryptionType.TKIPOrAESCCMP, ap.EncryptionState);
                Assert.False(ap.IsSSIDBroadcasting);
                Assert.Equal(PowerStatus.Off, ap.WirelessPower);
                Assert.Equal("correct horse&battery+staple", ((Routers.NetgearWPN824)server[port]).Passphrase);
            }
        }

        // A router busy with a change answers the next post with an error status: the driver ends the post, and the
        // key setter reports it, though the mode and SSID it reads back are the ones it asked for.
        class BusyNetgearWGT624 : Routers.NetgearWGT624
        {
            public override Routers.RouterResponse Handle(Routers.RouterRequest r)
            {
                return r.Method == "POST" ? new Routers.RouterResponse { Status = 503 } : base.Handle(r);
            }
        }

        class BusyNetgearWPN824 : Routers.NetgearWPN824
        {
            public override Routers.RouterResponse Handle(Routers.RouterRequest r)
            {
                return r.Method == "POST" ? new Routers.RouterResponse { Status = 503 } : base.Handle(r);
            }
        }

        [Fact]
        public void NetgearPostAnsweredWithAnErrorFails()
        {
            Routers.RouterServer.Models["BusyNetgearWGT624"] = () => new BusyNetgearWGT624 { Security = "WPA2-PSK" };
            Routers.RouterServer.Models["BusyNetgearWPN824"] = () => new BusyNetgearWPN824 { SecType = 4 };
            int wgt, wpn;
            using (Serve("BusyNetgearWGT624", out wgt))
            using (Serve("BusyNetgearWPN824", out wpn))
            {
                var ap = new WirelessNetworks.NetgearWGT624("127.0.0.1:" + wgt, "admin", "pw");
                var other = new WirelessNetworks.NetgearWPN824("127.0.0.1:" + wpn, "admin", "pw");
                ap.Open();
                other.Open();
                Task<bool> otherSet = Task.Run(() => other.SetWpaPskWithSSID("NETGEAR", new WPAPSKKey(true, "new key"), PSKMode.WPA2PSK, CipherMode.AES));
                Assert.False(ap.SetWpaPskWithSSID("NETGEAR", new WPAPSKKey(true, "new key"), PSKMode.WPA2PSK, CipherMode.AES));
                Assert.False(otherSet.Result);
            }
        }

        [Fact]
        public void DLinkDIR655OpensChangesAndReadsBack()
        {
            int port;
            using (Routers.RouterServer server = Serve("DLinkDIR655", out port))
            {
                var ap = new WirelessNetworks.DLinkDIR655("127.0.0.1:" + port, "admin", "pw");
                ap.Open();
                Assert.Equal(NetworkDeviceStatus.HttpAccessible, ap.Status);
                Assert.Equal("1.21", ap.Firmware);
                Assert.Equal("dlink", ap.SSID);
                Assert.Equal(6, ap.ChannelNumber);
                Assert.Equal(AuthenticationType.OpenSystem, ap.AuthType);
                Assert.True(ap.IsSSIDBroadcasting);
                Assert.Equal(PowerStatus.On, ap.WirelessPower);
                Assert.True(ap.IsDhcpServerOn);
                AssociationInformation station = (AssociationInformation)Assert.Single(ap.GetAssociationMacAddresses());
                Assert.Equal("192.168.0.100", station.IP);
                Assert.Equal("001F665341E0", station.MAC.ToString());
                ArrayList leases = ap.GetDhcpClients();
                Assert.Equal(2, leases.Count);
                Assert.Equal("desktop", ((MacIPAddressPair)leases[1]).HostName);
                Assert.Equal("0016cb0a0b0c", ((MacIPAddressPair)leases[1]).MacAddress);

                Assert.True(ap.SetWpaPskWithSSID("Cafe+Bar", new WPAPSKKey(true, "correct+horse"), PSKMode.WPA2PSK, CipherMode.AES));
                Assert.Equal("Cafe+Bar", ap.SSID);
                Assert.Equal(AuthenticationType.WPA2PSK, ap.AuthType);
                Assert.Equal(EncryptionType.AESCCMP, ap.EncryptionState);
                Assert.Equal("correct+horse", ap.WpaPskKeyValue.PSKKey);

                // The setters read the page back and throw when it does not show the change.
                ap.SSID = "office 2+1";
                ap.ChannelNumber = 11;
                ap.IsSSIDBroadcasting = false;
                ap.WirelessPower = PowerStatus.Off;
                Assert.True(ap.SetWpaPsk(new WPAPSKKey(true, "battery+staple 50%"), PSKMode.WPAandWPA2PSK, CipherMode.AESandTKIP));
                Assert.True(ap.SetWpaPsk(new WPAPSKKey(true, "battery+staple 50%"), PSKMode.WPA2PSK, CipherMode.AES));
                Assert.Equal(AuthenticationType.WPA2PSK, ap.AuthType);
                TwoAddressesForwardedTogether(ap);
                Assert.Equal(new MACAddress("001F665341E0"), ap.ForwardList[0]);
                ((Routers.DLinkDIR655)server[port]).MacFilter.AllowDeny = 1;    // the list now denies
                Assert.False(ap.IsUsingMACFilterForwarding);
            }
        }

        [Fact]
        public void DLinkDIR625OpensChangesAndReadsBack()
        {
            int port;
            using (Serve("DLinkDIR625", out port))
            {
                var ap = new WirelessNetworks.DLinkDIR625("127.0.0.1:" + port, "admin", "pw");
                ap.Open();
                Assert.Equal(NetworkDeviceStatus.HttpAccessible, ap.Status);
                Assert.Equal("1.05", ap.Firmware);
                Assert.Equal("dlink", ap.SSID);
                Assert.Equal(6, ap.ChannelNumber);
                Assert.True(ap.IsSSIDBroadcasting);
                Assert.Equal(PowerStatus.On, ap.WirelessPower);
                Assert.Single(ap.GetAssociationMacAddresses());
                Assert.Equal(2, ap.GetDhcpClients().Count);

                Assert.True(ap.SetWpaPskWithSSID("Cafe+Bar", new WPAPSKKey(true, "correct+horse"), PSKMode.WPAPSK, CipherMode.TKIP));
                Assert.Equal("Cafe+Bar", ap.SSID);
                Assert.Equal(AuthenticationType.WPAPSK, ap.AuthType);
                Assert.Equal(EncryptionType.TKIPOnly, ap.EncryptionState);
                Assert.Equal("correct+horse", ap.WpaPskKeyValue.PSKKey);

                // The setters read the page back and throw when it does not show the change.
                ap.SSID = "office 2+1";
                ap.ChannelNumber = 11;
                ap.IsSSIDBroadcasting = false;
                ap.WirelessPower = PowerStatus.Off;
                Assert.True(ap.SetWpaPsk(new WPAPSKKey(true, "battery+staple 50%"), PSKMode.WPAandWPA2PSK, CipherMode.AESandTKIP));
                Assert.True(ap.SetWpaPsk(new WPAPSKKey(true, "battery+staple 50%"), PSKMode.WPA2PSK, CipherMode.AES));
                Assert.Equal(AuthenticationType.WPA2PSK, ap.AuthType);
                Assert.True(ap.SetNoEncryption());
                TwoAddressesForwardedTogether(ap);
            }
        }

        // A device that answers every request with an error status: the D-Link's login check fails (the driver asks
        // whether to try again, No, and says so), and the post that follows is refused, which the setter reports.
        // The same when the device is gone by the time of the post (stopped at the first question).
        [Fact]
        public void DLinkReportsAPostTheDeviceRefuses()
        {
            foreach (Type model in new[] { typeof(WirelessNetworks.DLinkDIR625), typeof(WirelessNetworks.DLinkDIR655) })
            {
                int port;
                var device = Run.RefusingDevice(out port);
                IMacFilter ap = (IMacFilter)Activator.CreateInstance(model, "127.0.0.1:" + port, "admin", "pw");
                ConsoleForm.CloseDialogsWhile(() => Assert.Throws<CDeviceCfgException>(() => ap.DisableMacFForwarding()),
                    f => f.DialogResult = System.Windows.Forms.DialogResult.No);
                ConsoleForm.CloseDialogsWhile(() => Assert.False(((ISetByWireless)ap).SetWpaPskWithSSID("office",
                    new WPAPSKKey(true, "correct horse"), PSKMode.WPA2PSK, CipherMode.AES)),
                    f => { f.DialogResult = System.Windows.Forms.DialogResult.No; device.Stop(); });
            }
        }

        // The D-Link checks the login hash against its password: with a wrong one the driver gets the login page
        // for every page it asks for, reads no firmware, finds no settings, and its posts change nothing.
        [Fact]
        public void DLinkRefusesAWrongPassword()
        {
            int port;
            using (Routers.RouterServer server = Serve("DLinkDIR655", out port))
            {
                var ap = new WirelessNetworks.DLinkDIR655("127.0.0.1:" + port, "admin", "wrong");
                ap.Open();
                Assert.Equal("Unknown Firmware version information", ap.Firmware);
                Assert.Throws<CDeviceCfgException>(() => ap.SSID);
                ap.SetWpaPskWithSSID("taken", new WPAPSKKey(true, "not mine"), PSKMode.WPA2PSK, CipherMode.AES);
                Routers.DLinkDIR655 router = (Routers.DLinkDIR655)server[port];
                Assert.Equal("dlink", router.Ssid);
                Assert.Equal("", router.WpaPsk);
            }
        }
    }
}
