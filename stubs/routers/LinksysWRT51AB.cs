// Stand-in for the web admin of the Linksys WRT51AB (as the 006 driver LinksysWRT51AB reads and posts it): the setup
// summary with the firmware, the RADIUS page, the filter page (MAC filter on/off, allow/deny) and the MAC filter list
// in 5 pages of 10, all rendered from and applied to its state. Pages ask for HTTP Basic; its forms are taken without.
using System.Text;

namespace Routers
{
    public class LinksysWRT51AB : RouterModel
    {
        public const int MacPages = 5, MacsPerPage = 10;

        public string Firmware = "1.01.06, Jan 20 2005";
        public string DomainName = "lan";
        public string RadiusIp = "192.168.1.20";
        public int RadiusPort = 1812;
        public string RadiusSecret = "radiuskey";
        public bool MacFilter;                   // macA
        public int MacNota = 1;                  // 0 = only the listed may reach the network (forward), 1 = the listed are blocked
        public string[] Macs = new string[MacPages * MacsPerPage];
        public int MacPage;                      // the page of the MAC list the device shows

        public override string BasicRealm(RouterRequest r)
        {
            return r.Method == "POST" ? null : "WRT51AB";
        }

        public override RouterResponse Handle(RouterRequest r)
        {
            switch (r.Path.ToLowerInvariant())
            {
                case "/":
                case "/general_setup_pppoe.htm":
                    return Page(Setup());
                case "/radius.htm":
                    return Page(Radius());
                case "/filters.htm":
                    if (r.Method == "POST")
                    {
                        MacFilter = r["macA"] == "1" ? true : r["macA"] == "0" ? false : MacFilter;
                        MacNota = Int(r["macNota"], MacNota);
                    }
                    return Page(Filters());
                case "/filtermac.htm":
                    if (r.Method == "POST") ApplyMacPage(r);
                    return Page(FilterMac());
            }
            return NotFound(r);
        }

        /// <summary>The MAC list form: the addresses posted are page MACFilterID, which the device then shows.</summary>
        void ApplyMacPage(RouterRequest r)
        {
            int page = Int(r["MACFilterID"], MacPage);
            if (page < 0 || page >= MacPages) return;
            MacPage = page;
            string[] posted = r.Form.GetValues("macFilterAddr") ?? new string[0];
            for (int i = 0; i < MacsPerPage; i++)
            {
                string mac = i < posted.Length ? posted[i].Trim() : "";
                Macs[page * MacsPerPage + i] = mac.Length > 0 ? mac.ToUpperInvariant() : null;
            }
        }

        string Head(string title)
        {
            return "<html><head><title>" + title + "</title>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">\n</head>\n";
        }

        string Setup()
        {
            return Head("Setup") + "<body>\n<table>\n"
                + "<tr><td>Firmware Version:</td><td><b>" + Html(Firmware) + "</b></td></tr>\n"
                + "<tr><td>Host Name:</td><td><input name=hostName size=20 value=\"\"></td></tr>\n"
                + "<tr><td>Domain Name:</td><td><input name=domainName size=20 value=\"" + Html(DomainName) + "\"></td></tr>\n"
                + "</table>\n</body>";
        }

        string Radius()
        {
            string[] ip = RadiusIp.Split('.');
            var sb = new StringBuilder(Head("RADIUS"));
            sb.Append("<body>\n<form name=radius method=post action=radius.htm>\nRADIUS Server Address:\n");
            for (int i = 0; i < 4; i++)
                sb.Append("<input name=IpAddr" + (i + 1) + " size=3 maxlength=3 value=" + (i < ip.Length ? ip[i] : "0") + ">" + (i < 3 ? "." : "") + "\n");
            sb.Append("RADIUS Port: <input name=\"radiusServerPort\" size=5 maxlength=5 value=" + RadiusPort + ">\n");
            sb.Append("Shared Key: <input type=password name=\"radiusSharedSecret\" size=20 maxlength=64 value=" + Html(RadiusSecret) + ">\n");
            sb.Append("</form>\n</body>");
            return sb.ToString();
        }

        string Filters()
        {
            var sb = new StringBuilder(Head("Filters"));
            sb.Append("<body>\n<form name=filters method=post action=Filters.htm>\n<input type=hidden name=Save value=yes>\n");
            sb.Append("MAC Filtering: <select name=\"macA\"><option value=0" + (MacFilter ? "" : " SELECTED") + ">Disable</option>");
            sb.Append("<option value=1" + (MacFilter ? " SELECTED" : "") + ">Enable</option></select>\n");
            sb.Append("<input type=radio NAME=\"macNota\" value=\"0\"" + (MacNota == 0 ? " CHECKED" : "") + ">Only allow the listed PCs\n");
            sb.Append("<input type=radio NAME=\"macNota\" value=\"1\"" + (MacNota == 0 ? "" : " CHECKED") + ">Prevent the listed PCs\n");
            sb.Append("<a href=\"FilterMAC.htm\">Edit MAC Filter Setting</a>\n</form>\n</body>");
            return sb.ToString();
        }

        string FilterMac()
        {
            var sb = new StringBuilder(Head("MAC Address Filter List"));
            sb.Append("<body>\n<form name=macfilter method=post action=FilterMAC.htm>\nSelect the MAC list: <select name=MACFilterID onChange=this.form.submit()>");
            for (int p = 0; p < MacPages; p++)
                sb.Append("<option value=" + p + (p == MacPage ? " SELECTED" : "") + ">" + (p * MacsPerPage + 1) + "~" + (p + 1) * MacsPerPage + "</option>");
            sb.Append("</select>\n<table>\n");
            for (int i = 0; i < MacsPerPage; i++)
                sb.Append("<tr><td>MAC " + (MacPage * MacsPerPage + i + 1) + ":</td><td><input name=\"macFilterAddr\" size=17 maxlength=17 value=\""
                    + Html(Macs[MacPage * MacsPerPage + i] ?? "") + "\"></td></tr>\n");
            sb.Append("</table>\n<input type=hidden name=RefreshMACFilter value=RefreshMACFilter>\n</form>\n</body>");
            return sb.ToString();
        }
    }
}
