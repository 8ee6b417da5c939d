// Stand-in for a router's built-in web server: the base class of every router model the 006 drivers talk to.
// A model keeps its settings as state, renders its pages from that state and applies the forms posted to it.
// Each model lives in its own file stubs/routers/<Model>.cs and is registered by one line in RouterServer.Models.
using System;
using System.Collections.Specialized;
using System.Text;

namespace Routers
{
    /// <summary>One HTTP request as the model sees it.</summary>
    public class RouterRequest
    {
        public string Method;              // GET, POST, ...
        public string Path;                // URL path without the query, e.g. /Wireless_Basic.asp
        public string RawQuery = "";       // text after '?', undecoded ("" when none)
        public NameValueCollection Query;  // the query decoded as name=value pairs
        public string Body = "";           // request body as sent (ASCII/UTF-8)
        public NameValueCollection Form;   // the body decoded as application/x-www-form-urlencoded
        public string User;                // from "Authorization: Basic ...", null when there was none
        public string Password;
        public string ClientAddress;       // remote IP, e.g. 127.0.0.1

        /// <summary>A field of the posted form, else of the query; null when neither holds it.</summary>
        public string this[string name] { get { return Form[name] ?? Query[name]; } }
    }

    /// <summary>The answer a model gives.</summary>
    public class RouterResponse
    {
        public int Status = 200;
        public string ContentType = "text/html";
        public string Body = "";
        public NameValueCollection Headers = new NameValueCollection();
    }

    /// <summary>Base of all router models. Subclasses override Handle and, for HTTP Basic, BasicRealm.</summary>
    public abstract class RouterModel
    {
        /// <summary>The name the model was started under (e.g. LinksysWRT54GL); set by the server.</summary>
        public string Name;
        /// <summary>The account the device accepts; the server's --user/--password arguments set it.</summary>
        public string User = "admin";
        public string Password = "admin";

        /// <summary>
        /// The realm of the HTTP Basic challenge when this request must carry Basic credentials,
        /// or null when the model lets the request through without (its own login, or none).
        /// </summary>
        public virtual string BasicRealm(RouterRequest r)
        {
            return null;
        }

        /// <summary>Whether the Basic credentials the client sent are this device's account.</summary>
        public virtual bool CheckBasic(string user, string password)
        {
            return user == User && password == Password;
        }

        /// <summary>Serves one request. The server calls it under a lock on the model.</summary>
        public abstract RouterResponse Handle(RouterRequest r);

        /// <summary>Padding after every page: the drivers read fixed-size windows past their markers.</summary>
        public static readonly string Tail = "\n<!--" + new string(' ', 2048) + "-->\n</html>\n";

        /// <summary>An HTML page, padded at the end as a full device page would be.</summary>
        protected static RouterResponse Page(string html)
        {
            return new RouterResponse { Body = html + Tail };
        }

        protected static RouterResponse Xml(string xml)
        {
            return new RouterResponse { ContentType = "text/xml", Body = xml };
        }

        protected static RouterResponse NotFound(RouterRequest r)
        {
            return new RouterResponse { Status = 404, Body = "<html><body>404 Not Found: " + Html(r.Path) + "</body></html>" };
        }

        /// <summary>HTML-escapes a value for an attribute or text.</summary>
        protected static string Html(string s)
        {
            if (s == null) return "";
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '&': sb.Append("&amp;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&#39;"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>Escapes a value for a JavaScript string literal in single or double quotes.</summary>
        protected static string Js(string s)
        {
            if (s == null) return "";
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        /// <summary>Parses an int field; the fallback when it is missing or not a number.</summary>
        protected static int Int(string s, int fallback)
        {
            int v;
            return int.TryParse(s, out v) ? v : fallback;
        }
    }
}
