// Stand-in for the web server of a Netgear WGT624v4 router: RST_status.htm, the wireless settings pages
// (WLG_wireless.htm, WLG_wireless1.htm, WLG_wireless2.htm), WLG_adv.htm, LAN_lan.htm and DEV_device.htm, rendered from
// the settings below; the forms posted to wireless.cgi and wlg_adv.cgi change them. Every request must carry HTTP
// Basic credentials (a 401 challenge first); the D-Link style MAC filter page (sdfads.asp, a form posted to
// Advanced/MAC_Address_Filter.shtml) is the one the driver asks for.
using System.Collections.Generic;
using System.Text;

namespace Routers
{
    public class NetgearWGT624 : RouterModel
    {
        public string Ssid = "NETGEAR";
        public int Channel = 11;            // 0: the router picks the channel (initChannel "00")
        public int ChannelInUse = 11;
        public string Security = "None";    // None, WEP, WPA-PSK, WPA2-PSK, WPA-AUTO-PSK
        public string Passphrase = "";
        public bool RadioOn = true;
        public bool Broadcast = true;
        public bool DhcpServer = true;
        public string Firmware = "V2.0.26_2.0.26NA";
        public readonly MacFilter MacFilter = new MacFilter();
        public readonly List<DhcpClient> Leases = new List<DhcpClient>
        {
            new DhcpClient("laptop", "192.168.1.2", "00:1F:66:53:41:E0", "1 day 00:00:00", true),
            new DhcpClient("desktop", "192.168.1.3", "00:16:CB:0A:0B:0C", "0 day 23:10:00", false),
        };

        public override string BasicRealm(RouterRequest r)
        {
            return "NETGEAR WGT624v4";
        }

        public override RouterResponse Handle(RouterRequest r)
        {
            if (r.Method == "POST")
            {
                switch (r.Path)
                {
                    case "/wireless.cgi": ApplyWireless(r); return Page(Wireless());
                    case "/wlg_adv.cgi": ApplyAdvanced(r); return Page(Advanced());
                    case "/Advanced/MAC_Address_Filter.shtml": MacFilter.Apply(r); return Page(Head() + MacFilter.Render());
                }
                return NotFound(r);
            }
            switch (r.Path)
            {
                case "/RST_status.htm": return Page(Status());
                case "/WLG_wireless.htm":
                case "/WLG_wireless1.htm":
                case "/WLG_wireless2.htm": return Page(Wireless());
                case "/WLG_adv.htm": return Page(Advanced());
                case "/LAN_lan.htm": return Page(Lan());
                case "/sdfads.asp": return Page(Head() + MacFilter.Render());
                case "/DEV_device.htm": return Page(Devices());
            }
            return NotFound(r);
        }

        static string Head()
        {
            return "<html>\n<head><title>NETGEAR Router WGT624v4</title></head>\n<body>\n";
        }

        string Status()
        {
            return Head() + "<table>\n" +
                "<tr><td>Hardware Version</td><td width=\"50%\">WGT624v4</td></tr>\n" +
                "<tr><td>Firmware Version</td><td width=\"50%\">" + Firmware + "</td></tr>\n" +
                "<tr><td>Name (SSID)</td><td width=\"50%\">" + Html(Ssid) + "</td></tr>\n" +
                "</table>\n";
        }

        string Wireless()
        {
            var sb = new StringBuilder(Head());
            sb.Append("<script>\nvar secuType=\"" + Security + "\";\n</script>\n");
            sb.Append("<form name=\"wireless\" method=\"POST\" action=\"wireless.cgi\">\n");
            sb.Append("<input type=\"text\" name=\"ssid\" value=\"" + Html(Ssid) + "\" size=\"20\" maxlength=\"32\">\n");
            sb.Append("<input type=\"hidden\" name=\"initChannel\" value=\"" + Channel.ToString("00") + "\">\n");
            sb.Append("<select name=\"w_channel\">");
            for (int c = 1; c <= 11; c++)
                sb.Append(c == ChannelInUse ? "<option selected>" : "<option>").Append(c.ToString("00")).Append("</option>");
            sb.Append("</select>\n");
            sb.Append("<input type=\"password\" name=\"passphrase\" value=\"" + (Passphrase.Length > 0 ? "**********" : "") + "\">\n");
            sb.Append("</form>\n");
            return sb.ToString();
        }

        /// <summary>Fields the form carries replace the settings; the passphrase mask ********** keeps the old one.</summary>
        void ApplyWireless(RouterRequest r)
        {
            string v;
            if ((v = r["ssid"]) != null) Ssid = v;
            if ((v = r["w_channel"]) != null)
            {
                Channel = Int(v, Channel);
                if (Channel != 0) ChannelInUse = Channel;
            }
            switch (r["security_type"])
            {
                case "Disable": Security = "None"; break;
                case "WPA-PSK": Security = "WPA-PSK"; break;
                case "WPA2-PSK": Security = "WPA2-PSK"; break;
                case "AUTO-PSK": Security = "WPA-AUTO-PSK"; break;
            }
            if ((v = r["passphrase"]) != null && v.Trim('*').Length > 0) Passphrase = v;
        }

        string Advanced()
        {
            return Head() + "<form name=\"wlg_adv\" method=\"POST\" action=\"wlg_adv.cgi\">\n" +
                "<input type=\"checkbox\" " + (RadioOn ? "checked " : "") + "name=\"enable_ap\" value=\"enable_ap\">\n" +
                "<input type=\"checkbox\" " + (Broadcast ? "checked " : "") + "name=\"ssid_bc\" value=\"ssid_bc\">\n" +
                "</form>\n";
        }

        /// <summary>A checkbox left out of the form is off.</summary>
        void ApplyAdvanced(RouterRequest r)
        {
            RadioOn = r["enable_ap"] != null;
            Broadcast = r["ssid_bc"] != null;
        }

        string Lan()
        {
            return Head() + "<form name=\"lan\" method=\"POST\" action=\"lan.cgi\">\n" +
                "<input type=\"hidden\" name=lan_proto value=\"" + (DhcpServer ? "dhcp" : "static") + "\">\n</form>\n";
        }

        string Devices()
        {
            var sb = new StringBuilder(Head());
            sb.Append("<table>\n<tr><td><span class=\"thead\">IP Address</span></td><td><span class=\"thead\">Device Name</span></td>" +
                "<td><span class=\"thead\">MAC Address</span></td></tr>\n");
            foreach (DhcpClient c in Leases)
                sb.Append("<tr><td><span class=\"ttext\">" + c.Ip + "</span></td><td><span class=\"ttext\">" + Html(c.Host) +
                    "</span></td><td><span class=\"ttext\">" + c.Mac + "</span></td></tr>\n");
            sb.Append("</table>\n");
            return sb.ToString();
        }
    }
}
