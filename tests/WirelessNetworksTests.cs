using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using CustomExceptions;
using WirelessNetworks;
using Xunit;

namespace Tests
{
    public class WirelessNetworksTests
    {
        // The drivers read MACs in both forms (filter pages: colons; WRT51AB and the D-Link XML: 12
        // digits) and post them back by splitting ToStringWithFiveColons on ':' or by cutting ToString
        // into six pairs, so both forms must give one address and both outputs their fixed shapes.
        [Fact]
        public void MacAddressReadsBothFormsAndWritesBoth()
        {
            MACAddress colons = new MACAddress("00:1a:2B:3c:4D:5e");
            MACAddress digits = new MACAddress("001A2B3C4D5E");
            Assert.True(colons.Equals(digits));
            Assert.Equal(0, colons.CompareTo(digits));
            Assert.Equal("001A2B3C4D5E", colons.ToString());
            Assert.Equal("00:1A:2B:3C:4D:5E", digits.ToStringWithFiveColons());
            Assert.NotEqual(0, colons.CompareTo(new MACAddress("001A2B3C4D5F")));
            Assert.Throws<FormatException>(() => new MACAddress("00-1A-2B-3C-4D-5E"));
            Assert.Throws<FormatException>(() => new MACAddress("001A2B3C4D5G"));
        }

        // A driver guards its members with its own name for "not opened", which must be the state a new
        // (or closed) driver is in, so that the guard fires instead of a web request.
        [Fact]
        public void DriverNotOpenedRefusesAccess()
        {
            // Created the way the console creates drivers.
            IApBss ap = (IApBss)Activator.CreateInstance(typeof(LinksysWRT54GL), new object[] { "127.0.0.1:9", "admin", "pw" });
            Task<Exception> read = Task.Run(() =>
            {
                try { string ssid = ap.SSID; return (Exception)null; }
                catch (Exception e) { return e; }
            });
            Assert.True(read.Wait(5000));
            Assert.IsType<CDeviceInvalidAccessException>(read.Result);
        }

        // The drivers' page scanner reads a number that ends the text, e.g. a line ending in a channel.
        [Fact]
        public void NextNumberIsReadUpToTheEndOfTheText()
        {
            CNetworkDevice ap = new DLinkDIR655("127.0.0.1:9", "admin", "pw");
            int at = 0;
            Assert.Equal(11, ap.GetNextNumber("channel 11", ref at));
            at = 0;
            Assert.Equal(6, ap.GetNextNumber("channel 6", ref at));
        }

        // Verify asks for a page asynchronously; an error status makes its response callback ask whether to try
        // again, and No ends the check as not matching instead of throwing on the pool thread.
        [Fact]
        public void VerifyOfAPageAnsweredWithAnErrorIsFalse()
        {
            int port;
            var device = Run.RefusingDevice(out port);
            ConsoleForm.CloseDialogsWhile(() => Assert.False(new Probe().Check("http://127.0.0.1:" + port + "/")), f => f.DialogResult = System.Windows.Forms.DialogResult.No);
            device.Stop();
        }

        class Probe : DLinkDIR655
        {
            public Probe() : base("127.0.0.1:9", "admin", "pw") { }
            public bool Check(string page) { return Verify(page, "html", "", "", ""); }
        }

        // The console keeps the key inside a profile saved with BinaryFormatter, and the drivers skip
        // a post when the key on the device equals the one asked for.
        [Fact]
        public void WpaPskKeySurvivesSavingAndComparesByKey()
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new WPAPSKKey(true, "a pass phrase"));
            stream.Position = 0;
            WPAPSKKey loaded = (WPAPSKKey)new BinaryFormatter().Deserialize(stream);
            WPAPSKKey onDevice = new WPAPSKKey();
            onDevice.PSKKey = "a pass phrase";
            Assert.True(onDevice.Equals(loaded));
            onDevice.PSKKey = "another";
            Assert.False(onDevice.Equals(loaded));
        }

        // The console saves its clients to XML and reads them back; a client added by an access
        // request sets neither a limit nor a time, and must read as "no limit" (-1).
        [Fact]
        public void ClientInfoRoundTripsThroughXmlWithDefaults()
        {
            DataSetClientInfo ds = new DataSetClientInfo();
            DataSetClientInfo.DTAllowedClientsRow row = ds.DTAllowedClients.NewDTAllowedClientsRow();
            row.MacAddress = "00:1A:2B:3C:4D:5E";
            row.Username = "alice";
            ds.DTAllowedClients.AddDTAllowedClientsRow(row);
            DataSetClientInfo.DTUserPasswordRow user = (DataSetClientInfo.DTUserPasswordRow)ds.DTUserPassword.NewRow();
            user.Username = "alice";
            user.Password = "secret";
            ds.DTUserPassword.Rows.Add(user);
            ds.AcceptChanges();
            StringWriter xml = new StringWriter();
            ds.WriteXml(xml);

            DataSetClientInfo loaded = new DataSetClientInfo();
            loaded.ReadXml(new StringReader(xml.ToString()));
            Assert.Equal(1, loaded.DTAllowedClients.Count);
            foreach (DataSetClientInfo.DTAllowedClientsRow r in loaded.DTAllowedClients)
            {
                Assert.Equal("00:1A:2B:3C:4D:5E", r.MacAddress);
                Assert.Null(r.IPAddress);
                Assert.False(r.KeyUpdated);
                Assert.Equal(-1, r.FutureSettingLimit);
            }
            foreach (DataSetClientInfo.DTUserPasswordRow r in loaded.DTUserPassword)
            {
                Assert.Equal("secret", r.Password);
            }
        }
    }
}
