// Stand-in for the web admin of a Linksys WRT610N router (as the 006 driver LinksysWRT610N reads and posts it):
// Status_Router.asp, Wireless_Basic.asp, WL_WPATable.asp, index.asp, DHCPTable.asp and the apply.cgi form with the
// wl0_ fields of its 2.4 GHz radio, all rendered from and applied to the state in LinksysRouter.
using System.Text;

namespace Routers
{
    public class LinksysWRT610N : LinksysRouter
    {
        public override string Model { get { return "WRT610N"; } }
        /// <summary>
        /// Fixed firmware string and release date for every instance; a real WRT610N shows the
        /// firmware actually installed on it.
        /// </summary>
        public override string Firmware { get { return "v1.00.00 B18"; } }

        protected override RouterResponse Serve(RouterRequest r, string path)
        {
            switch (path)
            {
                case "/":
                case "/index.asp":
                    return Page(Setup());
                case "/status_router.asp":
                    return Page(Status());
                case "/wireless_basic.asp":
                    return Page(WirelessBasic());
                case "/wl_wpatable.asp":
                    return Page(WpaTable());
                case "/dhcptable.asp":
                    return Page(DhcpTable());
                case "/apply.cgi":
                    if (r.Method != "POST") break;
                    ApplyWireless(r, "wl0_ssid", "wl0_channel", "wl0_closed", "wl0_net_mode");
                    ApplySecurity(r, "wl0_security_mode", "wl0_crypto", "wl0_wpa_psk");
                    return Page("<html><head><title>Settings are successful</title></head><body>Settings are successful.<br>"
                        + "<a href=\"" + Html(r["submit_button"] ?? "index") + ".asp\">Continue</a></body>");
            }
            return NotFound(r);
        }

        string Head(string title)
        {
            return "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">\n"
                + "<title>" + title + "</title>\n<script src=\"common.js\"></script>\n<script src=\"lang_pack/english.js\"></script>\n";
        }

        string Status()
        {
            return Head("Router Status") + "</head>\n<body>\n<table>\n"
                + "<tr><td>Simultaneous Dual-N Band Wireless Router WRT610N</td></tr>\n"
                + "<tr><td><script>Capture(share.firmwarever)</script>:&nbsp;" + Firmware + "&nbsp;&nbsp;Oct. 22, 2008</td></tr>\n"
                + "<tr><td>Current Time:</td><td>Not Available</td></tr>\n</table>\n</body>";
        }

        string Setup()
        {
            return Head("Basic Setup")
                + "<script>\nfunction init()\n{\n\tdhcp_enable_disable(document.setup,'" + (DhcpServer ? "dhcp" : "static") + "');\n}\n</script>\n"
                + "</head>\n<body onload=init()>\n<form name=setup action=apply.cgi method=post>\n"
                + "<input type=hidden name=submit_button value=index>\n"
                + "<input type=radio name=lan_proto value=dhcp" + (DhcpServer ? " checked" : "") + ">Enable\n"
                + "<input type=radio name=lan_proto value=static" + (DhcpServer ? "" : " checked") + ">Disable\n</form>\n</body>";
        }

        string WirelessBasic()
        {
            var sb = new StringBuilder(Head("Wireless"));
            sb.Append("<script>\nvar ch = '" + Channel + "';\n</script>\n</head>\n<body>\n");
            sb.Append("<form name=wireless action=apply.cgi method=post>\n<input type=hidden name=submit_button value=Wireless_Basic>\n");
            sb.Append("<b>2.4G wireless settings</b>\n<script>\nvar wl_net_mode = '" + NetMode + "';\n</script>\n");
            sb.Append("Network Mode: <select name=wl0_net_mode>\n");
            foreach (string m in new[] { "disabled", "mixed", "b-only", "g-only", "n-only" })
                sb.Append("<option value=\"" + m + "\"" + (m == NetMode ? " selected" : "") + ">" + m + "</option>\n");
            sb.Append("</select>\n");
            sb.Append("Network Name (SSID):\n<input maxlength=32 size=20 value='" + Html(Ssid) + "' name=\"wl0_ssid\" onBlur=valid_name(this,\"SSID\")>\n");
            sb.Append("Channel: <select name=wl0_channel>\n<option value=0" + (Channel == 0 ? " selected" : "") + ">Auto</option>\n");
            for (int c = 1; c <= 11; c++)
                sb.Append("<option value=" + c + (c == Channel ? " selected" : "") + ">" + c + "</option>\n");
            sb.Append("</select>\n");
            sb.Append("SSID Broadcast:\n<input type=radio value=0 name=wl0_closed" + (Broadcast ? " checked" : "") + ">Enabled\n");
            sb.Append("<input type=radio value=1 name=wl0_closed" + (Broadcast ? "" : " checked") + ">Disabled\n</form>\n</body>");
            return sb.ToString();
        }

        string WpaTable()
        {
            var sb = new StringBuilder(Head("Wireless Security"));
            sb.Append("</head>\n<body>\n<form name=wpa action=apply.cgi method=post>\n<input type=hidden name=submit_button value=WL_WPATable>\n");
            sb.Append("<b>2.4G wireless settings</b>\nSecurity Mode: <select name=wl0_security_mode onChange=SelMode(this.form)></select>\n");
            sb.Append("<script>\nvar security_mode = '" + SecurityMode + "';\n</script>\n");
            if (SecurityMode.EndsWith("_personal"))
            {
                sb.Append("Encryption: <select name=wl0_crypto></select>\n<script>\nvar enc = '" + Enc + "';\n</script>\n");
                sb.Append("Passphrase: <input type=password maxlength=64 size=32 name=wl0_wpa_psk value='" + Html(Psk) + "'>\n");
            }
            sb.Append("</form>\n</body>");
            return sb.ToString();
        }

        string DhcpTable()
        {
            var sb = new StringBuilder(Head("DHCP Client Table"));
            sb.Append("<script>\nvar table = new Array();\nfunction AAA(host, ip, mac, expires, iface) { }\n");
            foreach (DhcpClient c in Leases)
                sb.Append("table[table.length] = new AAA('" + Js(c.Host) + "','" + c.Ip + "','" + c.Mac + "','" + c.Expires + "','"
                    + (c.Wireless ? "WL" : "LAN") + "');\n");
            sb.Append("</script>\n</head>\n<body>\n<form name=dhcp_table action=apply.cgi method=post>\n");
            sb.Append("<input type=hidden name=submit_button value=DHCPTable>\n</form>\n</body>");
            return sb.ToString();
        }
    }
}
