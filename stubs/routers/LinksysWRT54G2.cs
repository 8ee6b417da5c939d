// Stand-in for the web admin of a Linksys WRT54G2 router (as the 006 driver LinksysWRT54G2 reads and posts it):
// StaRouter.htm, wireless.htm, WSecurity.htm (also served as WL_WPATable.asp), basic.htm, DHCPTable.htm and the
// WBasic.tri and Security.tri forms, all rendered from and applied to the state in LinksysRouter.
using System.Text;

namespace Routers
{
    public class LinksysWRT54G2 : LinksysRouter
    {
        public override string Model { get { return "WRT54G2"; } }
        /// <summary>
        /// Fixed firmware string for every instance, and the status page always adds the same
        /// build; a real WRT54G2 shows the firmware actually installed on it.
        /// </summary>
        public override string Firmware { get { return "1.0.01"; } }

        // SecurityMode numbers of this model's form, and the names its page shows for them
        static readonly string[] Modes = { "disabled", "wpa_personal", "wpa_enterprise", "wpa2_personal", "wpa2_enterprise", "radius", "wep" };
        static readonly string[] ModeText = { "wlansec.disabled", "wlansec.wpapersharekey", "wlansec.wparadius", "wlansec.wpa2personal",
                                              "wlansec.wpa2enterprise", "wlansec.radius", "wlansec.wep" };

        protected override RouterResponse Serve(RouterRequest r, string path)
        {
            switch (path)
            {
                case "/":
                case "/basic.htm":
                    return Page(Basic());
                case "/starouter.htm":
                    return Page(Status());
                case "/wireless.htm":
                    return Page(Wireless());
                case "/wsecurity.htm":
                case "/wl_wpatable.asp":
                    return Page(Security());
                case "/dhcptable.htm":
                    return Page(DhcpTable());
                case "/wbasic.tri":
                    if (r.Method != "POST") break;
                    ApplyBasic(r);
                    return Page(Wireless());
                case "/security.tri":
                    if (r.Method != "POST") break;
                    ApplySecurity(r);
                    return Page(Security());
            }
            return NotFound(r);
        }

        /// <summary>WBasic.tri: Mode 0 switches the radio off (any other on), SSID, Freq = channel, wl_closed 1 = broadcast.</summary>
        void ApplyBasic(RouterRequest r)
        {
            string v;
            if ((v = Field(r, "Mode")) != null) NetMode = v == "0" ? "disabled" : "mixed";
            if ((v = Field(r, "SSID")) != null && v.Length > 0) Ssid = v;
            if ((v = Field(r, "Freq")) != null) Channel = Int(v, Channel);
            if ((v = Field(r, "wl_closed")) != null) Broadcast = v == "1";
        }

        /// <summary>Security.tri: SecurityMode number; for the personal modes CipherType 1 = AES, 2 = TKIP+AES, and the PassPhrase.</summary>
        void ApplySecurity(RouterRequest r)
        {
            string v = Field(r, "SecurityMode");
            if (v == null) return;
            int m = Int(v, 0);
            SecurityMode = m >= 0 && m < Modes.Length ? Modes[m] : "disabled";
            if (!SecurityMode.EndsWith("_personal"))
            {
                Crypto = "";
                return;
            }
            if ((v = Field(r, "CipherType")) != null) Crypto = v == "2" ? "tkip+aes" : "aes";
            if ((v = Field(r, "PassPhrase")) != null) Psk = v;
        }

        string Head(string title)
        {
            return "<HTML><HEAD><META http-equiv=Content-Type content=\"text/html; charset=iso-8859-1\">\n"
                + "<TITLE>" + title + "</TITLE>\n<SCRIPT src=\"common.js\"></SCRIPT>\n<SCRIPT src=\"lang_pack/english.js\"></SCRIPT>\n";
        }

        string Status()
        {
            return Head("Status") + "</HEAD>\n<BODY>\n<TABLE>\n"
                + "<TR><TD>Wireless-G Broadband Router WRT54G2</TD></TR>\n"
                + "<TR><TD><SCRIPT>Capture(share.firmwarever)</SCRIPT>:&nbsp;" + Firmware + " &nbsp;&nbsp;Build 003</TD></TR>\n"
                + "</TABLE>\n</BODY>";
        }

