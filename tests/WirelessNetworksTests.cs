using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using CustomAuthentication;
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

        // The drivers compare count with maxCount before adding (a full device page refuses more),
        // find entries by value and delete by value.
        [Fact]
        public void MacListHoldsAtMostItsCapacityAndMatchesByValue()
        {
            MACList list = new MACList(2);
            Assert.True(list.Add(new MACAddress("000000000001")));
            Assert.True(list.Add(new MACAddress("000000000002")));
            Assert.False(list.Add(new MACAddress("000000000003")));
            Assert.Equal(list.maxCount, list.count);
            Assert.False(list.Contains(new MACAddress("000000000003")));

            Assert.True(list.Contains(new MACAddress("00:00:00:00:00:01")));
            Assert.True(list.Delete(new MACAddress("00:00:00:00:00:01")));
            Assert.Equal(1, list.Count);
            Assert.Equal(new MACAddress("000000000002"), list[0]);
            Assert.True(list.Add(new MACAddress("000000000003")));
        }

        // WRT51AB and both Netgear drivers register CustomBasic in place of the Basic module and read
        // their pages with a plain NetworkCredential: the device must see "Basic base64(user:pass)".
        [Fact]
        public void CustomBasicAnswersTheChallengeWithTheBasicHeader()
        {
            AuthenticationManager.Unregister("Basic");
            AuthenticationManager.Register(new CustomBasic());

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            string header = null;
            Task server = Task.Run(() =>
            {
                HttpListenerContext first = listener.GetContext();
                first.Response.StatusCode = 401;
                first.Response.AddHeader("WWW-Authenticate", "Basic realm=\"WGT624\"");
                first.Response.Close();
                HttpListenerContext second = listener.GetContext();
                header = second.Request.Headers["Authorization"];
                second.Response.Close();
            });
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Credentials = new NetworkCredential("admin", "pass word");
                request.KeepAlive = false;
                request.Timeout = 10000;
                request.GetResponse().Close();
                Assert.True(server.Wait(10000));
            }
            finally
            {
                listener.Close();
            }
            Assert.Equal("Basic YWRtaW46cGFzcyB3b3Jk", header);   // admin:pass word

            Authorization withDomain = new CustomBasic().Authenticate("Basic realm=\"x\"", WebRequest.Create(url),
                new NetworkCredential("admin", "pw", "WRT54GL"));
            Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("WRT54GL\\admin:pw")), withDomain.Message);
            Assert.Null(new CustomBasic().Authenticate("Digest realm=\"x\"", WebRequest.Create(url), new NetworkCredential("a", "b")));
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
