// Stand-in for the web admin of the Linksys routers the 006 drivers manage: the state these models share (wireless
// basics, WPA security, DHCP server and leases, MAC filter) and the parts of their admin that are alike:
// HTTP Basic on every page, the MAC filter page the drivers read (/sdfads.asp) and post to
// (/Advanced/MAC_Address_Filter.shtml), served by MacFilter (DLinkDIR655.cs), and the DHCP client rows.
// Each model renders its own pages in <Model>.cs.
using System;
using System.Collections.Generic;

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
        // wireless basics
        public string Ssid = "linksys";
        public int Channel = 6;                 // 0 = auto
        public bool Broadcast = true;           // SSID broadcast
        public string NetMode = "mixed";        // "disabled" switches the radio off
        // wireless security
        public string SecurityMode = "disabled"; // disabled, wep, wpa_personal, wpa2_personal, wpa_enterprise, wpa2_enterprise, radius
        public string Crypto = "";               // tkip, aes, tkip+aes
        public string Psk = "";
        // LAN
        public bool DhcpServer = true;
        public List<DhcpClient> Leases = new List<DhcpClient>
        {
            new DhcpClient("laptop", "192.168.1.100", "00:1B:63:A1:02:03", "1 day 00:00:00", true),
            new DhcpClient("desktop", "192.168.1.101", "00:16:CB:0A:0B:0C", "0 day 23:10:00", false),
        };
        public readonly MacFilter MacFilter = new MacFilter();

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
                if (r.Method == "POST") MacFilter.Apply(r);
                return Page("<html><head><title>MAC Address Filter</title></head>\n<body>\n" + MacFilter.Render() + "</body>");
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
        protected void ApplySecurity(RouterRequest r, string mode, string crypto, string psk)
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
        }

        /// <summary>The cipher in force: none unless a WPA mode is on.</summary>
        protected string Enc
        {
            get { return SecurityMode.StartsWith("wpa") ? Crypto : (SecurityMode == "wep" ? "wep" : ""); }
        }
    }
}