        string Basic()
        {
            return Head("Basic Setup") + "</HEAD>\n<BODY>\n<FORM name=setup action=Basic.tri method=post>\n"
                + "DHCP Server:\n<INPUT value=1 onclick=\"SelDHCP('Enable',this.form)\" type=radio" + (DhcpServer ? " checked" : "") + " name=lan_proto>Enable\n"
                + "<INPUT value=0 onclick=\"SelDHCP('Disable',this.form)\" type=radio" + (DhcpServer ? "" : " checked") + " name=lan_proto>Disable\n"
                + "</FORM>\n</BODY>";
        }

        string Wireless()
        {
            var sb = new StringBuilder(Head("Wireless"));
            sb.Append("</HEAD>\n<BODY>\n<FORM name=wireless action=WBasic.tri method=post>\n");
            sb.Append("<INPUT type=hidden name='OldWirelessMode' value='" + (NetMode == "disabled" ? "0" : "3") + "'>\n");
            sb.Append("Wireless Network Mode: <SELECT name=Mode>\n<OPTION value=0" + (NetMode == "disabled" ? " selected" : "") + ">Disable</OPTION>\n");
            sb.Append("<OPTION value=3" + (NetMode == "disabled" ? "" : " selected") + ">Mixed</OPTION>\n</SELECT>\n");
            sb.Append("Wireless Network Name(SSID): <INPUT name=SSID size=20 onBlur=valid_name(this,'SSID',this.defaultValue) maxLength=32 value='"
                + Html(Ssid) + "'>\n");
            sb.Append("<INPUT type=hidden name='channel' value='" + Channel + "'>\nWireless Channel: <SELECT name=Freq>\n");
            for (int c = 1; c <= 11; c++)
                sb.Append("<OPTION value=" + c + (c == Channel ? " selected" : "") + ">" + c + "</OPTION>\n");
            sb.Append("</SELECT>\nWireless SSID Broadcast:\n");
            if (Broadcast)
                sb.Append("<INPUT type=radio CHECKED value=1 name=wl_closed>Enable <INPUT type=radio value=0 name=wl_closed>Disable\n");
            else
                sb.Append("<INPUT type=radio value=1 name=wl_closed>Enable <INPUT type=radio value=0 CHECKED name=wl_closed>Disable\n");
            sb.Append("</FORM>\n</BODY>");
            return sb.ToString();
        }

        string Security()
        {
            var sb = new StringBuilder(Head("Wireless Security"));
            sb.Append("</HEAD>\n<BODY>\n<FORM name=security action=Security.tri method=post>\n");
            sb.Append("Security Mode: <SELECT onchange=SelMode(this.form) name=SecurityMode>\n<SCRIPT>\n");
            int mode = System.Array.IndexOf(Modes, SecurityMode);
            for (int i = 0; i < Modes.Length; i++)
                sb.Append("document.write(\"<OPTION value=" + i + (i == mode ? " selected" : "") + ">\"+" + ModeText[i] + "+\"</OPTION>\");\n");
            sb.Append("</SCRIPT>\n</SELECT>\n");
            if (SecurityMode.EndsWith("_personal"))
            {
                sb.Append("Encryption: <SELECT name=CipherType><OPTION value=1" + (Crypto == "tkip+aes" ? "" : " selected")
                    + ">AES</OPTION><OPTION value=2" + (Crypto == "tkip+aes" ? " selected" : "") + ">TKIP+AES</OPTION></SELECT>\n");
                sb.Append("Passphrase: <INPUT maxLength=64 size=32 name=PassPhrase value='" + Html(Psk) + "'>\n");
            }
            sb.Append("</FORM>\n</BODY>");
            return sb.ToString();
        }

        string DhcpTable()
        {
            var sb = new StringBuilder(Head("DHCP Active IP Table"));
            sb.Append("</HEAD>\n<BODY>\n<FORM name=dhcp action=DHCPTable.tri method=post>\n<TABLE>\n");
            sb.Append("<TR><TD><INPUT type=button value=Refresh onClick=DHCPAct(this.form)></TD></TR>\n");
            foreach (DhcpClient c in Leases)
                sb.Append("<TR><td>" + Html(c.Host) + "</td><td>" + c.Ip + "</td><td>" + c.Mac + "</td><td>" + c.Expires + "</td><td>"
                    + (c.Wireless ? "Wireless" : "LAN") + "</td></TR>\n");
            sb.Append("<TR align=middle><TD><INPUT type=button value=Close onClick=self.close()></TD></TR>\n</TABLE>\n</FORM>\n</BODY>");
            return sb.ToString();
        }
    }
}
