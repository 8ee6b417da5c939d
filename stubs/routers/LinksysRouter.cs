// Stand-in for the web admin of the Linksys routers the 006 drivers manage: the state these models share (wireless
// basics, WPA security, DHCP server and leases, MAC filter rules) and the parts of their admin that are alike:
// HTTP Basic on every page, the MAC filter page the drivers read (/sdfads.asp) and post to
// (/Advanced/MAC_Address_Filter.shtml), and the DHCP client rows. Each model renders its own pages in <Model>.cs.
using System;
using System.Collections.Generic;
using System.Text;

namespace Routers
{
    /// <summary>One DHCP lease of the router.</summary>
    public class DhcpClient
    {
        public string Host, Ip, Mac, Expires;
        public bool Wireless;

        public DhcpClient(string host, string ip, string mac, string expires, bool wireless)
        {
            Host = host; Ip = ip; Mac = mac; Expires = expires; Wireless = wireless;
        }
    }

    public abstract class LinksysRouter : RouterModel
    {
        public const int MacRules = 24;

        // wireless basics
        public string Ssid = "linksys";
        public int Channel = 6;                 // 0 = auto
        public bool Broadcast = true;           // SSID broadcast
        public string NetMode = "mixed";        // "disabled" switches the radio off
        // wireless security
        public string SecurityMode = "disabled"; // disabled, wep, wpa_personal, wpa2_personal, wpa_enterprise, wpa2_enterprise, radius
        public string Crypto = "";               // tkip, aes, tkip+aes
        public string Psk = "";
        public int GroupRekey = 3600;
        // LAN
        public bool DhcpServer = true;
        public List<DhcpClient> Leases = new List<DhcpClient>
        {
            new DhcpClient("laptop", "192.168.1.100", "00:1B:63:A1:02:03", "1 day 00:00:00", true),
            new DhcpClient("desktop", "192.168.1.101", "00:16:CB:0A:0B:0C", "0 day 23:10:00", false),
        };
        // MAC filter
        public bool MacFilterEnabled;
        public int MacAllowDeny;                 // 0 = allow (forward) the listed, 1 = deny (block) them
        public string[] MacRule = new string[MacRules];

        /// <summary>The model as the device names itself, e.g. WRT54GL; also the realm of its Basic challenge.</summary>
        public abstract string Model { get; }
        public abstract string Firmware { get; }

        public override string BasicRealm(RouterRequest r)
        {
            return Model;
        }

        /// <summary>The device checks the password and the user name; a client may send the user as DOMAIN\user.</summary>
        public override bool CheckBasic(string user, string password)
        {
            int slash = user.LastIndexOf('\\');
            return base.CheckBasic(slash < 0 ? user : user.Substring(slash + 1), password);
        }

        public override RouterResponse Handle(RouterRequest r)
        {
            string path = r.Path.ToLowerInvariant();
            if (path == "/sdfads.asp" || path == "/advanced/mac_address_filter.shtml")
            {
                if (r.Method == "POST") ApplyMacFilter(r);
                return Page(MacFilterPage());
            }
            return Serve(r, path);
        }

        /// <summary>Serves the model's own pages and forms; path is in lower case.</summary>
        protected abstract RouterResponse Serve(RouterRequest r, string path);

        /// <summary>The last non-empty value of a field that a form may send more than once (e.g. wl_crypto=&amp;wl_crypto=aes).</summary>
        protected static string Field(RouterRequest r, string name)
        {
            string[] all = r.Form.GetValues(name) ?? r.Query.GetValues(name);
            if (all == null) return null;
            for (int i = all.Length - 1; i >= 0; i--)
                if (all[i].Length > 0) return all[i];
            return "";
        }

        /// <summary>Applies the wireless fields a form carries, under the model's field names.</summary>
        protected void ApplyWireless(RouterRequest r, string ssid, string channel, string closed, string netMode)
        {
            string v;
            if ((v = Field(r, ssid)) != null && v.Length > 0) Ssid = v;
            if ((v = Field(r, channel)) != null) Channel = Int(v, Channel);
            if ((v = Field(r, closed)) != null) Broadcast = v != "1";
            if (netMode != null && (v = Field(r, netMode)) != null && v.Length > 0) NetMode = v;
        }

        /// <summary>Applies the WPA table form: the security mode, and for the WPA modes the cipher and key.</summary>
        protected void ApplySecurity(RouterRequest r, string mode, string crypto, string psk, string rekey)
        {
            string m = Field(r, mode);
            if (m == null) return;
            SecurityMode = m.Length == 0 ? "disabled" : m;
            if (SecurityMode == "disabled")
            {
                Crypto = "";
                return;
            }
            string v;
            if ((v = Field(r, crypto)) != null && v.Length > 0) Crypto = v;
            if ((v = Field(r, psk)) != null) Psk = v;
            if ((v = Field(r, rekey)) != null) GroupRekey = Int(v, GroupRekey);
        }

        /// <summary>The cipher in force: none unless a WPA mode is on.</summary>
        protected string Enc
        {
            get { return SecurityMode.StartsWith("wpa") ? Crypto : (SecurityMode == "wep" ? "wep" : ""); }
        }

        void ApplyMacFilter(RouterRequest r)
        {
            string v;
            if ((v = Field(r, "config.mac_filter_enabled")) != null) MacFilterEnabled = v == "true";
            if ((v = Field(r, "config.mac_allow_deny")) != null) MacAllowDeny = Int(v, MacAllowDeny);
            for (int i = 0; i < MacRules; i++)
            {
                string p = "config.mac_filter_rules[" + i + "].";
                string used = Field(r, p + "used"), enabled = Field(r, p + "enabled"), mac = Field(r, p + "mac_addr");
                if (used == null && enabled == null && mac == null) continue;
                MacRule[i] = used == "1" && enabled == "true" && !string.IsNullOrEmpty(mac) ? mac.ToUpperInvariant() : null;
            }
        }

        /// <summary>The MAC filter page: filter on/off, allow/deny, and the rule table.</summary>
        string MacFilterPage()
        {
            var sb = new StringBuilder();
            sb.Append("<html><head><title>MAC Address Filter</title></head>\n<body>\n");
            sb.Append("<form id=\"form1\" name=\"form1\" method=\"post\" action=\"/Advanced/MAC_Address_Filter.shtml\">\n");
            sb.Append("<input type=\"hidden\" id=\"mac_filter_enabled\" name=\"config.mac_filter_enabled\" value=\"" + (MacFilterEnabled ? "true" : "false") + "\"/>\n");
            sb.Append("<input type=\"hidden\" id=\"mac_allow_deny\" name=\"config.mac_allow_deny\" value=\"" + MacAllowDeny + "\"/>\n");
            sb.Append("<table id=\"mac_filter_rules\">\n");
            for (int i = 0; i < MacRules; i++)
            {
                string mac = MacRule[i] ?? "";
                sb.Append("<tr><td><input type=\"checkbox\" id=\"enabled_" + i + "\" name=\"config.mac_filter_rules[" + i + "].enabled\" value=\""
                    + (mac.Length > 0 ? "true" : "false") + "\"/></td>\n");
                sb.Append("<td><input type=\"text\" id=\"mac_addr_" + i + "\" name=\"config.mac_filter_rules[" + i + "].mac_addr\" value=\""
                    + Html(mac) + "\" size=\"17\" maxlength=\"17\"/></td></tr>\n");
            }
            sb.Append("</table>\n</form>\n</body>");
            return sb.ToString();
        }
    }
}
