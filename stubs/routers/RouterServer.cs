// Stand-in for the routers the 006 drivers manage: one HTTP server on loopback that plays each router model on its
// own port. Start: mono stubs/routers/bin/Debug/net48/Routers.exe [--user NAME] [--password PW] <Model>=<port> ...
// It parses each request (path, query, form, Basic credentials), asks the model for Basic where the model wants it,
// and hands the request to the model, which renders its pages from its state and applies the forms posted to it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace Routers
{
    public class RouterServer : IDisposable
    {
        /// <summary>The models this server plays: one line per model.</summary>
        public static readonly Dictionary<string, Func<RouterModel>> Models = new Dictionary<string, Func<RouterModel>>
        {
            { "LinksysWRT54GL", () => new LinksysWRT54GL() },
            { "LinksysWRT300N", () => new LinksysWRT300N() },
            { "LinksysWRT310N", () => new LinksysWRT310N() },
            { "LinksysWRT610N", () => new LinksysWRT610N() },
            { "LinksysWRT54G2", () => new LinksysWRT54G2() },
            { "LinksysWRT51AB", () => new LinksysWRT51AB() },
            { "NetgearWGT624", () => new NetgearWGT624() },
            { "NetgearWPN824", () => new NetgearWPN824() },
            { "DLinkDIR655", () => new DLinkDIR655() },
            { "DLinkDIR625", () => new DLinkDIR625() },
        };

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<int, RouterModel> byPort = new Dictionary<int, RouterModel>();
        Thread loop;

        /// <summary>The model played on a port.</summary>
        public RouterModel this[int port] { get { return byPort[port]; } }

        /// <summary>Adds a model on a port (before Start).</summary>
        public RouterModel Add(string model, int port, string user, string password)
        {
            Func<RouterModel> make;
            if (!Models.TryGetValue(model, out make))
                throw new ArgumentException("Unknown router model " + model + "; known: " + string.Join(", ", Models.Keys));
            RouterModel m = make();
            m.Name = model;
            if (user != null) m.User = user;
            if (password != null) m.Password = password;
            byPort[port] = m;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            return m;
        }

        /// <summary>Starts listening on every port added; requests are served on pool threads.</summary>
        public void Start()
        {
            listener.Start();
            loop = new Thread(Loop) { IsBackground = true, Name = "RouterServer" };
            loop.Start();
        }

        /// <summary>Starts a server from arguments as Main takes them.</summary>
        public static RouterServer Start(params string[] args)
        {
            var s = new RouterServer();
            string user = null, password = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--user" && i + 1 < args.Length) { user = args[++i]; continue; }
                if (args[i] == "--password" && i + 1 < args.Length) { password = args[++i]; continue; }
                int eq = args[i].IndexOf('=');
                int port;
                if (eq <= 0 || !int.TryParse(args[i].Substring(eq + 1), out port))
                    throw new ArgumentException("Expected <Model>=<port>, got " + args[i]);
                s.Add(args[i].Substring(0, eq), port, user, password);
            }
            s.Start();
            return s;
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(o => Serve((HttpListenerContext)o), ctx);
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                RouterModel model = byPort[ctx.Request.LocalEndPoint.Port];
                RouterRequest r = Parse(ctx.Request);
                RouterResponse rsp;
                lock (model)
                {
                    string realm = model.BasicRealm(r);
                    if (realm != null && (r.User == null || !model.CheckBasic(r.User, r.Password)))
                    {
                        rsp = new RouterResponse { Status = 401, Body = "<html><body>401 Unauthorized</body></html>" };
                        rsp.Headers["WWW-Authenticate"] = "Basic realm=\"" + realm + "\"";
                    }
                    else
                    {
                        rsp = model.Handle(r);
                    }
                }
                Write(ctx.Response, rsp);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Routers: " + e);
                try { Write(ctx.Response, new RouterResponse { Status = 500, Body = e.Message }); } catch (Exception) { }
            }
        }

        /// <summary>Splits path and query, decodes query and form, and reads the Basic credentials.</summary>
        public static RouterRequest Parse(HttpListenerRequest q)
        {
            var r = new RouterRequest { Method = q.HttpMethod };
            string raw = q.RawUrl ?? "/";
            int qm = raw.IndexOf('?');
            r.Path = HttpUtility.UrlDecode(qm < 0 ? raw : raw.Substring(0, qm));
            r.RawQuery = qm < 0 ? "" : raw.Substring(qm + 1);
            r.Query = HttpUtility.ParseQueryString(r.RawQuery);
            if (q.HasEntityBody)
            {
                using (var sr = new StreamReader(q.InputStream, Encoding.UTF8))
                    r.Body = sr.ReadToEnd();
            }
            r.Form = HttpUtility.ParseQueryString(r.Body);
            r.ClientAddress = q.RemoteEndPoint != null ? q.RemoteEndPoint.Address.ToString() : "";
            string auth = q.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
                    int colon = pair.IndexOf(':');
                    r.User = colon < 0 ? pair : pair.Substring(0, colon);
                    r.Password = colon < 0 ? "" : pair.Substring(colon + 1);
                }
                catch (FormatException) { }
            }
            return r;
        }

        static void Write(HttpListenerResponse w, RouterResponse rsp)
        {
            byte[] body = Encoding.UTF8.GetBytes(rsp.Body ?? "");
            w.StatusCode = rsp.Status;
            w.ContentType = rsp.ContentType + "; charset=utf-8";
            foreach (string h in rsp.Headers)
                w.AddHeader(h, rsp.Headers[h]);
            w.ContentLength64 = body.Length;
            w.OutputStream.Write(body, 0, body.Length);
            w.OutputStream.Close();
        }

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Routers.exe [--user NAME] [--password PW] <Model>=<port> ...");
                Console.Error.WriteLine("models: " + string.Join(", ", Models.Keys));
                return 2;
            }
            RouterServer s;
            try { s = Start(args); }
            catch (Exception e) { Console.Error.WriteLine(e.Message); return 2; }
            foreach (var p in s.byPort)
                Console.WriteLine("{0} on 127.0.0.1:{1} (user {2})", p.Value.Name, p.Key, p.Value.User);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
