// Stand-in for the web server of a D-Link DIR-655 router (DLinkDIR625 plays the DIR-625 on the same pages): the
// salted login page and post_login.xml, Status/Device_Info.shtml, Basic/Wireless.shtml, Basic/Network.shtml,
// Advanced/MAC_Address_Filter.shtml, wifi_assoc.xml and dhcp_clients.xml, rendered from the settings below; the forms
// posted to Basic/Wireless.shtml and Advanced/MAC_Address_Filter.shtml change them. Pages are served only to a client
// address whose last login hash matched the password; any other request gets the login page.
// Also here: the D-Link MAC filter page, which the Netgear and Linksys models serve as well (their drivers ask for the
// same page), there with a plain field in place of each pair of radios.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Routers
{
    /// <summary>The D-Link MAC address filter page: on/off, allow (0) or deny (1), and 24 rules.</summary>
    public class MacFilter
    {
        public const int Slots = 24;
        public bool Enabled;
        public int AllowDeny;
        public readonly bool[] RuleEnabled = new bool[Slots];
        public readonly string[] RuleMac = new string[Slots];

        /// <summary>
        /// The form as the page shows it; each control on its own padded line. The D-Link page (radios) shows on/off
        /// and allow/deny as pairs of radios of one id, disable before enable and allow before deny, the chosen one
        /// checked; otherwise each is one field holding its value.
        /// </summary>
        public string Render(bool radios = false)
        {
            var sb = new StringBuilder();
            sb.Append("<form id=\"mainform\" method=\"post\" action=\"/Advanced/MAC_Address_Filter.shtml\">\n");
            if (radios)
            {
                sb.Append(Radio("mac_filter_enabled", "false", !Enabled, "Disable MAC Address Filtering"));
                sb.Append(Radio("mac_filter_enabled", "true", Enabled, "Enable MAC Address Filtering"));
                sb.Append(Radio("mac_allow_deny", "0", AllowDeny == 0, "Allow"));
                sb.Append(Radio("mac_allow_deny", "1", AllowDeny == 1, "Deny"));
            }
            else
            {
                sb.Append(Row("<input type=\"hidden\" id=\"mac_filter_enabled\" value=\"" + (Enabled ? "true" : "false") +
                    "\" name=\"config.mac_filter_enabled\"/>"));
                sb.Append(Row("<input type=\"hidden\" id=\"mac_allow_deny\" value=\"" + AllowDeny + "\" name=\"config.mac_allow_deny\"/>"));
            }
            for (int i = 0; i < Slots; i++)
            {
                sb.Append(Row("<input type=\"hidden\" id=\"enabled_" + i + "\" value=\"" + (RuleEnabled[i] ? "true" : "false") +
                    "\" name=\"config.mac_filter_rules[" + i + "].enabled\"/>" +
                    "<input type=\"text\" name=\"config.mac_filter_rules[" + i + "].mac_addr\" value=\"" + (RuleMac[i] ?? "") +
                    "\" maxlength=\"17\"/>"));
            }
            sb.Append("</form>\n");
            return sb.ToString();
        }

        /// <summary>Applies the posted form: the fields it carries replace the settings they name.</summary>
        public void Apply(RouterRequest r)
        {
            int n;
            if (r["config.mac_filter_enabled"] != null) Enabled = r["config.mac_filter_enabled"] == "true";
            if (int.TryParse(r["config.mac_allow_deny"], out n)) AllowDeny = n;
            for (int i = 0; i < Slots; i++)
            {
                string rule = "config.mac_filter_rules[" + i + "].";
                if (r[rule + "used"] == null) continue;
                RuleEnabled[i] = r[rule + "used"] == "1" && r[rule + "enabled"] == "true";
                RuleMac[i] = r[rule + "mac_addr"] ?? "";
            }
        }

        static string Radio(string id, string value, bool chosen, string title)
        {
            return Row("<input type=\"radio\" id=\"" + id + "\" value=\"" + value + "\" name=\"config." + id + "\" title=\"" + title +
                "\" class=\"radio\"" + (chosen ? " checked=\"checked\"" : "") + " />" + title);
        }

        /// <summary>One control per line, padded so that no driver's search window reaches the next one.</summary>
        public static string Row(string html)
        {
            return html.PadRight(200) + "\n";
        }
    }

    public class DLinkDIR655 : RouterModel
    {
        public string Ssid = "dlink";
        public bool AutoChannel;
        public int Channel = 6;
        public bool RadioOn = true;
        public bool Invisible;
        public bool WepOn;
        public bool Ieee8021x;
        public bool WpaOn;
        public int WpaMode = 2;         // 1 WPA, 2 WPA or WPA2, 3 WPA2
        public int WpaCipher = 3;       // 1 TKIP, 2 AES, 3 both
        public string WpaPsk = "";
        public bool DhcpServer = true;
        public int FirmwareMajor = 1;
        public string FirmwareMinor = "21";
        public readonly MacFilter MacFilter = new MacFilter();
        public readonly List<DhcpClient> Leases = new List<DhcpClient>
        {
            new DhcpClient("laptop", "192.168.0.100", "00:1F:66:53:41:E0", "1 day 00:00:00", true),
            new DhcpClient("desktop", "192.168.0.101", "00:16:CB:0A:0B:0C", "0 day 23:10:00", false),
        };

        readonly Dictionary<string, string> salts = new Dictionary<string, string>();
        readonly HashSet<string> loggedIn = new HashSet<string>();
        readonly Random random = new Random();

        protected virtual string Model { get { return "DIR-655"; } }

        /// <summary>The id of a control on the wireless page.</summary>
        protected virtual string Id(string id) { return id; }

        /// <summary>The form name of a radio setting (channel, radio on/off).</summary>
        protected virtual string RadioField(string name) { return "config.wireless." + name; }

        /// <summary>The form name of an SSID profile setting (SSID, security).</summary>
        protected virtual string ProfileField(string name) { return "config.wireless." + (name == "ssid" ? "SSID" : name); }

        public override RouterResponse Handle(RouterRequest r)
        {
            // Paths match in any case: the drivers ask for Status/Device_Info.shtml and, on retry, Device_info.shtml.
            string path = r.Path.ToLowerInvariant();
            if (path == "/" || path == "/index.html") return LoginPage(r);
            if (path == "/post_login.xml") return Login(r);
            if (!loggedIn.Contains(r.ClientAddress)) return LoginPage(r);
            if (r.Method == "POST")
            {
                if (path == "/basic/wireless.shtml") ApplyWireless(r);
                else if (path == "/advanced/mac_address_filter.shtml") MacFilter.Apply(r);
                else return NotFound(r);
            }
            switch (path)
            {
                case "/status/device_info.shtml": return Page(DeviceInfo());
                case "/basic/wireless.shtml": return Page(Wireless());
                case "/basic/network.shtml": return Page(Network());
                case "/advanced/mac_address_filter.shtml": return Page(Head("ADVANCED | NETWORK FILTER") + MacFilter.Render(true));
                case "/wifi_assoc.xml": return Xml(Associations());
                case "/dhcp_clients.xml": return Xml(DhcpClients());
            }
            return NotFound(r);
        }

        RouterResponse LoginPage(RouterRequest r)
        {
            string salt = random.Next().ToString("X8");
            salts[r.ClientAddress] = salt;
            return Page(Head("LOGIN") +
                "<script type=\"text/javascript\">\nvar salt = \"" + salt + "\";\n</script>\n" +
                "<form id=\"loginform\" action=\"/post_login.xml\" method=\"get\">\n" +
                "<input type=\"text\" id=\"user_name\" value=\"" + Html(User) + "\"/>\n" +
                "<input type=\"password\" id=\"user_pwd\" value=\"\"/>\n</form>\n");
        }

        /// <summary>
        /// hash = the salt last issued to this client, then md5(salt + password, padded with \x01 to 64 characters) in
        /// lower-case hex. A match logs the client address in, anything else logs it out.
        /// </summary>
        RouterResponse Login(RouterRequest r)
        {
            string hash = r.Query["hash"] ?? "";
            string salt;
            bool ok = salts.TryGetValue(r.ClientAddress, out salt) && hash.Length == 40 &&
                hash.Substring(0, 8) == salt && hash.Substring(8) == Md5(salt + Password);
            salts.Remove(r.ClientAddress);
            if (ok) loggedIn.Add(r.ClientAddress);
            else loggedIn.Remove(r.ClientAddress);
            return Xml("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<login><result>" + (ok ? "success" : "failure") +
                "</result></login>\n");
        }

        static string Md5(string s)
        {
            var sb = new StringBuilder(s);
            while (sb.Length < 64) sb.Append((char)1);
            var hex = new StringBuilder();
            using (var md5 = MD5.Create())
                foreach (byte b in md5.ComputeHash(Encoding.Default.GetBytes(sb.ToString())))
                    hex.Append(b.ToString("x2"));
            return hex.ToString();
        }

        protected static string Head(string title)
        {
            return "<html>\n<head><title>D-LINK SYSTEMS, INC. | WIRELESS ROUTER | " + title + "</title></head>\n<body>\n";
        }

        protected virtual string DeviceInfo()
        {
            return Head("STATUS | DEVICE INFO") +
                "<div id=\"header\"><span class=\"product\">Product Page: " + Model + "</span>\n" +
                "<span class=\"version\">Firmware Version: " + FirmwareMajor + ".<span class=\"fw_minor_head\">" +
                FirmwareMinor + "</span></span></div>\n";
        }

        string Wireless()
        {
            var sb = new StringBuilder(Head("BASIC | WIRELESS"));
            sb.Append("<form id=\"mainform\" method=\"post\" action=\"/Basic/Wireless.shtml\">\n");
            sb.Append(Input(Id("wireless_radio_control"), RadioOn ? "1" : "0", RadioField("radio_control")));
            sb.Append(MacFilter.Row("<input type=\"text\" id=\"" + Id("wireless_SSID") + "\" value=\"" + Html(Ssid) +
                "\" name=\"" + ProfileField("ssid") + "\" maxlength=\"32\"/>"));
            sb.Append(MacFilter.Row("<input type=\"hidden\" id=\"" + Id("wireless_auto_channel") + "\" name=\"" +
                RadioField("auto_channel") + "\" value=\"" + (AutoChannel ? "true" : "false") + "\"/>"));
            sb.Append(MacFilter.Row("<select id=\"" + Id("wireless_channel") + "\" name=\"" + RadioField("channel") + "\">" +
                "<option value=\"" + Channel + "\" selected=\"selected\">CH " + Channel + "</option></select>"));
            sb.Append(Input(Id("wireless_invisibility"), Invisible ? "1" : "0", ProfileField("invisibility")));
            sb.Append(Input(Id("wireless_wepon"), WepOn ? "true" : "false", ProfileField("wepon")));
            sb.Append(Input(Id("wireless_ieee8021x_enabled"), Ieee8021x ? "true" : "false", ProfileField("ieee8021x_enabled")));
            sb.Append(Input(Id("wireless_wpa_enabled"), WpaOn ? "true" : "false", ProfileField("wpa_enabled")));
            sb.Append(Input(Id("wireless_wpa_mode"), WpaMode.ToString(), ProfileField("wpa_mode")));
            sb.Append(Input(Id("wireless_wpa_cipher"), WpaCipher.ToString(), ProfileField("wpa_cipher")));
            sb.Append(MacFilter.Row("<input type=\"text\" id=\"" + Id("wireless_wpa_psk") + "\" value=\"" + Html(WpaPsk) +
                "\" name=\"" + ProfileField("wpa_psk") + "\" maxlength=\"64\"/>"));
            sb.Append("</form>\n");
            return sb.ToString();
        }

        static string Input(string id, string value, string name)
        {
            return MacFilter.Row("<input type=\"hidden\" id=\"" + id + "\" value=\"" + value + "\" name=\"" + name + "\"/>");
        }

        void ApplyWireless(RouterRequest r)
        {
            string v;
            if ((v = r[ProfileField("ssid")]) != null) Ssid = v;
            if ((v = r[RadioField("auto_channel")]) != null) AutoChannel = v == "true";
            if ((v = r[RadioField("channel")]) != null) Channel = Int(v, Channel);
            if ((v = r[RadioField("radio_control")]) != null) RadioOn = v != "0";
            if ((v = r[ProfileField("invisibility")]) != null) Invisible = v == "1";
            if ((v = r[ProfileField("wepon")]) != null) WepOn = v == "true";
            if ((v = r[ProfileField("ieee8021x_enabled")]) != null) Ieee8021x = v == "true";
            if ((v = r[ProfileField("wpa_enabled")]) != null) WpaOn = v == "true";
            if ((v = r[ProfileField("wpa_mode")]) != null) WpaMode = Int(v, WpaMode);
            if ((v = r[ProfileField("wpa_cipher")]) != null) WpaCipher = Int(v, WpaCipher);
            if ((v = r[ProfileField("wpa_psk")]) != null) WpaPsk = v;
        }

        string Network()
        {
            return Head("BASIC | NETWORK") +
                "<form id=\"mainform\" method=\"post\" action=\"/Basic/Network.shtml\">\n" +
                "<input type=\"hidden\" name=\"config.dhcp_server_enabled\" value=\"" + (DhcpServer ? "1" : "0") + "\"/>\n" +
                "<input type=\"checkbox\" id=\"dhcp_server_enabled_select\"" + (DhcpServer ? " checked=\"checked\"" : "") + "/>\n" +
                "</form>\n";
        }

        string Associations()
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<wifi_assoc>\n");
            if (RadioOn)
                foreach (DhcpClient c in Leases)
                    if (c.Wireless)
                        sb.Append("<assoc><mac>" + c.Mac.Replace(":", "").ToLowerInvariant() + "</mac><ip_address>" + c.Ip +
                            "</ip_address></assoc>\n");
            return sb.Append("</wifi_assoc>\n").ToString();
        }

        string DhcpClients()
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<dhcp_clients>\n");
            if (DhcpServer)
                foreach (DhcpClient c in Leases)
                    sb.Append("<client><mac>" + c.Mac.ToLowerInvariant() + "</mac><ip_address>" + c.Ip + "</ip_address><host_name>" +
                        Html(c.Host) + "</host_name><expire_time>" + c.Expires + "</expire_time></client>\n");
            return sb.Append("</dhcp_clients>\n").ToString();
        }
    }
}
