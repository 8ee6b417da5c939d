// Stand-in for the web server of a Netgear WPN824v3 router: cgi-bin/info.html, cgi-bin/wlan.html and
// cgi-bin/wladv.html, rendered from the settings below; the forms posted to cgi-bin/setobject.cgi?<page> change them and
// answer with that page. Every request must carry HTTP Basic credentials (a 401 challenge first); the D-Link style
// MAC filter page (sdfads.asp, a form posted to Advanced/MAC_Address_Filter.shtml) is the one the driver asks for.

namespace Routers
{
    public class NetgearWPN824 : RouterModel
    {
        public string Ssid = "NETGEAR";
        public int Channel;                 // 0: the router picks the channel (shown as an empty cell)
        public int SecType = 1;             // 1 open, 2 WEP, 3 WPA-PSK (TKIP), 4 WPA2-PSK (AES), 5 WPA-PSK + WPA2-PSK
        public string Passphrase = "";
        public bool RadioOn = true;
        public bool Broadcast = true;
        public bool DhcpServer = true;
        public string Firmware = "V1.0.5_1.1.10";
        public readonly MacFilter MacFilter = new MacFilter();

        public override string BasicRealm(RouterRequest r)
        {
            return "NETGEAR WPN824v3";
        }

        public override RouterResponse Handle(RouterRequest r)
        {
            string path = r.Path;
            if (r.Method == "POST")
            {
                if (path == "/Advanced/MAC_Address_Filter.shtml")
                {
                    MacFilter.Apply(r);
                    return Page(Head() + MacFilter.Render());
                }
                if (path != "/cgi-bin/setobject.cgi") return NotFound(r);
                // The page the form came from is named as the query: setobject.cgi?/cgi-bin/wlan.html
                path = r.RawQuery;
                if (r["submit_flag"] == "wlan") ApplyWlan(r);
                else if (r["submit_flag"] == "wlan_adv") ApplyAdvanced(r);
            }
            switch (path)
            {
                case "/cgi-bin/info.html": return Page(Info());
                case "/cgi-bin/wlan.html": return Page(Wlan());
                case "/cgi-bin/wladv.html": return Page(Advanced());
                case "/sdfads.asp": return Page(Head() + MacFilter.Render());
            }
            return NotFound(r);
        }

        static string Head()
        {
            return "<html>\n<head><title>NETGEAR Router WPN824v3</title></head>\n<body>\n";
        }

        string Cells()
        {
            return "<tr><td nowrap><b>Name (SSID)</b></td><td nowrap>" + Html(Ssid) + "</td></tr>\n" +
                "<tr><td nowrap><b>Channel</b></td><td nowrap>" + (Channel == 0 ? "" : Channel.ToString()) + "</td></tr>\n";
        }

        string Info()
        {
            return Head() + "<script>\nvar ssid=\"" + Js(Ssid) + "\";\n</script>\n<table>\n" +
                "<tr><td nowrap><b>Hardware Version</b></td><td nowrap>WPN824v3</td></tr>\n" +
                "<tr><td nowrap><b>Firmware Version</b></td><td nowrap>" + Firmware + "</td></tr>\n" +
                "<tr id='landhcp'><td nowrap>DHCP Server</td><td nowrap>" + (DhcpServer ? "ON" : "OFF") + "</td></tr>\n" +
                Cells() + "</table>\n";
        }

        string Wlan()
        {
            return Head() + "<script>\nvar ssid=\"" + Js(Ssid) + "\";\nvar sectype='" + SecType + "';\n</script>\n" +
                "<form name=\"wlan\" method=\"POST\" action=\"/cgi-bin/setobject.cgi?/cgi-bin/wlan.html\">\n<table>\n" + Cells() +
                "</table>\n<input type=\"text\" name=\"wlan_ssid\" value=\"" + Html(Ssid) + "\">\n" +
                "<input type=\"password\" name=\"sec_wpaphrase\" value=\"" + Html(Passphrase) + "\">\n</form>\n";
        }

        /// <summary>Fields the form carries replace the settings; a security type other than 1 to 5 is left alone.</summary>
        void ApplyWlan(RouterRequest r)
        {
            string v;
            if ((v = r["wlan_ssid"]) != null) Ssid = v;
            if ((v = r["wlan_chan"]) != null) Channel = Int(v, Channel);
            int sec = Int(r["sec_type"], 0);
            if (sec >= 1 && sec <= 5) SecType = sec;
            if ((v = r["sec_wpaphrase"]) != null) Passphrase = v;
        }

        string Advanced()
        {
            return Head() + "<script>\nvar old_endis_wl_radio=\"" + (RadioOn ? "1" : "0") + "\";\n" +
                "function loadvalue()\n{\nvar form=document.forms[0];\n" +
                "if('" + (Broadcast ? "1" : "0") + "'=='1') form.endis_ssid_broadcast.checked = true;\n}\n</script>\n" +
                "<form name=\"wladv\" method=\"POST\" action=\"/cgi-bin/setobject.cgi?/cgi-bin/wladv.html\">\n" +
                "<input type=\"checkbox\" name=\"endis_ssid_broadcast\" value=\"1\">\n</form>\n";
        }

        void ApplyAdvanced(RouterRequest r)
        {
            string v;
            if ((v = r["endis_router"]) != null) RadioOn = v == "1";
            if ((v = r["endis_ssid_broadcast"]) != null) Broadcast = v == "1";
        }
    }
}
