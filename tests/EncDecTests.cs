using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using EncDec;
using Xunit;

namespace Tests
{
    public class EncDecTests
    {
        /// <summary>
        /// Decrypt only succeeds with the same salt, IV and other arguments that Encrypt used.
        /// </summary>
        const string Salt = "ENCRYPTION_SALT", IV = "IV_PLACEHOLDER_1";

        [Fact]
        public void EncryptThenDecryptGivesThePlainTextBack()
        {
            // The "ä" checks that non-ASCII text survives the round trip.
            string enc = EncDec.EncDec.Encrypt("10.0.0.5 päss", "secret-key", Salt, "SHA1", 1, IV, 256);
            Assert.NotEqual("10.0.0.5 päss", enc);
            // Throws FormatException, failing the test, if the output is not Base64.
            Convert.FromBase64String(enc);
            Assert.Equal("10.0.0.5 päss", EncDec.EncDec.Decrypt(enc, "secret-key", Salt, "SHA1", 1, IV, 256));
        }

        [Fact]
        public void DecryptWithAnotherPassPhraseThrows()
        {
            string enc = EncDec.EncDec.Encrypt("WPA2PSK", "secret-key", Salt, "SHA1", 1, IV, 256);
            // ThrowsAny also accepts types derived from CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => EncDec.EncDec.Decrypt(enc, "other-key", Salt, "SHA1", 1, IV, 256));
        }

        [Fact]
        public void SettingsWrittenAsTheConsoleWritesThemReadBackAsTheStationReadsThem()
        {
            // the console (WWizard.5.cs): current row, future rows with the placeholder MAC, WriteXml to a string
            var console = new DataSetWlanSettings();
            var cur = console.DTCurrentSettings.NewDTCurrentSettingsRow();
            console.DTCurrentSettings.AddDTCurrentSettingsRow(cur);
            cur.AutoGenKey = true;
            cur.NumberOfSettings = 2;
            cur.SSIDHeader = "Temporary";
            DateTime t = new DateTime(2030, 5, 6, 7, 8, 9);
            for (int i = 0; i < 2; i++)
            {
                var dr = console.DTWlanSetting.NewDTWlanSettingRow();
                dr.SSID = "TemporaryNet" + i;
                dr.Key = "key-" + i;
                dr.SwitchTime = t.AddMinutes(i);
                dr.AuthType = "WPA2PSK";
                dr.Cipher = "AES";
                dr.MacAddress = "GG:HH:II:JJ:KK:LL";
                console.DTWlanSetting.AddDTWlanSettingRow(dr);
            }
            console.AcceptChanges();
            var tw = new StringWriter();
            console.WriteXml(tw);
            // The MAC is swapped in the XML text, not in the rows, so the station must read the
            // swapped value.
            string sent = tw.ToString().Replace("<MacAddress>GG:HH:II:JJ:KK:LL</MacAddress>", "<MacAddress>00:11:22:33:44:55</MacAddress>");
            Assert.Contains("<DTWlanSetting>", sent);
            Assert.Contains("<MacAddress>00:11:22:33:44:55</MacAddress>", sent);

            // the station (SettingListener.cs): ReadXml through an XmlReader that prohibits DTDs
            var station = new DataSetWlanSettings();
            // The console's output has no DTD, so it must still read with DTDs prohibited and no
            // resolver.
            var xs = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            station.ReadXml(XmlReader.Create(new StringReader(sent), xs));
            Assert.Equal(2, station.DTWlanSetting.Count);
            var row = (DataSetWlanSettings.DTWlanSettingRow)station.DTWlanSetting.Rows[0];
            Assert.Equal(("TemporaryNet0", "key-0", t, "WPA2PSK", "AES", "00:11:22:33:44:55"),
                (row.SSID, row.Key, row.SwitchTime, row.AuthType, row.Cipher, row.MacAddress));
            // Rows keep their order, and SwitchTime comes back exactly, one minute later for the
            // second row.
            Assert.Equal(t.AddMinutes(1), station.DTWlanSetting[1].SwitchTime);
            Assert.True(station.DTCurrentSettings.Count == 1 && ((DataSetWlanSettings.DTCurrentSettingsRow)station.DTCurrentSettings.Rows[0]).NumberOfSettings == 2);
            // SSID was never set on the current row, and the station reads it as null.
            Assert.Null(((DataSetWlanSettings.DTCurrentSettingsRow)station.DTCurrentSettings.Rows[0]).SSID);
        }
    }
}
