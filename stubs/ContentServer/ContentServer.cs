// Stand-in for the SimStore 2020 content service (and its licence server): serves a user's collections
// and scenario files from a local folder; subscription and whitelist requests are always refused.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SimStore.Stubs
{
    /// <summary>Serves &lt;dataFolder&gt;/collections.json and &lt;dataFolder&gt;/files/* on http://127.0.0.1:&lt;port&gt;/.</summary>
    public class ContentServer : IDisposable
    {
        static readonly Encoding Utf8 = new UTF8Encoding(false);
        readonly HttpListener listener = new HttpListener();
        readonly string dataFolder;
        Thread loop;

        public ContentServer(int port, string dataFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            loop = new Thread(AcceptLoop) { IsBackground = true, Name = "ContentServer" };
            loop.Start();
        }

        public void Stop()
        {
            if (!listener.IsListening) return;
            listener.Stop();
            listener.Close();
            loop?.Join(2000);
        }

        public void Dispose() => Stop();

        void AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // listener stopped
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            // The raw path, as the client sent it: the listener's Url has "..%2F" already decoded and collapsed.
            var raw = request.RawUrl ?? "/";
            var path = raw.StartsWith("/") ? raw.Split('?')[0] : request.Url.AbsolutePath;
            int status;
            try { status = Route(request, context.Response, path); }
            catch (ObjectDisposedException) { status = context.Response.StatusCode; } // the listener already answered (e.g. 411)
            catch (Exception e)
            {
                status = 500;
                Console.WriteLine("error: " + e.Message);
                try { Send(context.Response, 500, "{\"error\":\"Internal Server Error\"}"); } catch (Exception) { }
            }
            Console.WriteLine(request.HttpMethod + " " + path + " " + status);
        }

        int Route(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            var parts = path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var method = request.HttpMethod.ToUpperInvariant();
            var head = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";

            if (method == "POST" && head == "signout" && parts.Length == 1)
                return Send(response, 200, "{}");
            if (method != "GET")
                return NotFound(response);
            if ((head == "subscription" || head == "whitelist") && parts.Length == 1)
                return Send(response, 403, "{\"error\":\"Forbidden\"}");
            if (head != "collections" && head != "files")
                return NotFound(response);
            if (!HasBearerToken(request))
                return Send(response, 401, "{\"error\":\"Unauthorized\"}");

            if (head == "collections" && parts.Length == 1)
            {
                var file = Path.Combine(dataFolder, "collections.json");
                return Send(response, 200, File.Exists(file) ? File.ReadAllText(file) : "{\"collections\":[]}");
            }
            if (head == "collections" && parts.Length == 2)
                return SendCollection(response, Uri.UnescapeDataString(parts[1]));
            if (head == "files" && parts.Length == 2)
                return SendFile(response, Uri.UnescapeDataString(parts[1]));
            return NotFound(response);
        }

        static bool HasBearerToken(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            return header != null
                && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                && header.Substring(7).Trim().Length > 0;
        }

        int SendCollection(HttpListenerResponse response, string id)
        {
            var file = Path.Combine(dataFolder, "collections.json");
            if (!File.Exists(file)) return NotFound(response);
            var all = JObject.Parse(File.ReadAllText(file))["collections"] as JArray;
            var match = all?.FirstOrDefault(c => c is JObject && (string)c["_id"] == id);
            if (match == null) return NotFound(response);
            var result = new JObject { ["collections"] = new JArray(match) };
            return Send(response, 200, result.ToString(Newtonsoft.Json.Formatting.None));
        }

        int SendFile(HttpListenerResponse response, string name)
        {
            if (name.Length == 0 || name.Contains("..") || name.IndexOfAny(new[] { '/', '\\', ':' }) >= 0)
                return NotFound(response);
            var file = Path.Combine(dataFolder, "files", name);
            if (!File.Exists(file)) return NotFound(response);
            return Send(response, 200, File.ReadAllBytes(file), "application/octet-stream");
        }

        static int NotFound(HttpListenerResponse response) => Send(response, 404, "{\"error\":\"Not Found\"}");

        static int Send(HttpListenerResponse response, int status, string json) =>
            Send(response, status, Utf8.GetBytes(json), "application/json; charset=utf-8");

        static int Send(HttpListenerResponse response, int status, byte[] body, string contentType)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
            return status;
        }
    }
}
