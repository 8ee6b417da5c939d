// Stand-in for the web admin of a Linksys WRT54GL router (as the 006 driver LinksysWRT54GL reads and posts it):
// Status_Router.asp, Wireless_Basic.asp, WL_WPATable.asp, index.asp, DHCPTable.asp and the apply.cgi form,
// all rendered from and applied to the state in LinksysRouter.
using System.Text;

namespace Routers
{
    public class LinksysWRT54GL : LinksysRouter
    {
        public override string Model { get { return "WRT54GL"; } }
        /// <summary>
        /// Fixed firmware string and release date for every instance; a real WRT54GL shows the
        /// firmware actually installed on it.
        /// </summary>
        public override string Firmware { get { return "v4.30.7"; } }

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
                    // one form per page; a field the form does not carry stays as it is
                    ApplyWireless(r, "wl_ssid", "wl_channel", "wl_closed", null);
                    ApplySecurity(r, "security_mode2", "wl_crypto", "wl_wpa_psk");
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
                + "<tr><td>Model:</td><td>Wireless-G Broadband Router WRT54GL</td></tr>\n"
                + "<tr><td><script>Capture(share.firmwarever)</script>:&nbsp;" + Firmware + "&nbsp;&nbsp;Jul. 29, 2008</td></tr>\n"
                + "<tr><td>Current Time:</td><td>Not Available</td></tr>\n</table>\n</body>";
        }

        string Setup()
        {
            return Head("Basic Setup")
                + "<script>\nfunction dhcp_enable_disable(F,T)\n{\n\tvar start = '';\n\tchoose_disable(F.dhcp_start);\n}\n"
                + "function init()\n{\n\tdhcp_enable_disable(document.setup,'" + (DhcpServer ? "dhcp" : "static") + "');\n}\n</script>\n"
                + "</head>\n<body onload=init()>\n<form name=setup action=apply.cgi method=post>\n"
                + "<input type=hidden name=submit_button value=index>\n"
                + "<input type=radio name=lan_proto value=dhcp" + (DhcpServer ? " checked" : "") + ">Enable\n"
                + "<input type=radio name=lan_proto value=static" + (DhcpServer ? "" : " checked") + ">Disable\n</form>\n</body>";
        }

        string WirelessBasic()
        {
            var sb = new StringBuilder(Head("Wireless"));
            sb.Append("<script>\nvar wl_channel = '" + Channel + "';\n</script>\n</head>\n<body>\n");
            sb.Append("<form name=wireless action=apply.cgi method=post>\n<input type=hidden name=submit_button value=Wireless_Basic>\n");
            sb.Append("<input type=hidden name=action>\n");
            sb.Append("Wireless Network Name (SSID):\n<input maxlength=32 size=20 value='" + Html(Ssid) + "' name=\"wl_ssid\" onBlur=valid_name(this,\"SSID\")>\n");
            sb.Append("Wireless Channel: <select name=wl_channel>\n");
            for (int c = 1; c <= 11; c++)
                sb.Append("<option value=" + c + (c == Channel ? " selected" : "") + ">" + c + "</option>\n");
            sb.Append("</select>\n");
            sb.Append("Wireless SSID Broadcast:\n<input type=radio value=0 name=wl_closed" + (Broadcast ? " checked" : "") + ">Enable\n");
            sb.Append("<input type=radio value=1 name=wl_closed" + (Broadcast ? "" : " checked") + ">Disable\n</form>\n</body>");
            return sb.ToString();
        }

        string WpaTable()
        {
            var sb = new StringBuilder(Head("Wireless Security"));
            sb.Append("<script>\nvar enc = '" + Enc + "';\n</script>\n</head>\n<body>\n");
            sb.Append("<form name=wpa action=apply.cgi method=post>\n<input type=hidden name=submit_button value=WL_WPATable>\n");
            sb.Append("Security Mode:\n<select name=security_mode2 onChange=SelMode(this.form)>\n");
            foreach (string[] o in new[] {
                new[] { "disabled", "Disabled" }, new[] { "wpa_personal", "WPA Personal" }, new[] { "wpa_enterprise", "WPA Enterprise" },
                new[] { "wpa2_personal", "WPA2 Personal" }, new[] { "wpa2_enterprise", "WPA2 Enterprise" },
                new[] { "radius", "RADIUS" }, new[] { "wep", "WEP" } })
            {
                sb.Append("<option value=\"" + o[0] + "\"" + (o[0] == SecurityMode ? " selected" : "") + ">" + o[1] + "</option>\n");
            }
            sb.Append("</select>\n");
            if (SecurityMode.EndsWith("_personal"))
            {
                sb.Append("WPA Algorithms: <select name=wl_crypto>\n");
                foreach (string c in new[] { "tkip", "aes", "tkip+aes" })
                    sb.Append("<option value=\"" + c + "\"" + (c == Crypto ? " selected" : "") + ">" + c.ToUpperInvariant() + "</option>\n");
                sb.Append("</select>\n");
                sb.Append("WPA Shared Key: <input type=password maxlength=64 size=32 name=wl_wpa_psk value='" + Html(Psk) + "'>\n");
            }
            sb.Append("</form>\n</body>");
            return sb.ToString();
        }

        string DhcpTable()
        {
            var sb = new StringBuilder(Head("DHCP Active IP Table"));
            sb.Append("<script>\nvar table = new Array(\n");
            for (int i = 0; i < Leases.Count; i++)
            {
                DhcpClient c = Leases[i];
                sb.Append("'" + Js(c.Host) + "','" + c.Ip + "','" + c.Mac + "','" + c.Expires + "','" + (i + 1) + "'"
                    + (i < Leases.Count - 1 ? "," : "") + "\n");
            }
            sb.Append(");\n</script>\n</head>\n<body>\n<form name=dhcp_table action=apply.cgi method=post>\n");
            sb.Append("<input type=hidden name=submit_button value=DHCPTable>\n</form>\n</body>");
            return sb.ToString();
        }
    }
}
