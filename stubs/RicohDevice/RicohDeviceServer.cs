// Stand-in for a Ricoh printer's web-browser API, so that DeviceRegistration can run where no
// printer can be had. Not Ricoh's device: a small HTTP server on 127.0.0.1 that keeps the browser
// shortcuts and settings in memory and asks for the admin user name and password it was given.
// Start it by hand with: dotnet run --project stubs/RicohDevice -- <port> <user name> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Braravik.Stubs.RicohDevice
{
    public class RicohDeviceServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _authorization;

        public RicohDeviceServer(int port, string userName, string password)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = Serve();
        }

        public List<JsonNode> Shortcuts { get; } = new List<JsonNode>();
        public JsonNode Settings { get; private set; }

        public static void Main(string[] args)
        {
            using var device = new RicohDeviceServer(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine($"Ricoh device stand-in listening on http://127.0.0.1:{args[0]}/ (Ctrl+C ends it)");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                using var response = context.Response;
                response.StatusCode = Answer(context.Request, out var body);
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                response.ContentType = "application/json";
                response.OutputStream.Write(bytes);
            }
        }

        private int Answer(HttpListenerRequest request, out string body)
        {
            body = null;
            if (request.Headers["Authorization"] != _authorization)
            {
                return 401;
            }
            var content = request.HasEntityBody ? JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd()) : null;
            switch ($"{request.HttpMethod} {request.Url.AbsolutePath}")
            {
                case "GET /rws/sop/webbrowsernx/settings/capability":
                    body = "{}";
                    return 200;
                case "GET /rws/sop/webbrowsernx/shortcuts":
                    var url = request.QueryString["url"];
                    body = new JsonArray(Shortcuts.Where(s => (string)s["url"] == url).Select(s => s.DeepClone()).ToArray()).ToJsonString();
                    return 200;
                case "POST /rws/sop/webbrowsernx/shortcuts" when request.Headers["X-HTTP-Method-Override"] == "DELETE":
                    Shortcuts.RemoveAll(s => (string)s["name"] == (string)content["name"]);
                    return 200;
                case "POST /rws/sop/webbrowsernx/shortcuts":
                    Shortcuts.Add(content);
                    return 200;
                case "POST /rws/sop/webbrowsernx/settings":
                    Settings = content;
                    return 200;
                default:
                    return 404;
            }
        }
    }
}
