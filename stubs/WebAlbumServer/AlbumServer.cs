// Stand-in for the web-album services: a small HTTP server on 127.0.0.1 that hands each request to
// the service named by the first part of its path (/smugmug/..., /facebook/..., /picasa/...).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace WebAlbumServer
{
    /// <summary>One service of the stand-in; Handle answers the path after the service's prefix.</summary>
    public abstract class AlbumService
    {
        public AlbumServer Server { get; internal set; }
        public AlbumStore Store { get { return Server.Store; } }
        public abstract string Prefix { get; }
        public abstract void Handle(HttpListenerContext context, string path, NameValueCollection query);

        /// <summary>Absolute address of a path of this service.</summary>
        public string Url(string path)
        {
            return Server.BaseUrl + Prefix + "/" + path;
        }

        /// <summary>The query string and, for a form POST, the body's fields.</summary>
        protected static NameValueCollection Form(HttpListenerContext context, NameValueCollection query)
        {
            var all = new NameValueCollection(query);
            if (context.Request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    all.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            }
            return all;
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            Reply(context, status, contentType, Encoding.UTF8.GetBytes(body));
        }

        /// <summary>Sends a picture, whole or scaled to maxSide, or 404 when there is none.</summary>
        protected void ReplyPicture(HttpListenerContext context, FileInfo picture, int maxSide)
        {
            if (picture == null)
                Reply(context, 404, "text/plain", "no such picture");
            else
                Reply(context, 200, maxSide > 0 ? "image/jpeg" : MimeMapping.GetMimeMapping(picture.Name), AlbumStore.Read(picture, maxSide));
        }
    }

    public class AlbumServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, AlbumService> _services = new Dictionary<string, AlbumService>(StringComparer.OrdinalIgnoreCase);
        private Thread _thread;

        public AlbumStore Store { get; private set; }
        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        public AlbumServer(string root, int port)
        {
            Store = new AlbumStore(root);
            Port = port;
            Add(new SmugMugService());
            Add(new PicasaService());
            Add(new FacebookService());
        }

        public void Add(AlbumService service)
        {
            service.Server = this;
            _services[service.Prefix] = service;
        }

        public void Start()
        {
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "WebAlbumServer" };
            _thread.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { Serve(context); });
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                int slash = path.IndexOf('/');
                string prefix = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? "" : Uri.UnescapeDataString(path.Substring(slash + 1));
                AlbumService service;
                Console.WriteLine("{0} {1}", context.Request.HttpMethod, context.Request.Url.PathAndQuery);
                if (_services.TryGetValue(prefix, out service))
                    service.Handle(context, rest, HttpUtility.ParseQueryString(context.Request.Url.Query));
                else
                    AlbumService.Reply(context, 404, "text/plain", "unknown service");
            }
            catch (Exception ex)
            {
                // A handler exception becomes a 500 that carries the exception message as plain
                // text, not the JSON or XML error body each real service sends.
                Console.WriteLine("error: " + ex.Message);
                try { AlbumService.Reply(context, 500, "text/plain", ex.Message); } catch { }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>WebAlbumServer.exe &lt;folder&gt; [port]; serves until Enter is pressed or the process ends.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.WriteLine("usage: WebAlbumServer.exe <folder> [port]");
                return 1;
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : 8085;
            using (var server = new AlbumServer(args[0], port))
            {
                server.Start();
                Console.WriteLine("Serving {0} at {1}", server.Store.Root, server.BaseUrl);
                if (Console.In.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
