// Stand-in for the web server of a D-Link DIR-625 router: the pages and login of the DIR-655 (DLinkDIR655), with the
// DIR-625's names: controls carry the suffix _0, the radio's fields are config.wireless[0].*, the SSID profile's
// config.wireless[0].ssid_profiles[0].*, and the firmware shows as global_fw_minor_version and id="firmware_version".
namespace Routers
{
    public class DLinkDIR625 : DLinkDIR655
    {
        public DLinkDIR625()
        {
            FirmwareMinor = "05";
        }

        protected override string Model { get { return "DIR-625"; } }

        protected override string Id(string id) { return id + "_0"; }

        protected override string RadioField(string name) { return "config.wireless[0]." + name; }

        protected override string ProfileField(string name) { return "config.wireless[0].ssid_profiles[0]." + name; }

        protected override string DeviceInfo()
        {
            return Head("STATUS | DEVICE INFO") +
                "<script type=\"text/javascript\">\nvar global_fw_minor_version = \"" + FirmwareMinor + "\";\n</script>\n" +
                "<div id=\"header\"><span class=\"product\">Product Page: " + Model + "</span>\n" +
                "<span class=\"version\">Firmware Version: <span id=\"firmware_version\" class=\"output\">" + FirmwareMajor +
                ".<span id=\"fw_minor\">" + FirmwareMinor + "</span></span></span></div>\n";
        }
    }
}
