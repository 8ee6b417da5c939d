using System;
using System.IO;
using VistaApi;
using Xunit;

namespace Tests
{
    // WlanCfgApi as the service and the console call it, over the wlanapi.dll stand-in with a
    // machine state of its own (WINHOST_STATE points to a fresh folder during each test).
    public class VistaApiTests : IDisposable
    {
        const string Desc = "Test Wireless Adapter";
        /// <summary>
        /// Kept so Dispose puts back whatever value was there before.
        /// </summary>
        readonly string oldState = Environment.GetEnvironmentVariable("WINHOST_STATE");
        readonly string dir = Path.Combine(Path.GetTempPath(), "vistaapi-" + Guid.NewGuid().ToString("N"));

        public VistaApiTests()
        {
            Directory.CreateDirectory(dir);
            // One adapter whose description is Desc, and one profile, Home, at position 0.
            File.WriteAllText(Path.Combine(dir, "wlan.txt"),
                "interface\t{0A1B2C3D-4E5F-4061-8293-A4B5C6D7E8F9}\t02:00:00:00:00:01\t" + Desc + "\n" +
                "profile\tHome\tHome\tESS\tWPA2PSK\tAES\tsecret123\n");
            // The variable is process-wide; xUnit runs the tests of one class one after another,
            // so each test sees only its own folder.
            Environment.SetEnvironmentVariable("WINHOST_STATE", dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINHOST_STATE", oldState);
            Directory.Delete(dir, true);
        }

        static WlanCfgApi Open()
        {
            var wlan = new WlanCfgApi();
            // Devices must be enumerated before UseDeviceByName can find one.
            wlan.EnumerateDevices();
            wlan.UseDeviceByName(Desc);
            return wlan;
        }

        [Fact]
        public void EnumerateDevicesFindsTheInterfaceAndUseDeviceByNameSelectsIt()
        {
            var wlan = new WlanCfgApi();
            wlan.EnumerateDevices();
            // An unknown name selects no adapter, so the profile list is empty.
            wlan.UseDeviceByName("Other Adapter");
            wlan.GetProfileList();
            Assert.Equal(0, wlan.GetNumberOfProfiles());

            wlan.UseDeviceByName(Desc);
            wlan.GetProfileList();
            Assert.Equal(1, wlan.GetNumberOfProfiles());
            Assert.Equal(0, wlan.GetProfileNumberInList("Home"));
        }

        [Fact]
        public void SetWZCPlacesTheProfileAtItsPosition()
        {
            var wlan = Open();
            // The last argument is the zero-based position: after Net1 the order is Home 0, Net1
            // 1; Net2 at 0 pushes them to 1 and 2.
            wlan.SetWZC("Net1", "Net1", "ESS", "WPAPSK", "TKIP", "key-one-1", 0, false, false, 1);
            wlan.SetWZC("Net2", "Net2", "ESS", "WPAWPA2PSK", "AESTKIP", "key-two-2", 0, false, false, 0);
            wlan.GetProfileList();
            Assert.Equal(3, wlan.GetNumberOfProfiles());
            Assert.Equal(0, wlan.GetProfileNumberInList("Net2"));
            Assert.Equal(1, wlan.GetProfileNumberInList("Home"));
            Assert.Equal(2, wlan.GetProfileNumberInList("Net1"));

            // an existing profile is replaced and moved, not added again
            wlan.SetWZC("Home", "Home", "ESS", "WPA2PSK", "AES", "new-secret", 0, false, false, 2);
            wlan.GetProfileList();
            // Moving Home from 1 to 2 keeps the count at 3 and shifts Net1 up to 1.
            Assert.Equal(3, wlan.GetNumberOfProfiles());
            Assert.Equal(2, wlan.GetProfileNumberInList("Home"));
            Assert.Equal(1, wlan.GetProfileNumberInList("Net1"));
        }

        [Fact]
        public void ConnectUseProfileConnectsToItsSsid()
        {
            var wlan = Open();
            // Connecting with a profile that does not exist leaves the interface disconnected
            // without throwing.
            wlan.ConnectUseProfile("Missing", "Missing");
            Assert.False(wlan.IsInterfaceConnected());

            wlan.SetWZC("Office", "Office", "ESS", "WPA2PSK", "AES", "office-key", 0, false, false, 0);
            wlan.ConnectUseProfile("Office", "Office");
            Assert.True(wlan.IsInterfaceConnected());
            Assert.Equal("Office", wlan.AssociatedSsid);
            // another process (here another instance) sees the same machine
            Assert.Equal("Office", Open().AssociatedSsid);
        }

        [Fact]
        public void RemoveProfileDisconnectsOnlyWhenItWasConnected()
        {
            var wlan = Open();
            wlan.SetWZC("Office", "Office", "ESS", "WPA2PSK", "AES", "office-key", 0, false, false, 1);
            wlan.ConnectUseProfile("Home", "Home");

            // Office is not the connected profile, so removing it keeps the Home association.
            wlan.RemoveProfile("Office");
            Assert.Equal("Home", wlan.AssociatedSsid);

            // Removing the connected profile disconnects and clears AssociatedSsid.
            wlan.RemoveProfile("Home");
            Assert.False(wlan.IsInterfaceConnected());
            Assert.Null(wlan.AssociatedSsid);
            wlan.GetProfileList();
            Assert.Equal(0, wlan.GetNumberOfProfiles());
        }
    }
}
